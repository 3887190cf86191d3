using System.Windows.Forms;

namespace K2config
{
    /// <summary>A document window that the main window's File > Save and Save As act on.</summary>
    public interface ISaveableForm
    {
        string FileName { get; }
        bool IsModified { get; }
        /// <summary>Whether Save is offered while nothing has changed.</summary>
        bool AlwaysAllowSave { get; }
        void Save();
        void SaveAs(string filename);
        /// <summary>Sets the title, filter and file name of the Save As dialog.</summary>
        void SetSaveDialog(SaveFileDialog dialog);
    }

    /// <summary>A document window that the main window's File > Save to device acts on.</summary>
    public interface IDeviceSaveableForm
    {
        bool IsDeviceSaveable { get; }
        void DeviceSave();
    }

    /// <summary>The orders in which configuration objects and data points are listed.</summary>
    public enum ConfObjectSortMode
    {
        ByIndex,
        ByCaption,
        ByID
    }

    /// <summary>A window that lists configuration objects in a chosen order.</summary>
    public interface ISortableConfObjects
    {
    }
}
