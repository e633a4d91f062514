/*
 * Declares the enums WCF exchanges for how an attendance record was verified and which kind of
 * attendance it records.
 */
using System.Runtime.Serialization;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    [DataContract(Namespace = "http://www.calvitro.example/Timax/Client/definition")]
    public enum VerificationMode :int
    {
        [EnumMember()]
        Password = 0,
        [EnumMember()]
        Fingerprint = 1,
        [EnumMember()]
        Card = 2,
        [EnumMember()]
        Others = 3
    }
    [DataContract(Namespace = "http://www.calvitro.example/Timax/Client/definition")]
    public enum AttendanceType : int
    {
        [EnumMember()]
        Enter = 226,
        [EnumMember()]
        Exit = 235,
        [EnumMember()]
        Mission = 204,
        [EnumMember()]
        Vacation = 236,
        [EnumMember()]
        General = 237,
        [EnumMember()]
        ServiceDelay = 202
    }
}
