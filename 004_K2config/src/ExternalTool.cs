/*
 * Holds one Tools-menu program and copies it to and from a settings section as five values whose
 * names share a caller-given prefix; Clone gives an independent copy, since every property is a
 * string or a bool.
 */
using System;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>
    /// A program that the Tools menu runs: its title, command, arguments and folder, and whether the
    /// arguments are asked for before each run.
    /// </summary>
    internal class ExternalTool
    {
        private const string ParamTitle = ".Title";
        private const string ParamCommand = ".Command";
        private const string ParamArguments = ".Arguments";
        private const string ParamInitialDirectory = ".InitialDirectory";
        private const string ParamPromptForArguments = ".PromptForArguments";

        public ExternalTool()
        {
            // Every string starts empty, not null, so a new tool can be saved and shown without
            // null checks.
            Title = Command = Arguments = InitialDirectory = string.Empty;
        }

        /// <summary>A property, not a field: the tools list box shows it through its DisplayMember.</summary>
        public string Title { get; set; }
        public string Command { get; set; }
        public string Arguments { get; set; }
        public string InitialDirectory { get; set; }
        public bool PromptForArguments { get; set; }

        public ExternalTool Clone()
        {
            // A shallow copy is enough here: strings are immutable, so changing the copy's
            // properties leaves this tool unchanged.
            return (ExternalTool)MemberwiseClone();
        }

        public void SaveTo(Settings settings, string section, string param)
        {
            // Each key is the prefix plus a suffix: for param "Tool[0]" the title goes under
            // "Tool[0].Title" in the given section.
            settings.SetString(section, param + ParamTitle, Title);
            settings.SetString(section, param + ParamCommand, Command);
            settings.SetString(section, param + ParamArguments, Arguments);
            settings.SetString(section, param + ParamInitialDirectory, InitialDirectory);
            settings.SetBool(section, param + ParamPromptForArguments, PromptForArguments);
        }

        public void LoadFrom(Settings settings, string section, string param)
        {
            // A missing key reads as empty or false, which is the same state a new tool starts in.
            Title = settings.GetString(section, param + ParamTitle, string.Empty);
            Command = settings.GetString(section, param + ParamCommand, string.Empty);
            Arguments = settings.GetString(section, param + ParamArguments, string.Empty);
            InitialDirectory = settings.GetString(section, param + ParamInitialDirectory, string.Empty);
            PromptForArguments = settings.GetBool(section, param + ParamPromptForArguments, false);
        }
    }
}
