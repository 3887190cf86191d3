/*
 * Gives the value limits of an analog-to-digital converter for each type and bit width, and picks
 * or widens a type and width that cover a min/max pair. GetADConverterMin and GetADConverterMax
 * hold the limits, and GetADConverter tries widths from 8 to 32 bits and returns the first that
 * holds both bounds. UpdateADConverter calls it and merges the result into a type and range passed
 * by reference, so the setting only grows.
 */
using System;

namespace Evrivik.Devices
{
    public static class Utils
    {
        /// <summary>
        /// Unipolar converters start at 0, bipolar ones at -2^(n-1), for example -2048 for 12 bits;
        /// any range not listed, Bits32 included, gets the 32-bit signed minimum.
        /// </summary>
        public static long GetADConverterMin(ADConverterType type, ADConverterRange range)
        {
            if (type == ADConverterType.Unipolar)
            {
                return 0;
            }
            else
            {
                switch (range)
                {
                    case ADConverterRange.Bits8:
                        return -128;

                    case ADConverterRange.Bits12:
                        return -2048;

                    case ADConverterRange.Bits16:
                        return -32768;

                    case ADConverterRange.Bits24:
                        return -8388608;

                    default:
                        return -2147483648;
                }
            }
        }

        /// <summary>
        /// The unipolar maximum is 2^n - 1 (4095 for 12 bits) and the bipolar one 2^(n-1) - 1
        /// (2047); unlisted ranges, Bits32 included, get the 32-bit limits.
        /// </summary>
        public static long GetADConverterMax(ADConverterType type, ADConverterRange range)
        {
            if (type == ADConverterType.Unipolar)
            {
                switch (range)
                {
                    case ADConverterRange.Bits8:
                        return 255;

                    case ADConverterRange.Bits12:
                        return 4095;

                    case ADConverterRange.Bits16:
                        return 65535;

                    case ADConverterRange.Bits24:
                        return 16777215;

                    default:
                        return 4294967295;
                }
            }
            else
            {
                switch (range)
                {
                    case ADConverterRange.Bits8:
                        return 127;

                    case ADConverterRange.Bits12:
                        return 2047;

                    case ADConverterRange.Bits16:
                        return 32767;

                    case ADConverterRange.Bits24:
                        return 8388607;

                    default:
                        return 2147483647;
                }
            }
        }

        public static void GetADConverterRangeValues(ADConverterType type, ADConverterRange range, out long min, out long max)
        {
            min = GetADConverterMin(type, range);
            max = GetADConverterMax(type, range);
        }

        public static void GetADConverter(long min, long max, out ADConverterType type, out ADConverterRange range)
        {
            // Equal bounds are rejected too, so a valid pair always spans at least two values.
            if (min >= max)
            {
                throw new ArgumentException("min >= max");
            }

            // Unipolar converter
            if (min >= 0)
            {
                // A non-negative min always gives a unipolar type, where only max decides the
                // width: min 0 and max 300 exceed 255 but fit 4095, so Bits12 is chosen.
                type = ADConverterType.Unipolar;

                if (max <= GetADConverterMax(type, ADConverterRange.Bits8))
                {
                    range = ADConverterRange.Bits8;
                    return;
                }
                else if (max <= GetADConverterMax(type, ADConverterRange.Bits12))
                {
                    range = ADConverterRange.Bits12;
                    return;
                }
                else if (max <= GetADConverterMax(type, ADConverterRange.Bits16))
                {
                    range = ADConverterRange.Bits16;
                    return;
                }
                else if (max <= GetADConverterMax(type, ADConverterRange.Bits24))
                {
                    range = ADConverterRange.Bits24;
                    return;
                }
                else if (max <= GetADConverterMax(type, ADConverterRange.Bits32))
                {
                    range = ADConverterRange.Bits32;
                    return;
                }
                else
                {
                    // No unipolar width holds a max above 4294967295.
                    throw new ArgumentException("Max is out of supported range.");
                }
            }
            // Bipolar converter
            else
            {
                // A negative min needs both bounds to fit one width: min -1 and max 200 fail Bits8
                // because 200 > 127, and Bits12 is chosen.
                type = ADConverterType.Bipolar;

                if (min >= GetADConverterMin(type, ADConverterRange.Bits8) && max <= GetADConverterMax(type, ADConverterRange.Bits8))
                {
                    range = ADConverterRange.Bits8;
                    return;
                }
                else if (min >= GetADConverterMin(type, ADConverterRange.Bits12) && max <= GetADConverterMax(type, ADConverterRange.Bits12))
                {
                    range = ADConverterRange.Bits12;
                    return;
                }
                else if (min >= GetADConverterMin(type, ADConverterRange.Bits16) && max <= GetADConverterMax(type, ADConverterRange.Bits16))
                {
                    range = ADConverterRange.Bits16;
                    return;
                }
                else if (min >= GetADConverterMin(type, ADConverterRange.Bits24) && max <= GetADConverterMax(type, ADConverterRange.Bits24))
                {
                    range = ADConverterRange.Bits24;
                    return;
                }
                else if (min >= GetADConverterMin(type, ADConverterRange.Bits32) && max <= GetADConverterMax(type, ADConverterRange.Bits32))
                {
                    range = ADConverterRange.Bits32;
                    return;
                }
                else
                {
                    throw new ArgumentException("Min or max is out of supported range.");
                }
            }

        }

        public static void UpdateADConverter(long min, long max, ref ADConverterType type, ref ADConverterRange range)
        {
            ADConverterType newtype;
            ADConverterRange newrange;

            // Invalid bounds throw here before type or range is touched; the second call in each
            // branch below also runs before any assignment, so a throw leaves both arguments
            // unchanged.
            GetADConverter(min, max, out newtype, out newrange);

            // Unipolar -> Bipolar and unipolar format is set
            if (newtype == ADConverterType.Bipolar && type == ADConverterType.Unipolar)
            {
                // Measure the unipolar max against the bipolar ranges (none holds a 32-bit one)
                if (range != ADConverterRange.Bits32)
                    GetADConverter(min, Math.Max(max, GetADConverterMax(type, range)), out newtype, out newrange);
                // Example: current unipolar Bits8 with new bounds -10..100; the first call gives
                // bipolar Bits8, but 255 must still fit, so the call with -10..255 gives bipolar
                // Bits12, which replaces Bits8.
                type = newtype;

                // Is new range bigger than
                if (newrange > range)
                {
                    range = newrange;
                }
            }
            // Bipolar -> unipolar but bipolar format is set, test only ranges
            else if (newtype == ADConverterType.Unipolar && type == ADConverterType.Bipolar)
            {
                // Measure the new max against the bipolar ranges
                GetADConverter(GetADConverterMin(type, range), max, out newtype, out newrange);

                // Is new range bigger than
                if (newrange > range)
                {
                    // Example: current bipolar Bits8 (-128..127) with new bounds 0..200 first
                    // gives unipolar Bits8; checking -128..200 then gives bipolar Bits12, and the
                    // type stays bipolar.
                    range = newrange;
                }
            }
            // Other combinations, just return bigger range
            else
            {
                // With the same type, a narrower result is ignored: current unipolar Bits16 with
                // new bounds 0..100 keeps Bits16.
                if (newrange > range)
                {
                    range = newrange;
                }
            }

        }
    }
}
