/*
 * Describes one device data point and turns its raw values into display text. The display step is
 * kept as a double and as a decimal, and each setter updates both. Each setter rounds the step to
 * 8 places, turns a zero step into 0.001, and derives from the step how many fractional digits its
 * format string shows. The Round overloads snap a value to the nearest multiple of the step, with
 * halves going away from zero. ValueToString first checks for a date or time format, and otherwise
 * chooses by the value's type: 64-bit integers take the decimal path, other integers print whole
 * or as digital texts, and the rest take the double path.
 */
using System;

namespace Evrivik.Devices
{
    public class DeviceDataPoint : IDeviceDataPoint
    {
        /// <summary>
        /// Fallback step used when a zero or unconvertible step is set; the double and decimal
        /// copies start equal and the two setters keep them equal.
        /// </summary>
        protected const double DefaultDispScaleDivision = 0.001;
        protected const decimal DefaultDispScaleDivisionDecimal = 0.001m;
        double dispScaleDivision = DefaultDispScaleDivision;
        decimal dispScaleDivisionDecimal = DefaultDispScaleDivisionDecimal;
        bool isActive;
        uint id;
        string caption;
        string name;
        uint address;
        bool isArchived;
        DataPointType type;
        ValueFormat format;
        string unit;
        string falseText;
        string trueText;
        /// <summary>
        /// These defaults must agree with the 0.001 step: it has three fractional digits, hence 3
        /// and "0.000". The constructor never runs the setters, so the format fields start from
        /// these constants.
        /// </summary>
        private const int DefaultDigitsCount = 3;
        private const int DefaultDigitsCountDecimal = 3;
        private const string DefaultValueFormat = "0.000";
        private const string DefaultValueFormatDecimal = "0.000";
        int digitsCount = DefaultDigitsCount;
        int digitsCountDecimal = DefaultDigitsCountDecimal;
        string valueFormat = DefaultValueFormat;
        string valueFormatDecimal = DefaultValueFormatDecimal;


        public DeviceDataPoint(bool isActive, uint id, string caption, string name, uint address, bool isArchived, DataPointType type, ValueFormat format, string unit, string falseText, string trueText)
        {
            this.isActive = isActive;
            this.id = id;
            this.caption = caption;
            this.name = name;
            this.address = address;
            this.isArchived = isArchived;
            this.type = type;
            this.format = format;
            this.unit = unit;
            this.falseText = falseText;
            this.trueText = trueText;
        }

        #region IDeviceInputPoint Member

        public bool IsActive
        {
            get { return isActive; }
        }

        public uint Id
        {
            get { return id; }
        }

        public string Caption
        {
            get { return caption; }
        }

        public string Name
        {
            get { return name; }
        }

        public uint Address
        {
            get { return address; }
        }

        public bool IsArchived
        {
            get { return isArchived; }
        }

        public DataPointType Type
        {
            get { return type; }
        }

        public ValueFormat Format
        {
            get { return format; }
        }

        public string Unit
        {
            get { return unit; }
        }

        public string FalseText
        {
            get { return falseText; }
        }

        public string TrueText
        {
            get { return trueText; }
        }

        public double DispScaleDivision
        {
            get { return dispScaleDivision; }
            set
            {
                // to ensure proper access to DispScaleDivision
                // is guaranteed for subclass, we need to call
                // a protected setter function, which has to 
                // set both, the double and the computed decimal
                SetDispScaleDivision(value);
                // Converts the stored double after SetDispScaleDivision has rounded or reset it,
                // not the raw input, so both copies hold the same step; if conversion still fails,
                // the decimal copy falls back to its default.
                try
                {
                    SetDispScaleDivisionDecimal(Convert.ToDecimal(dispScaleDivision));
                }
                catch(Exception)
                {
                    SetDispScaleDivisionDecimal(DefaultDispScaleDivisionDecimal);
                }
            }
        }
    
