/*
 * Declares the task-based WCF contract for clearing a device's logs, reading device states and
 * logs, and reading or setting a device's clock, together with the result enum those calls share.
 */
using Minolin.Timax.DeviceManager.Server.Common;
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    [ServiceContract(Namespace = "http://www.calvitro.example/Timax/client")]
    public interface ITimaxWcfService
    {
        [OperationContract]
        Task<OperationResultData> ClearLogs(int deviceID);

        [OperationContract]
        Task<DeviceStatesResult> GetDeviceStates();

        /// <summary>
        /// fromDate and toDate are nullable, so a caller may leave either end of the range unset.
        /// </summary>
        [OperationContract]
        Task<DeviceLogsResult> GetDeviceLogs(int deviceID, bool onlyNewTrafic, DateTime? fromDate, DateTime? toDate);

        [OperationContract]
        Task<DeviceDateTimeResult> GetDeviceDateTime(int deviceID);

        [OperationContract]
        Task<OperationResultData> SetDeviceDateTime(int deviceID, DateTime dateTime);
    }

    /// <summary>
    /// NotConnected is the first member, so an unset OperationResult defaults to it rather than to
    /// Success.
    /// </summary>
    [DataContract(Namespace = "http://www.calvitro.example/Timax/client/definition")]
    public enum OperationResult
    {
        [EnumMember]
        NotConnected,
        [EnumMember]
        TimeOut,
        [EnumMember]
        Success,
        [EnumMember]
        Error
    }
}
