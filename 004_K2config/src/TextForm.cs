using System.Drawing;
using System.Windows.Forms;

namespace K2config
{
    /// <summary>A window in the main window that shows a text as it is, such as the device's system log.</summary>
    public class TextForm : Form
    {
        private readonly TextBox textbox = new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f) };

        public TextForm(string title, string text)
        {
            this.Controls.Add(this.textbox);
            this.Text = title;
            this.textbox.Text = text;
            this.Size = new Size(640, 400);
        }
    }
}
