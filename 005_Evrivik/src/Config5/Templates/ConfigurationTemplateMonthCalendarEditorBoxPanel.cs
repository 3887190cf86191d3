/*
 * Builds, for a parameter control with a parameter, a date box laid out by LayoutEditControl,
 * forwards its text changes to the shared value-changed handler and shows the parameter's
 * description as a tooltip; Value reads and writes the box text.
 */
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Controls;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Edit panel of a device-time parameter: a date box with a drop-down calendar; the value is the box text.
    /// </summary>
    public class ConfigurationTemplateMonthCalendarEditorBoxPanel : ConfigurationTemplateEditPanel
    {
        public MonthCalendarEditorBox MonthCalendarEditorBox
        {
            get { return EditControl as MonthCalendarEditorBox; }
        }

        protected override void CreateEditControl()
        {
            base.CreateEditControl();
            ConfigurationTemplateParameterControl parameterControl = TemplateControl as ConfigurationTemplateParameterControl;
            // Without a parameter control or parameter no box is made, so MonthCalendarEditorBox
            // is null and Value reads as empty.
            if (parameterControl == null || Parameter == null) return;
            MonthCalendarEditorBox box = new MonthCalendarEditorBox();
            box.BorderStyle = BorderStyle.FixedSingle;
            box.BackColor = SystemColors.Window;
            LayoutEditControl(box, parameterControl);
            box.TextChanged += EditControl_DefaultValueChangedEventHandler;
            EditControl = box;
            ToolTip.SetToolTip(EditControl, Parameter.Description);
        }

        public override object Value
        {
            get { return MonthCalendarEditorBox != null ? MonthCalendarEditorBox.Text : string.Empty; }
            set
            {
                // A non-string value becomes null here, which the inner text box shows as empty.
                if (MonthCalendarEditorBox != null) MonthCalendarEditorBox.Text = value as string;
            }
        }
    }
}
