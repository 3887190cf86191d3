namespace Evrivik
{
    public static class Consts
    {
        /// <summary>
        /// The byte a digital data point holds when its value is not known (its "NaN"). A device
        /// fact that the code does not state; chosen once here and used by the library, the protocols
        /// and the device stand-in.
        /// </summary>
        public const byte DigitalNaNValue = 0xFF;
    }
}
