/*
 * Lists the known device type revisions as enum constants.
 */
namespace Evrivik.Devices
{
    public enum DeviceTypeRevision
    {
        /// <summary>
        /// Implicit values run from 0 to 4 in declaration order.
        /// </summary>
        EldarixB1,
        EldarixB2,
        EldarixB3,
        EldarixB4,
        EldarixD,
    }
}
