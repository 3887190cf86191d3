/*
 * Builds small modal dialogs around one content control with CreateDialog, and hands back what the
 * user entered only when the dialog closes with OK; on Cancel the caller's text or settings stay
 * as they were.
 */
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>The small dialogs that ask the user for one text or for a login.</summary>
    public static class InputForm
    {
        /// <summary>Asks for a text (several lines where multiline); false when the user cancels.</summary>
        public static bool AskText(IWin32Window owner, string title, string label, ref string text, bool multiline)
        {
            TextBox textbox = new TextBox { Text = text, Multiline = multiline, ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None, Dock = DockStyle.Fill };
            Panel panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8, 0, 8, 0) };
            panel.Controls.Add(textbox);
            using (Form form = CreateDialog(title, panel, multiline ? 200 : 28))
            {
                // The label is added after the content and docks on top; the Fill content, added
                // first, is docked last and takes the space between the label and the buttons.
                form.Controls.Add(new Label { Text = label, Dock = DockStyle.Top, Padding = new Padding(8, 8, 8, 0), Height = 28 });
                if (multiline)
                    form.AcceptButton = null;
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return false;
                text = textbox.Text;
                return true;
            }
        }

        /// <summary>Asks for the user name and password of a login into settings; false when the user cancels.</summary>
        public static bool AskLogin(IWin32Window owner, string title, SSPCommSettings settings)
        {
            LoginControl login = new LoginControl { Dock = DockStyle.Fill };
            login.SetData(settings);
            // The dialog is sized from the control's own height of 108, which gives a client area
            // 180 pixels high.
            using (Form form = CreateDialog(title, login, login.Height))
            {
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return false;
                login.GetData(settings);
                return true;
            }
        }

        /// <summary>A fixed dialog with the content above its OK and Cancel buttons.</summary>
        internal static Form CreateDialog(string title, Control content, int contentHeight)
        {
            Form form = new Form();
            Button buttonOK = new Button { Text = Strings.OK, DialogResult = DialogResult.OK };
            Button buttonCancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel };
            // Right-to-left flow puts Cancel, added first, at the right edge and OK to its left.
            FlowLayoutPanel panelButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
            panelButtons.Controls.Add(buttonCancel);
            panelButtons.Controls.Add(buttonOK);
            form.Controls.Add(content);
            form.Controls.Add(panelButtons);
            form.Text = title;
            // The 72 extra pixels leave room for the 36-pixel button row and a label row: a
            // one-line text dialog is 28 + 72 = 100 pixels high.
            form.ClientSize = new Size(392, contentHeight + 72);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.AcceptButton = buttonOK;
            form.CancelButton = buttonCancel;
            // The form is returned undisposed; the callers own it and wrap it in using.
            return form;
        }
    }
}
