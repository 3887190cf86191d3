using System;
using Evrivik.Classes;
using WeifenLuo.WinFormsUI.Docking;

namespace K2config
{
    /// <summary>
    /// Base of K2config's windows: a dock content whose state (DockSettings) travels in its persist
    /// string, so that the main window can open it again at the next start.
    /// </summary>
    public class BaseForm : DockContent
    {
        protected const string DockSettingsConnectionGuid = "ConnectionGuid";
        protected const string DockSettingsSortedColumnIndex = "SortedColumnIndex";
        protected const string DockSettingsSortOrderDescending = "SortOrderDescending";

        /// <summary>Separates the type name from the settings in a persist string.</summary>
        private const char PersistStringSeparator = '|';

        private readonly Settings dockSettings = new Settings();

        /// <summary>State that a window writes before its persist string is taken.</summary>
        protected Settings DockSettings
        {
            get { return this.dockSettings; }
        }

        /// <summary>The type name and the DockSettings as XML.</summary>
        protected override string GetPersistString()
        {
            return GetType().FullName + PersistStringSeparator + this.dockSettings.SaveAsString();
        }

        /// <summary>Restores the window's state; false when there is nothing to restore.</summary>
        public virtual bool LoadSettings(Settings settings)
        {
            return true;
        }

        /// <summary>
        /// A window of the type the persist string names, with its state restored; null when the
        /// string names no such window or the window has nothing to restore.
        /// </summary>
        public static BaseForm FromPersistString(string persistString)
        {
            int i = persistString.IndexOf(PersistStringSeparator);
            Type type = i > 0 ? typeof(BaseForm).Assembly.GetType(persistString.Substring(0, i)) : null;
            if (type == null || !typeof(BaseForm).IsAssignableFrom(type))
                return null;
            Settings settings = new Settings();
            settings.LoadFromString(persistString.Substring(i + 1));
            BaseForm form = (BaseForm)Activator.CreateInstance(type);
            if (form.LoadSettings(settings))
                return form;
            form.Dispose();
            return null;
        }
    }
}
