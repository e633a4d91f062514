/*
 * Checks 011's settings round trip, where one InternalData object saves into a MemoryStream and a
 * second loads from it. It also checks the decimal in/out codes that Utility.ConvertInOut gives
 * five TrafficTypes.
 */
using System;
using System.IO;
using Minolin.Talrilia.Face;
using Minolin.Talrilia.Face.IPC;
using Solmevel;
using Xunit;

namespace Minolin.Tests
{
    /// <summary>
    /// 011 (Minolin.Talrilia.Face): only its settings and SQL value rules load without WPF.
    /// </summary>
    public class TalriliaFaceTests
    {
        [Fact]
        public void SavedDevicesAndSettingsAreReadBackBySecondProcess()
        {
            // The UI saves the device list and settings; the service reads the same file.
            var ui = new InternalData();
            ui.LoadData((Stream)null);
            ui.Devices.Add(new DeviceEntity { ID = 3, Name = "Gate", IpAddress = IPv4.Parse("10.1.2.3"), Port = 5005, PingDevice = true });
            // Set to true, this is the one scheduling value checked after the load.
            ui.IsSchedulingDisabled = true;
            var file = new MemoryStream();
            ui.SaveData(file);

            var service = new InternalData();
            // Rewound so the second object reads what the first one wrote.
            file.Position = 0;
            service.LoadData(file);

            var device = Assert.Single(service.Devices);
            Assert.Equal(3u, device.ID);
            Assert.Equal("Gate", device.Name);
            Assert.Equal(IPv4.Parse("10.1.2.3"), device.IpAddress);
            Assert.True(service.IsSchedulingDisabled);
        }

        [Fact]
        public void TrafficTypesGetTheirInOutCodes()
        {
            // 226, 235, 204, 236 and 237 are 0xE2, 0xEB, 0xCC, 0xEC and 0xED, the same codes
            // DFaceTests expects.
            Assert.Equal(226, Utility.ConvertInOut(TrafficType.Enter));
            Assert.Equal(235, Utility.ConvertInOut(TrafficType.Exit));
            Assert.Equal(204, Utility.ConvertInOut(TrafficType.Mission));
            Assert.Equal(236, Utility.ConvertInOut(TrafficType.Vacation));
            Assert.Equal(237, Utility.ConvertInOut(TrafficType.Normal));
        }
    }
}
