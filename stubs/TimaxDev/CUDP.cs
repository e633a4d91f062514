// Stand-in for the TimaxDev SDK (TimaxDev.dll): the CUDP class and the enums nested in it, as
// Minolin.Timax.DeviceManager.Server (012) names them. It is not the device protocol.
namespace TimaxDev
{
    public class CUDP
    {
        /// <summary>
        /// Result of a device command. ok is success; fail is a command the device did not answer.
        /// </summary>
        public enum ResultCode
        {
            ok,
            fail,
            duplicated,
            fpfull,
            flashfull
        }

        public enum ProtocolType
        {
            TIMAX_LAN
        }

        /// <summary>
        /// Kind of data in a server-mode packet. 012 names no member.
        /// </summary>
        public enum ServerModeDataType
        {
        }

        /// <summary>
        /// Command of a server-mode packet. 012 names no member.
        /// </summary>
        public enum ServerModeCommand
        {
        }
    }
}
