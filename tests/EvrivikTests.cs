/*
 * Exercises the core library in two classes. EvrivikJobTests works end to end through the
 * library's own types: typed byte buffers, configurations carried to the device binary and back,
 * generated and compiled item tests, the Eldarix parse, the zipped XML database, saved connection
 * settings, hex firmware, archives, CSV, SUIDs, hashes and SQL statements. It creates a temporary
 * directory for each test and deletes it in Dispose. EvrivikRuleTests checks the smaller rules
 * these jobs rest on, such as format parsing, value formatting, time clamping, CRC16, byte order
 * and Utils helpers, and reuses InputsDefinition from the first class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Conversion;
using Evrivik.CRC;
using Evrivik.Devices;
using Xunit;
using Enum = Evrivik.Classes.Enum;

namespace Evrivik.Tests
{
    /// <summary>The jobs of Evrivik.dll, each through the library's own classes as their callers use them.</summary>
    public class EvrivikJobTests : IDisposable
    {
        /// <summary>
        /// A unique folder under the system temp path for each test instance, since xUnit builds a
        /// new instance for every test. Dispose deletes it with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "evrivik-test-" + Guid.NewGuid().ToString("N"));

        public EvrivikJobTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Settings flags that make a parameter shown and editable. They are kept as an int because
        /// AddParameter takes the settings as an int.
        /// </summary>
        const int Visible = (int)(ConfParameterSettings.Visible | ConfParameterSettings.Editable);

        /// <summary>A definition of one section (address 4) with one item (address 1) of typed parameters.</summary>
        internal static ConfDefinition InputsDefinition()
        {
            EnumList enums = new EnumList();
            // Enum 5, Modes, has Off as 0 and On as 1. Parameter 13 takes its texts from it, and
            // the bits test in EvrivikRuleTests uses these names as bit names.
            Enum modes = enums.Add(5, "Modes", "Modes", string.Empty);
            modes.Values.Add(0, "Off", "Off", -1, Color.Empty, Color.Empty, string.Empty, null);
            modes.Values.Add(1, "On", "On", -1, Color.Empty, Color.Empty, string.Empty, null);
            ConfDefinition definition = new ConfDefinition((byte)ConfDefinition.ToType(ConfDefinition.EldarixConfiguration, 1), enums);
            // Section id 1 sits at address 4 and item id 20 at address 1. The ids index Sections
            // and Items, while AddObject and the binary use the addresses.
            ConfSection section = definition.AddSection(1, "Inputs", "Inputs", 4, 0, string.Empty);
            ConfItem item = section.AddItem(20, "Input", "Input", 1, 0, 0, string.Empty);
            // Id is the key and is numbered from 1, so new objects get 1, 2 and so on.
            item.AddParameter(section.AddParameter(10, "Id", "Id", (int)ConfParameterType.Integer, 2, 0, Visible, "key|autonumber(1)", string.Empty), null);
            // Caption is required and is shown as the item's caption; its default is Input.
            item.AddParameter(section.AddParameter(11, "Caption", "Caption", (int)ConfParameterType.String, 16, 0, Visible | (int)ConfParameterSettings.ItemCaption, "required", string.Empty), "Input");
            // Gain shows two decimals and must lie in 0 to 100; its default is 1.5.
            item.AddParameter(section.AddParameter(12, "Gain", "Gain", (int)ConfParameterType.Float, 4, 0, Visible, "0.00|range(0,100)", string.Empty), "1.5");
            // Mode takes its text from enum 5; its default 1 is On.
            item.AddParameter(section.AddParameter(13, "Mode", "Mode", (int)ConfParameterType.Integer, 1, 5, Visible, string.Empty, string.Empty), "1");
            item.AddParameter(section.AddParameter(14, "Note", "Note", (int)ConfParameterType.VarString, 0, 0, Visible, string.Empty, string.Empty), null);
            // Data holds 4 bytes with the big-endian flag; the hex text 0x01020304 comes back as
            // bytes 1, 2, 3, 4.
            item.AddParameter(section.AddParameter(15, "Data", "Data", (int)ConfParameterType.Binary, 4, 0, Visible | (int)ConfParameterSettings.BigEndian, string.Empty, string.Empty), null);
            return definition;
        }

        [Fact]
        public void BinaryBufferReadsAndWritesInBothByteOrders()
        {
            BinaryBuffer buffer = new BinaryBuffer();
            buffer.SetUInt16(0, 0x1234);
            buffer.SetUInt32(2, 0x89ABCDEF, EndianBitConverter.Big);
            buffer.Converter = EndianBitConverter.Big;
            buffer.SetInt64(6, -2);
            buffer.SetSingle(14, 1.5f, EndianBitConverter.Little);
            buffer.SetVarString(18, "abc");
            buffer.SetNullString(25, "xy");

            // Byte by byte: 34 12 is 0x1234 in the default little-endian order, and 89ABCDEF at 2
            // is big-endian by argument. From 6 on, the buffer's own order is big, so -2 fills 6
            // to 13 as FF…FE. At 14, 1.5f is 00 00 C0 3F by the little-endian argument. At 18
            // comes a 4-byte big-endian length 3, then abc, and at 25 xy with its NUL: 28 bytes in
            // all.
            Assert.Equal("0x341289ABCDEFFFFFFFFFFFFFFFFE0000C03F00000003616263787900", buffer.ToString());
            // Reads follow the same rule: without an argument, the buffer's big-endian order now
            // reads 0x3412.
            Assert.Equal(0x3412, buffer.GetUInt16(0));
            Assert.Equal(0x1234, buffer.GetUInt16(0, EndianBitConverter.Little));
            Assert.Equal(0xEFCDAB89u, buffer.GetUInt32(2, EndianBitConverter.Little));
            Assert.Equal(-2L, buffer.GetInt64(6));
            Assert.Equal(1.5f, buffer.GetSingle(14, EndianBitConverter.Little));
            Assert.Equal("abc", buffer.GetVarString(18));
            long count;
            Assert.Equal("xy", buffer.GetNullString(25, out count));
            // The count includes the terminating NUL.
            Assert.Equal(3, count);
            // Four bytes read from Size minus 2 run past the end and throw.
            Assert.Throws<BufferOutOfRangeException>(() => buffer.GetUInt32(buffer.Size - 2));
        }

        /// <summary>
        /// A configuration with two objects is validated, written to its device binary and reloaded
        /// with one extra record of an unknown item. Its statistics are counted, and three kinds of
        /// validation failure are reported.
        /// </summary>
        [Fact]
        public void ConfigurationGoesToDeviceBinaryAndBackWithValidationAndStatistics()
        {
            ConfDefinition definition = InputsDefinition();
            definition.Initialize();
            ConfSection section = definition.SectionsByAddress[4];
            Configuration configuration = new Configuration(definition);
            ConfObject first = configuration.AddObject(4, 1);
            ConfObject second = configuration.AddObject(4, 1);
            // The autonumber key gives the objects Ids 1 and 2 in the order they are created.
            Assert.Equal(1u, first.Id);
            Assert.Equal(2u, second.Id);
            Assert.Equal("Input", first.Caption);
            // Non-ASCII text in String and VarString values must survive the binary round trip, as
            // checked after the reload.
            first.Values[11].TextValue = "Größe";
            first.Values[12].FloatValue = 12.5;
            // Mode is set by its enum name and comes back as Off.
            first.Values[13].TextValue = "Off";
            first.Values[14].TextValue = "à côté";
            // Binary data is given as hex text.
            first.Values[15].TextValue = "0x01020304";
            // The second object is disabled; the statistics count it once.
            second.IsActive = false;

            ConfigurationValidationInfo info = new ConfigurationValidationInfo();
            Assert.True(configuration.Validate(info));

            byte[] binary = configuration.ToBinary();
            // Each record: length, type (section address), version (item address), operation, data, CRC16.
            int offset = 0, records = 0;
            // Walks the records by their 2-byte little-endian length, which counts the whole
            // record including its CRC. The last two bytes of each record must be the CRC16 of the
            // bytes before them.
            while (offset < binary.Length)
            {
                int length = binary[offset] | binary[offset + 1] << 8;
                Assert.Equal(CRC16.Get(binary, offset, length - 2), (ushort)(binary[offset + length - 2] | binary[offset + length - 1] << 8));
                offset += length;
                records++;
            }
            // One header record plus one record for each object.
            Assert.Equal(3, records);
            // The header record is 7 bytes: length 7, the configuration struct type, the
            // definition's type, a zero, then its CRC.
            Assert.Equal(new byte[] { 7, 0, ConfDefinition.StructTypeConfiguration, definition.Type, 0 }, new ArraySegment<byte>(binary, 0, 5));
            // The first object record starts at 7. Offset 9 skips its length to type 4 (section),
            // version 1 (item) and operation 0, then the data, which starts with Id 1 as two
            // little-endian bytes.
            Assert.Equal(new byte[] { 4, 1, 0, 1, 0 }, new ArraySegment<byte>(binary, 9, 5));

            // An object of an item the definition does not know is kept as it is and counted as unknown.
            BinaryBuffer unknown = new BinaryBuffer(binary);
            // An appended 9-byte record: length 9, then type 7 and version 7, which the definition
            // lacks, operation 0, data AA BB, and two zero bytes where the CRC would be.
            unknown.SetBlock(unknown.Size, new byte[] { 9, 0, 7, 7, 0, 0xAA, 0xBB, 0, 0 });
            Configuration loaded = new Configuration(definition);
            loaded.FromBinary(unknown);
            // All three objects load, the unknown one included.
            Assert.Equal(3, loaded.Objects.Count);
            ConfObject copy = loaded.Objects[0];
            Assert.True(copy.IsOK);
            Assert.Equal("Größe", copy.Caption);
            Assert.Equal(12.5, copy.Values[12].FloatValue);
            Assert.Equal("Off", copy.Values[13].TextValue);
            Assert.Equal("à côté", copy.Values[14].TextValue);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, copy.Values[15].Data);
            Assert.False(loaded.Objects[1].IsActive);
            Assert.True(loaded.Objects[2].IsUnknown);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, loaded.Objects[2].Data);
            // The totals count every object; GetSectionStatistics counts only the two of section
            // 4.
            Assert.Equal(3, loaded.Statistics.TotalObjectsCount);
            Assert.Equal(1, loaded.Statistics.TotalDisabledCount);
            Assert.Equal(1, loaded.Statistics.TotalUnknownCount);
            Assert.Equal(2, loaded.GetSectionStatistics(section).TotalObjectsCount);
            // Writing back grows the binary by exactly the 9 bytes of the unknown record, so that
            // record is kept whole.
            Assert.Equal(binary.Length + 9, loaded.ToBinary().Length);

            // Invalid values are reported with the object, the parameter and the reason.
            copy.Values[12].FloatValue = 150;
            // Gain 150 lies outside range(0,100). info names the object, the parameter and the
            // reason.
            Assert.False(loaded.Validate(info));
            Assert.Equal(ConfigurationValidationInfo.StateRangeViolation, info.State);
            Assert.Same(copy, info.Object);
            Assert.Same(section.Parameters[12], info.Parameter);
            copy.Values[12].FloatValue = 50;
            // Caption is required, so an empty text fails.
            copy.Values[11].TextValue = string.Empty;
            Assert.False(loaded.Validate(info));
            Assert.Equal(ConfigurationValidationInfo.StateRequired, info.State);
            copy.Values[11].TextValue = "Größe";
            loaded.Objects[1].IsActive = true;
            // With the second object active again and given Id 1, both objects share the key.
            loaded.Objects[1].Values[10].UIntValue = 1;
            Assert.False(loaded.Validate(info));
            Assert.Equal(ConfigurationValidationInfo.StateKeyViolation, info.State);
        }

        /// <summary>
        /// Visibility and range conditions written as C# statements become generated classes, are
        /// compiled, and are then used by the objects and by validation.
        /// </summary>
        [Fact]
        public void ClassGeneratorCompilesItemTestsThatValidationCalls()
        {
            ConfDefinition definition = InputsDefinition();
            ConfItem item = definition.FindItemByAddress(4, 1);
            // Note is visible only when Mode is 0.
            item.VisibilityConditions[14] = "Result = Mode == 0;";
            // Gain passes only when it is below 50 or Mode is 1.
            item.RangeCheckConditions[12] = "Result = Gain < 50 || Mode == 1;";

            // The source has a namespace for the definition and a class named after the section
            // and item addresses.
            string source = ConfClassGenerator.GenerateDefinitionSource(definition);
            Assert.Contains("namespace Evrivik.Config5.Definition_33", source);
            Assert.Contains("public class Section_4_Item_1", source);
            System.CodeDom.Compiler.CompilerResults results;
            // When compiling fails, the message shows the first compiler error.
            Assert.True(ConfClassGenerator.CompileDefinition(definition, out results), results.Errors.Count > 0 ? results.Errors[0].ToString() : null);

            definition.Initialize();
            Configuration configuration = new Configuration(definition);
            ConfObject obj = configuration.AddObject(4, 1);
            // With Mode 0 and Gain 60, Note is visible and the range condition fails, even though
            // 60 lies inside range(0,100).
            obj.Values[13].UIntValue = 0;
            obj.Values[12].FloatValue = 60;
            Assert.True(obj.VisibilityTest(item.Parameters[14]));
            ConfigurationValidationInfo info = new ConfigurationValidationInfo();
            Assert.False(configuration.Validate(info));
            Assert.Equal(ConfigurationValidationInfo.StateRangeViolation, info.State);
            Assert.Same(item.Parameters[12], info.Parameter);
            // With Mode 1, Note is hidden and Gain 60 passes.
            obj.Values[13].UIntValue = 1;
            Assert.False(obj.VisibilityTest(item.Parameters[14]));
            Assert.True(configuration.Validate(info));
        }

        /// <summary>An item at address 0 of a new section, holding the named parameters (name:type:size).</summary>
        static ConfItem AddSectionItem(ConfDefinition definition, int address, params string[] parameters)
        {
            // The ids are derived from the address: the section gets 100 + address, the item 200 +
            // address, and the parameters count up from 1000 + 10 × address. For address 4 the
            // parameters get 1040, 1041 and so on.
            ConfSection section = definition.AddSection(100 + address, "S" + address, "S" + address, address, 0, string.Empty);
            ConfItem item = section.AddItem(200 + address, "I" + address, "I" + address, 0, 0, 0, string.Empty);
            int id = 1000 + 10 * address;
            foreach (string parameter in parameters)
            {
                string[] p = parameter.Split(':');
                // Each spec is split at its colons. The type name is parsed as a ConfParameterType
                // member and the size as an int.
                item.AddParameter(section.AddParameter(id++, p[0], p[0], (int)System.Enum.Parse(typeof(ConfParameterType), p[1]), int.Parse(p[2]), 0, Visible, string.Empty, string.Empty), null);
            }
            return item;
        }

        /// <summary>
        /// Adds an object of item address 0 in the given section and sets its values in the item's
        /// parameter order, so the values line up with the specs given to AddSectionItem.
        /// </summary>
        static ConfObject AddObject(Configuration configuration, int sectionAddress, params object[] values)
        {
            ConfObject obj = configuration.AddObject(sectionAddress, 0);
            for (int i = 0; i < values.Length; i++)
                obj.Values[obj.Item.OrderedParameters[i].Id].SetValue(values[i]);
            return obj;
        }

        /// <summary>
        /// A configuration built from scratch is reloaded through its binary and parsed into RTUs,
        /// data points with their value texts and formats, users, SPL actions and texts.
        /// </summary>
        [Fact]
        public void EldarixParsesConfigurationIntoDataPointsUsersTextsAndActions()
        {
            // The definition type is the Eldarix configuration shifted four bits left.
            ConfDefinition definition = new ConfDefinition(ConfDefinition.EldarixConfiguration << 4, new EnumList());
            AddSectionItem(definition, Eldarix.SectionRTUAddress, "Id:Integer:4", "Caption:String:16", "Name:String:16");
            AddSectionItem(definition, Eldarix.SectionDatapointsAddress, "Id:Integer:4", "Caption:String:16", "Name:String:16", "DataType:Integer:1",
                "DispExponent:Integer:1", "DispScaleDivision:Float:4", "DispUnit:String:16", "Archiving:Integer:1");
            AddSectionItem(definition, Eldarix.SectionUsersAddress, "Id:Integer:4", "Login:Integer:4", "Caption:String:16");
            AddSectionItem(definition, Eldarix.SectionActionsAddress, "Id:Integer:4", "Caption:String:16", "Code:VarBinary:0");
            AddSectionItem(definition, Eldarix.SectionTextsAddress, "Id:Integer:4", "Name:String:16", "NameLong:String:32");
            Configuration configuration = new Configuration(definition);
            AddObject(configuration, Eldarix.SectionRTUAddress, "7", "Station", "ST1");
            // Door has data type 2 and the unit $11 12; the checks below show texts 11 and 12 used
            // as its value texts.
            AddObject(configuration, Eldarix.SectionDatapointsAddress, "1", "Door", "DI1", "2", "0", "1", "$11 12", "0");
            // Temperature has data type 4, scale 0.1 and unit C, and is archived.
            AddObject(configuration, Eldarix.SectionDatapointsAddress, "2", "Temperature", "AI1", "4", "0", "0.1", "C", "1");
            // Clock has data type 11 and the unit #t, and is disabled.
            AddObject(configuration, Eldarix.SectionDatapointsAddress, "3", "Clock", "IV1", "11", "0", "1", "#t", "0").IsActive = false;
            AddObject(configuration, Eldarix.SectionUsersAddress, "1", "1234", "Admin");
            AddObject(configuration, Eldarix.SectionActionsAddress, "1", "Start", "0x0102");
            // Texts 11 Closed and 12 Open, the ones that Door's unit names.
            AddObject(configuration, Eldarix.SectionTextsAddress, "11", "Closed", string.Empty);
            AddObject(configuration, Eldarix.SectionTextsAddress, "12", "Open", string.Empty);

            // Parsed from the reloaded configuration, so Eldarix reads what came through the
            // device binary.
            IDeviceConfiguration device = Eldarix.Parse(Reload(configuration));
            Assert.Equal("Station", device.RTUs[0].Caption);
            Assert.Equal(7u, device.RTUs[0].Id);
            Assert.Equal(3, device.DataPoints.Count);
            DeviceDataPoint door = device.DataPoints.FindObjectId(1);
            Assert.Equal(DataPointType.Digital, door.Type);
            // Value 1 gives Open and value 0 gives Closed: the texts named by the $ unit.
            Assert.Equal("Open", door.ValueToString((byte)1, null, null));
            Assert.Equal("Closed", door.ValueToString((byte)0, null, null));
            Assert.Equal("NaN", door.ValueToString(Consts.DigitalNaNValue, null, null));
            DeviceDataPoint temperature = device.DataPoints.FindObjectId(2);
            Assert.Equal(DataPointType.Analog, temperature.Type);
            Assert.True(temperature.IsArchived);
            Assert.Equal("C", temperature.Unit);
            // One decimal: 21.46 becomes 21.5, formatted in the current culture.
            Assert.Equal(21.5.ToString("0.0"), temperature.ValueToString(21.46, null, null));
            Assert.Equal((-5.0).ToString("0.0"), temperature.ValueToString(-5L, null, null));
            DeviceDataPoint clock = device.DataPoints.FindObjectId(3);
            Assert.False(clock.IsActive);
            Assert.Equal(ValueFormat.AsTime, clock.Format);
            Assert.Equal(string.Empty, clock.Unit);
            // The unit #t shows the value as a time of day: 3600 becomes 01:00:00 in the long time
            // pattern, with no unit text.
            Assert.Equal(new DateTime(2000, 1, 1, 1, 0, 0).ToLongTimeString(), clock.ValueToString(3600u, null, null));
            Assert.Equal("Admin", device.Users.FindLogin("1234").Username);
            Assert.Equal("Start", device.SPLActions[0].Caption);
            // The code's hex text 0x0102 becomes the bytes 1 and 2.
            Assert.Equal(new byte[] { 1, 2 }, device.SPLActions[0].Code.ToArray());
            Assert.Equal("Open", device.Texts.FindObjectId(12).Text);
        }

        /// <summary>The configuration as the device gives it back: through its binary.</summary>
        static Configuration Reload(Configuration configuration)
        {
            Configuration result = new Configuration(configuration.Definition);
            byte[] binary = configuration.ToBinary();
            result.FromBinary(binary, 0, binary.Length);
            return result;
        }

        /// <summary>
        /// Enums, a configuration definition, a binary definition, an icon and object captions are
        /// saved into one zip file. A second XmlDatabase on the same file loads them back.
        /// </summary>
        [Fact]
        public void XmlDatabaseKeepsDefinitionsEnumsIconsAndLanguagesInItsZipFile()
        {
            string file = Path.Combine(dir, "definitions.zip");
            ConfDefinition definition = InputsDefinition();
            Enum modes = definition.EnumList.GetById(5);
            // Value 1 of Modes gets the captions On and Ein under two different keys; the second
            // opening of the database reads Ein.
            modes.SetValueCaption(1, 1, "On", 1);
            modes.SetValueCaption(1, 2, "Ein", 1);
            BinaryDefinitionList binaries = new BinaryDefinitionList(definition.EnumList);
            BinaryDefinition system = new BinaryDefinition(definition.EnumList) { Id = 7, Name = "System", Caption = "System" };
            // Serial is a 4-byte read-only integer at offset 2, shown as X8.
            system.AddParameter(8, "Serial", "Serial", (int)BinaryParameterType.Integer, 4, 2, 0, (int)BinaryParameterSettings.ReadOnly, "X8", string.Empty);
            // The firmware mask has 14 characters, matched against the 14 digits of a product
            // SUID, with * matching any digit.
            system.Firmwares.Add("1234**********");
            binaries.Add(system);
            using (Bitmap icon = new Bitmap(16, 16))
            using (XmlDatabase database = new XmlDatabase(file, 1, 1))
            {
                icon.SetPixel(3, 4, Color.Red);
                // A new database hands out id 1 first; after reopening, MaxId is 1.
                Assert.Equal(1, database.GetNewId());
                database.SaveEnums(definition.EnumList);
                database.SaveConfDefinition(definition);
                database.SaveBinaryDefinition(system);
                // The icon gets id 2 and has a red pixel at (3, 4).
                database.AddIcon(2, icon);
                database.SaveIcons();
                // Eingaenge and its description come back as the caption and description of
                // section 1, the one at address 4.
                database.AddObjectLanguage(2, 1, "Eingaenge", "Alle Eingaenge");
                database.SaveObjectLanguages();
            }

            using (XmlDatabase database = new XmlDatabase(file, 2, 1))
            {
                Assert.Equal(1, database.MaxId);
                database.LoadObjectLanguages();
                EnumList enums = new EnumList();
                database.LoadEnums(enums);
                Assert.Equal("Ein", enums.GetByName("Modes").Values[1].Caption);
                ConfDefinition loaded = new ConfDefinition(definition.Type, enums);
                database.LoadConfDefinition(loaded);
                ConfSection section = loaded.SectionsByAddress[4];
                Assert.Equal("Eingaenge", section.Caption);
                Assert.Equal("Alle Eingaenge", section.Description);
                ConfItem item = loaded.FindItemByAddress(4, 1);
                // Parameters come back in their order, with their default values, the enum taken
                // by reference from the loaded list, the format text and the big-endian flag.
                Assert.Equal(new[] { 10, 11, 12, 13, 14, 15 }, item.OrderedParameters.ConvertAll(p => p.Id));
                Assert.Equal("Input", item.DefaultValues[11]);
                Assert.Same(enums.GetById(5), section.Parameters[13].Enum);
                Assert.Equal("0.00|range(0,100)", section.Parameters[12].Format.Text);
                Assert.True(section.Parameters[15].IsBigEndian);

                BinaryDefinitionList loadedBinaries = new BinaryDefinitionList(enums);
                database.LoadBinaryDefinitionList(loadedBinaries);
                BinaryDefinition loadedSystem = loadedBinaries["System"];
                database.LoadBinaryDefinition(loadedSystem);
                Assert.Equal(7, loadedSystem.Id);
                Assert.Equal(2, loadedSystem["Serial"].Offset);
                Assert.True(loadedSystem["Serial"].IsReadOnly);
                // The product SUID 1234.05.06.07.0890 matches the firmware mask, so the list finds
                // System for it.
                Assert.Same(loadedSystem, loadedBinaries.FindDefinition(new SUID(SUID.TypeProduct, "1234.05.06.07.0890")));

                using (System.Windows.Forms.ImageList images = new System.Windows.Forms.ImageList())
                using (Bitmap empty = new Bitmap(16, 16))
                {
                    database.LoadIcons(images, empty);
                    // Three images, with the saved icon at index 2 and its red pixel intact.
                    Assert.Equal(3, images.Images.Count);
                    Assert.Equal(Color.Red.ToArgb(), ((Bitmap)images.Images[2]).GetPixel(3, 4).ToArgb());
                }
            }
        }

        /// <summary>Saves the settings in a template file and loads them back, as the connection dialogs do.</summary>
        T SaveAndLoad<T>(T settings) where T : CommSettings, new()
        {
            // One file for each settings type, named after the type, in the test folder.
            string file = Path.Combine(dir, typeof(T).Name + ".xml");
            new CommSettingsCollection<T> { settings }.Save(file);
            CommSettingsCollection<T> loaded = new CommSettingsCollection<T>();
            loaded.Load(file);
            // Exactly one entry comes back, with the same Guid and Name.
            Assert.Single(loaded);
            Assert.Equal(settings.Guid, loaded[0].Guid);
            Assert.Equal(settings.Name, loaded[0].Name);
            return loaded[0];
        }

        [Fact]
        public void CommSettingsOfEachKindSaveToSettingsAndLoadBack()
        {
            SerialCommSettings serial = SaveAndLoad(new SerialCommSettings { Name = "serial", PortName = "/dev/ttyS3", BaudRate = 9600, Parity = System.IO.Ports.Parity.Even, DTR = false, Layer4Timeout = 900 });
            // Even parity shows as E in 8E1.
            Assert.Equal("/dev/ttyS3 (9600 bps, 8E1)", serial.ToString());
            Assert.False(serial.DTR);
            Assert.Equal(900, serial.Layer4Timeout);

            TcpCommSettings tcp = new TcpCommSettings { Name = "tcp", Address = "127.0.0.1", Port = 5000, UserName = "admin", Password = "secret", RememberPassword = true };
            tcp.Actions.Add(DeviceActionType.None);
            TcpCommSettings tcpLoaded = SaveAndLoad(tcp);
            Assert.Equal("127.0.0.1:5000", tcpLoaded.ToString());
            Assert.Equal("secret", tcpLoaded.Password);
            Assert.True(tcpLoaded.RememberPassword);
            Assert.Equal(DeviceActionType.None, Assert.Single(tcpLoaded.Actions));
            // The password is restored, although its plain text does not appear in the saved file.
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(dir, "TcpCommSettings.xml")));
            tcp.RememberPassword = false;
            // Without RememberPassword, no password is loaded.
            Assert.Null(SaveAndLoad(tcp).Password);

            UdpCommSettings udp = SaveAndLoad(new UdpCommSettings { Name = "udp", AddressFamily = System.Net.Sockets.AddressFamily.InterNetworkV6, Address = "::1", Port = 5001 });
            Assert.Equal(System.Net.Sockets.AddressFamily.InterNetworkV6, udp.AddressFamily);
            Assert.Equal(5001, udp.Port);

            TcpServerCommSettings server = new TcpServerCommSettings { Name = "server", Port = 5002, MaxClients = 3 };
            TcpServerCommSettings serverLoaded = SaveAndLoad(server);
            // The server's SubGuid is kept as well.
            Assert.Equal(server.SubGuid, serverLoaded.SubGuid);
            Assert.Equal(3, serverLoaded.MaxClients);

            RFiCommSettings rfi = SaveAndLoad(new RFiCommSettings { Name = "rfi", Channel = 5, PowerLevel = 2, DestinationLogicalAddress = 4000000000, PortName = "/dev/ttyUSB0" });
            Assert.Equal(5, rfi.Channel);
            // 4000000000 is beyond the range of int and comes back as an unsigned value.
            Assert.Equal(4000000000u, rfi.DestinationLogicalAddress);

            RFiTelitCommSettings telit = SaveAndLoad(new RFiTelitCommSettings { Name = "telit", Mode = 3, AESKey = "0123456789ABCDEF", TXTimeout = 40 });
            Assert.Equal(3, telit.Mode);
            Assert.Equal("0123456789ABCDEF", telit.AESKey);
            Assert.Equal(40, telit.TXTimeout);

            DatabaseCommSettings database = SaveAndLoad(new DatabaseCommSettings { Name = "db", Server = "localhost", Database = "K2", Login = "sa" });
            // The settings build a SQL Server connection string whose catalog and user are the
            // database and login.
            System.Data.SqlClient.SqlConnectionStringBuilder connection = new System.Data.SqlClient.SqlConnectionStringBuilder(database.ConnectionString);
            Assert.Equal("K2", connection.InitialCatalog);
            Assert.Equal("sa", connection.UserID);
        }

        /// <summary>
        /// Intel HEX records become a flat binary. A wrong checksum and a cut-off line are each
        /// refused with their own exception.
        /// </summary>
        [Fact]
        public void HexFirmwareFileBecomesBinaryAndBrokenLinesAreRefused()
        {
            string file = Path.Combine(dir, "firmware" + Evrivik.Encoding.HexSoftware.HexFileExtension);
            File.WriteAllText(file, ":020000040800F2\n:0400000001020304F2\n:02000800AABB91\n:00000001FF\n:0400000001020304F2\n");
            // Data lies at address 0 (1 to 4) and at address 8 (AA BB); the gap from 4 to 7 is
            // filled with 0xFF.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFF, 0xAA, 0xBB }, Evrivik.Encoding.HexSoftware.ToBinary(file));

            // One data byte is changed while the checksum stays the same, which gives
            // InvalidCRCException.
            Assert.Throws<Evrivik.Encoding.InvalidCRCException>(() => Evrivik.Encoding.HexSoftware.ToBinary(System.Text.Encoding.ASCII.GetBytes(":0400000001020305F2\n:00000001FF\n")));
            // A record shorter than its length field says gives InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Evrivik.Encoding.HexSoftware.ToBinary(System.Text.Encoding.ASCII.GetBytes(":04000000010203\n:00000001FF\n")));
        }

        /// <summary>
        /// Archive records, CSV, SUIDs and hashes are each checked against known results.
        /// </summary>
        [Fact]
        public void ArchivesCsvSuidsAndHashesGiveTheirKnownResults()
        {
            // An ARA record holds the object address as u16 at 0, the point address as u16 at 2,
            // seconds since 2000 as u32 at 4, the value as a float at 8, the state as u16 at 12
            // and the internal state as u16 at 14.
            BinaryBuffer ara = new BinaryBuffer();
            ara.SetUInt16(0, 3);
            ara.SetUInt16(2, 9);
            ara.SetUInt32(4, 3600);
            ara.SetSingle(8, 2.5f);
            ara.SetUInt16(12, 1);
            ara.SetUInt16(14, 2);
            // A 17th byte past the 16-byte record does not make a second record.
            ara.SetByte(16, 0xEE);
            Archive araArchive = new Archive(ara, Archive.GetTypeFromFileName("log.ARA"));
            Assert.Equal(1, araArchive.Count);
            ArchiveRecord record = araArchive.GetRecord(0);
            Assert.Equal(new object[] { 3u, 9u, new DateTime(2000, 1, 1, 1, 0, 0), 2.5f, 1u, 2u },
                new object[] { record.ObjectAddress, record.DatapointAddress, record.DateTime, record.Value, record.State, record.InternalState });
            // Two ARC records of 21 bytes fill 42 bytes: point address at 2, state at 8, a byte at
            // 10, value at 11 and internal state at 19.
            BinaryBuffer arc = new BinaryBuffer(new byte[42]);
            arc.SetUInt16(2, 4);
            arc.SetUInt16(8, 5);
            arc.SetByte(10, 7);
            arc.SetUInt64(11, 123456789012);
            arc.SetUInt16(19, 9);
            // The second record's byte at 10 is 2 where the first record's is 7, and its value
            // comes back as the byte at 11 instead of an 8-byte number.
            arc.SetByte(21 + 10, 2);
            arc.SetByte(21 + 11, 1);
            Archive arcArchive = new Archive(arc, Archive.GetTypeFromFileName("log.arc"));
            Assert.Equal(ArchiveType.ARC, arcArchive.Type);
            Assert.Equal(new object[] { 4u, 5u, 123456789012ul, 9u }, new object[] { arcArchive.GetRecord(0).DatapointAddress, arcArchive.GetRecord(0).State, arcArchive.GetRecord(0).Value, arcArchive.GetRecord(0).InternalState });
            Assert.Equal((byte)1, arcArchive.GetRecord(1).Value);

            StringBuilder csv = new StringBuilder();
            // CSV with ; as the separator and \n as the line end.
            using (CsvWriter writer = new CsvWriter(csv) { NewLine = "\n" })
            {
                writer.Write("a", "b;c", "say \"hi\"");
                writer.Write("2", "multi\nline");
            }
            // Fields holding a ;, a quote or a newline are quoted, with quotes doubled.
            Assert.Equal("a;\"b;c\";\"say \"\"hi\"\"\"\n2;\"multi\nline\"\n", csv.ToString());
            using (CsvReader reader = new CsvReader(csv) { NewLine = "\n" })
            {
                Assert.Equal(new[] { "a", "b;c", "say \"hi\"" }, reader.Read());
                Assert.Equal(new[] { "2", "multi\nline" }, reader.Read());
                // Past the last row, Read returns null.
                Assert.Null(reader.Read());
            }

            SUID product = new SUID(SUID.TypeProduct, "1234.05.06.07.0890");
            Assert.Equal("EVRIVIK1234.05.06.07.0890", product.ToString(true));
            // Going to bytes and back keeps the type and the number.
            SUID copy = new SUID(product.ToBytes(true));
            Assert.Equal(SUID.TypeProduct, copy.Type);
            Assert.Equal("1234.05.06.07.0890", copy.ToString());
            SUID product2 = new SUID(new SUID(SUID.TypeProduct2, "12.3.456.0A0B0C0D0E0F").ToBytes(true));
            // Version 2 SUIDs pad each field with zeros: 12 becomes 0012, 3 becomes 03 and 456
            // becomes 0456.
            Assert.Equal("0012.03.0456.0A0B0C0D0E0F", product2.ToString());
            Assert.Equal(SUIDVersion.Ver2, product2.Version);
            SUID product3 = new SUID(new SUID(SUID.TypeProduct3, "00120000000345").ToBytes(true));
            Assert.Equal(345, product3.OrderNumber);
            // The mask 1234**06******: 1234 matches, ** matches 05, 06 matches, and the stars
            // match the remaining six digits.
            Assert.True(product.CheckMask("1234**06******"));
            Assert.Equal("Main CPU board (KHW)", SUID.TypeToString(SUID.TypeMainboard, true));

            // These are the standard MD5 and SHA-1 digests of abc; the SHA-1 text has 0x in front.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Evrivik.Encryption.MD5.Compute("abc"));
            Assert.Equal("0xA9993E364706816ABA3E25717850C26C9CD0D89D", Evrivik.Encryption.SHA1.Compute("abc"));
            Assert.Equal("GKGLMJIFGLMJIFGL", Evrivik.Encryption.UkiHash.Encrypt("admin"));
            Assert.Equal("GJANDCFP", Evrivik.Encryption.UkiHash.Encrypt("1234", Evrivik.Encryption.UkiHash.DefaultEldarixLength));
            byte[] credentials = System.Text.Encoding.ASCII.GetBytes("user");
            // Encrypt works in place on the array, and Decrypt restores the text.
            Evrivik.Encryption.Eldarix.Encrypt(credentials);
            Assert.Equal(new byte[] { 0xD0, 0xA3, 0xC6, 0xB4 }, credentials);
            Evrivik.Encryption.Eldarix.Decrypt(credentials);
            Assert.Equal("user", System.Text.Encoding.ASCII.GetString(credentials));
        }

        /// <summary>Reaches the statements SqlDatabase builds; no server is needed for that.</summary>
        class SqlStatements : Evrivik.K2.SqlDatabase
        {
            public SqlStatements(string connectionString) : base(connectionString, 1, 1) { }
            /// <summary>
            /// These expose the protected statement builders of SqlDatabase.
            /// </summary>
            public string InsertObject(IObject obj) { return GetInsertObject(obj); }
            public string ItemsSelect(string sectionIds) { return GetRTUItemsSelect(sectionIds); }
        }

        /// <summary>
        /// SqlDatabase statements are built without a server. Loading enum values from an
        /// unreachable server reports one error through the Exception event.
        /// </summary>
        [Fact]
        public void SqlDatabaseBuildsItsStatementsAndReportsAnUnreachableServer()
        {
            System.Data.SqlClient.SqlConnectionStringBuilder connection = new System.Data.SqlClient.SqlConnectionStringBuilder(
                Evrivik.K2.SqlDatabase.SqlConnectionString("127.0.0.1", "K2", "sa", "pw"));
            // SqlConnectionString puts the server, database, user and password where
            // SqlConnectionStringBuilder reads them.
            Assert.Equal(new[] { "127.0.0.1", "K2", "sa", "pw" }, new[] { connection.DataSource, connection.InitialCatalog, connection.UserID, connection.Password });

            ConfDefinition definition = InputsDefinition();
            // The section name holds an apostrophe, so the escaping can be seen.
            definition.AddSection(3, "Bob's", "Bobs", 7, 0, string.Empty);
            // Port 0 makes the system choose a free port. Stopping the listener leaves nothing
            // listening there, so a connection fails fast with Connect Timeout=1.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (SqlStatements database = new SqlStatements(string.Format("server=127.0.0.1,{0};database=K2;uid=sa;password=pw;Connect Timeout=1", port)))
            {
                // The apostrophe is doubled in the SQL literal.
                Assert.Contains("VALUES(3, 'Bob''s', 'Bobs', 601, 33, 0, 1, 7, '')", database.InsertObject(definition.Sections[3]));
                // The Sections ToString joins the section ids with commas: 1 and 3.
                Assert.Contains("WHERE [SectionId] IN (1,3) ORDER BY", database.ItemsSelect(definition.Sections.ToString()));

                // Enum values load lazily through the database; without a server the error reaches the Exception event.
                List<Exception> errors = new List<Exception>();
                database.Exception += (sender, e) => errors.Add(e);
                EnumList enums = new EnumList(database.LoadEnumValues);
                // The enum's values load through LoadEnumValues. Without a server they come back
                // empty, and exactly one error reaches the Exception event.
                Assert.Equal(0, enums.Add(9, "Units", "Units", string.Empty).Values.Count);
                Assert.Single(errors);
            }
        }
    }
}

namespace Evrivik.Tests
{
    /// <summary>The rules, branches and error paths that the jobs of Evrivik.dll rest on.</summary>
    public class EvrivikRuleTests
    {
        [Fact]
        public void FormatTextSplitsIntoKeysWithArgumentsAndDisplayFormats()
        {
            // Items are split at |. Keys match without regard to case and with spaces trimmed, and
            // their arguments are split at commas and trimmed.
            Evrivik.Classes.Formats.Format format = new Evrivik.Classes.Formats.Format("0.00| Range(0, 100,200,300) |required|list(4,Id)|enum(|{0:X4} h", true);
            Assert.Equal(new[] { "0", "100", "200", "300" }, format[FormatTypes.KeyRange]);
            // Index 1 of list is Id; index 2 lies past its two arguments and gives null.
            Assert.Equal("Id", format[FormatTypes.KeyList, 1]);
            Assert.Null(format[FormatTypes.KeyList, 2]);
            Assert.True(format.Contains(FormatTypes.KeyRequired));
            // required has no arguments: it is present but empty.
            Assert.Empty(format[FormatTypes.KeyRequired]);
            // A key that is absent gives null.
            Assert.Null(format[FormatTypes.KeyTime]);
            // An item that names a key but does not close its parentheses is a display format.
            Assert.Equal(new[] { "0.00", "enum(", "{0:X4} h" }, format.Formats);
            // The display format is the first of the items that are not keys.
            Assert.Equal("0.00", format.DisplayFormat);
            // With false, key items are not parsed.
            Assert.False(new Evrivik.Classes.Formats.Format("Range(0,1)", false).Contains(FormatTypes.KeyRange));
            // Null text gives an empty display format.
            Assert.Equal(string.Empty, new Evrivik.Classes.Formats.Format(null, true).DisplayFormat);
        }

        [Fact]
        public void FormatsTurnValuesIntoText()
        {
            // 1500 minutes is 25 hours, shown as 1 day and 1 hour.
            Assert.Equal("1.01:00:00", Formats.FormatTimeout("m", 1500));
            // Text holding {0} is a composite format, a bare X4 is applied as the number's format,
            // and a string value is returned as it is.
            Assert.Equal("002A h", Formats.FormatString("{0:X4} h", 42));
            Assert.Equal("002A", Formats.FormatString("X4", 42));
            Assert.Equal("text", Formats.FormatString("X4", "text"));
            // 86400 seconds after 2000-01-01 is 2000-01-02.
            Assert.Equal(new DateTime(2000, 1, 2).ToString("yyyy-MM-dd"), Formats.FormatEvrivikTime("yyyy-MM-dd", 86400));
            byte[] bytes = { 0x01, 0x02, 0x7F, 0x00, 0x00, 0x01, 0x41, 0x42, 0x00, 0xFF };
            // In little-endian order, 01 02 is 513. The next four bytes are an IPv4 address, str3
            // takes three bytes up to the NUL giving AB, and hex shows the rest as 0xFF.
            Assert.Equal("513 / 127.0.0.1 / AB / 0xFF", Formats.FormatBinary("{u16} / {ip} / {str3} / {hex}", bytes, EndianBitConverter.Little));
            // Big-endian order reads 01 02 as 0x0102.
            Assert.Equal("0102", Formats.FormatBinary("{u16:X4}", bytes, EndianBitConverter.Big));
            // An empty format shows all the bytes as hex.
            Assert.Equal("0x01027F", Formats.FormatBinary(string.Empty, new byte[] { 1, 2, 0x7F }, EndianBitConverter.Big));
            // A field past the end of the bytes gives no text rather than an error.
            Assert.Equal("513 ", Formats.FormatBinary("{u16} {u32}", new byte[] { 1, 2, 3 }, EndianBitConverter.Little));
        }

        [Fact]
        public void DeviceTimeIsClampedToItsRange()
        {
            // Device time counts seconds from 2000-01-01.
            DateTime epoch = new DateTime(2000, 1, 1);
            Assert.Equal(epoch, Utils.MinEvrivikDateTime);
            Assert.Equal(0u, Utils.DateTimeToEvrivikTime(epoch.AddDays(-1)));
            Assert.Equal(uint.MaxValue, Utils.DateTimeToEvrivikTime(Utils.MaxEvrivikDateTime.AddDays(1)));
            // 90061 seconds is 1 day, 1 hour, 1 minute and 1 second; the .9 is dropped.
            Assert.Equal(90061u, Utils.DateTimeToEvrivikTime(epoch.AddSeconds(90061.9)));
            Assert.Equal(epoch.AddSeconds(90061), Utils.EvrivikTimeToDateTime(90061u));
            // Doubles below 0 clamp to the epoch, and values past the range clamp to
            // MaxEvrivikDateTime.
            Assert.Equal(epoch, Utils.EvrivikTimeToDateTime(-5.0));
            Assert.Equal(Utils.MaxEvrivikDateTime, Utils.EvrivikTimeToDateTime(1e12));
        }

        [Fact]
        public void Crc16IsModbusAndStopsAtTheEnd()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("0123456789");
            // From offset 1 the nine bytes are 123456789, the standard check string, whose
            // CRC-16/MODBUS is 0x4B37.
            Assert.Equal(0x4B37, CRC16.Get(data, 1, 9));
            using (MemoryStream stream = new MemoryStream(data))
            {
                stream.Position = 4;
                // The stream version starts at position 1 and stops at the end although 100 bytes
                // are asked for. It then leaves the position at 4, where it was.
                Assert.Equal(0x4B37, CRC16.Get(stream, 1, 100));
                Assert.Equal(4, stream.Position);
                // Starting past the end gives the initial value 0xFFFF.
                Assert.Equal(0xFFFF, CRC16.Get(stream, 20, 5));
            }
            // A BinaryBuffer gives the same CRC and also stops at its end.
            Assert.Equal(0x4B37, CRC16.Get(new BinaryBuffer(data), 1, 100));
        }

        [Fact]
        public void EndianBitConverterKeepsEachByteOrder()
        {
            // An int and a uint, each written in one of the two orders.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, EndianBitConverter.Big.GetBytes(0x01020304));
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, EndianBitConverter.Little.GetBytes(0x01020304u));
            Assert.Equal(-2, EndianBitConverter.Big.ToInt16(new byte[] { 0xFF, 0xFE }, 0));
            // Eight bytes read little-endian from offset 1.
            Assert.Equal(0x0807060504030201ul, EndianBitConverter.Little.ToUInt64(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, 1));
            // 1.5 as a double is 3F F8 followed by zeros in big-endian order.
            Assert.Equal(new byte[] { 0x3F, 0xF8, 0, 0, 0, 0, 0, 0 }, EndianBitConverter.Big.GetBytes(1.5));
            Assert.Equal(-1.25f, EndianBitConverter.Big.ToSingle(EndianBitConverter.Big.GetBytes(-1.25f), 0));
            byte[] buffer = new byte[3];
            // A 4-byte int does not fit in 3 bytes, and a 2-byte read at index 2 of 3 runs past
            // the end.
            Assert.Throws<ArgumentOutOfRangeException>(() => EndianBitConverter.Little.CopyBytes(7, buffer, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => EndianBitConverter.Little.ToUInt16(buffer, 2));
        }

        [Fact]
        public void UtilsRoundTripBitSetsAddressesSuidsAndTimeSpans()
        {
            EnumList enums = new EnumList();
            Evrivik.Classes.Enum flags = enums.Add(1, "Flags", "Flags", string.Empty);
            flags.Values.Add(0, "Door", "Door", -1, Color.Empty, Color.Empty, string.Empty, null);
            flags.Values.Add(2, "Alarm", "Alarm", -1, Color.Empty, Color.Empty, string.Empty, null);
            // 0x15 has bits 0, 2 and 4 set. Named bits show their names; bit 4 has no name and
            // shows its number.
            Assert.Equal("Door, Alarm, 4", Utils.BitsToString(flags, 0x15));
            // Parsing ignores case and unknown words, so the same 0x15 comes back.
            Assert.Equal(0x15u, Utils.StringToBits(flags, "door, Alarm, 4, nonsense"));
            // Without an enum every set bit shows as its number: bits 0 and 31.
            Assert.Equal("0, 31", Utils.BitsToString(null, 0x80000001));

            Assert.Equal(new byte[] { 192, 168, 1, 2 }, Utils.StringToIPv4("192.168.1.2"));
            // An IPv6 text gives four zero bytes as IPv4.
            Assert.Equal(new byte[4], Utils.StringToIPv4("::1"));
            Assert.Equal("::1", Utils.IPv6ToString(Utils.StringToIPv6("::1")));

            Assert.Equal("1234.05.06.07.0890", Utils.SUIDToString(Utils.StringToSUID("1234.05.06.07.0890")));
            // Hex digits come back uppercase, and the fields are padded with zeros.
            Assert.Equal("0012.03.0456.0A0B0C0D0E0F", Utils.SUID2ToString(Utils.StringToSUID2("12.3.456.0a0b0c0d0e0f")));
            // 0x01020003 has top byte 1, next byte 2 and low 16 bits 3.
            Assert.Equal("v01.02.0003", Utils.VerziaSWToString(0x01020003));
            Assert.Equal("0101", Utils.IntToBin(5, 4));
            Assert.Equal("Prilis zlutoucky", Utils.RemoveAccents("Příliš žluťoučký"));
            // Reading stops at the first NUL, which drops C.
            Assert.Equal("AB", Utils.NullStringToString(new byte[] { 0x41, 0x42, 0, 0x43 }));

            Assert.Equal(90ul, Utils.StringToTimeout("s", "90"));
            Assert.Equal(DayOfWeek.Monday, Utils.Enum.TryParse("monday", DayOfWeek.Sunday));
            // 9 is not a DayOfWeek member, so the default Sunday comes back.
            Assert.Equal(DayOfWeek.Sunday, Utils.Enum.TryParse("9", DayOfWeek.Sunday));
            Assert.Equal("Files (*.bin)|*.bin|All files (*.*)|*.*", Utils.CreateDialogFilter("Files", "*.bin", true, true));
        }

        [Fact]
        public void ADConverterGrowsToHoldBothItsOwnAndTheNewBounds()
        {
            // Starting unipolar with 8 bits, a negative lower bound makes the converter bipolar,
            // and these bounds need 12 bits.
            ADConverterType type = ADConverterType.Unipolar;
            ADConverterRange range = ADConverterRange.Bits8;
            Devices.Utils.UpdateADConverter(-1, 10, ref type, ref range);
            Assert.Equal(ADConverterType.Bipolar, type);
            Assert.Equal(ADConverterRange.Bits12, range);

            // Bipolar stays after non-negative bounds, so the type only grows; 200 also needs 12
            // bits.
            range = ADConverterRange.Bits8;
            Devices.Utils.UpdateADConverter(0, 200, ref type, ref range);
            Assert.Equal(ADConverterType.Bipolar, type);
            Assert.Equal(ADConverterRange.Bits12, range);
        }

        [Fact]
        public void ParameterFormatKeysEncodeAndDecodeValues()
        {
            // The inputs definition gets five more parameters, each using one format key.
            ConfDefinition definition = EvrivikJobTests.InputsDefinition();
            ConfSection section = definition.Sections[1];
            Evrivik.Classes.Enum flags = definition.EnumList.GetById(5);
            ConfItem item = section.Items[20];
            ConfParameter ip = section.AddParameter(30, "Ip", "Ip", (int)ConfParameterType.Integer, 4, 0, 3, "ipv4", string.Empty);
            // bits with enum 5 names the bits by Modes: bit 0 is Off and bit 1 is On.
            ConfParameter bits = section.AddParameter(31, "Bits", "Bits", (int)ConfParameterType.Integer, 4, 5, 3, "bits", string.Empty);
            ConfParameter time = section.AddParameter(32, "Delay", "Delay", (int)ConfParameterType.Integer, 4, 0, 3, "time(ms)", string.Empty);
            ConfParameter stamp = section.AddParameter(33, "Stamp", "Stamp", (int)ConfParameterType.Integer, 4, 0, 3, "datetime|yyyy-MM-dd HH:mm", string.Empty);
            ConfParameter password = section.AddParameter(34, "Password", "Password", (int)ConfParameterType.String, 8, 0, 3, "password(8)", string.Empty);
            foreach (ConfParameter p in new[] { ip, bits, time, stamp, password })
                item.AddParameter(p, null);
            ConfObject obj = new Configuration(definition).AddObject(4, 1);

            obj.Values[30].TextValue = "10.0.0.1";
            Assert.Equal("10.0.0.1", obj.Values[30].TextValue);
            Assert.Equal(Utils.StringToIPv4UInt("10.0.0.1"), obj.Values[30].UIntValue);
            obj.Values[31].TextValue = "On, 3";
            // On is bit 1 and 3 is bit 3: 0x02 | 0x08 = 0x0A.
            Assert.Equal(0x0Au, obj.Values[31].UIntValue);
            obj.Values[31].UIntValue = 3;
            // 3 sets bits 0 and 1, which read as Off, On.
            Assert.Equal("Off, On", obj.Values[31].TextValue);
            obj.Values[32].SetValue("0.00:00:02.250");
            // time(ms) stores milliseconds: 2.250 seconds is 2250.
            Assert.Equal(2250u, obj.Values[32].UIntValue);
            Assert.Equal("0.00:00:02.250", obj.Values[32].TextValue);
            obj.Values[33].SetValue("2001-01-01 12:00");
            // datetime stores device time, and the display format after | formats the text.
            Assert.Equal(Utils.DateTimeToEvrivikTime(new DateTime(2001, 1, 1, 12, 0, 0)), obj.Values[33].UIntValue);
            Assert.Equal("2001-01-01 12:00", obj.Values[33].TextValue);
            obj.Values[34].TextValue = "1234";
            // password(8) stores the text hashed; the result equals UkiHash.Encrypt of 1234 with
            // the Eldarix default length.
            Assert.Equal("GJANDCFP", obj.Values[34].TextValue);

            BinaryBuffer binary = new BinaryBuffer();
            obj.ToBinary(binary);
            ConfObject read = new ConfObject(obj.Configuration);
            // An object read from the written binary gives the same texts back.
            read.FromBinary(binary, 0);
            Assert.Equal(new[] { "10.0.0.1", "Off, On", "0.00:00:02.250", "2001-01-01 12:00", "GJANDCFP" },
                new[] { read.Values[30].TextValue, read.Values[31].TextValue, read.Values[32].TextValue, read.Values[33].TextValue, read.Values[34].TextValue });
        }
    }
}
