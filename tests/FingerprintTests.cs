using System;
using System.IO;
using System.Xml.Linq;
using Minolin.Talrilia.Fingerprint;
using Minolin.Talrilia.Fingerprint.IPC;
using Solmevel;
using Xunit;

namespace Minolin.Tests
{
    /// <summary>
    /// 016 (Minolin.Talrilia.Fingerprint): only its settings load without WPF; the device code
    /// reaches Program, which holds the WPF App.
    /// </summary>
    public class FingerprintTests
    {
        [Fact]
        public void DevicesAndPasswordAreReadBackOnNextStart()
        {
            // NewDevice and PasswordViewModel save the settings; the next start loads them.
            var first = new InternalData();
            first.LoadData((Stream)null);
            first.Devices.Add(new DeviceEntity { ID = 2, Name = "Gate", IpAddress = IPv4.Parse("10.1.2.5"), Port = 5005, AutoTimeAdjust = true });
            first.Password = "2jmj7l5rSw0yVb/vlWAYkK/YBwk=";
            var file = new MemoryStream();
            first.SaveData(file);
            Assert.Equal("Settings", XElement.Parse(System.Text.Encoding.UTF8.GetString(file.ToArray()).TrimStart('\uFEFF')).Name.LocalName);

            var next = new InternalData();
            file.Position = 0;
            next.LoadData(file);

            var device = Assert.Single(next.Devices);
            Assert.Equal(2u, device.ID);
            Assert.Equal("Gate", device.Name);
            Assert.Equal(IPv4.Parse("10.1.2.5"), device.IpAddress);
            Assert.Equal((ushort)5005, device.Port);
            Assert.True(device.AutoTimeAdjust);
            Assert.Equal("2jmj7l5rSw0yVb/vlWAYkK/YBwk=", next.Password);
        }
    }
}
