/*
 * Replaces the panel's edit control with a check box that fills the template item's bounds and
 * hides the panel label. The check box caption shows the item's definition type, section address
 * and item ID, and toggling it calls the inherited default-value-changed handler.
 */
using System.Drawing;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Defines a configuration template edit panel that contains a check box.
    /// </summary>
    public class ConfigurationTemplateCheckBoxPanel : ConfigurationTemplateEditPanel
    {
        /// <summary>
        /// Gets the associated <see cref="EvrivikCheckBox"/>.
        /// </summary>
        public EvrivikCheckBox CheckBox
        {
            get
            {
                // Returns null when no edit control exists or it is not a check box, for example
                // after CreateEditControl returned early.
                return this.EditControl as EvrivikCheckBox;
            }
        }

        /// <summary>
        /// Creates the edit control.
        /// </summary>
        protected override void CreateEditControl()
        {
            base.CreateEditControl();

            ConfigurationTemplateItemControl templateControl = this.TemplateControl as ConfigurationTemplateItemControl;

            // Without a template item control there is no size or caption to apply, so the edit
            // control stays as the base call left it.
            if (templateControl == null)
            {
                return;
            }

            EvrivikCheckBox checkBox = new EvrivikCheckBox();
            checkBox.CheckedChanged += new System.EventHandler(this.EditControl_DefaultValueChangedEventHandler);
            checkBox.Parent = this;
            checkBox.Text = string.Format("D: {0}, S: {1}, ID: {2}", templateControl.DefinitionType,
                templateControl.SectionAddress, templateControl.ItemId);
            
            // The check box starts at the panel origin and covers it entirely, so a visible label
            // would sit underneath it.
            if (this.Label != null)
            {
                this.Label.Visible = false;
            }

            checkBox.Location = Point.Empty;
            checkBox.Width = templateControl.Width;
            checkBox.Height = templateControl.Height;
            checkBox.Checked = false;

            this.EditControl = checkBox;
        }
    }
}
