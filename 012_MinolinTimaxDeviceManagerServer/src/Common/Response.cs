namespace Minolin.Timax.DeviceManager.Server.Common
{
    /// <summary>
    /// نتیجه عملیات
    /// </summary>
    public class OperationResultData
    {
        /// <summary>
        /// نتیجه عملیات
        /// </summary>
        public OperationResult Result { get; set; }
    }
    /// <summary>
    /// وضعیت دستگاه ها
    /// </summary>
    public class DeviceStatesResult : OperationResultData
    {
        /// <summary>
        /// نتیجه
        /// </summary>
        public DeviceStateInfo[] DevciceStatus { get; set; }
    }
    /// <summary>
    /// نتیجه حضور و غیاب دستگاه
    /// </summary>
    public class DeviceLogsResult : OperationResultData
    {
        /// <summary>
        /// تعداد
        /// </summary>
        public int Count { get; set; }
    }
    /// <summary>
    /// تاریخ و زمان دستگاه
    /// </summary>
    public class DeviceDateTimeResult : OperationResultData
    {
        /// <summary>
        /// زمان
        /// </summary>
        public System.DateTime? Time { get; set; }    
    }
}