        private void SetDispScaleDivision(double value)
        {
            // a value of 0 is also bad, there is no need to debate over decimals here!
            if (Math.Sign(value) == 0)
            {
                dispScaleDivision = DefaultDispScaleDivision;
            }
            else
            {
                // Rounding to 8 places keeps the fraction within the nine optional digits of the
                // format used below.
                dispScaleDivision = Math.Round(value, 8);
            }
            try
            {
                // Counts the step's fractional digits. The fraction left after % 1 is printed with
                // invariant culture, so it reads "0." plus the digits, and length minus 2 is their
                // count. Example: 0.25 gives "0.25", 4 - 2 = 2, so the format is "0.00". A whole
                // step such as 5 gives "0", so the count is -1, which is clamped to 0.
                digitsCount = Math.Max(0, (Convert.ToDecimal(dispScaleDivision) % decimal.One).ToString("0.#########", System.Globalization.CultureInfo.InvariantCulture).Length - 2);
            }
            catch (Exception)
            {
                // An infinite step or one beyond the decimal range makes Convert.ToDecimal throw
                // OverflowException, and both the step and the digit count return to their
                // defaults.
                dispScaleDivision = DefaultDispScaleDivision;
                digitsCount = DefaultDigitsCount;
            }
            valueFormat = "0." + new string('0', digitsCount);
        }

        /// <summary>
        /// A protected decimal analogon for DispScaleDivision.
        /// </summary>
        protected decimal DispScaleDivisionDecimal
        {
            get { return dispScaleDivisionDecimal; }
            set
            {
                // Mirror of the double setter: stores the rounded decimal first, then rebuilds the
                // double copy and its format from it.
                SetDispScaleDivisionDecimal(value);
                try
                {
                    SetDispScaleDivision(Convert.ToDouble(dispScaleDivisionDecimal));
                }
                catch (Exception)
                {
                    SetDispScaleDivision(DefaultDispScaleDivision);
                }
            }
        }
        private void SetDispScaleDivisionDecimal(decimal value)
        {
            if (Math.Sign(value) == 0)
            {
                dispScaleDivisionDecimal = DefaultDispScaleDivisionDecimal;
            }
            else
            {
                dispScaleDivisionDecimal = Math.Round(value, 8);
            }
            try
            {
                // Same digit count as the double version, but computed directly on the stored
                // decimal, because Convert.ToDecimal on a decimal returns it as is.
                digitsCountDecimal = Math.Max(0, (Convert.ToDecimal(dispScaleDivisionDecimal) % decimal.One).ToString("0.#########", System.Globalization.CultureInfo.InvariantCulture).Length - 2);
            }
            catch (Exception)
            {
                dispScaleDivisionDecimal = DefaultDispScaleDivisionDecimal;
                digitsCountDecimal = DefaultDigitsCountDecimal;
            }
            valueFormatDecimal = "0." + new string('0', digitsCountDecimal);
        }
        /// <summary>
        /// Floors the magnitude plus half a step. Example with step 0.25: 1.13 gives floor((1.13 +
        /// 0.125) / 0.25) = floor(5.02) = 5, so 1.25. For -1.13 the result is -1.25. Zero returns 0
        /// because its sign is 0.
        /// </summary>
        public double Round(double value)
        {
            // Math.Sign throws ArithmeticException on NaN, so NaN and infinities are screened out
            // and returned unchanged.
            if (double.IsInfinity(value) || double.IsNaN(value))
            {
                return value;
            }
            // A tiny step such as 1e-9 is stored as 0 after the 8-place rounding; assigning
            // through the setter restores 0.001 in both copies before the division.
            if (Math.Sign(DispScaleDivision) == 0)
            {
                DispScaleDivision = DefaultDispScaleDivision;
            }
            return Math.Sign(value) * (Math.Floor((Math.Sign(value) * value + DispScaleDivision / 2) / DispScaleDivision) * DispScaleDivision);
        }
        /// <summary>
        /// Implementation for a decimal.
        /// </summary>
        /// <param name="value">number to round</param>
        /// <returns>rounded number</returns>
        public decimal Round(decimal value)
        {
            // Decimal has no NaN or infinity, so only the zero-step guard is needed. Here a zero
            // step would make the division throw DivideByZeroException.
            if (Math.Sign(DispScaleDivisionDecimal) == 0)
            {
                DispScaleDivisionDecimal = DefaultDispScaleDivisionDecimal;
            }
            // Floor is applied to the magnitude as in the double version. For example, with step 1,
            // -1.2 gives -floor(1.7) = -1.
            return Math.Sign(value) * (Math.Floor((Math.Sign(value) * value + DispScaleDivisionDecimal / 2.0m) / DispScaleDivisionDecimal) * DispScaleDivisionDecimal);
        }


