/*
 * Swaps the check box image between two icons whenever the checked state changes or either icon is
 * set, and places the image left of the text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrivik
{
    /// <summary>A check box that shows one icon while checked (OnIcon) and another while unchecked (OffIcon).</summary>
    public class EvrivikCheckBox : CheckBox
    {
        private Image onIcon;
        private Image offIcon;

        public EvrivikCheckBox()
        {
            ImageAlign = ContentAlignment.MiddleLeft;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public Image OnIcon
        {
            get { return onIcon; }
            set { onIcon = value; UpdateIcon(); }
        }

        public Image OffIcon
        {
            get { return offIcon; }
            set { offIcon = value; UpdateIcon(); }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // The image is switched before base raises CheckedChanged, so handlers already see the
            // new icon.
            UpdateIcon();
            base.OnCheckedChanged(e);
        }

        private void UpdateIcon()
        {
            // A null icon leaves the box with no image in that state.
            Image = Checked ? onIcon : offIcon;
        }
    }
}
