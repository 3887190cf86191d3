/*
 * Adds one style bit to the CreateParams that ProgressBar builds, so the native control is created
 * with that extra style.
 */
using System.Windows.Forms;

namespace Evrivik.Controls {
    /// <summary>
    /// A custom vertical progress bar
    /// </summary>
    public class VerticalProgressBar : ProgressBar {
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.Style |= 0x04;

                return cp;
            }
        }
    }

}
