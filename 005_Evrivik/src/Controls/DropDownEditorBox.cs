using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrivik.Controls
{
    /// <summary>
    /// Base of the editor boxes: a text box, whose text is the box's Text, and a button that opens the box's
    /// drop-down editor.
    /// </summary>
    public class DropDownEditorBox : UserControl
    {
        private readonly TextBox textBox = new TextBox();
        private readonly Button button = new Button();

        public DropDownEditorBox()
        {
            textBox.BorderStyle = BorderStyle.None;
            textBox.Dock = DockStyle.Fill;
            textBox.TextChanged += delegate(object sender, EventArgs e) { OnTextChanged(e); };
            button.Text = "...";
            button.Dock = DockStyle.Right;
            button.Width = textBox.PreferredHeight + 8;
            button.Click += delegate { ShowDropDown(); };
            Controls.Add(textBox);
            Controls.Add(button);
            ClientSize = new Size(120, textBox.PreferredHeight + 4);
        }

        public TextBox TextBox
        {
            get { return textBox; }
        }

        public override string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        /// <summary>Opens the drop-down editor below the box.</summary>
        protected virtual void ShowDropDown()
        {
        }
    }
}
