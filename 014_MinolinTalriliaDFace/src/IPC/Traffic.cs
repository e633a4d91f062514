/*
 * Holds one traffic record: person code, event time, optional device ID and serial, traffic type
 * and code, authentication kind and receive time; ToString renders the identifying fields on one
 * line.
 */
using System;

namespace Minolin.Talrilia.DFace.IPC
{
    public class Traffic
    {
        public long PersonelCode { get; set; }
        public DateTime DateTime { get; set; }
        public uint? DeviceID { get; set; }
        public TrafficType TrafficType { get; set; }
        public int TrafficTypeCode { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        public string DeviceSerial { get; set; }
        public DateTime ReceiveDateTime { get; set; }

        public override string ToString()
        {
            // A missing device ID prints as <NULL> instead of an empty value, the same as a null
            // serial.
            var deviceId = DeviceID.HasValue ? DeviceID.ToString() : "<NULL>";
            return $"Personel Code:{PersonelCode}, Date and Time:{DateTime}, Device ID:{deviceId}, Device Serial:{DeviceSerial ?? "<NULL>"}";
        }
    }
}
