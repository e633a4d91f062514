/*
 * Checks two parts of 014 that load without WPF. The first is a settings round trip: one
 * InternalData object is filled and saved into a MemoryStream, a second one loads from that same
 * stream, and every value set before saving is compared. The second is the device byte that
 * Utility.ConvertInOut gives each TrafficType.
 */
using System;
using System.IO;
using System.Text;
using Minolin.Talrilia.DFace;
using Minolin.Talrilia.DFace.IPC;
using Solmevel;
using Xunit;

namespace Minolin.Tests
{
    /// <summary>
    /// 014 (Minolin.Talrilia.DFace): only its JSON settings and SQL value rules load without WPF.
    /// </summary>
    public class DFaceTests
    {
        [Fact]
        public void SettingsSavedByTheUiAreReadBackByTheService()
        {
            // The UI saves the device list and the settings window's values; the service reads
            // the same .ini file on start.
            var ui = new InternalData();
            // A null stream is the starting point for a fresh object. The test relies on this not
            // throwing, and on the lists being there to add to afterwards.
            ui.LoadData((Stream)null);
            ui.Devices.Add(new DeviceEntity { ID = 4, Name = "Gate", IpAddress = IPv4.Parse("10.1.2.4"), Port = 5005, PingDevice = true, AutoTimeAdjust = true });
            // Clearing first leaves TimesOfDay holding exactly the two times, so the comparison
            // after loading does not depend on any entries LoadData may have put there.
            ui.TimesOfDay.Clear();
            ui.TimesOfDay.AddRange(new[] { new TimeSpan(8, 0, 0), new TimeSpan(17, 30, 0) });
            ui.IsTimesOfDay = true;
            ui.IsSchedulingDisabled = false;
            ui.Periode = new TimeSpan(0, 45, 0);
            ui.ServicePort = 7010;
            ui.Password = "hash";
            var file = new MemoryStream();
            ui.SaveData(file);
            // The byte order mark is trimmed before the check because a UTF-8 writer may put
            // U+FEFF first. What must follow is the opening brace of a JSON object.
            Assert.StartsWith("{", Encoding.UTF8.GetString(file.ToArray()).TrimStart('\uFEFF'));

            var service = new InternalData();
            // Rewinding lets the second object read from the first byte SaveData wrote, as a
            // second process opening the same file would.
            file.Position = 0;
            service.LoadData(file);

            // Assert.Single also proves that loading did not add any device beyond the one that
            // was saved.
            var device = Assert.Single(service.Devices);
            Assert.Equal(4u, device.ID);
            Assert.Equal("Gate", device.Name);
            Assert.Equal(IPv4.Parse("10.1.2.4"), device.IpAddress);
            Assert.Equal((ushort)5005, device.Port);
            Assert.True(device.PingDevice);
            Assert.True(device.AutoTimeAdjust);
            // The two times are compared in order as well as by value.
            Assert.Equal(new[] { new TimeSpan(8, 0, 0), new TimeSpan(17, 30, 0) }, service.TimesOfDay);
            Assert.True(service.IsTimesOfDay);
            Assert.False(service.IsSchedulingDisabled);
            Assert.Equal(new TimeSpan(0, 45, 0), service.Periode);
            Assert.Equal((ushort)7010, service.ServicePort);
            Assert.Equal("hash", service.Password);
        }

        [Fact]
        public void TrafficTypesGetTheirInOutCodes()
        {
            // The expected codes are hex literals. TalriliaFaceTests expects the same five codes
            // for Enter through Normal, written in decimal.
            Assert.Equal(0xE2, Utility.ConvertInOut(TrafficType.Enter));
            Assert.Equal(0xEB, Utility.ConvertInOut(TrafficType.Exit));
            Assert.Equal(0xCC, Utility.ConvertInOut(TrafficType.Mission));
            Assert.Equal(0xEC, Utility.ConvertInOut(TrafficType.Vacation));
            Assert.Equal(0xED, Utility.ConvertInOut(TrafficType.Normal));
            Assert.Equal(0xCA, Utility.ConvertInOut(TrafficType.ServiceDelay));
            // A type with no code of its own is stored as Normal.
            Assert.Equal(0xED, Utility.ConvertInOut(TrafficType.Custom));
        }
    }
}
