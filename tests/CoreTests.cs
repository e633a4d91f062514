/*
 * Checks the Solmevel library through xUnit facts: Shamsi dates, IPv4 and IPv6 text, Persian
 * number spelling, the Hijri calendar, currency and time formatting, the DataFormatter and
 * XmlSerializer round trips, text-to-type conversion, DataEntity change events, FileSettings in
 * four storage formats, the Logger and the service manager's exit codes. Helper types such as
 * XmlItem, Entity, Device and the Settings subclasses sit beside the tests that use them. The
 * file-settings tests share RoundTrip, which fills defaults, changes each kind of property, saves
 * and reloads, and AssertLoaded, which checks every change and one untouched default.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Solmevel;
using Solmevel.Localization;
using Xunit;

// DataEntity keeps its type profiles in a plain static Dictionary, so test classes that build
// settings on parallel threads can corrupt it; the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minolin.Tests
{
    public class ShamsiDateTests
    {
        [Fact]
        public void ConvertsToAndFromGregorian()
        {
            // 21 March 2021 is the first day of the Shamsi year 1400. The 14:30 time is dropped,
            // so ToDateTime gives back midnight of that day.
            var date = ShamsiDate.FromGregorian(new DateTime(2021, 3, 21, 14, 30, 0));
            Assert.Equal("1400/01/01", date.ToString());
            Assert.Equal(new DateTime(2021, 3, 21), date.ToDateTime());
        }

        [Fact]
        public void ParsesAndFormatsTwoDigitYears()
        {
            // A two-digit year is kept as written (95) and is not widened. Adding 1300 afterwards
            // makes it 1395, and the "yy" format then cuts it back to 95.
            Assert.True(ShamsiDate.TryParse("95/1/2", out var date));
            Assert.Equal(95, date.Year);
            date.Year += 1300;
            Assert.Equal("95/01/02", date.ToString("yy/MM/dd", null));
            // The expected "01" shows that lowercase "mm" is read as the month here.
            Assert.Equal("1395/01/02", date.ToString("yyyy/mm/dd"));
            // A dash separator is accepted as well as a slash. Shamsi 1395/01/02 falls on 21 March
            // 2016.
            Assert.Equal(new DateTime(2016, 3, 21), ShamsiDate.Parse("1395-01-02").ToDateTime());
        }

        [Fact]
        public void RefusesDatesThatDoNotExist()
        {
            // 1400 is not a leap year, so month 12 has 29 days and day 30 is refused. Month 13 and
            // a dot separator are refused too.
            Assert.False(ShamsiDate.TryParse("1400/12/30", out _));
            Assert.False(ShamsiDate.TryParse("1400/13/01", out _));
            Assert.False(ShamsiDate.TryParse("1400.01.01", out _));
            Assert.Throws<FormatException>(() => ShamsiDate.Parse("x"));
            // DaysInMonth takes the month first and the year second. Month 12 has 30 days in the
            // leap year 1399, 29 in 1400, and month 6 has 31.
            Assert.Equal(30, ShamsiDate.DaysInMonth(12, 1399));
            Assert.Equal(29, ShamsiDate.DaysInMonth(12, 1400));
            Assert.Equal(31, ShamsiDate.DaysInMonth(6, 1400));
        }
    }

    public class IPv4Tests
    {
        [Fact]
        public void ParsesAndConvertsThroughItsTypeConverter()
        {
            var ip = IPv4.Parse("192.168.0.21");
            Assert.Equal("192.168.0.21", ip.ToString());
            Assert.Equal(0xC0A80015u, ip.ToUInt32());
            var converter = TypeDescriptor.GetConverter(typeof(IPv4));
            Assert.Equal(ip, (IPv4)converter.ConvertFrom(0xC0A80015u));
            Assert.Equal(ip, (IPv4)converter.ConvertFrom("192.168.0.21"));
            // As a signed int the same bits wrap: 3232235541 − 4294967296 = −1062731755. The
            // converter accepts that int back in the next line.
            Assert.Equal((int)-1062731755, converter.ConvertTo(ip, typeof(int)));
            Assert.Equal(ip, (IPv4)converter.ConvertFrom(-1062731755));
            // Leading zeros in an octet ("000") parse to the same address.
            Assert.True((IPv4?)ip == IPv4.Parse("192.168.000.21"));
        }

        [Fact]
        public void RefusesBadTextAndUnassignableAddresses()
        {
            Assert.False(IPv4.TryParse("192.168.0", out _));
            Assert.False(IPv4.TryParse("192.168.0.256", out _));
            Assert.False(IPv4.TryParse("1.2.3.-4", out _));
            Assert.Throws<FormatException>(() => IPv4.Parse("a.b.c.d"));
            // For text it cannot parse, the converter returns null rather than throwing, unlike
            // Parse.
            Assert.Null(TypeDescriptor.GetConverter(typeof(IPv4)).ConvertFrom("bad"));
            // Only an ordinary unicast address counts. The unspecified, loopback, multicast and
            // broadcast examples below are all refused.
            Assert.True(IPv4.Parse("10.0.0.1").IsValidForNodeAssignment);
            Assert.False(IPv4.Parse("0.0.0.0").IsValidForNodeAssignment);
            Assert.False(IPv4.Parse("127.0.0.1").IsValidForNodeAssignment);
            Assert.False(IPv4.Parse("224.0.0.1").IsValidForNodeAssignment);
            Assert.False(IPv4.Parse("255.255.255.255").IsValidForNodeAssignment);
        }
    }

    public class IPv6Tests
    {
        [Fact]
        public void CompressesTheLongestZeroRunAndRefusesTwoCompressions()
        {
            // The four-zero run is compressed to "::". Hex is lowercased and leading zeros are
            // dropped ("0DB8" becomes "db8").
            Assert.Equal("2001:db8::1", IPv6.Reformat("2001:0DB8:0:0:0:0:0:1"));
            // The lone zero group stays written out because the trailing run of five zeros is
            // longer, so "::" goes at the end.
            Assert.Equal("1:0:2::", IPv6.Reformat("1:0:2:0:0:0:0:0"));
            // Two "::" in one address make it ambiguous, so Parse throws and TryParse returns
            // false. Nine groups is also too many.
            Assert.Throws<FormatException>(() => IPv6.Parse("1::2::3"));
            Assert.False(IPv6.TryParse("1::2::3", out _));
            Assert.False(IPv6.TryParse("1:2:3:4:5:6:7:8:9", out _));
        }
    }

    public class LetterdNumberTests
    {
        [Fact]
        public void SpellsNumbersInPersian()
        {
            // Expects the Persian words for 123 and, below, for −5 with a negative prefix.
            Assert.Equal("یکصد و بیست و سه", LetterdNumber.Generate(123, LetteredNumberFormat.Normal));
            Assert.Equal("منفی پنج", LetterdNumber.Generate(-5, LetteredNumberFormat.Normal));
        }
    }

    public class LocalizationTests
    {
        [Fact]
        public void HijriCalendarConvertsDatesAndNamesTheirWeekdays()
        {
            var calendar = new GhamariCalender();
            // 21 March 2021 falls in the Hijri year 1442. Converting the result back must give the
            // same Gregorian date.
            var identity = calendar.ConvertFrom(new DateTime(2021, 3, 21));
            Assert.Equal(1442, identity.Year);
            Assert.Equal("شعبان", calendar.GetMonthName(identity.Month));
            Assert.Equal(new DateTime(2021, 3, 21), calendar.ConvertTo(identity));
            // The weekday is passed as a byte cast from EnglishDayOfWeek, and Sunday must map to
            // its Arabic name.
            Assert.Equal("الأحد", calendar.GetDayOfWeekName((byte)EnglishDayOfWeek.Sunday));
        }

        [Fact]
        public void CurrencyGroupsOnlyTheIntegerDigits()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The grouping and decimal signs could follow the thread culture, so the test pins the
            // invariant culture. The finally block restores the old culture so later tests are not
            // affected.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                // An integer amount shows no decimal part. Below, the ".56" fraction stays
                // ungrouped while the integer digits get commas.
                Assert.Equal("1,234,567", new InternationalCurrency().Format(1234567m, null));
                Assert.Equal("-1,234.56", new InternationalCurrency().Format(-1234.56m, null));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void TimeFormatsWithACulture()
        {
            var time = new Time(13, 5, 9);
            // Both string.Format and Convert.ToString must honour the culture argument and pad
            // minutes and seconds to two digits.
            Assert.Equal("13:05:09", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", time));
            Assert.Equal("13:05:09", Convert.ToString(time, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class DataFormatterTests
    {
        [Fact]
        public void TablesWithOtherColumnsReadBackEach()
        {
            // Runs once with a single column and once with two, so both schema sizes are read
            // back.
            foreach (var names in new[] { new[] { "ID" }, new[] { "ID", "Name" } })
            {
                var table = new System.Data.DataTable();
                foreach (var name in names)
                    table.Columns.Add(name, typeof(string));
                // Each cell holds its own column name, so the last column of row 0 must read back
                // as the last name.
                table.Rows.Add(names.Cast<object>().ToArray());
                // A new formatter for each table means Schema and Data come only from that table's
                // serialized bytes.
                var formatter = new Solmevel.Serialization.DataFormatter();
                formatter.Deserialize(Solmevel.Serialization.DataFormatter.Serialize(table));
                Assert.Equal(names, formatter.Schema.Select(n => n.Name));
                Assert.Equal(names.Last(), formatter.Schema.Last().GetValue(formatter.Data[0]));
            }
        }
    }

    /// <summary>
    /// Declares the same nullable DateTime once as an XML attribute and once as a child element, so
    /// both reading paths are checked.
    /// </summary>
    [Solmevel.Serialization.XmlSerializable(Name = "Item")]
    public class XmlItem
    {
        [Solmevel.Serialization.XmlAttribute(Name = "When")] public DateTime? When { get; set; }
        [Solmevel.Serialization.XmlElement(Name = "At")] public DateTime? At { get; set; }
    }

    public class XmlSerializerTests
    {
        [Fact]
        public void ReadsNullableDateTimes()
        {
            var when = new DateTime(2013, 4, 9, 14, 5, 9, 700);
            // Seven fractional digits carry the 700 ms exactly. The deserialized attribute and
            // element must both equal the original value.
            var text = when.ToString("yyyy/MM/dd HH:mm:ss.fffffff");
            var item = new Solmevel.Serialization.XmlSerializer().Deserialize<XmlItem>("<Item When=\"" + text + "\"><At>" + text + "</At></Item>");
            Assert.Equal(when, item.When);
            Assert.Equal(when, item.At);
        }
    }

    public class ExtentionTests
    {
        [Fact]
        public void ChangesStoredTextToPropertyTypes()
        {
            // Text without a leading zero ("8:00") still becomes eight hours. A nullable target
            // type is converted through its underlying type.
            Assert.Equal(TimeSpan.FromHours(8), "8:00".ChangeTypeTo(typeof(TimeSpan)));
            Assert.Equal(TimeSpan.FromMinutes(10), "00:10".ChangeTypeTo(typeof(TimeSpan?)));
            Assert.Equal(true, "True".ChangeTypeTo(typeof(bool)));
            Assert.Equal((ushort)5005, "5005".ChangeTypeTo(typeof(ushort)));
            Assert.Equal((byte?)1, 1.ChangeTypeTo(typeof(byte?)));
            // Enum names match without regard to case ("friday").
            Assert.Equal(DayOfWeek.Friday, "friday".ChangeTypeTo(typeof(DayOfWeek)));
            Assert.Equal(IPv4.Parse("10.1.1.1"), "10.1.1.1".ChangeTypeTo(typeof(IPv4)));
            // DBNull becomes null, and null converted to a value type becomes that type's default
            // (0 for int).
            Assert.Null(DBNull.Value.ChangeTypeTo(typeof(string)));
            Assert.Equal(0, ((object)null).ChangeTypeTo(typeof(int)));
            // With the "en" culture, six fractional digits ".120000" read as 120 ms.
            Assert.Equal(new DateTime(2020, 1, 5, 13, 4, 9, 120),
                "2020/01/05 13:04:09.120000".ChangeType<DateTime>(System.Globalization.CultureInfo.GetCultureInfo("en")));
            // IndexOf on an array gives the zero-based position, or −1 when the item is absent.
            Assert.Equal(2, new[] { "a", "b", "c" }.IndexOf("c"));
            Assert.Equal(-1, new[] { "a" }.IndexOf("z"));
        }
    }

    [Serializable]
    public class Entity : DataEntity
    {
        /// <summary>
        /// GetValue and SetValue are called without a key, so the property's own name must be used
        /// as the key. The test below depends on this.
        /// </summary>
        public int Count { get { return GetValue<int>(); } set { SetValue(value); } }
        public string Name { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    public class DataEntityTests
    {
        [Fact]
        public void NamelessFormsNotifyTheCallingProperty()
        {
            var entity = new Entity();
            var changed = new List<string>();
            entity.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            entity.Count = 3;
            // Setting the same value again raises no second event, so "Count" is recorded only
            // once.
            entity.Count = 3;
            entity.Name = "x";
            Assert.Equal(new[] { "Count", "Name" }, changed);
            Assert.Equal(3, entity.Count);
            // The indexer reads by property name and returns the same stored value as the getter.
            Assert.Equal(3, entity["Count"]);
        }
    }

    [Serializable]
    public class Device
    {
        public int ID { get; set; }
        public IPv4 IP { get; set; }
    }

    public class Settings : FileSettings
    {
        /// <summary>
        /// A [Default] with no arguments yields an empty collection rather than null, as
        /// DefaultsFillEveryForm checks.
        /// </summary>
        [Default]
        public List<Device> Devices { get { return GetValue<List<Device>>(); } set { SetValue(value); } }

        [Default]
        public ObservableCollection<Entity> Entities { get { return GetValue<ObservableCollection<Entity>>(); } set { SetValue(value); } }

        [Default]
        public Dictionary<string, string> Data { get { return GetValue<Dictionary<string, string>>(); } set { SetValue(value); } }

        /// <summary>
        /// Default values given as text are converted to the element type, so the list starts as 8,
        /// 10 and 12 hours.
        /// </summary>
        [Default("8:00", "10:00", "12:00")]
        public ObservableCollection<TimeSpan> Times { get { return GetValue<ObservableCollection<TimeSpan>>(); } set { SetValue(value); } }

        [Default(new string[] { "20:00" })]
        public List<TimeSpan> Evening { get { return GetValue<List<TimeSpan>>(); } set { SetValue(value); } }

        /// <summary>
        /// The byte 7 and true give a BitManager with seven entries, indexed 0 to 6, all set to
        /// true.
        /// </summary>
        [Default((byte)7, true)]
        public BitManager Week { get { return GetValue<BitManager>(); } set { SetValue(value); } }

        [Default("00:10")]
        public TimeSpan? Period { get { return GetValue<TimeSpan?>(); } set { SetValue(value); } }

        [Default("5005")]
        public ushort Port { get { return GetValue<ushort>(); } set { SetValue(value); } }

        /// <summary>
        /// With no [Default], Hour stays null until it is set or loaded.
        /// </summary>
        public byte? Hour { get { return GetValue<byte?>(); } set { SetValue(value); } }

        public string Password { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    [Serialization(SerializationType.Xml)] public class XmlSettings : Settings { }
    [Serialization(SerializationType.JsonType)]
    public class JsonSettings : FileSettings
    {
        /// <summary>
        /// Names each key with nameof instead of relying on the calling property's name.
        /// </summary>
        [Default()]
        public List<Device> Devices { get { return GetValue<List<Device>>(nameof(Devices)); } set { SetValue(nameof(Devices), value); } }

        [Default(new string[] { "20:00" })]
        public List<TimeSpan> TimesOfDay { get { return GetValue<List<TimeSpan>>(nameof(TimesOfDay)); } set { SetValue(nameof(TimesOfDay), value); } }

        [Default("00:10")]
        public TimeSpan? Periode { get { return GetValue<TimeSpan?>(nameof(Periode)); } set { SetValue(nameof(Periode), value); } }

        public ushort Port { get { return GetValue<ushort>(nameof(Port)); } set { SetValue(nameof(Port), value); } }

        public string Password { get { return GetValue<string>(nameof(Password)); } set { SetValue(nameof(Password), value); } }
    }
    [Serialization(SerializationType.Attribute)] public class AttributeSettings : Settings { }
    [Serialization(SerializationType.Binary)] public class BinarySettings : Settings { }

    public class FileSettingsTests
    {
        [Fact]
        public void DefaultsFillEveryForm()
        {
            var settings = new XmlSettings();
            // Loading from a null stream leaves only the declared defaults.
            settings.LoadData(null);
            Assert.Empty(settings.Devices);
            Assert.Empty(settings.Data);
            Assert.Equal(new[] { 8, 10, 12 }, settings.Times.Select(n => n.Hours));
            Assert.Equal(new[] { TimeSpan.FromHours(20) }, settings.Evening);
            Assert.Equal(Enumerable.Range(0, 7), settings.Week.Select(n => (int)n.Index));
            Assert.True(settings.Week.All(n => n.Value));
            Assert.Equal(TimeSpan.FromMinutes(10), settings.Period);
            Assert.Equal(5005, settings.Port);
            Assert.Null(settings.Hour);
        }

        private static T RoundTrip<T>() where T : Settings, new()
        {
            var settings = new T();
            settings.LoadData(null);
            settings.Devices.Add(new Device { ID = 7, IP = IPv4.Parse("10.0.0.7") });
            // The "<" here and the "=" in the password check that text with special characters
            // survives each format.
            settings.Entities = new ObservableCollection<Entity> { new Entity { Count = 2, Name = "a<b" } };
            settings.Data["k"] = "v";
            // Removes the 8:00 entry, so the reload should give 10 and 12 hours.
            settings.Times.RemoveAt(0);
            settings.Week.First().Value = false;
            settings.Period = null;
            settings.Hour = 9;
            settings.Password = "p=1";
            // ToArray copies the saved bytes into a new stream that starts at position 0, so
            // loading reads from the beginning.
            var stream = new MemoryStream();
            settings.SaveData(stream);
            var loaded = new T();
            loaded.LoadData(new MemoryStream(stream.ToArray()));
            return loaded;
        }

        private static void AssertLoaded(Settings loaded)
        {
            Assert.Equal(7, loaded.Devices.Single().ID);
            Assert.Equal("10.0.0.7", loaded.Devices.Single().IP.ToString());
            Assert.Equal(2, loaded.Entities.Single().Count);
            Assert.Equal("a<b", loaded.Entities.Single().Name);
            Assert.Equal("v", loaded.Data["k"]);
            Assert.Equal(new[] { 10, 12 }, loaded.Times.Select(n => n.Hours));
            Assert.Equal(new[] { false, true, true, true, true, true, true }, loaded.Week.Select(n => n.Value));
            Assert.Null(loaded.Period);
            Assert.Equal((byte?)9, loaded.Hour);
            Assert.Equal("p=1", loaded.Password);
            // Port is never changed in RoundTrip, so this checks that an untouched default also
            // survives saving.
            Assert.Equal(5005, loaded.Port);
        }

        [Fact]
        public void XmlRoundTrips() { AssertLoaded(RoundTrip<XmlSettings>()); }

        [Fact]
        public void AttributeRoundTrips() { AssertLoaded(RoundTrip<AttributeSettings>()); }

        [Fact]
        public void JsonRoundTripsPlainClasses()
        {
            var settings = new JsonSettings();
            settings.LoadData(null);
            settings.Devices.Add(new Device { ID = 7, IP = IPv4.Parse("10.0.0.7") });
            settings.TimesOfDay.Add(TimeSpan.FromHours(6));
            settings.Periode = null;
            settings.Port = 5005;
            settings.Password = "p";
            var stream = new MemoryStream();
            settings.SaveData(stream);
            var loaded = new JsonSettings();
            loaded.LoadData(new MemoryStream(stream.ToArray()));
            Assert.Equal("10.0.0.7", loaded.Devices.Single().IP.ToString());
            // The default 20:00 comes first and the added 6:00 follows, so list order is kept
            // through JSON.
            Assert.Equal(new[] { 20, 6 }, loaded.TimesOfDay.Select(n => n.Hours));
            Assert.Null(loaded.Periode);
            Assert.Equal(5005, loaded.Port);
            Assert.Equal("p", loaded.Password);
        }

        [Fact]
        public void BinaryRoundTrips()
        {
            AssertLoaded(RoundTrip<BinarySettings>());
            var stream = new MemoryStream();
            // Builds a binary stream whose Password value is a StringBuilder instead of a string.
            // Loading it must throw SerializationException.
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new Dictionary<string, object> { { "Password", new System.Text.StringBuilder("p") } });
            stream.Position = 0;
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => new BinarySettings().LoadData(stream));
        }

        [Fact]
        public void MissingKeysTakeTheirDefaults()
        {
            var settings = new XmlSettings();
            // Hour is present and "Other" is unknown. Unknown keys are ignored, and keys absent
            // from the XML, such as Period and Week, take their defaults.
            settings.LoadData(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Settings><Hour>3</Hour><Other>1</Other></Settings>")));
            Assert.Equal((byte?)3, settings.Hour);
            Assert.Equal(TimeSpan.FromMinutes(10), settings.Period);
            Assert.Equal(7, settings.Week.Count());
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void WritesMessagesAndErrorDetailsToItsFile()
        {
            // A fresh temp folder keeps other runs' log files out of the search. The trailing
            // separator ends the folder path.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            var logger = new Logger("test", folder);
            logger.AddLog("first", LoggingLevel.Warning);
            // A Debug message must not reach the file, while the Warning message above must.
            logger.AddLog("hidden", LoggingLevel.Debug);
            logger.AddError(null, "Connect_Net failed", new { IP = "10.0.0.7", ErrorCode = -2 });
            string text = "";
            // Polls up to 50 times at 100 ms, about 5 seconds, until the error details appear.
            // Each read allows ReadWrite sharing so the logger can keep its file open.
            for (int i = 0; i < 50 && !text.Contains("ErrorCode"); i++)
            {
                Thread.Sleep(100);
                var file = Directory.GetFiles(folder, "test*.log").FirstOrDefault();
                if (file != null)
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        text = reader.ReadToEnd();
            }
            logger.Dispose();
            Assert.Contains("first", text);
            Assert.DoesNotContain("hidden", text);
            Assert.Contains("Connect_Net failed", text);
            Assert.Contains("IP: 10.0.0.7", text);
            Assert.Contains("\tErrorCode: -2", text);
            Assert.DoesNotContain("{ IP", text);
        }
    }

    public class ServiceManagerTests
    {
        [Fact]
        public void RefusesWrongArgumentCountAndUnknownCommand()
        {
            // Main returns 1 for the wrong number of arguments (zero or three here) and 3 for an
            // unknown command after a service name.
            Assert.Equal(1, Minolin.Tools.ServiceManager.Program.Main(new string[0]));
            Assert.Equal(1, Minolin.Tools.ServiceManager.Program.Main(new[] { "a", "b", "c" }));
            Assert.Equal(3, Minolin.Tools.ServiceManager.Program.Main(new[] { "MinolinFaceService", "Jump" }));
        }
    }
}
