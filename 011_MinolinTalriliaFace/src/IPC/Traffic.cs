/*
 * Holds one attendance record: personnel code, time, device ID and serial, authentication type and
 * the time it was received. ToString formats the identifying fields as text and shows <NULL> for a
 * missing device ID or serial.
 */
using System;

namespace Minolin.Talrilia.Face.IPC
{
    public class Traffic
    {
        public long PersonelCode { get; set; }
        public DateTime DateTime { get; set; }
        public uint? DeviceID { get; set; }
        public TrafficType TrafficType { get; set; }
        public Int32 TrafficTypeCode { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        public string DeviceSerial { get; set; }
        public DateTime ReceiveDateTime { get; set; }        
        public override string ToString()
        {
            string deviceID = DeviceID.HasValue ? DeviceID.ToString() : "<NULL>";
            return $"Personel Code:{PersonelCode}, Date and Time:{DateTime}, Device ID:{deviceID}, Device Serial:{DeviceSerial ?? "<NULL>"}";
        }
    }
}
