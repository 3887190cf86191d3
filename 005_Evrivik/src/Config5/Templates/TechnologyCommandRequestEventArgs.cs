using Evrivik.Devices;
using System;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Defines the event arguments raised by <see cref="MonitoringTemplateDesignPanel"/>
    /// to request a command to be to the associated <see cref="DataPoint"/> with the specified
    /// IOA and technology <see cref="DataPointType"/>.
    /// </summary>
    public class TechnologyCommandRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of <see cref="TechnologyCommandRequestEventArgs"/>.
        /// </summary>
        /// <param name="ioa"><see cref="DataPoint"/>.IOA.</param>
        /// <param name="dataPointType"><see cref="DataPointType"/>.</param>
        /// <param name="value">Value of the data point (related to the DataPointType and MTControlType).</param>
        public TechnologyCommandRequestEventArgs(uint ioa, DataPointType? dataPointType, object value)
        {
            IOA = ioa;
            DataPointType = dataPointType;
            Value = value;
            // Starts false; a handler sets Cancelled to true so that no command is sent.
            Cancelled = false;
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
        /// Value of the data point (related to the DataPointType and MTControlType).
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Returns whether or not to request a command to be sent.
        /// </summary>
        public bool Cancelled { get; set; }
    }
}
