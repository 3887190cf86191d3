using System;
using System.Windows.Forms;

namespace K2config
{
    /// <summary>Tells the user of an exception.</summary>
    public static class ExceptionForm
    {
        /// <summary>Shows the exception's message; with details, the whole exception (its type, inner exceptions and stack).</summary>
        public static void Show(IWin32Window owner, Exception exception, bool details)
        {
            MessageBox.Show(owner, details ? exception.ToString() : exception.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
