using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Config5;

namespace K2config
{
    /// <summary>
    /// What every window shares: the enums, icons and configuration definitions of the definitions
    /// database that ships beside K2config.exe, and the build's switches.
    /// </summary>
    public static class Globals
    {
        /// <summary>The definitions database: XmlDatabase's zip of enums.xml, icons.xml and config-N.xml.</summary>
        public const string DatabaseFileName = "database.zip";
        /// <summary>The language of the captions in the database.</summary>
        public const int LanguageId = 1;

        private static readonly XmlDatabase database;
        private static readonly EnumList enumList = new EnumList();
        private static readonly IconList imlData = new IconList();

        static Globals()
        {
            database = new XmlDatabase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DatabaseFileName), LanguageId, LanguageId);
            database.LoadEnums(enumList);
            database.LoadIcons(imlData.Images, Properties.Resources.ImageEmpty);
        }

        public static EnumList EnumList
        {
            get { return enumList; }
        }

        /// <summary>The icons that enum values, sections and items name by IconId.</summary>
        public static IconList ImlData
        {
            get { return imlData; }
        }

        /// <summary>Whether this build offers erasing one system variable (the user's right decides too).</summary>
        public static bool HasDeleteSystemVariable
        {
            get { return true; }
        }

        public static string LicenseEmailAddress
        {
            get { return BuildInfo.DEFAULT_LICENSE_EMAIL; }
        }

        /// <summary>
        /// The definition that a configuration binary names in its first record (struct type 255, the
        /// definition type in its version byte); null for a binary that names none.
        /// </summary>
        public static ConfDefinition GetConfDefinition(byte[] binary)
        {
            if (binary == null || binary.Length < 4 || binary[ConfItem.StructTypeOffset] != ConfDefinition.StructTypeConfiguration)
                return null;
            return GetConfDefinition(binary[ConfItem.StructVersionOffset]);
        }

        /// <summary>The configuration definition of the given type, as the database holds it (empty when it holds none).</summary>
        public static ConfDefinition GetConfDefinition(byte type)
        {
            ConfDefinition definition = new ConfDefinition(type, enumList);
            database.LoadConfDefinition(definition);
            return definition;
        }
    }

    /// <summary>An image list whose images are looked up by icon id.</summary>
    public class IconList
    {
        private readonly ImageList images = new ImageList();

        public ImageList Images
        {
            get { return this.images; }
        }

        /// <summary>The icon with the given id; the empty image for an id the list lacks.</summary>
        public Image GetImage(int id)
        {
            return id >= 0 && id < this.images.Images.Count ? this.images.Images[id] : Properties.Resources.ImageEmpty;
        }
    }

    /// <summary>A method with one argument, run on a window's thread through BeginInvoke.</summary>
    public delegate void MethodInvoker<T>(T arg);
}
