using System;
using Evrivik.Devices;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Defines the event arguments raised by <see cref="MonitoringTemplateCheckBoxPanel"/>
    /// to request a command to be to the associated <see cref="DataPoint"/> with the specified
    /// IOA and technology <see cref="DataPointType"/>.
    /// </summary>
    public class MonitoringTemplateCheckBoxPanelCheckedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of <see cref="MonitoringTemplateCheckBoxPanelCheckedEventArgs"/>.
        /// </summary>
        /// <param name="ioa"><see cref="DataPoint"/>.IOA.</param>
        /// <param name="dataPointType"><see cref="DataPointType"/>.</param>
        /// <param name="isChecked">True when the checkbox is checked, false when unchecked.</param>
        /// <param name="value">Value of the data point (related to the DataPointType and MTControlType).</param>
        public MonitoringTemplateCheckBoxPanelCheckedEventArgs(uint ioa, DataPointType? dataPointType, bool isChecked, string value)
        {
            // All values are fixed at construction; the properties have private setters.
            this.IOA = ioa;
            this.DataPointType = dataPointType;
            this.IsChecked = isChecked;
            this.Value = value;
        }

        /// <summary>
        /// <see cref="DataPoint"/>.IOA.
        /// </summary>
        public uint IOA { get; private set; }

        /// <summary>
        /// <see cref="DataPointType"/>.
        /// </summary>
        public DataPointType? DataPointType { get; private set; }

        /// <summary>
        /// True when the checkbox is checked, false when unchecked.
        /// </summary>
        public bool IsChecked { get; private set; }

        /// <summary>
        /// Value of the data point (related to the DataPointType and MTControlType).
        /// </summary>
        public string Value { get; private set; }
    }
}
