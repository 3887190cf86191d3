/*
 * Shows a data point's value history as a chart inside a monitoring template panel.
 * CreateEditControl builds a single-series chart styled by the data point type and stores it as
 * EditControl. Each SetValue call then appends one point keyed by its timestamp, drops the oldest
 * points beyond MaxValueCount and pins the X axis to the points kept. SetValue only plots once a
 * chart has been created, because until then DataSeries is null and it returns after the base
 * update.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Evrivik.Devices;

namespace Evrivik.Config5.Templates
{
    public class MonitoringTemplateChartPanel : MonitoringTemplateBasePanel
    {
        public Chart Chart
        {
            // Null if the chart has not been created yet or EditControl holds another control.
            get { return EditControl as Chart; }
        }

        public Series DataSeries
        {
            // CreateEditControl adds exactly one series, so index 0 is that series.
            get { return Chart != null ? Chart.Series[0] : null; }
        }

        /// <summary>
        /// The chart fills the whole panel, so the base label is removed instead of being created.
        /// </summary>
        protected override void CreateLabel()
        {
            //Контрол диаграммы содержит в себе надпись
            base.RemoveLabel();
        }

        protected override void CreateEditControl()
        {
            base.CreateEditControl();
            // Only chart template controls get a chart, so for any other template control
            // DataSeries stays null.
            if (!(TemplateControl is MonitoringTemplateChartControl))
                return;
            Chart chart = new Chart();
            chart.Dock = DockStyle.Fill;
            chart.Parent = this;
            ChartArea area = new ChartArea();
            area.AxisX.LabelStyle.Enabled = false;
            area.AxisY.IsStartedFromZero = false;
            chart.ChartAreas.Add(area);
            Series series = new Series();
            // Digital points get a thick red step line and long counters get a UInt64 step line;
            // an unknown data point falls through to a thin blue line.
            if (DataPoint != null && DataPoint.Type == DataPointType.Digital)
            {
                series.ChartType = SeriesChartType.StepLine;
                series.YValueType = ChartValueType.Double;
                series.BorderWidth = 3;
                series.BorderColor = Color.Red;
            }
            else if (DataPoint != null && DataPoint.Type == DataPointType.LongCounter)
            {
                series.ChartType = SeriesChartType.StepLine;
                series.YValueType = ChartValueType.UInt64;
                series.BorderWidth = 2;
                series.BorderColor = Color.FromArgb(0, 188, 22);
            }
            else
            {
                series.ChartType = SeriesChartType.Line;
                series.YValueType = ChartValueType.Double;
                series.BorderWidth = 1;
                series.BorderColor = Color.FromArgb(0, 148, 254);
            }
            // Invalid-quality markers take DataSeries.Color, so it is set to match the line
            // colour.
            series.Color = series.BorderColor;
            chart.Series.Add(series);
            EditControl = chart;
        }

        public override void SetValue(object value, DateTime datetime, uint state)
        {
            base.SetValue(value, datetime, state);
            MonitoringTemplateChartControl control = TemplateControl as MonitoringTemplateChartControl;
            if (DataSeries == null || control == null)
                return;
            // NaN or infinite floating values, and a byte equal to Consts.DigitalNaNValue, are
            // added as empty points, which breaks the line at that time.
            if ((value is double && (double.IsNaN((double)value) || double.IsInfinity((double)value))) ||
                (value is float && (float.IsNaN((float)value) || float.IsInfinity((float)value))) ||
                (value is byte && object.Equals(value, Consts.DigitalNaNValue)))
            {
                //На графике у нас разрыв
                DataPoint dp = new DataPoint();
                dp.SetValueXY(datetime, value);
                dp.IsEmpty = true;
                DataSeries.Points.Add(dp);
            }
            else
            {
                DataPoint dp = new DataPoint();
                if ((value is long || value is ulong) && DataSeries.YValueType == ChartValueType.UInt64)
                {
                    // A long is reinterpreted bit for bit, so -1 becomes 18446744073709551615.
                    if (value is long)
                        value = unchecked((ulong)(long)value);
                    dp.SetValueXY(datetime, (ulong)value);
                }
                else
                {
                    //Компонент диаграммы переваривает только значения типа double. Да ещё и если они в пределах, определяемых этими константами 
                    value = Convert.ToDouble(value);
                    // Values are clamped to half the decimal range (about ±3.96e28), so 1e30 is
                    // plotted as about 3.96e28.
                    dp.SetValueXY(datetime, Math.Min(Math.Max((double)value, ChartMinValue), ChartMaxValue));
                }
                // With the base check, a state that has bit 128 set, such as 0x80, draws a cross
                // marker of size 11.
                if (IsInvalidValue(state))
                {
                    dp.MarkerStyle = MarkerStyle.Cross;
                    dp.MarkerColor = DataSeries.Color;
                    dp.MarkerSize = 11;
                }
                else
                {
                    dp.MarkerStyle = MarkerStyle.None;
                }
                DataSeries.Points.Add(dp);
            }
            DataSeries.Points.SuspendUpdates();
            try
            {
                bool recalc = false;
                // With MaxValueCount 50, adding the 51st point removes the first one.
                while (DataSeries.Points.Count > control.MaxValueCount)
                {
                    DataSeries.Points.RemoveAt(0);
                    recalc = true;
                }
                // Once points are trimmed, the axis spans the first to the last kept X value; if
                // no points remain, the axis is left as it is.
                if (recalc && DataSeries.Points.Count > 0)
                {
                    Chart.ResetAutoValues();
                    Chart.ChartAreas[0].AxisX.Minimum = DataSeries.Points[0].XValue;
                    Chart.ChartAreas[0].AxisX.Maximum = DataSeries.Points[DataSeries.Points.Count - 1].XValue;
                }
            }
            finally
            {
                // Runs even if trimming throws, so updates are always resumed and the chart is
                // repainted.
                DataSeries.Points.ResumeUpdates();
                Chart.Invalidate();
            }
        }

        private static double ChartMaxValue = Convert.ToDouble(decimal.MaxValue) / 2;
        private static double ChartMinValue = Convert.ToDouble(decimal.MinValue) / 2;
    }
}
