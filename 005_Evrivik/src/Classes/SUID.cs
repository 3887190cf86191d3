using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Evrivik.Classes
{
	/// <summary>
	/// The series unit identifier.
	/// </summary>
	public class SUID
	{
        /// <summary>
        /// Defines the prefix "EVRIVIK" string.
        /// </summary>
        public const string Prefix_EVRIVIK = "EVRIVIK";

        /// <summary>
        /// Defines the prefix "KHW" string.
        /// </summary>
        public const string Prefix_KHW = "KHW";

        /// <summary>
        /// Defines the prefix "KSW" string.
        /// </summary>
        public const string Prefix_KSW = "KSW";

        /// <summary>
        /// Defines the prefix "GP" string.
        /// </summary>
        public const string Prefix_GP = "GP";

        /// <summary>
        /// Defines the minimum length value. (Version 1)
        /// </summary>
        public const int MinLength = 14;

        /// <summary>
        /// Defines the minimum length value with type. (Version 1)
        /// </summary>
        public const int MinLengthType = 15;

        /// <summary>
        /// Defines the minimum length value. (Version 2)
        /// </summary>
        public const int MinLength2 = 22;

        /// <summary>
        /// Defines the minimum length value with type. (Version 2)
        /// </summary>
        public const int MinLength2Type = 23;

        /// <summary>
        /// Defines the minimum length value. (Version 3)
        /// </summary>
        public const int MinLength3 = 14; // 4 + 2 + 8

        /// <summary>
        /// Defines the minimum length value with type. (Version 3)
        /// </summary>
        public const int MinLength3Type = 15; // 1(type) + 4 + 2 + 8

        /// <summary>
        /// Defines any mask character as [*]
        /// </summary>
        public const char AnyMaskCharacter = '*';

        /// <summary>
        /// Defines the separator character.
        /// </summary>
        public const char Separator = '.';

        /// <summary>
        /// Defines the minimum value of product.
        /// </summary>
        public const int ProductMinValue = 0;

        /// <summary>
        /// Defines the maximum value of product.
        /// </summary>
        public const int ProductMaxValue = 9999;

        /// <summary>
        /// Defines the minimum value of subtype.
        /// </summary>
        public const int SubTypeMinValue = 0;

        /// <summary>
        /// Defines the maximum value of subtype.
        /// </summary>
        public const int SubTypeMaxValue = 99;

        /// <summary>
        /// Defines the minimum value of major.
        /// </summary>
        public const int MajorMinValue = 0;

        /// <summary>
        /// Defines the maximum value of major.
        /// </summary>
        public const int MajorMaxValue = 99;

        /// <summary>
        /// Defines the minimum value of series.
        /// </summary>
        public const int SeriesMinValue = 0;

        /// <summary>
        /// Defines the maximum value of series.
        /// </summary>
        public const int SeriesMaxValue = 99;

        /// <summary>
        /// Defines the minimum value of minor.
        /// </summary>
        public const int MinorMinValue = 0;

        /// <summary>
        /// Defines the maximum value of minor.
        /// </summary>
        public const int MinorMaxValue = 99;

        /// <summary>
        /// Defines the minimum value of upgrade.
        /// </summary>
        public const int UpgradeMinValue = 0;

        /// <summary>
        /// Defines the maximum value of upgrade.
        /// </summary>
        public const int UpgradeMaxValue = 99;

        /// <summary>
        /// Defines the minimum value of release.
        /// </summary>
        public const int ReleaseMinValue = 0;

        /// <summary>
        /// Defines the maximum value of release.
        /// </summary>
        public const int ReleaseMaxValue = 9999;

        /// <summary>
        /// Defines the minimum value of order.
        /// </summary>
        public const int OrderMinValue = 0;

        /// <summary>
        /// Defines the maximum value of order.
        /// </summary>
        public const int OrderMaxValue = 9999;

        /// <summary>
        /// Defines the minimum value of order number.
        /// </summary>
        public const int OrderNumberMinValue = 0;

        /// <summary>
        /// Defines the maximum value of order number.
        /// </summary>
        public const int OrderNumberMaxValue = 99999999;

        /// <summary>
        /// Defines the maximum length of product product string.
        /// </summary>
        public const int MaxProductLength = 4;

        /// <summary>
        /// Defines the maximum length of product subtype string.
        /// </summary>
        public const int MaxSubTypeLength = 2;

        /// <summary>
        /// Defines the maximum length of product major string.
        /// </summary>
        public const int MaxMajorLength = 2;

        /// <summary>
        /// Defines the maximum length of product series string.
        /// </summary>
        public const int MaxSeriesLength = 2;

        /// <summary>
        /// Defines the maximum length of product minor string.
        /// </summary>
        public const int MaxMinorLength = 2;

        /// <summary>
        /// Defines the maximum length of product upgrade string.
        /// </summary>
        public const int MaxUpgradeLength = 2;

        /// <summary>
        /// Defines the maximum length of product release string.
        /// </summary>
        public const int MaxReleaseLength = 4;

        /// <summary>
        /// Defines the maximum length of product order string.
        /// </summary>
        public const int MaxOrderLength = 4;

        /// <summary>
        /// Defines the maximum length of product order number string.
        /// </summary>
        public const int MaxOrderNumberLength = 8;

        /// <summary>
        /// Defines the maximum length of product hardware string.
        /// </summary>
        public const int MaxHardwareLength = 12;

        /// <summary>
        /// Defines unknown type value.
        /// </summary>
        public const int TypeUnknown = -1;

        /// <summary>
        /// Defines the product type = [30] for KGH version 1.
        /// </summary>
        public const int TypeProduct = 0;

        /// <summary>
        /// Defines the mainboard type = [31] for KHW.
        /// </summary>
        public const int TypeMainboard = 1;

        /// <summary>
        /// Defines the battery prob type = [32] for KGH version 1.
        /// </summary>
        public const int TypeBattery0 = 2;

        /// <summary>
        /// Defines the battery top type = [33] for KGH version 1.
        /// </summary>
        public const int TypeBattery1 = 3;

        /// <summary>
        /// Defines the battery bottom type = [34] for KGH version 1.
        /// </summary>
        public const int TypeBattery2 = 4;

        /// <summary>
        /// Defines the battery wrist type = [35] for KGH version 1.
        /// </summary>
        public const int TypeBattery3 = 5;

        /// <summary>
        /// Defines the application version type = [38] for KSW.
        /// </summary>
        public const int TypeApplicationVersion = 6;

        /// <summary>
        /// Defines the loader version type = [36] for KSW.
        /// </summary>
        public const int TypeLoaderVersion = 7;

        /// <summary>
        /// Defines the other hardware type = [37] for KHW.
        /// </summary>
        public const int TypeHardwareOther = 8;

        /// <summary>
        /// Defines the other software version type = [39] for KSW.
        /// </summary>
        public const int TypeSoftwareVersionOther = 9;

        /// <summary>
        /// Defines the other product type = [40] for KGH version 1.
        /// </summary>
        public const int TypeProductOther = 10;

        /// <summary>
        /// Defines the product type = [21h] for KSW version 2.
        /// </summary>
        public const int TypeProduct2 = 11;

        /// <summary>
        /// Defines the welrezo device type = [29h].
        /// </summary>
        public const int TypeWelrezo = 13;

        /// <summary>
        /// Defines the other suid type = [41] (255).
        /// </summary>
        public const int TypeOther = 12;

        /// <summary>
        /// Defines the product type = [26h] for KSW version 3.
        /// </summary>
        public const int TypeProduct3 = 14;

        /// <summary>
        /// Defines the deleted suid type = [20h] (0)
        /// </summary>
        public const int TypeDeleted = 255;

		private int type;
		private int product;
		private int subtype;
		private int major;
		private int minor;
		private int release;
		private int orderNumber;

        private decimal hardwareNumber;
        /// <summary>
        /// Six bytes give twelve hex digits, which matches MaxHardwareLength.
        /// </summary>
        private byte[] hardware = new byte[6];

        private string serialtext = string.Empty;

		/// <summary>
		/// Initializes a new instance of the SUID class.
		/// </summary>
		public SUID()
		{
            Type = TypeUnknown;
			Product = ProductMinValue;
			SubType = SubTypeMinValue;
			Major = MajorMinValue;
			Minor = MinorMinValue;
			Release = ReleaseMinValue;
			OrderNumber = OrderNumberMinValue;
		}

		/// <summary>
		/// Initializes a new instance of the SUID class.
		/// </summary>
		public SUID(int type, string suid)
		{
			FromString(type, suid);
		}

		/// <summary>
		/// Initializes a new instance of the SUID class.
		/// </summary>
		public SUID(byte[] suid)
		{
            Type = TypeUnknown;
			FromBytes(suid);
		}

		/// <summary>
		/// Initializes a new instance of the SUID class.
		/// </summary>
		public SUID(int type, int product, int subtype, int major, int minor, int release)
		{
            // Values go through the property setters, so out-of-range numbers are clamped rather
            // than rejected.
            Type = type;
			Product = product;
			SubType = subtype;
			Major = major;
			Minor = minor;
			Release = release;
		}

		/// <summary>
		/// Initializes a new instance of the SUID class.
		/// </summary>
		public SUID(int type, int product, int series, int order, byte[] hardware)
		{
            Type = type;
			Product = product;
			Series = series;
			Order = order;
			Hardware = hardware;
		}

		/// <summary>
		/// Initializes a new instance of the SUID class.
		/// </summary>
		public SUID(int type, int product, int orderNumber)
		{
			Type = type;
			Product = product;
			OrderNumber = orderNumber;
		}

		/// <summary>
		/// Initializes a new instance of the SUID class with a source suid.
		/// </summary>
		public SUID(SUID suid)
		{
			// The copy takes the backing fields directly, so values skip clamping and keep
			// whatever the source held.
			if (suid == null) throw new ArgumentNullException();

			type = suid.type;
			product = suid.product;
			subtype = suid.subtype;
			major = suid.major;
			minor = suid.minor;
			release = suid.release;
            orderNumber = suid.orderNumber;

            if (suid.hardware == null)
            {
                hardware = null;
            }
            else
            {
                // The hardware bytes are copied so that the two instances never share one array.
                hardware = new byte[suid.hardware.Length];
                Array.Copy(suid.hardware, hardware, hardware.Length);
            }
            
            hardwareNumber = suid.hardwareNumber;

            serialtext = suid.serialtext;
		}

		/// <summary>
		/// Gets or sets the type of SUID.
		/// </summary>
		public int Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		/// <summary>
		/// Gets or sets the SUID product.
		/// </summary>
		public int Product
		{
			get
			{
				return product;
			}
			set
			{
				product = GetCorrectValue(value, ProductMinValue, ProductMaxValue);
			}
		}

		/// <summary>
		/// Gets or sets the SUID subtype.
		/// </summary>
		public int SubType
		{
			get
			{
				return subtype;
			}
			set
			{
				subtype = GetCorrectValue(value, SubTypeMinValue, SubTypeMaxValue);
			}
		}

		/// <summary>
		/// Gets or sets the SUID major.
		/// </summary>
		public int Major
		{
			get
			{
				return major;
			}
			set
			{
				major = GetCorrectValue(value, MajorMinValue, MajorMaxValue);
			}
		}

		/// <summary>
		/// Gets or sets the SUID series.
		/// </summary>
		public int Series
		{
			get
			{
				// Series shares its storage with Major, so setting either one changes both;
				// version 2 uses Series, version 1 uses Major.
				return Major;
			}
			set
			{
				Major = value;
			}
		}

		/// <summary>
		/// Gets or sets the SUID minor.
		/// </summary>
		public int Minor
		{
			get
			{
				return minor;
			}
			set
			{
				minor = GetCorrectValue(value, MinorMinValue, MinorMaxValue);
			}
		}

		/// <summary>
		/// Gets or sets the SUID upgrade.
		/// </summary>
		public int Upgrade
		{
			get
			{
				// Upgrade shares its storage with Minor.
				return Minor;
			}
			set
			{
				Minor = value;
			}
		}

		/// <summary>
		/// Gets or sets the SUID release.
		/// </summary>
		public int Release
		{
			get
			{
				return release;
			}
			set
			{
				release = GetCorrectValue(value, ReleaseMinValue, ReleaseMaxValue);
			}
		}

		/// <summary>
		/// Gets or sets the SUID order.
		/// </summary>
		public int Order
		{
			get
			{
				// Order shares its storage with Release, so it is clamped to 0..9999 as well.
				return Release;
			}
			set
			{
				Release = value;
			}
		}

		/// <summary>
		/// Gets or sets the SUID order number.
		/// </summary>
		public int OrderNumber
		{
			get
			{
				return orderNumber;
			}
			set
			{
				orderNumber = GetCorrectValue(value, OrderNumberMinValue, OrderNumberMaxValue);
			}
		}

		/// <summary>
		/// Gets or sets the SUID hardware.
		/// </summary>
		public byte[] Hardware
		{
			get
			{
				return hardware;
			}
			set
			{
				// The array is stored by reference, so later changes to it by the caller show up
				// in Hardware but not in HardwareNumber.
				hardware = value;
                hardwareNumber = 0;
                
                if (hardware != null)
                {
                    try
                    {
                        foreach (byte number in hardware)
                        {
                            // Bytes are read big-endian: {0x01, 0x02} gives 1 * 256 + 2 = 258. Six
                            // bytes reach at most 2^48 - 1, far below the decimal limit.
                            hardwareNumber = (hardwareNumber * 256) + number;
                        }
                    }
                    catch
                    {
                    }
                }
			}
		}

        /// <summary>
        /// Gets hardware number.
        /// </summary>
        public decimal HardwareNumber
        {
            get
            {
                return hardwareNumber;
            }
        }

        public string SerialText
        {
            get
            {
                return serialtext;
            }
            set
            {
                // Text is cut to MinLength (14) characters, so a 20-character value keeps only its
                // first 14.
                if (value != null)
                {
                    if (value.Length > SUID.MinLength)
                    {
                        serialtext = value.Substring(0, SUID.MinLength);
                    }
                    else
                    {
                        serialtext = value;
                    }
                }
                else
                {
                    serialtext = string.Empty;
                }
            }
        }

        /// <summary>
        /// Get version.
        /// </summary>
        public SUIDVersion Version
        {
            get
            {
                // Every type not listed here, including TypeUnknown and TypeWelrezo, is treated as
                // version 1.
                switch (Type)
                {
                case TypeProduct2:
                    return SUIDVersion.Ver2;
                case TypeOther:
                case TypeDeleted:
                    return SUIDVersion.None;
                case TypeProduct3:
                    return SUIDVersion.Ver3;
                default:
                    return SUIDVersion.Ver1;
                }
            }
        }

		/// <summary>
		/// Parse suid.
		/// </summary>
		private void Parse(string suid)
		{
			if (String.IsNullOrEmpty(suid))
			{
                Type = TypeUnknown;
				Product = ProductMinValue;
				SubType = SubTypeMinValue;
				Major = MajorMinValue;
				Minor = MinorMinValue;
				Release = ReleaseMinValue;
				OrderNumber = OrderNumberMinValue;
				Hardware = new byte[6];
                SerialText = string.Empty;
			}
			else
			{
				string[] values = suid.Split(Separator);

				// Fields beyond those handled here are ignored, and missing fields keep their
				// earlier values, because this branch resets nothing.
				for (int i = 0; i < values.Length; i++)
				{
					switch (i)
					{
					case 0: // Type + Product
						if (values[i].Length > MaxProductLength)
						{
							// The type is taken from the character just before the last four
							// digits and stored as its char code, not its digit value; "Q1234"
							// stores 'Q' as an int.
							Type = values[i][values[i].Length - MaxProductLength - 1];
						}

						try
						{
							// The product is always the last four characters of the first field,
							// whatever comes before them. A field shorter than four characters
							// makes Substring throw, and the catch sets the product to 0.
							Product = Int32.Parse(values[i].Substring(values[i].Length - MaxProductLength, MaxProductLength));
						}
						catch
						{
							Product = ProductMinValue;
						}
						break;
					case 1: // SubType
						try
						{
							SubType = Int32.Parse(values[i], CultureInfo.InvariantCulture);
						}
						catch
						{
							SubType = SubTypeMinValue;
						}
						break;
					case 2: // Major
						try
						{
							Major = Int32.Parse(values[i], CultureInfo.InvariantCulture);
						}
						catch
						{
							Major = MajorMinValue;
						}
						break;
					case 3: // Minor
						try
						{
							Minor = Int32.Parse(values[i], CultureInfo.InvariantCulture);
						}
						catch
						{
							Minor = MinorMinValue;
						}
						break;
					case 4: // Release
						try
						{
							Release = Int32.Parse(values[i], CultureInfo.InvariantCulture);
						}
						catch
						{
							Release = ReleaseMinValue;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Parse suid2.
		/// </summary>
		private void Parse2(string suid)
		{
			if (String.IsNullOrEmpty(suid))
			{
                Type = TypeProduct2;
				Product = ProductMinValue;
				SubType = SubTypeMinValue;
				Series = SeriesMinValue;
				Minor = MinorMinValue;
				Order = OrderMinValue;
				Hardware = new byte[6];
                SerialText = string.Empty;
			}
			else
			{
				string[] values = suid.Split(Separator);

				for (int i = 0; i < values.Length; i++)
				{
					switch (i)
					{
					case 0: // Type + Product
						if (values[i].Length > MaxProductLength)
						{
							Type = values[i][values[i].Length - MaxProductLength - 1];
						}

						try
						{
							Product = Int32.Parse(values[i].Substring(values[i].Length - MaxProductLength, MaxProductLength));
						}
						catch
						{
							Product = ProductMinValue;
						}
						break;
					case 1: // Series + Subtype
						try
						{
							Series = Int32.Parse(values[i], CultureInfo.InvariantCulture);
						}
						catch
						{
							Series = SeriesMinValue;
						}
						break;
					case 2: // Date + Revision
						try
						{
							Order = Int32.Parse(values[i], CultureInfo.InvariantCulture);
						}
						catch
						{
							// ReleaseMinValue and OrderMinValue are both 0, so this sets the same
							// value.
							Order = ReleaseMinValue;
						}
						break;
					case 3: // hardware
						try
						{
							Hardware = Encoding.HexEncoding.ToBytes(values[i], true);
						}
						catch
						{
							Hardware = new byte[6];
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Parse suid.
		/// </summary>
		private void Parse3(string suid)
		{
            // All fields are reset before parsing, so a short or empty input leaves a clean
            // version 3 value instead of leftovers from an earlier parse.
            Type = TypeProduct3;
            Product = ProductMinValue;
            SubType = SubTypeMinValue;
            Major = MajorMinValue;
            Minor = MinorMinValue;
            Release = ReleaseMinValue;
            OrderNumber = OrderNumberMinValue;
            Hardware = new byte[6];
            SerialText = string.Empty;

            if (!String.IsNullOrEmpty(suid) && suid.Length >= SUID.MaxProductLength)
            {
                string part;
                
                // Product = suid[0:4]
                part = suid.Substring(0, SUID.MaxProductLength);
                try
                {
                    Product = Int32.Parse(part);
                }
                catch
                {
                    Product = ProductMinValue;
                }

                // OrderNumber = suid[4+2:8]
                int first = SUID.MaxProductLength + SUID.MaxSubTypeLength;
                int last = suid.Length - first;
                if (last > 0)
                {
                    part = suid.Substring(first);
                    if (part.Length < MaxOrderNumberLength)
                    {
                        // Short order numbers are padded on the right, so "123" becomes 12300000
                        // rather than 123.
                        part = part.PadRight(MaxOrderNumberLength, '0');
                    }

                    try
                    {
                        // Input longer than eight digits that fits in an int is then clamped to
                        // OrderNumberMaxValue, 99999999.
                        OrderNumber = Int32.Parse(part);
                    }
                    catch
                    {
                        OrderNumber = OrderMinValue;
                    }
                }
            }
		}

		/// <summary>
		/// Gets correct value.
		/// </summary>
		private int GetCorrectValue(int value, int minimum, int maximum)
		{
			if (value < minimum) return minimum;
			if (value > maximum) return maximum;
			return value;
		}

		/// <summary>
		/// Returns a String that represents the current object.
		/// </summary>
		public override string ToString()
		{
			return ToString(false);
		}

		/// <summary>
        /// Returns a String that represents the current object with type (if includeType is true).
		/// </summary>
        public virtual string ToString(bool includeType)
        {
            // Each case yields a fixed width; version 3 writes "00" in place of the subtype, so
            // product 12 and order 345 give "00120000000345".
            switch (Type)
            {
            case TypeProduct2:
                if (includeType)
                {
                    return String.Format(
                        "{0}{1:0000}{2}{3:00}{2}{4:0000}{2}{5}",
                        GetTypeString(Type),
                        Product,
                        SUID.Separator,
                        Series,
                        Order,
                        GetHardwareString(Hardware));
                }
                else
                {
                    return String.Format(
                        "{0:0000}{1}{2:00}{1}{3:0000}{1}{4}",
                        Product,
                        SUID.Separator,
                        Series,
                        Order,
                        GetHardwareString(Hardware));
                }
            case TypeOther:
                if (includeType)
                {
                    return String.Format(
                        "{0}{1}",
                        GetTypeString(Type),
                        SerialText);
                }
                else
                {
                    return SerialText;
                }
            case TypeProduct3:
                if (includeType)
                {
                    return String.Format(
                        "{0}{1:0000}00{2:00000000}",
                        GetTypeString(Type),
                        Product,
                        OrderNumber);
                }
                else
                {
                    return String.Format(
                        "{0:0000}00{1:00000000}",
                        Product,
                        OrderNumber);
                }
            default:
                if (includeType)
                {
                    return String.Format(
                        "{0}{1:0000}{2}{3:00}{2}{4:00}{2}{5:00}{2}{6:0000}",
                        GetTypeString(Type),
                        Product,
                        SUID.Separator,
                        SubType,
                        Major,
                        Minor,
                        Release);
                }
                else
                {
                    return String.Format(
                        "{0:0000}{1}{2:00}{1}{3:00}{1}{4:00}{1}{5:0000}",
                        Product,
                        SUID.Separator,
                        SubType,
                        Major,
                        Minor,
                        Release);
                }
            }
		}

		/// <summary>
		/// Parse string.
		/// </summary>
		public void FromString(int type, string suid)
		{
            switch (type)
            {
            case TypeProduct2:
                // Every path goes through bytes and back, so a string in any format ends up as the
                // canonical form the parser reads.
                FromBytes(type, Utils.StringToSUID2(suid));
                break;
            case TypeOther:
                FromBytes(type, System.Text.Encoding.Default.GetBytes(suid));
                break;
            case TypeProduct3:
                FromBytes(type, Utils.StringToSUID3(suid));
                break;
            default:
                FromBytes(type, Utils.StringToSUID(suid));
                break;
            }
		}

		/// <summary>
		/// Gets bytes data.
		/// </summary>
		public byte[] ToBytes()
		{
			return ToBytes(false);
		}

		/// <summary>
		/// Gets bytes data. (with 1 byte type)
		/// </summary>
		public byte[] ToBytes(bool includeType)
		{
            byte[] suid;

			switch (Type)
			{
            case TypeProduct2:
				suid = Utils.StringToSUID2(ToString());
				break;
            case TypeOther:
				suid = System.Text.Encoding.Default.GetBytes(SerialText);
				break;
            case TypeProduct3:
                suid = Utils.StringToSUID3(ToString());
                break;
			default:
				suid = Utils.StringToSUID(ToString());
				break;
			}

            // Short results are zero-padded up to MinLength (14) bytes; longer ones are left as
            // they are.
            if (suid.Length < SUID.MinLength)
            {
                byte[] newsuid = new byte[SUID.MinLength];
                Array.Copy(suid, newsuid, suid.Length);
                suid = newsuid;
            }

			if (includeType)
			{
				byte[] result = new byte[suid.Length + 1];
				// The type goes into a single byte, so TypeUnknown (-1) is written as 255, the
				// same value as TypeDeleted.
				result[0] = (byte)Type;
				Array.Copy(suid, 0, result, 1, suid.Length);
				return result;
			}
			else
			{
				return suid;
			}
		}

		/// <summary>
		/// Gets data from bytes array with 14 or 15 bytes.
		/// </summary>
		public void FromBytes(byte[] suid)
		{
            // Arrays of at least 15 bytes use the last 14 as data and the byte just before them as
            // the type; any leading bytes before those 15 are ignored.
            if ((suid != null) && (suid.Length >= MinLength + 1))
            {
				byte[] newData = new byte[14];
				Array.Copy(suid, suid.Length - 14, newData, 0, 14);
				FromBytes(suid[suid.Length - 15], newData);
			}
			else
			{
                // Shorter or null input keeps the current Type.
                FromBytes(Type, suid);
			}
		}

		/// <summary>
		/// Gets data from bytes array with 14 bytes and type.
		/// </summary>
		public void FromBytes(int type, byte[] suid)
		{
            Type = type;

            switch (Type)
            {
            case TypeProduct2:
                Parse2(Utils.SUID2ToString(suid));
                break;
            case TypeOther:
                SerialText = Utils.NullStringToString(suid);
                break;
            case TypeProduct3:
                Parse3(Utils.SUID3ToString(suid));
                break;
            default:
                Parse(Utils.SUIDToString(suid));
                break;
            }
		}

		/// <summary>
		/// Check this suid with a mask.
		/// </summary>
		public bool CheckMask(string mask)
		{
			if (mask == null)
                throw new ArgumentNullException("Parameter mask cannot be null !");

			// Separators are removed before the compare, so the mask needs one character per digit
			// and no dots; any length mismatch fails at once.
			string suid = ToString().Replace(SUID.Separator.ToString(), String.Empty);

			if (suid.Length != mask.Length)
                return false;

			for (int i = 0; i < suid.Length; i++)
			{
				// '*' in the mask matches any character; every other character must match exactly.
				if ((suid[i] != mask[i]) && (mask[i] != SUID.AnyMaskCharacter))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Convert mask component.
		/// </summary>
        public static string GetMaskComponent(string value, int maxlength)
		{
			if (value == null)
			{
				return new string('*', maxlength);
			}

			if (value.Length > maxlength)
			{
				// Values longer than maxlength are cut, and shorter ones are padded with '*': "12"
				// with length 4 gives "12**".
				return value.Substring (0, maxlength);
			}
			else
			{
				return value + new string('*', maxlength - value.Length);
			}
		}

		/// <summary>
		/// Gets string type by type.
		/// </summary>
		public static string GetTypeString(int type)
		{
			switch (type)
			{
            case TypeProduct:
            case TypeBattery0:
            case TypeBattery1:
            case TypeBattery2:
            case TypeBattery3:
            case TypeProductOther:
            case TypeProduct2:
            case TypeProduct3:
                return SUID.Prefix_EVRIVIK;
            case TypeMainboard:
            case TypeHardwareOther:
                return SUID.Prefix_KHW;
            case TypeApplicationVersion:
            case TypeLoaderVersion:
            case TypeSoftwareVersionOther:
                return SUID.Prefix_KSW;
            case TypeWelrezo:
                return SUID.Prefix_GP;
			default:
				return String.Empty;
			}
		}

        /// <summary>
        /// Gets type code list for specified version.
        /// </summary>
        public static int[] GetVersionTypes(SUIDVersion Version)
        {
            switch (Version)
            {
            case SUIDVersion.Ver1:
                return new int[] {TypeProduct, TypeBattery0, TypeBattery1, TypeBattery2, TypeBattery3, TypeProductOther,
                    TypeMainboard, TypeHardwareOther, TypeApplicationVersion, TypeLoaderVersion, TypeSoftwareVersionOther};
            case SUIDVersion.Ver2:
                return new int[] {TypeProduct2, TypeWelrezo};
            case SUIDVersion.Ver3:
                return new int[] {TypeProduct3};
            }

            // Version None and any other value give an empty array rather than null.
            return new int[0];
        }

        /// <summary>
        /// Gets type string list for specified version.
        /// </summary>
        public static string[] GetVersionTypeStrings(SUIDVersion Version)
        {
            switch (Version)
            {
            case SUIDVersion.Ver1:
                return new string[] {SUID.Prefix_EVRIVIK, SUID.Prefix_KSW, SUID.Prefix_KHW};
            case SUIDVersion.Ver2:
                return new string[] {SUID.Prefix_EVRIVIK, SUID.Prefix_GP};
            case SUIDVersion.Ver3:
                return new string[] {SUID.Prefix_EVRIVIK};
            }

            return new string[0];
        }

        /// <summary>
        /// Gets type description string from specified suid type.
        /// </summary>
        public static string TypeToString(int type)
        {
            return TypeToString(type, false);
        }

        /// <summary>
        /// Gets type description string from specified suid type.
        /// </summary>
        public static string TypeToString(int type, bool includeTypePrefix)
        {
            string strType;

            switch (type)
            {
            case SUID.TypeProduct:
                strType = Strings.SUID_TypeProduct;
                break;
            case SUID.TypeMainboard:
                strType = Strings.SUID_TypeMainCPUBoard;
                break;
            case SUID.TypeBattery0:
                strType = Strings.SUID_TypeBattery0;
                break;
            case SUID.TypeBattery1:
                strType = Strings.SUID_TypeBattery1;
                break;
            case SUID.TypeBattery2:
                strType = Strings.SUID_TypeBattery2;
                break;
            case SUID.TypeBattery3:
                strType = Strings.SUID_TypeBattery3;
                break;
            case SUID.TypeApplicationVersion:
                strType = Strings.SUID_TypeApplicationVersion;
                break;
            case SUID.TypeLoaderVersion:
                strType = Strings.SUID_TypeLoaderVersion;
                break;
            case SUID.TypeHardwareOther:
                strType = Strings.SUID_TypeHardwareOther;
                break;
            case SUID.TypeSoftwareVersionOther:
                strType = Strings.SUID_TypeSoftwareVersionOther;
                break;
            case SUID.TypeProductOther:
                strType = Strings.SUID_TypeProductOther;
                break;
            case SUID.TypeProduct2:
                strType = Strings.SUID_TypeProduct2;
                break;
            case SUID.TypeWelrezo:
                strType = Strings.SUID_TypeWelrezo;
                break;
            case SUID.TypeOther:
                strType = Strings.SUID_TypeOther;
                break;
            case SUID.TypeProduct3:
                strType = Strings.SUID_TypeProduct3;
                break;
            case SUID.TypeDeleted:
                strType = Strings.SUID_TypeDeleted;
                break;
            default:
                strType = Strings.SUID_TypeUnknown;
                break;
            }
            
            if (includeTypePrefix)
            {
                string prefix = GetTypeString(type);
                if (!string.IsNullOrEmpty(prefix))
                {
                    strType = string.Format("{0} ({1})", strType, prefix);
                }
            }

            return strType;
        }

        /// <summary>
        /// Gets hardware string.
        /// </summary>
        public static string GetHardwareString(byte[] hardware)
        {
            if (hardware == null)
            {
                return string.Empty;
            }

            StringBuilder strBuffer = new StringBuilder();
            foreach (byte hardwareByte in hardware)
            {
                strBuffer.Append(hardwareByte.ToString("X2"));
            }

            return strBuffer.ToString();
        }
    }

    /// <summary>
    /// SUID list.
    /// </summary>
    public class SUIDList : IEnumerable<KeyValuePair<int, SUID>>
    {
        /// <summary>
        /// SUID dictionary.
        /// </summary>
        private SortedList<int, SUID> list = new SortedList<int, SUID>();

        /// <summary>
        /// Initializes a new instance of the SUIDList.
        /// </summary>
        public SUIDList()
        {
        }

        /// <summary>
        /// Get specified suid by ID.
        /// </summary>
        public SUID this[int id]
        {
            get
            {
                SUID suid;
                if (list.TryGetValue(id, out suid))
                {
                    return suid;
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    list.Remove(id);
                }
                else
                {
                    // Assigning null removes the entry, so the indexer never stores a null value.
                    list[id] = value;
                }
            }
        }

        /// <summary>
        /// Clear list.
        /// </summary>
        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Find first suid by specified type.
        /// </summary>
        public SUID FindType(int type)
        {
            foreach (KeyValuePair<int, SUID> suid in list)
            {
                // SortedList walks in key order, so the match with the lowest id is the one
                // returned.
                if (suid.Value.Type == type)
                {
                    return suid.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Find all suid by specified type.
        /// </summary>
        public SUID[] FindTypes(int type)
        {
            System.Collections.ArrayList arrayList = new System.Collections.ArrayList();

            foreach (KeyValuePair<int, SUID> suid in list)
            {
                if (suid.Value.Type == type)
                {
                    arrayList.Add(suid.Value);
                }
            }

            return (SUID[])arrayList.ToArray(typeof(SUID));
        }

        /// <summary>
        /// Load from buffer.
        /// </summary>
        public void LoadFrom(BinaryBuffer buffer)
        {
            list.Clear();

            if (buffer == null)
            {
                return;
            }

            // Each record takes MinLength + 2 = 16 bytes: one id byte, then a type byte and 14
            // data bytes that are passed on as 15 bytes.
            long pos = 0;
            int recordIndex = 0;
            while (pos < buffer.Size)
            {
                int idByte = buffer.GetByte(pos);
                SUID suid = new SUID(buffer.GetBlock(pos + 1, SUID.MinLength + 1));
                // The second record, by position, is always treated as the mainboard, whatever
                // type byte it holds.
                if (recordIndex == 1)
                {
                    suid.Type = SUID.TypeMainboard;
                }
                // Deleted records are skipped, and a repeated id byte replaces the earlier entry.
                if (suid.Type != SUID.TypeDeleted)
                {
                    list[idByte] = suid;
                }
                pos += SUID.MinLength + 2;
                recordIndex++;
            }
        }

        /// <summary>
        /// Set same type suid.
        /// </summary>
        public void SetType(SUID suid)
        {
            if (suid == null)
            {
                throw new ArgumentNullException("SUID is null");
            }

            int pos = -1;

            foreach (KeyValuePair<int, SUID> value in list)
            {
                if (value.Value.Type == suid.Type)
                {
                    pos = value.Key;
                    break;
                }
            }

            // Nothing is added when no entry of that type exists; only the first match, by key, is
            // replaced.
            if (pos >= 0)
            {
                list[pos] = suid;
            }
        }

        /// <summary>
        /// Get enumerator.
        /// </summary>
        public IEnumerator<KeyValuePair<int, SUID>> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Get enumerator.
        /// </summary>
        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
