using System;
using Solmevel;
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    /// <summary>
    /// اطلاعات حضور و غیاب دریافت شده از دستگاه
    /// </summary>
    [KnownType(typeof(VerificationMode))]
    [KnownType(typeof(AttendanceType))]
    [DataContract(Namespace = "http://www.vendor.example/Timax/client/definition")]
    public class AttendanceLog : DataEntity
    {
        /// <summary>
        /// شماره سریال و شخص دستگاه
        /// </summary>
        public int DeviceID { get; set; }
        /// <summary>
        /// شماره فرد در دستگاه
        /// </summary>
        
        public long UserID { get; set; }
        /// <summary>
        /// شیوه ثبت اطلاعات
        /// </summary>
        public VerificationMode VerifyMode { get; set; }
        /// <summary>
        /// نوع تردد
        /// </summary>
        public AttendanceType TrafficType { get; set; }
        /// <summary>
        /// تاریخ و زمان
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// گزینه چک باکس لیست حضور غیاب
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
