/*
 * Holds one log record: the person code, the device-side timestamp, an optional device ID and
 * serial, the traffic and authentication types, and the time the record was received.
 */
using System;

namespace Minolin.Talrilia.Fingerprint.IPC
{
    public class Traffic
    {
        public Int64 PersonelCode { get; set; }
        public DateTime DateTime { get; set; }
        public UInt32? DeviceID { get; set; }

        #region TrafficType

        public TrafficType TrafficType { get; set; }

        public Int32 TrafficTypeCode { get; set; }

        #endregion

        #region AuthenticationType

        public AuthenticationType AuthenticationType { get; set; }

        #endregion

        public String DeviceSerial { get; set; }
        public DateTime ReceiveDateTime { get; set; }

        #region Methods

        /// <summary>
        /// Renders a one-line summary for logs; a missing device ID or serial prints as
        /// &lt;NULL&gt;, and the type fields and receive time are left out.
        /// </summary>
        public override string ToString()
        {
            String deviceIDStr = this.DeviceID.HasValue ? this.DeviceID.ToString() : "<NULL>";
            return String.Format("Personel Code:{0}, Date and Time:{1}, Device ID:{2}, Device Serial:{3}",
                this.PersonelCode, this.DateTime, deviceIDStr, this.DeviceSerial ?? "<NULL>");
        }

        #endregion
    }
}