        public string ValueToString(object value, DateTime? valueTimeStamp, ValueFormat? format)
        {
            // A null format falls back to the point's own Format, so the switch always runs;
            // formats it doesn't list fall through to the type-based rendering.
            if (!format.HasValue)
            {
                format = Format;
            }
            if (format.HasValue)
            {
                switch (format.Value)
                {
                    case ValueFormat.AsDate:
                    case ValueFormat.AsTime:
                    case ValueFormat.AsDateTime:
                        // The value is read as a time number for EvrivikTimeToDateTime; NaN or
                        // infinity prints as the plain number instead.
                        double d = Convert.ToDouble(value);
                        if (!double.IsNaN(d) && !double.IsInfinity(d))
                        {
                            DateTime t = Evrivik.Utils.EvrivikTimeToDateTime(Convert.ToDouble(value));
                            // Long date, long time and default DateTime strings follow the current
                            // culture.
                            if (format == ValueFormat.AsDate)
                            {
                                return t.ToLongDateString();
                            }
                            if (format == ValueFormat.AsTime)
                            {
                                return t.ToLongTimeString();
                            }
                            return t.ToString();
                        }
                        return d.ToString();
                    case ValueFormat.TimeOfValue:
                        // These three formats show the value's timestamp rather than the value,
                        // and give an empty string when no timestamp is passed.
                        if (valueTimeStamp.HasValue)
                        {
                            DateTime t = valueTimeStamp.Value;
                            return t.ToLongTimeString();
                        }
                        return string.Empty;
                    case ValueFormat.DateOfValue:
                        if (valueTimeStamp.HasValue)
                        {
                            DateTime t = valueTimeStamp.Value;
                            return t.ToLongDateString();
                        }
                        return string.Empty;
                    case ValueFormat.DateTimeOfValue:
                        if (valueTimeStamp.HasValue)
                        {
                            DateTime t = valueTimeStamp.Value;
                            return t.ToString();
                        }
                        return string.Empty;
                }
            }
            // Decimal holds every long and ulong exactly, while double loses digits above 2^53.
            // Such values are rounded to the step and printed with the decimal format, so with
            // step 0.001, 42 prints with three decimals.
            if (value is long || value is ulong)
            {
                decimal m =  Round(Convert.ToDecimal(value));
                return m.ToString(valueFormatDecimal);
            }
            if (Evrivik.Utils.IsIntegerType(value))
            {
                // Other integer types skip step rounding; only Digital points map them to texts.
                if (Type == DataPointType.Digital)
                {
                    // special treatment of digital value types;
                    // take the actual configuration of the datapoint
                    // into account here for showing a "string representation"
                    try
                    {
                        // Convert.ToByte throws OverflowException outside 0..255, for example for
                        // -1 or 300, and the empty catch then sends the value to the Int64 text. A
                        // null trueText or falseText lets 1 or 0 fall through to the NaN check and
                        // the plain number.
                        byte b = Convert.ToByte(value);
                        if (b == 1 && trueText != null)
                        {
                            return trueText;
                        }
                        if (b == 0 && falseText != null)
                        {
                            return falseText;
                        }
                        if (b == Consts.DigitalNaNValue)
                        {
                            return "NaN";
                        }
                        return b.ToString();
                    }
                    catch { }
                    //intentionally passthrough here to the "default" int-case
                };
                return Convert.ToInt64(value).ToString();
            }

            // Remaining values such as float or double are rounded as a double and printed with
            // the step's digit count; with step 0.25, 1.13 prints as 1.25 with two decimals.
            return Round(Convert.ToDouble(value)).ToString(valueFormat);
        }

        #endregion
    }
}
