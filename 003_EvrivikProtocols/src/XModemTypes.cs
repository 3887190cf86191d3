/*
 * Declares two enums, one for protocol variants and one for transfer outcomes.
 */
using System.Threading;

namespace Evrivik.Protocols
{
    public enum XModemType
    {
        XModem,
        XModem_CRC,
        XModem_1K,
    };

    public enum XModemTransferResult
    {
        /// <summary>
        /// None equals zero, so it is the default, unset value.
        /// </summary>
        None,
        OK,
        Timeout,
        Canceled,
    };
}
