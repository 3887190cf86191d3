/*
 * Lays out a login editor at fixed positions, copies an SSPCommSettings into its controls with
 * SetData and back with GetData; checking the no-authorization box disables the user name,
 * password and remember boxes.
 */
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>Edits the login of an SSPCommSettings: user name, password, or no login at all.</summary>
    public class LoginControl : UserControl
    {
        private readonly CheckBox checkboxDoNotUseAuthorization = new CheckBox { Text = Strings.Login_DoNotUseAuthorization, Location = new Point(4, 4), AutoSize = true };
        private readonly TextBox textboxUserName = new TextBox { Location = new Point(120, 30), Width = 180 };
        private readonly TextBox textboxPassword = new TextBox { Location = new Point(120, 56), Width = 180, UseSystemPasswordChar = true };
        private readonly CheckBox checkboxRememberPassword = new CheckBox { Text = Strings.Login_RememberPassword, Location = new Point(120, 82), AutoSize = true };

        public LoginControl()
        {
            Controls.Add(this.checkboxDoNotUseAuthorization);
            Controls.Add(new Label { Text = Strings.Login_UserName, Location = new Point(4, 33), AutoSize = true });
            Controls.Add(this.textboxUserName);
            Controls.Add(new Label { Text = Strings.Login_Password, Location = new Point(4, 59), AutoSize = true });
            Controls.Add(this.textboxPassword);
            Controls.Add(this.checkboxRememberPassword);
            // This event keeps the enabled state in step with the check box while the user clicks
            // it.
            this.checkboxDoNotUseAuthorization.CheckedChanged += delegate { UpdateControls(); };
            // InputForm.AskLogin sizes its dialog from this height, so it must cover the lowest
            // control at y 82.
            this.Height = 108;
        }

        private void UpdateControls()
        {
            bool login = !this.checkboxDoNotUseAuthorization.Checked;
            this.textboxUserName.Enabled = this.textboxPassword.Enabled = this.checkboxRememberPassword.Enabled = login;
        }

        public void SetData(SSPCommSettings settings)
        {
            // A null settings object leaves the controls as they are; GetData ignores null in the
            // same way.
            if (settings == null)
                return;
            this.checkboxDoNotUseAuthorization.Checked = settings.DoNotUseAuthorization;
            // Null names and passwords show as empty boxes.
            this.textboxUserName.Text = settings.UserName ?? string.Empty;
            this.textboxPassword.Text = settings.Password ?? string.Empty;
            this.checkboxRememberPassword.Checked = settings.RememberPassword;
            // This call is needed because CheckedChanged fires only on a change: when
            // DoNotUseAuthorization is false, the box stays unchecked and no event runs.
            UpdateControls();
        }

        public void GetData(SSPCommSettings settings)
        {
            if (settings == null)
                return;
            // All four values are written whatever the check box says, so a disabled user name and
            // password are still stored.
            settings.DoNotUseAuthorization = this.checkboxDoNotUseAuthorization.Checked;
            settings.UserName = this.textboxUserName.Text;
            settings.Password = this.textboxPassword.Text;
            settings.RememberPassword = this.checkboxRememberPassword.Checked;
        }
    }
}
