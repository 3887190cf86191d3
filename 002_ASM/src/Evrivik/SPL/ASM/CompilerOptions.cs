/*
 * Holds the compiler's settings and moves them to and from an XML settings file, all under one
 * section. Default lazily creates a single instance that is shared by every caller that does not
 * supply its own, and Compiler falls back to it. Include paths come in two lists: DefIncludePaths
 * is the stored form. A change handler registered in the constructor rebuilds IncludePaths from
 * it, expanding the $(SPLAC) macro to the running assembly's directory. EndianBitConverter turns
 * the BigEndian flag into the converter that the encoders use for multi-byte fields.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using Evrivik.Classes;

namespace Evrivik.SPL.ASM
{
    public class CompilerOptions
    {
        public const string SettingsFileName = "splasm.xml";
        public const string MacroSPLAC = "$(SPLAC)";
        
        /// <summary>
        /// Created on the first read of Default and then shared. Setting Default to null makes the
        /// next read build a fresh one.
        /// </summary>
        private static CompilerOptions defaultOptions;
        
        private bool debug;
        private bool bigEndian;
        private CompilerResultType resultType;
        private uint logDestination;
        private uint logNumber;
        private uint logSize;
        private string outputDir;
        /// <summary>
        /// Derived from defIncludePaths by the change handler. It is cleared on every change, so
        /// paths added to it directly are lost at the next change.
        /// </summary>
        private StringList includePaths = new StringList();
        private StringList defIncludePaths = new StringList(); // defined in settings
        private bool generateEND;
        private string postBuildCommand;
        private bool generateSeparatedFiles;
        private CompilerStringType stringType;
        #region Ini section & properties
        protected const string SectionSplac = "SPLAC";
        protected const string ParameterDebug = "Debug";
        protected const string ParameterBigEndian = "BigEndian";
        protected const string ParameterResultType = "ResultType";
        protected const string ParameterLogDestination = "LogDestination";
        protected const string ParameterLogNumber = "LogNumber";
        protected const string ParameterLogSize = "LogSize";
        protected const string ParameterOutputDir = "OutputDir";
        protected const string ParameterIncludes = "Includes";
        protected const string ParameterGenerateEND = "GenerateEND";
        protected const string ParameterPostBuildCommand = "PostBuild";
        protected const string ParameterGenerateSeparatedFiles = "GenerateSeparatedFiles";
        protected const string ParameterDefaultStringType = "StringType";
        #endregion

        /// <summary>
        /// A plain new instance differs from Default: LogSize stays 0 here while Default sets 4096,
        /// and the string options stay null instead of empty.
        /// </summary>
        public CompilerOptions()
        {
            resultType = CompilerResultType.UInt;
            generateEND = true;
            generateSeparatedFiles = false;
            this.stringType = CompilerStringType.Auto;

            // Subscribing here keeps each instance's IncludePaths in step with its own
            // DefIncludePaths.
            defIncludePaths.Changed += DefIncludePathsChanged;
        }

        public bool Debug
        {
            get { return debug; }
            set { debug = value; }
        }

        public bool BigEndian
        {
            get { return bigEndian; }
            set { bigEndian = value; }
        }

        public static CompilerOptions Default
        {
            get
            {
                if (defaultOptions == null)
                {
                    defaultOptions = new CompilerOptions();
                    defaultOptions.Debug = false;
                    defaultOptions.BigEndian = false;
                    defaultOptions.ResultType = CompilerResultType.UInt;
                    defaultOptions.LogDestination = 0;
                    defaultOptions.LogNumber = 0;
                    defaultOptions.LogSize = 4096;
                    defaultOptions.OutputDir = String.Empty;
                    defaultOptions.GenerateEND = true;
                    defaultOptions.PostBuildCommand = String.Empty;
                    defaultOptions.GenerateSeparatedFiles = false;
                    defaultOptions.StringType = CompilerStringType.Auto;
                }
                return defaultOptions;
            }
            set { defaultOptions = value; }
        }

        public CompilerResultType ResultType
        {
            get { return resultType; }
            set { resultType = value; }
        }

        public uint LogDestination
        {
            get { return logDestination; }
            set { logDestination = value; }
        }

        public uint LogNumber
        {
            get { return logNumber; }
            set { logNumber = value; }
        }

        public uint LogSize
        {
            get { return logSize; }
            set { logSize = value; }
        }

        public string OutputDir
        {
            get { return outputDir; }
            set { outputDir = value; }
        }

        public StringList IncludePaths
        {
            get { return includePaths; }
        }

        public StringList DefIncludePaths
        {
            get { return defIncludePaths; }
        }

        public bool GenerateEND
        {
            get { return generateEND; }
            set { generateEND = value; }
        }

        public string PostBuildCommand
        {
            get { return postBuildCommand; }
            set { postBuildCommand = value; }
        }

        public bool GenerateSeparatedFiles
        {
            get { return generateSeparatedFiles; }
            set { generateSeparatedFiles = value; }
        }

        public CompilerStringType StringType
        {
            get { return stringType; }
            set { stringType = value; }
        }

        public Evrivik.Conversion.EndianBitConverter EndianBitConverter
        {
            get 
            {
                // Evaluated on each read, little-endian unless BigEndian is set. Changing
                // BigEndian between compiles changes the byte order of every size, id, value and
                // CRC field written with it.
                if (this.BigEndian)
                {
                    return Evrivik.Conversion.EndianBitConverter.Big;
                }
                else
                {
                    return Evrivik.Conversion.EndianBitConverter.Little;
                }
            }
        }

        /// <summary>
        /// Each read passes the current value as the fallback, so a missing entry leaves that
        /// option as it was. Integers come back signed and are cast to uint, so a stored -1 becomes
        /// 4294967295.
        /// </summary>
        public void LoadFrom(string filename)
        {
            XmlSettings settings = new XmlSettings(filename);
            this.Debug = settings.GetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterDebug, Debug);
            this.BigEndian = settings.GetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterBigEndian, BigEndian);
            this.ResultType = Utils.StringToCompilerResultType(settings.GetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterResultType, Utils.CompilerResultTypeToString(ResultType)));
            this.LogDestination = (uint)settings.GetInteger(CompilerOptions.SectionSplac, CompilerOptions.ParameterLogDestination, (int)LogDestination);
            this.LogNumber = (uint)settings.GetInteger(CompilerOptions.SectionSplac, CompilerOptions.ParameterLogNumber, (int)LogNumber);
            this.LogSize = (uint)settings.GetInteger(CompilerOptions.SectionSplac, CompilerOptions.ParameterLogSize, (int)LogSize);
            this.OutputDir = settings.GetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterOutputDir, OutputDir);
            
            String s = settings.GetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterIncludes, this.DefIncludePaths.DelimitedText);
            // An empty Includes entry is turned into null before it is assigned to DelimitedText.
            if (s == String.Empty)
            {
                s = null;
            }
            this.DefIncludePaths.DelimitedText = s;
            
            this.GenerateEND = settings.GetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterGenerateEND, GenerateEND);
            this.PostBuildCommand = settings.GetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterPostBuildCommand, PostBuildCommand);
            this.GenerateSeparatedFiles = settings.GetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterGenerateSeparatedFiles, GenerateSeparatedFiles);
            try
            {
                // Parsing ignores case, so "short" yields Short. If reading or parsing throws, the
                // empty catch keeps the previous StringType.
                s = settings.GetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterDefaultStringType, this.StringType.ToString());
                this.StringType = (CompilerStringType)System.Enum.Parse(typeof(CompilerStringType), s, true);
            }
            catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// Writes every option, including the unexpanded DefIncludePaths text, then saves the file.
        /// IncludePaths is not stored because it is rebuilt from DefIncludePaths.
        /// </summary>
        public void SaveTo(string filename)
        {
            XmlSettings settings = new XmlSettings(filename);
            settings.SetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterDebug, Debug);
            settings.SetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterBigEndian, BigEndian);
            settings.SetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterResultType, Utils.CompilerResultTypeToString(ResultType));
            settings.SetInteger(CompilerOptions.SectionSplac, CompilerOptions.ParameterLogDestination, (int)LogDestination);
            settings.SetInteger(CompilerOptions.SectionSplac, CompilerOptions.ParameterLogNumber, (int)LogNumber);
            settings.SetInteger(CompilerOptions.SectionSplac, CompilerOptions.ParameterLogSize, (int)LogSize);
            settings.SetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterOutputDir, OutputDir);
            settings.SetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterIncludes, DefIncludePaths.DelimitedText);
            settings.SetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterGenerateEND, GenerateEND);
            settings.SetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterPostBuildCommand, PostBuildCommand);
            settings.SetBool(CompilerOptions.SectionSplac, CompilerOptions.ParameterGenerateSeparatedFiles, GenerateSeparatedFiles);
            settings.SetString(CompilerOptions.SectionSplac, CompilerOptions.ParameterDefaultStringType, this.StringType.ToString());

            settings.Save();
        }

        protected void DefIncludePathsChanged(object o, EventArgs e)
        {
            string splac = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.IncludePaths.Clear();
            foreach (string s in this.DefIncludePaths)
            {
                // Replace matches the macro case-sensitively, so "$(SPLAC)\inc" becomes the
                // assembly's directory followed by "\inc". Entries without the macro are copied
                // unchanged.
                this.IncludePaths.Add(s.Replace(CompilerOptions.MacroSPLAC, splac));
            }
        }

    }
}
