/*
 * Holds file extensions, storage paths, section addresses and parameter names for one device
 * family's configuration, and turns a generic Config5 configuration into an EldarixConfiguration.
 * Parse checks that each section definition carries the parameters it needs with the right types,
 * then walks the objects twice, datapoints last, because datapoint units refer to already
 * collected texts by id. Helpers scan files, streams or byte arrays for a NUL-terminated software
 * version tag. Calibration points are 24-byte records kept sorted by AD value; the list derives
 * per-segment line coefficients and adds extrapolated end records when serializing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik;

namespace Evrivik.Devices
{
    public static class Eldarix
    {
        public const string SystemVariablesFileExtension = ".syv";
        public const string SystemLogFileExtension = ".syl";
        public const string SecurityLogFileExtension = ".sel";

        public const UInt32 SystemLoginDeveloper = 2575857510;

        public const string SPLMainSourceFilename = "main.spa";

        #region items

        #region app constants

        /// <summary>
        /// Static initializers run in textual order, so this directory must stay above the path
        /// built from it; with the '/' separator it yields "0:/spl/" and a main source path of
        /// "0:/spl/main.spa".
        /// </summary>
        public static string SPLSourceFilesDirectory = string.Format("0:{0}spl{0}", DirectorySeparator);
        public static string SPLMainSourcePath = string.Concat(SPLSourceFilesDirectory, SPLMainSourceFilename);

        /// <summary>
        /// Built the same way as the SPL paths, giving "0:/config/" and "0:/config/template.bin";
        /// TemplateBinaryPath must stay below both fields it joins, or it is built before they are
        /// set.
        /// </summary>
        public static string TemplatesDirectory = string.Format("0:{0}config{0}", DirectorySeparator);
        public static string TemplateBinaryFilename = "template.bin";
        public static string TemplateBinaryPath = string.Concat(TemplatesDirectory, TemplateBinaryFilename);


        #endregion
        #region items

        /// <summary>
        /// Keys into Definition.SectionsByAddress; Parse reads the RTU (0), datapoint (4), user
        /// (8), action (9) and text (10) sections.
        /// </summary>
        public const int SectionRTUAddress = 0;
        public const int SectionObjectsAddress = 1;
        public const int SectionDevicesAddress = 2;
        public const int SectionTransfersAddress = 3;
        public const int SectionDatapointsAddress = 4;
        public const int SectionUsersAddress = 8;
        public const int SectionActionsAddress = 9;
        public const int SectionTextsAddress = 10;
        public const int SectionCalibrationAddress = 12;
        public const int SectionValuesAddress = 14;

        public const int ItemShortTextAddress = 2;
        public const int ItemLongTextAddress = 3;
        public const int ItemValueAddress = 0;
        #endregion

        #region parameters

        public const char DirectorySeparator = '/';

        //DataTypes
        public const UInt32 DataTypeDigital = 2;
        public const UInt32 DataTypeDoubleDigital = 3;
        public const UInt32 DataTypeAnalog = 4;
        public const UInt32 DataTypeCounter = 6;
        public const UInt32 DataTypeLongCounter = 7;
        public const UInt32 DataTypeInteger = 11;

        // RTUs
        public const string ParameterRTUId = "Id";
        public const string ParameterRTUCaption = "Caption";
        public const string ParameterRTUName = "Name";

        //DEVICES
        public const string ParameterDeviceId = "Id";

        //TRANSFERS
        public const string ParameterTransferId = "Id";
        public const string ParameterTransferDatapoints = "Datapoints";

        //DATAPOINTS
        public const string ParameterDataPointId = "Id";
        public const string ParameterDataPointCaption = "Caption";
        public const string ParameterDataPointName = "Name";
        public const string ParameterDataPointUserLimitsSupervising = "UserLimitsSupervising";
        public const string ParameterDataPointArchiving = "Archiving";
        public const string ParameterDataPointDataType = "DataType";
        public const string ParameterDataPointDispExponent = "DispExponent";
        public const string ParameterDataPointDispScaleDivision = "DispScaleDivision";
        public const string ParameterDataPointDispUnit = "DispUnit";
        public const string ParameterDatapointTransferMask_Prefix = "TransferMask";

        //USERS
        public const string ParameterUserId = "Id";
        public const string ParameterUserLogin = "Login";
        /// <summary>
        /// The user's display name is read from the parameter named Caption, not from a separate
        /// username field.
        /// </summary>
        public const string ParameterUserUsername = "Caption";

        //TEXTS
        public const string ParameterTextId = "Id";
        /// <summary>
        /// Parse prefers the short text in Name and falls back to NameLong only when an item lacks
        /// the Name parameter.
        /// </summary>
        public const string ParameterTextText = "Name";
        public const string ParameterTextLongText = "NameLong";

        //ACTIONS
        public const string ParameterActionId = "Id";
        public const string ParameterActionCaption = "Caption";
        public const string ParameterActionCode = "Code";

        //CALIBRATION
        public const string ParameterCalibrationDeviceType = "Type";
        public const string ParameterCalibrationDeviceNumber = "DeviceNumber";
        public const string ParameterCalibrationDeviceVersion = "DeviceVersion";
        public const string ParameterCalibrationSampleCount = "SamplesCount";
        public const string ParameterCalibrationSampleInterval = "SamplesInterval";
        public const string ParameterCalibrationFilterMode = "FilterMode";
        public const string ParameterCalibrationCalibSensitivity = "CalibSensitivity";
        public const string ParameterCalibrationCalibZero = "CalibZero";
        public const string ParameterCalibrationCalibDateTime = "CalibTime";
        public const string ParameterCalibrationCalibScale = "CalibScale";
        public const string ParameterCalibrationCalibSheet = "CalibSheet";
        public const string ParameterCalibrationCalibrationSheet = "CalibrationSheet";
        #endregion

        #endregion

        /// <summary>
        /// Returns null only when configuration or its Definition is null; otherwise it always
        /// returns a configuration, and a section whose definition fails its checks simply
        /// contributes no objects. Values are read by parameter Id from each object's Values, so
        /// the per-section parameter lookups must succeed before any object of that section is
        /// read.
        /// </summary>
        public static IDeviceConfiguration Parse(Evrivik.Config5.Configuration configuration)
        {
            if (configuration == null || configuration.Definition == null) return null;

            EldarixConfiguration config = new EldarixConfiguration();

            //RTUs
            ConfSection RTUSection = configuration.Definition.SectionsByAddress[SectionRTUAddress];
            bool rtu = false;
            ConfParameter id = null, caption = null, name = null;
            if (RTUSection != null)
            {
                id = RTUSection.GetParameter(ParameterRTUId);
                caption = RTUSection.GetParameter(ParameterRTUCaption);
                name = RTUSection.GetParameter(ParameterRTUName);
                // An RTU section is usable only if Id is an integer and both Caption and Name are
                // fixed or variable strings; when this is false every RTU object is skipped.
                rtu = (id != null && id.Type == ConfParameterType.Integer
                    && caption != null && (caption.Type == ConfParameterType.String || caption.Type == ConfParameterType.VarString)
                     && name != null && (name.Type == ConfParameterType.String || name.Type == ConfParameterType.VarString));
            }
            //DATAPOINTS
            ConfSection datapointSection = configuration.Definition.SectionsByAddress[SectionDatapointsAddress];
            bool datapoint = false;
            ConfParameter DatapointId = null, DatapointCaption = null, DatapointName = null;
            // UserLimitsSupervising and Archiving are optional: they take no part in the datapoint
            // check below and count as 0 when absent.
            ConfParameter UserLimitsSupervising = null, Archiving = null, DataType = null, DispExponent = null, dispScaleDivision = null, DispUnit = null;

            if (datapointSection != null)
            {
                DatapointId = datapointSection.GetParameter(ParameterDataPointId);
                DatapointCaption = datapointSection.GetParameter(ParameterDataPointCaption);
                DatapointName = datapointSection.GetParameter(ParameterDataPointName);
                UserLimitsSupervising = datapointSection.GetParameter(Eldarix.ParameterDataPointUserLimitsSupervising);
                Archiving = datapointSection.GetParameter(Eldarix.ParameterDataPointArchiving);
                DataType = datapointSection.GetParameter(Eldarix.ParameterDataPointDataType);
                DispExponent = datapointSection.GetParameter(Eldarix.ParameterDataPointDispExponent);
                dispScaleDivision = datapointSection.GetParameter(Eldarix.ParameterDataPointDispScaleDivision);
                DispUnit = datapointSection.GetParameter(Eldarix.ParameterDataPointDispUnit);
                // Required for datapoints: integer Id, DataType and DispExponent, string Caption,
                // Name and DispUnit, and a float DispScaleDivision.
                datapoint = (DatapointId != null && DatapointId.Type == ConfParameterType.Integer
                    && DatapointCaption != null && (DatapointCaption.Type == ConfParameterType.String || DatapointCaption.Type == ConfParameterType.VarString)
                     && DatapointName != null && (DatapointName.Type == ConfParameterType.String || DatapointName.Type == ConfParameterType.VarString)
                     && DataType != null && DataType.Type == ConfParameterType.Integer && DispExponent != null && DispExponent.Type == ConfParameterType.Integer
                     && dispScaleDivision != null && dispScaleDivision.Type == ConfParameterType.Float
                     && DispUnit != null && (DispUnit.Type == ConfParameterType.String || DispUnit.Type == ConfParameterType.VarString));
            }
            //USERS
            ConfSection userSection = configuration.Definition.SectionsByAddress[SectionUsersAddress];
            bool user = false;
            ConfParameter userid = null, userLogin = null, userCaption = null;
            if (userSection != null)
            {
                userid = userSection.GetParameter(ParameterUserId);
                userLogin = userSection.GetParameter(ParameterUserLogin);
                userCaption = userSection.GetParameter(ParameterUserUsername);
                // Login must be an integer parameter, because it is later formatted into the
                // user's login string.
                user = (userid != null && userid.Type == ConfParameterType.Integer
                    && userLogin != null && userLogin.Type == ConfParameterType.Integer
                    && userCaption != null && userCaption.IsStringType);
            }
            //ACTIONS
            ConfSection actionSection = configuration.Definition.SectionsByAddress[SectionActionsAddress];
            bool action = false;
            ConfParameter actionid = null, actionCode = null, actionCaption = null;
            if (actionSection != null)
            {
                actionid = actionSection.GetParameter(ParameterActionId);
                actionCaption = actionSection.GetParameter(ParameterActionCaption);
                actionCode = actionSection.GetParameter(Eldarix.ParameterActionCode);
                // The action code must be a binary-typed parameter, since its raw Data is wrapped
                // into a BinaryBuffer.
                action = (actionid != null && actionid.Type == ConfParameterType.Integer
                    && actionCaption != null && actionCaption.IsStringType
                    && actionCode != null && actionCode.IsBinaryType);
            }
            //TEXTS
            ConfSection textSection = configuration.Definition.SectionsByAddress[Eldarix.SectionTextsAddress];
            bool text = false;
            ConfParameter textId = null, textText = null, textLongText = null;
            if (textSection != null)
            {
                textId = textSection.GetParameter(ParameterTextId);
                textText = textSection.GetParameter(ParameterTextText);
                textLongText = textSection.GetParameter(ParameterTextLongText);
                // Both text parameters must be defined as strings for the section to count, even
                // though each object needs only one of them.
                text = (textId != null && textId.Type == ConfParameterType.Integer
                    && textText != null && textText.IsStringType
                    && textLongText != null && textLongText.IsStringType);
            }

            // First pass over everything except datapoints. Objects that are invalid or have no
            // Item are ignored, and each object is matched by its section address, so one object
            // lands in at most one list.
            for (int o = 0; o < configuration.Objects.Count; o++)
            {
                if (configuration.Objects[o].IsValid && configuration.Objects[o].Item != null)
                {
                    bool active = (bool)configuration.Objects[o].IsActive;

                    //parse rtu object
                    if ((configuration.Objects[o].Item.Section.Address == SectionRTUAddress) && rtu)
                    {

                        // Ids are masked to their low 32 bits before being narrowed to uint.
                        UInt64 idlongval = configuration.Objects[o].Values[id.Id].UIntValue;
                        string captionval = configuration.Objects[o].Values[caption.Id].TextValue;
                        string nameval = configuration.Objects[o].Values[name.Id].TextValue;
                        config.RTUs.Add(new DeviceObject(active, (uint)(idlongval & 0xFFFFFFFF), captionval, nameval, 0u));
                    }

                    //Users
                    if ((configuration.Objects[o].Item.Section.Address == SectionUsersAddress) && user)
                    {
                        UInt64 uidlongval = configuration.Objects[o].Values[userid.Id].UIntValue;
                        string captionval = configuration.Objects[o].Values[userCaption.Id].TextValue;
                        UInt32 login = configuration.Objects[o].Values[userLogin.Id].UIntValue;
                        // Invariant culture keeps the login a plain digit string such as "1234"
                        // whatever the current culture is.
                        config.Users.Add(new DeviceUser(active, (uint)(uidlongval & 0xFFFFFFFF), login.ToString(System.Globalization.CultureInfo.InvariantCulture), captionval));
                    }

                    //Actions
                    if ((configuration.Objects[o].Item.Section.Address == SectionActionsAddress) && action)
                    {
                        UInt64 aidlongval = configuration.Objects[o].Values[actionid.Id].UIntValue;
                        string captionval = configuration.Objects[o].Values[actionCaption.Id].TextValue;
                        BinaryBuffer code = new BinaryBuffer(configuration.Objects[o].Values[actionCode.Id].Data);
                        config.SPLActions.Add(new DeviceSPLAction(active, (uint)(aidlongval & 0xFFFFFFFF), captionval, code));
                    }
                    //Texts
                    if ((configuration.Objects[o].Item.Section.Address == SectionTextsAddress) && text)
                    {

                        UInt64 tidlongval = configuration.Objects[o].Values[textId.Id].UIntValue;
                        string textval;
                        // An item may lack parameters its section defines: the short text wins
                        // when present, the long text is used otherwise, and an item with neither
                        // is skipped by continue without adding a text.
                        if (configuration.Objects[o].Item.Parameters[textText.Id] != null) textval = configuration.Objects[o].Values[textText.Id].TextValue;
                        else if (configuration.Objects[o].Item.Parameters[textLongText.Id] != null) textval = configuration.Objects[o].Values[textLongText.Id].TextValue;
                        else continue;

                        config.Texts.Add(new DeviceText(active, (uint)(tidlongval & 0xFFFFFFFF), textval));
                    }
                }
            }

            //Datapoints
            for (int o = 0; o < configuration.Objects.Count; o++)
            {
                // Second pass, run only after all texts are collected: ParseDispUnit looks up text
                // ids in config.Texts, so parsing datapoints in the first loop would miss text
                // objects that come after them.
                if (configuration.Objects[o].IsValid && configuration.Objects[o].Item != null)
                {
                    bool active = (bool)configuration.Objects[o].IsActive;

                    //parse datapoint object
                    if ((configuration.Objects[o].Item.Section.Address == SectionDatapointsAddress) && datapoint)
                    {

                        // The same id is passed twice to DeviceDataPoint, as the second and the
                        // fifth argument.
                        uint idEdit = (uint)(configuration.Objects[o].Values[DatapointId.Id].UIntValue & 0xffffffff);
                        string captionEdit = configuration.Objects[o].Values[DatapointCaption.Id].TextValue;
                        string nameEdit = configuration.Objects[o].Values[DatapointName.Id].TextValue;

                        ulong userLimitsSupervising;
                        // A missing optional parameter counts as 0, so it adds nothing to the
                        // supervising-or-archiving flag built below.
                        if (UserLimitsSupervising != null) userLimitsSupervising = configuration.Objects[o].Values[UserLimitsSupervising.Id].ULongValue; else userLimitsSupervising = 0;
                        ulong archiving;
                        if (Archiving != null) archiving = configuration.Objects[o].Values[Archiving.Id].ULongValue; else archiving = 0;
                        // Unknown raw type codes become DataPointType.None, which also keeps the
                        // datapoint out of the digital unit parsing.
                        DataPointType dataType = Eldarix.ConvertToDataPointType(configuration.Objects[o].Values[DataType.Id].ULongValue);
                        ValueFormat valueFormat = ValueFormat.Default;
                        // After trimming, a unit that is a case-sensitive marker selects a value
                        // format and leaves no unit: "#t" time, "#d" date, "#a" date-time, and the
                        // uppercase forms the time, date or date-time of the value. "##" escapes a
                        // literal "#"; any other text stays the unit unchanged.
                        string unit = configuration.Objects[o].Values[DispUnit.Id].TextValue.Trim();
                        if (unit.Equals("#t"))
                        {
                            unit = String.Empty; valueFormat = ValueFormat.AsTime;
                        }
                        else if (unit.Equals("#d"))
                        {
                            unit = String.Empty; valueFormat = ValueFormat.AsDate;
                        }
                        else if (unit.Equals("#a"))
                        {
                            unit = String.Empty; valueFormat = ValueFormat.AsDateTime;
                        }
                        else if (unit.Equals("#T"))
                        {
                            unit = String.Empty; valueFormat = ValueFormat.TimeOfValue;
                        }
                        else if (unit.Equals("#D"))
                        {
                            unit = String.Empty; valueFormat = ValueFormat.DateOfValue;
                        }
                        else if (unit.Equals("#A"))
                        {
                            unit = String.Empty; valueFormat = ValueFormat.DateTimeOfValue;
                        }
                        else if (unit.Equals("##"))
                            unit = "#";

                        // Only digital datapoints split their unit into a label and false/true
                        // texts; other types keep the unit and leave both texts null.
                        string OutPutUnit = unit;
                        string FalseText = null;
                        string TrueText = null;
                        if (dataType == DataPointType.Digital)
                            ParseDispUnit(unit, config.Texts, out OutPutUnit, out FalseText, out TrueText);

                        // The boolean argument is true when either UserLimitsSupervising or
                        // Archiving is nonzero: 0 and 3 give true, 0 and 0 give false.
                        DeviceDataPoint dp = new DeviceDataPoint(active, idEdit, captionEdit, nameEdit, idEdit, (userLimitsSupervising > 0) || (archiving > 0), dataType, valueFormat, OutPutUnit, FalseText, TrueText);
                        // DispScaleDivision is set after construction from the float parameter
                        // value.
                        dp.DispScaleDivision = configuration.Objects[o].Values[dispScaleDivision.Id].FloatValue;
                        config.DataPoints.Add(dp);
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Parses "unit$falseId trueId", where "$$" stands for a literal dollar. For "V$12 13" the
        /// loop stops at index 1, Unit becomes "V", Text is "12 13", and texts 12 and 13 become
        /// FalseText and TrueText. With no lone '$' the whole input is returned as the unit; ids
        /// that fail to parse or match no text leave that text null.
        /// </summary>
        private static void ParseDispUnit(string DispUnit, DeviceTextList Texts, out string Unit, out string FalseText, out string TrueText)
        {
            Unit = String.Empty;
            FalseText = null;
            TrueText = null;


            // Null or empty input returns an empty unit and no texts.
            if (String.IsNullOrEmpty(DispUnit)) return;

            int i;
            // Finds the first '$' not followed by another '$'; a doubled pair is stepped over so
            // it never counts as the separator.
            for (i = 0; i < DispUnit.Length; i++)
            {
                if (DispUnit[i] == '$')
                {
                    if (i + 1 >= DispUnit.Length) break;
                    if (DispUnit[i + 1] != '$') break;
                    i++;    //additional i++ in while statement = i += 2
                }
            }

            // The scan reached the end without finding a lone separator.
            if (i >= DispUnit.Length)
            {
                Unit = DispUnit;
                return;
            }

            Unit = DispUnit.Substring(0, i).Trim().Replace("$$", "$");

            // A separator in the last position leaves nothing after it, so "V$" gives Unit "V" and
            // no texts.
            if (i >= DispUnit.Length - 1) return;

            string Text = DispUnit.Substring(i + 1).Replace("$$", "$");
            i = Text.IndexOf(' ');

            // The two ids must be separated by a space; "V$12" gives no FalseText even though 12
            // is a number.
            if (i < 0) return;

            uint id;
            if (UInt32.TryParse(Text.Substring(0, i).Trim(), out id))
            {
                IDeviceText text = Texts.FindObjectId(id);
                if (text != null) FalseText = text.Text;
            }

            // The true id is read only when something follows the space.
            if (i < Text.Length - 1)
                if (UInt32.TryParse(Text.Substring(i + 1), out id))
                {
                    IDeviceText text = Texts.FindObjectId(id);
                    if (text != null) TrueText = text.Text;
                }
        }


        /// <summary>
        /// Převede DataType z konfigurace RTU na jeho DataPointType.
        /// </summary>
        /// <param name="type">DataType z konfigurace RTU</param>
        /// <returns></returns>
        public static DataPointType ConvertToDataPointType(UInt64 type)
        {
            // Maps the raw codes 2, 3, 4, 6, 7 and 11 from the constants above; any other code,
            // such as 5, maps to None.
            switch (type)
            {
                case Eldarix.DataTypeDigital:
                    return Devices.DataPointType.Digital;
                case Eldarix.DataTypeDoubleDigital:
                    return Devices.DataPointType.DoubleDigital;
                case Eldarix.DataTypeAnalog:
                    return Devices.DataPointType.Analog;
                case Eldarix.DataTypeCounter:
                    return Devices.DataPointType.Counter;
                case Eldarix.DataTypeLongCounter:
                    return Devices.DataPointType.LongCounter;
                case Eldarix.DataTypeInteger:
                    return Devices.DataPointType.Integer;
                default:
                    return Devices.DataPointType.None;
            }
        }

        /// <summary>
        /// Opens the file read-only while allowing other readers, scans it with the stream overload
        /// and always closes it; errors from opening the file propagate, while errors on close are
        /// swallowed.
        /// </summary>
        public static string GetSoftwareVersion(string FileName)
        {
            FileStream Stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                return GetSoftwareVersion(Stream);
            }
            finally
            {
                try { Stream.Close(); }
                catch { }
                Stream = null;
            }
        }

        /// <summary>
        /// Reads byte by byte looking for 'v', two digits, '.', two digits, '.', four digits and a
        /// zero byte, and returns the 11 characters before the zero, e.g. "v01.02.0003". Returns an
        /// empty string for a null or unreadable stream or when the end comes without a full match.
        /// The stream is left positioned just after the matched zero byte.
        /// </summary>
        public static string GetSoftwareVersion(Stream Stream)
        {
            if (Stream == null || !Stream.CanRead) return String.Empty;
            int num;
            StringBuilder sb = new StringBuilder();

            num = Stream.ReadByte();

            while (num >= 0)
            {
                if (num == 'v')
                {

                    // A previous partial match may have left characters in the builder.
                    sb.Length = 0;
                    sb.Append('v');

                    num = Stream.ReadByte();
                    int i = 1;
                    bool stop = false;

                    // i is the position after the 'v': 1-2, 4-5 and 7-10 must be digits, 3 and 6
                    // dots, and 11 the terminating zero.
                    while (!stop && num >= 0 && i <= 11)
                    {
                        switch (i)
                        {
                            case 1:
                            case 2:
                            case 4:
                            case 5:
                            case 7:
                            case 8:
                            case 9:
                            case 10:
                                if (IsDigit(num)) sb.Append((char)num);
                                else stop = true;
                                break;
                            case 3:
                            case 6:
                                if (num == '.') sb.Append('.');
                                else stop = true;
                                break;
                            case 11:
                                if (num != 0) stop = true;
                                else return sb.ToString();
                                break;
                        }
                        // On a mismatch the current byte is not consumed, so the outer loop tests
                        // it again and a 'v' that broke one attempt can start the next.
                        if (!stop)
                        {
                            num = Stream.ReadByte();
                            i++;
                        }
                    }

                }
                else
                {
                    num = Stream.ReadByte();
                }
            }

            return String.Empty;
        }


        /// <summary>
        /// A null buffer gives an empty string; otherwise the buffer is copied to an array and
        /// scanned by the byte-array overload.
        /// </summary>
        public static string GetSoftwareVersion(BinaryBuffer Buffer, bool SwVersion2)
        {
            if (Buffer == null) return String.Empty;
            return GetSoftwareVersion(Buffer.ToArray(),SwVersion2);
        }

        public static string GetSoftwareVersion(Byte[] Data, bool SwVersion2)
        {
            //v<XX>.<XX>.<XXXX>

            if (Data == null) return String.Empty;
            // The bound keeps i + 11 inside the array, so arrays shorter than 12 bytes never
            // match.
            for (int i = 0; i < Data.Length - 11; i++)
            {
                if (Data[i] == 'v' && Data[i + 3] == '.' && Data[i + 6] == '.' && Data[i + 11] == 0 && IsDigit(Data[i + 1]) && IsDigit(Data[i + 2]) && IsDigit(Data[i + 4]) && IsDigit(Data[i + 5]) && IsDigit(Data[i + 7]) && IsDigit(Data[i + 8]) && IsDigit(Data[i + 9]) && IsDigit(Data[i + 10]))
                {
                    // Without SwVersion2 the 11-byte tag is returned; with it, the 7 bytes right
                    // after the zero terminator are returned instead, which needs at least 7 more
                    // bytes in the array or Encoding.GetString throws ArgumentOutOfRangeException.
                    if (!SwVersion2)
                        return System.Text.Encoding.ASCII.GetString(Data, i, 11);
                    else return System.Text.Encoding.ASCII.GetString(Data, i + 12, 7);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// 48 to 57 are the ASCII codes of '0' to '9'.
        /// </summary>
        private static bool IsDigit(int b)
        {
            if (b >= 48 && b <= 57) return true;
            return false;
        }

        /// <summary>
        /// Values 4 to 6 have no name, so casting those raw numbers yields unnamed enum values.
        /// </summary>
        public enum BatteryStates
        {
            NotConnected = 0,
            LowEnergy = 1,
            MediumEnergy = 2,
            BigEnergy = 3,
            PowerSource = 7
        }

        /// <summary>
        /// Plain int constants rather than an enum, so any int can be passed where one of these is
        /// expected; Unknown is -1.
        /// </summary>
        public static class SecurityLogAction
        {
            public const int Unknown = -1;
            public const int LoginRequest = 0;
            public const int LoginOK = 1;
            public const int InvalidLogin = 2;
            public const int Logout = 3;
            public const int AutoLogout = 4;
            public const int ServiceCommand = 5;
        }

        public static class SPLDebugOutputFormat
        {
            public const int None = 0;
            public const int OnlyHeaders = 1;
            public const int OnlyDebugInstructions = 2;
            public const int All = 3;
        }

        /// <summary>
        /// Member values are indexes, not rates; the rate text lives in each Description attribute,
        /// and Auto and Unknown take 254 and 255.
        /// </summary>
        public enum Baudrate
        {
            [System.ComponentModel.Description("300 Bd")]
            Bd300 = 0,

            [System.ComponentModel.Description("600 Bd")]
            Bd600 = 1,

            [System.ComponentModel.Description("1200 Bd")]
            Bd1200 = 2,

            [System.ComponentModel.Description("2400 Bd")]
            Bd2400 = 3,

            [System.ComponentModel.Description("4800 Bd")]
            Bd4800 = 4,

            [System.ComponentModel.Description("9600 Bd")]
            Bd9600 = 5,

            [System.ComponentModel.Description("19200 Bd")]
            Bd19200 = 6,

            [System.ComponentModel.Description("38400 Bd")]
            Bd38400 = 7,

            [System.ComponentModel.Description("57600 Bd")]
            Bd57600 = 8,

            [System.ComponentModel.Description("115200 Bd")]
            Bd115200 = 9,

            [System.ComponentModel.Description("230400 Bd")]
            Bd230400 = 10,

            [System.ComponentModel.Description("460800 Bd")]
            Bd460800 = 11,

            [System.ComponentModel.Description("921600 Bd")]
            Bd921600 = 12,

            Auto = 254,

            Unknown = 255
        }

        #region class CalibrationRecord

        /// <summary>
        /// One calibration point: an AD reading and its voltage, plus the slope k and offset q of
        /// the line from this point to the next, filled in by CalibrationRecordsList.GetBytes.
        /// Serialized as six 4-byte fields, 24 bytes in total.
        /// </summary>
        public class CalibrationRecord
        {
            public const int RecordSize = 24;

            #region field/property

            /// <summary>
            /// New records take the creation time; NaN marks numeric fields not yet set and is
            /// written out as a float NaN.
            /// </summary>
            private DateTime datetime = DateTime.Now;
            public DateTime DateTime
            {
                get { return datetime; }
                set { datetime = value; }
            }

            private double voltage = Double.NaN;
            public double Voltage
            {
                get { return voltage; }
                set { voltage = value; }
            }

            /// <summary>
            /// Stays null until set; GetBytes throws and the list refuses the record while it is
            /// null, because it is the list key.
            /// </summary>
            private Nullable<int> adValue;
            public Nullable<int> ADValue
            {
                get { return adValue; }
                set { adValue = value; }
            }

            private double temperature = Double.NaN;
            public double Temperature
            {
                get { return temperature; }
                set { temperature = value; }
            }

            private double _k = double.NaN;
            public double k
            {
                get { return _k; }
                set { _k = value; }
            }

            private double _q = double.NaN;
            public double q
            {
                get { return _q; }
                set { _q = value; }
            }

            /// <summary>
            /// Not serialized by GetBytes or FromBytes.
            /// </summary>
            public object Tag { get; set; }

            #endregion

            #region methods

            /// <summary>
            /// Field order must match FromBytes: time, voltage, AD value, temperature, k, q.
            /// Doubles are narrowed to float, so values read back carry only single precision, and
            /// BinaryWriter writes them little-endian.
            /// </summary>
            public byte[] GetBytes()
            {
                if (!ADValue.HasValue) throw new InvalidOperationException("Missing ADValue");
                // The constructor argument is only the initial capacity.
                BinaryWriter bw = new BinaryWriter(new MemoryStream(RecordSize));
                try
                {
                    bw.Write(Evrivik.Utils.DateTimeToEvrivikTime(DateTime));
                    bw.Write(Convert.ToSingle(Voltage));
                    bw.Write(ADValue.Value);
                    bw.Write(Convert.ToSingle(Temperature));
                    bw.Write(Convert.ToSingle(k));
                    bw.Write(Convert.ToSingle(q));
                    return (bw.BaseStream as MemoryStream).ToArray();
                }
                finally
                {
                    bw.Close();
                }
            }

            /// <summary>
            /// Fills this instance rather than creating a new one, and returns it so calls can be
            /// chained.
            /// </summary>
            public CalibrationRecord FromBytes(byte[] buffer)
            {
                return FromBytes(buffer, 0);
            }

            public CalibrationRecord FromBytes(byte[] buffer, int offset)
            {
                // A 24-byte window over the buffer; fewer than 24 bytes after offset makes the
                // MemoryStream constructor throw.
                BinaryReader br = new BinaryReader(new MemoryStream(buffer, offset, CalibrationRecord.RecordSize));
                try
                {
                    // The time is read as UInt32 and converted back with the matching Utils
                    // helper.
                    DateTime = Evrivik.Utils.EvrivikTimeToDateTime(br.ReadUInt32());
                    Voltage = br.ReadSingle();
                    ADValue = br.ReadInt32();
                    Temperature = br.ReadSingle();
                    k = br.ReadSingle();
                    q = br.ReadSingle();
                    return this;
                }
                finally
                {
                    br.Close();
                }
            }


            /// <summary>
            /// Computes error in [%] of specified range
            /// </summary>
            /// <param name="k"></param>
            /// <param name="q"></param>
            /// <param name="scale"></param>
            /// <returns></returns>
            public double GetError(double k, double q, double scale)
            {
                // The error is the measured voltage minus the fitted voltage, as a percent of
                // scale: k 0.001, q 0, AD 1000, voltage 1.02 and scale 10 give (1.02 - 1.0) / 10 *
                // 100 = 0.2. NaN when the AD value is missing.
                return (ADValue.HasValue)
                    ? (Voltage - (k * ADValue.Value + q)) / scale * 100.0
                    : Double.NaN;
            }


            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                // Formatted with the current culture; a null AD value prints as empty brackets.
                sb.AppendFormat("ADValue: [{0}]", ADValue);
                sb.AppendFormat(", Voltage: [{0}]", Voltage);

                return sb.ToString();
            }
            #endregion

        }

        #endregion

        /// <summary>
        /// Represents Calibration data saved in Sensor config memory. List of CalibrationRecords.
        /// </summary>
        public class CalibrationRecordsList : IList<CalibrationRecord>
        {
            #region field/property

            /// <summary>
            /// Keyed by ADValue, so records stay in ascending AD order with at most one record per
            /// AD value, and index access follows that order, not insertion order.
            /// </summary>
            private SortedList<int, CalibrationRecord> list;

            /// <summary>
            /// Starts as bipolar 16-bit; GetBytes, ComputeCalibrationCoefficients and FromBytes
            /// update it from the lowest and highest AD values.
            /// </summary>
            private ADConverterType converterType = ADConverterType.Bipolar;
            public ADConverterType ConverterType
            {
                get { return converterType; }
                set { converterType = value; }
            }

            private ADConverterRange converterRange = ADConverterRange.Bits16;
            public ADConverterRange ConverterRange
            {
                get { return converterRange; }
                set { converterRange = value; }
            }
            #endregion

            #region ctor

            public CalibrationRecordsList()
            {
                list = new SortedList<int, CalibrationRecord>();
            }

            #endregion

            #region IList members, methods

            public int IndexOf(CalibrationRecord item)
            {
                return list.IndexOfValue(item);
            }

            /// <summary>
            /// The index is ignored: the record goes to its sorted place, replacing any record with
            /// the same AD value.
            /// </summary>
            public void Insert(int index, CalibrationRecord item)
            {
                Merge(item);
            }

            public void RemoveAt(int index)
            {
                list.RemoveAt(index);
            }

            public CalibrationRecord this[int index]
            {
                get
                {
                    return list.Values[index];
                }
                set
                {
                    // Assigning by index also merges by AD value, so the record may end up at
                    // another index or replace a different record.
                    Merge(value);
                }
            }

            #region extended functionality

            /// <summary>
            /// Returns null when no record has that AD value.
            /// </summary>
            public CalibrationRecord Find(int adValue)
            {
                CalibrationRecord cr;
                list.TryGetValue(adValue, out cr);
                return cr;
            }

            /// <summary>
            /// Adds or replaces the record stored under its AD value; returns true when the key was
            /// new and false when an existing record was replaced.
            /// </summary>
            public bool Merge(CalibrationRecord item)
            {
                if (item == null) throw new ArgumentNullException("item");
                if (!item.ADValue.HasValue) throw new ArgumentException("IsValid property must be true");

                bool add = !list.ContainsKey(item.ADValue.Value);
                list[item.ADValue.Value] = item;

                return add;
            }

            public bool ContainsKey(int advalue)
            {
                return list.ContainsKey(advalue);
            }
            #endregion
            #endregion

            #region ICollection members, methods

            void ICollection<CalibrationRecord>.Add(CalibrationRecord item)
            {
                if (item == null) throw new ArgumentNullException("item");
                if (!item.ADValue.HasValue) throw new ArgumentException("IsValid property must be true");

                // Same rules as Merge, without reporting whether the key was new.
                list[item.ADValue.Value] = item;
            }

            /// <summary>
            /// Clears list of CalibrationRecords.
            /// </summary>
            public void Clear()
            {
                list.Clear();
            }

            public bool Contains(CalibrationRecord item)
            {
                // CalibrationRecord does not override Equals, so this finds the same instance, not
                // an equal record.
                return list.ContainsValue(item);
            }

            /// <summary>
            /// Determines whether the SortedList contains the specific key.
            /// </summary>
            /// <param name="adValue">The key to locate in the SortedList.</param>
            /// <returns>True if the SortedList contains an element with the specified key; otherwise, false.</returns>
            public bool Contains(int adValue)
            {
                return list.ContainsKey(adValue);
            }

            public void CopyTo(CalibrationRecord[] array, int arrayIndex)
            {
                if (array == null) throw new ArgumentNullException("array is null.");
                if (arrayIndex < 0) throw new ArgumentOutOfRangeException("arrayIndex is less than 0.");
                // This check applies even to an empty list, so arrayIndex must always be below the
                // array length.
                if (arrayIndex >= array.Length) throw new ArgumentException("arrayIndex is equal to or greater than the length of array.");
                if (arrayIndex + Count > array.Length) throw new ArgumentException("The number of elements in the source is greater than the available space from arrayIndex to the end of the destination array.");
                for (int i = 0; i < Count; i++)
                {
                    array[arrayIndex + i] = this[i];
                }
            }

            public int Count
            {
                get { return list.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public bool Remove(CalibrationRecord item)
            {
                // Removes only when this very instance is stored; it is then removed by its AD
                // key.
                return (Contains(item)) ? list.Remove(item.ADValue.Value) : false;
            }

            /// <summary>
            /// Removes the element with the specified key from the SortedList.
            /// </summary>
            /// <param name="adValue">The key of the element to remove.</param>
            /// <returns>True if the element is successfully removed; otherwise, false. This method also returns false if key was not found in the original SortedList.</returns>
            public bool Remove(int adValue)
            {
                return list.Remove(adValue);
            }
            #endregion

            #region IEnumerable<T> members, methods

            public IEnumerator<CalibrationRecord> GetEnumerator()
            {
                // Enumeration follows ascending AD value.
                return list.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
            #endregion

            #region binary

            /// <summary>
            /// Serializes this to bytes. CalibrationRecordsList must include at least 2 calibration records.
            /// </summary>
            /// <returns></returns>
            public byte[] GetBytes()
            {
                // At least two points are needed to define a line; fewer gives null, not an empty
                // array.
                if (Count < 2) return null;

                CalibrationRecord minrecord = new CalibrationRecord();
                CalibrationRecord maxrecord = new CalibrationRecord();

                double k, q;

                // The converter type and range are refreshed from the lowest and highest stored AD
                // values, then the full range limits minad and maxad are fetched for the end
                // records.
                Utils.UpdateADConverter(this[0].ADValue.Value, this[Count - 1].ADValue.Value, ref converterType, ref converterRange);
                long minad, maxad;
                Utils.GetADConverterRangeValues(ConverterType, ConverterRange, out minad, out maxad);

                // The end records extrapolate the outer segments to the limits of the converter
                // range. With first points (1000, 1.0) and (2000, 2.0), k is 0.001 and q is 0, so
                // a minad of 0 gives a voltage of 0. Convert.ToInt32 throws OverflowException if a
                // limit does not fit an int.
                ComputeLinearCoefficients(this[0].ADValue.Value, this[0].Voltage, this[1].ADValue.Value, this[1].Voltage, out k, out q);
                minrecord.ADValue = Convert.ToInt32(minad);
                minrecord.Voltage = minad * k + q;

                ComputeLinearCoefficients(this[Count - 2].ADValue.Value, this[Count - 2].Voltage, this[Count - 1].ADValue.Value, this[Count - 1].Voltage, out k, out q);
                maxrecord.ADValue = Convert.ToInt32(maxad);
                maxrecord.Voltage = maxad * k + q;

                // Each k and q describe the segment to the next point: minrecord covers min to
                // first point, each stored record the segment to its successor, and the last one
                // the segment to maxrecord, which keeps NaN. This writes into the stored records,
                // so GetBytes changes the list's contents; a zero-width segment leaves them
                // unchanged.
                if (ComputeLinearCoefficients(minrecord.ADValue.Value, minrecord.Voltage, this[0].ADValue.Value, this[0].Voltage, out k, out q))
                {
                    minrecord.k = k;
                    minrecord.q = q;
                }


                for (int i = 0; i < Count - 1; i++)
                {
                    if (ComputeLinearCoefficients(this[i].ADValue.Value, this[i].Voltage, this[i + 1].ADValue.Value, this[i + 1].Voltage, out k, out q))
                    {
                        this[i].k = k;
                        this[i].q = q;
                    }
                }

                if (ComputeLinearCoefficients(this[Count - 1].ADValue.Value, this[Count - 1].Voltage, maxrecord.ADValue.Value, maxrecord.Voltage, out k, out q))
                {
                    this[Count - 1].k = k;
                    this[Count - 1].q = q;
                }

                // Output is minrecord, the stored records in ascending AD order, then maxrecord:
                // (Count + 2) * 24 bytes, e.g. 120 bytes for three points.
                BinaryWriter bw = new BinaryWriter(new MemoryStream());
                try
                {
                    //Min
                    bw.Write(minrecord.GetBytes());
                    //Rest
                    foreach (CalibrationRecord cr in this)
                        bw.Write(cr.GetBytes());
                    bw.Write(maxrecord.GetBytes());

                    return (bw.BaseStream as MemoryStream).ToArray();
                }
                finally
                {
                    bw.Close();
                }
            }

            /// <summary>
            /// Fills list of CalibrationRecords with values contained in bytes.
            /// </summary>
            /// <param name="buffer"></param>
            public void FromBytes(byte[] buffer)
            {
                FromBytes(buffer, 0);
            }

            /// <summary>
            /// Clears the list first, so a null buffer or one whose length after offset is not a
            /// multiple of 24 leaves it empty. The first record is kept as min and the last as max,
            /// outside the list; only records between them are merged. Data written by GetBytes
            /// from n points reads back as those n points, while one or two records give an empty
            /// list.
            /// </summary>
            public void FromBytes(byte[] buffer, int offset)
            {
                Clear();
                if (buffer == null || (buffer.Length - offset) % CalibrationRecord.RecordSize != 0) return;
                CalibrationRecord min = null;
                CalibrationRecord max = null;
                while (offset + CalibrationRecord.RecordSize <= buffer.Length)
                {
                    CalibrationRecord item = new CalibrationRecord();
                    item.FromBytes(buffer, offset);
                    offset += CalibrationRecord.RecordSize;

                    // A record is last when no further full record fits after it.
                    if (min == null) min = item;
                    else if (offset + CalibrationRecord.RecordSize > buffer.Length) max = item;
                    else Merge(item);
                }

                //#ADConverter
                if (min != null && max != null && min != max)
                {
                    // The converter type and range are derived from the AD values of the two end
                    // records; when either is missing the previous settings stay.
                    Utils.GetADConverter(min.ADValue.Value, max.ADValue.Value, out converterType, out converterRange);
                }
            }

            #endregion

            #region linear

            /// <summary>
            /// Computes calibration coefficients based on least squares method.
            /// </summary>
            /// <param name="k"></param>
            /// <param name="q"></param>
            /// <returns></returns>
            public bool ComputeCalibrationCoefficients(out double k, out double q)
            {
                // Least squares fit over all points: k = (n*Sxy - Sx*Sy) / (n*Sxx - Sx*Sx) and q =
                // (Sy*Sxx - Sx*Sxy) over the same denominator. Points (0, 1) and (1, 3) give
                // denominator 1, k = 2 and q = 1. Fewer than two points return false with both set
                // to 0.
                if (Count < 2) { k = q = 0; return false; }

                double sy = 0, sx2 = 0, sx = 0, sxy = 0;

                foreach (CalibrationRecord record in this)
                {
                    sy += record.Voltage;
                    // Casting before multiplying avoids int overflow: 50000 squared is 2.5e9,
                    // beyond int.MaxValue.
                    sx2 += (double)record.ADValue.Value * (double)record.ADValue.Value;
                    sx += record.ADValue.Value;
                    sxy += record.Voltage * record.ADValue.Value;
                }

                // AD values are unique keys, so with two or more points the denominator is
                // positive and never zero.
                q = (sy * sx2 - sx * sxy) / (Count * sx2 - sx * sx);
                k = (Count * sxy - sx * sy) / (Count * sx2 - sx * sx);

                // The fit also refreshes the converter settings from the lowest and highest AD
                // values.
                Utils.UpdateADConverter(this[0].ADValue.Value, this[Count - 1].ADValue.Value, ref converterType, ref converterRange);

                return true;
            }

            /// <summary>
            /// Line through two points: (1000, 1.0) and (2000, 2.0) give k = (1.0 - 2.0) / (1000 -
            /// 2000) = 0.001 and q = 1.0 - 0.001 * 1000 = 0. Equal x values return false with k and
            /// q set to 0.
            /// </summary>
            private bool ComputeLinearCoefficients(double x1, double y1, double x2, double y2, out double k, out double q)
            {
                if (x1 == x2)
                {
                    k = q = 0;
                    return false;
                }

                k = (y1 - y2) / (x1 - x2);
                q = y1 - k * x1;
                return true;
            }

            #endregion
        }

    }
}
