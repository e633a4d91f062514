using System;
using System.ComponentModel;
using System.Globalization;

namespace Solmevel
{
    /// <summary>IPv4 Address</summary>
    [Serializable]
    [TypeConverter(typeof(IPv4TypeConverter))]
    public struct IPv4 : IEquatable<IPv4>
    {
        /// <summary>
        /// The address as a number: the first byte of the dotted text is the high byte.
        /// </summary>
        private uint prvValue;

        public static bool operator ==(IPv4 ip1, IPv4 ip2) { return ip1.Equals(ip2); }
        public static bool operator !=(IPv4 ip1, IPv4 ip2) { return !ip1.Equals(ip2); }

        /// <summary>
        /// Sets the address from four bytes. With machineOrder the bytes are those of
        /// BitConverter.GetBytes(uint) on this machine; otherwise they are in network order.
        /// </summary>
        public IPv4(byte[] bytes, bool machineOrder)
        {
            if (bytes == null) { throw new ArgumentNullException(nameof(bytes)); }
            if (bytes.Length != 4) { throw new InvalidOperationException(); }
            prvValue = machineOrder
                ? BitConverter.ToUInt32(bytes, 0)
                : (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        /// <summary>
        /// Accepts four dot-separated decimal bytes. Throws ArgumentNullException for null and
        /// FormatException for bad text.
        /// </summary>
        public static IPv4 Parse(string s)
        {
            if (s == null) { throw new ArgumentNullException(nameof(s)); }
            IPv4 ip;
            if (!TryParse(s, out ip)) { throw new FormatException("Input string is not in a correct format"); }
            return ip;
        }

        /// <summary>
        /// Same rules as Parse, but returns false and a zero address instead of throwing.
        /// </summary>
        public static bool TryParse(string s, out IPv4 ip)
        {
            ip = new IPv4();
            if (s == null) { return false; }
            var segments = s.Trim().Split('.');
            if (segments.Length != 4) { return false; }
            var bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(segments[i], NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i])) { return false; }
            }
            ip = new IPv4(bytes, false);
            return true;
        }

        public uint ToUInt32() { return prvValue; }

        /// <summary>
        /// Class of the address by its first byte.
        /// </summary>
        private IpV4Class Class
        {
            get
            {
                var first = prvValue >> 24;
                if (first < 128) { return IpV4Class.A; }
                if (first < 192) { return IpV4Class.B; }
                if (first < 224) { return IpV4Class.C; }
                if (first < 240) { return IpV4Class.D; }
                return IpV4Class.E;
            }
        }

        /// <summary>
        /// True for an address a host can be given: not in the 0 or loopback networks, not a
        /// multicast (class D) or reserved (class E) address.
        /// </summary>
        public bool IsValidForNodeAssignment
        {
            get
            {
                var first = prvValue >> 24;
                return first != 0 && first != 127 && Class != IpV4Class.D && Class != IpV4Class.E;
            }
        }

        /// <summary>Returns the dotted text of the address.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                prvValue >> 24, (prvValue >> 16) & 0xFF, (prvValue >> 8) & 0xFF, prvValue & 0xFF);
        }

        public override bool Equals(object obj)
        {
            return obj is IPv4 && ((IPv4)obj).prvValue == prvValue;
        }

        public bool Equals(IPv4 other) { return other.prvValue == prvValue; }

        public override int GetHashCode() { return prvValue.GetHashCode(); }
    }
}
