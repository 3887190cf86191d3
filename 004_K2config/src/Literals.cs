namespace K2config
{
    /// <summary>Fixed texts that are not shown to the user: file names, setting and parameter names.</summary>
    internal static class Literals
    {
        public const string ToolsFileName = ExternalToolsList.DefaultFileName;
        public const string ParameterItemFormat = "Tool[{0}]";
        public const string SaveToCountParameter = "Count";
        public const string LoadFromCountParameter = "Count";
        public const string SaveToSettingsParamName = "settings";
        public const string SaveToSectionNameParamName = "SectionName";
        public const string LoadFromSettingsParamName = "settings";
        public const string LoadFromSectionNameParamName = "SectionName";
        public const string SourceListParamName = "SourceList";
    }
}
