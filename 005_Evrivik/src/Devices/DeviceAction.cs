/*
 * Immutable pairing of an action mode and an action type, both set only by the constructor.
 */
using System;

namespace Evrivik.Devices
{
    public class DeviceAction
    {
        public DeviceAction(DeviceActionMode mode, DeviceActionType type)
        {
            Mode = mode;
            Type = type;
        }

        public DeviceActionMode Mode { get; private set; }

        public DeviceActionType Type { get; private set; } 
    }
}
