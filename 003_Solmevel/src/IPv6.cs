/*
 * Represents a 128-bit IPv6 address as a value type holding sixteen bytes, high byte first,
 * exposed as eight 16-bit words W1 to W8 that the operators, comparisons and formatters read.
 * Parse and TryParse split text on colons and place the hex groups into an eight-word array for
 * the ushort[] constructor, shifting groups after '::' so they end at the last word. ToString goes
 * the other way, printing lowercase hex words and collapsing a zero run into '::'. Ordering
 * compares words from W1 to W8.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Solmevel
{
    /// <summary>IPv6 Address</summary>
    [Serializable]
    public struct IPv6 : IEquatable<IPv6>
, IComparable
, IComparable<IPv6>
, IFormattable
    {
        /// <summary>Unspecified IPv6 Address.</summary>
        public static readonly IPv6 Unspecified;
        /// <summary>Loopback ip. equal `::1` </summary>
        public static readonly IPv6 LoopBack = new IPv6(0, 0, 0, 0, 0, 0, 0, 0x1);
        /// <summary>Ipv4 prefix. equal `::ffff:0:0 ` </summary>
        public static readonly IPv6 Ipv4MappingPrefix = new IPv6(0, 0, 0, 0, 0, 0xFFFF, 0, 0);

        /// <summary>
        /// These are the address bytes in written order: prvB1 is the high byte of W1 and prvB16
        /// the low byte of W8. A default instance is all zeros, which is why Unspecified needs no
        /// initializer.
        /// </summary>
        private byte prvB1, prvB2, prvB3, prvB4, prvB5, prvB6, prvB7, prvB8, prvB9, prvB10, prvB11, prvB12, prvB13, prvB14, prvB15, prvB16;

        #region Operations

        public static bool operator ==(IPv6 ip1, IPv6 ip2) { return ip1.Equals(ip2); }
        public static bool operator !=(IPv6 ip1, IPv6 ip2) { return !ip1.Equals(ip2); }
        public static bool operator >=(IPv6 ip1, IPv6 ip2) { return ip1.CompareTo(ip2) >= 0; }
        public static bool operator >(IPv6 ip1, IPv6 ip2) { return ip1.CompareTo(ip2) > 0; }
        public static bool operator <=(IPv6 ip1, IPv6 ip2) { return ip1.CompareTo(ip2) <= 0; }
        public static bool operator <(IPv6 ip1, IPv6 ip2) { return ip1.CompareTo(ip2) < 0; }
        /// <summary>
        /// The ushort casts are needed because | on two ushorts yields int; the same holds for
        /// &amp; and ~ below.
        /// </summary>
        public static IPv6 operator |(IPv6 ip1, IPv6 ip2)
        {
            return new IPv6((ushort)(ip1.W1 | ip2.W1),
                (ushort)(ip1.W2 | ip2.W2),
                (ushort)(ip1.W3 | ip2.W3),
                (ushort)(ip1.W4 | ip2.W4),
                (ushort)(ip1.W5 | ip2.W5),
                (ushort)(ip1.W6 | ip2.W6),
                (ushort)(ip1.W7 | ip2.W7),
                (ushort)(ip1.W8 | ip2.W8));
        }
        public static IPv6 operator &(IPv6 ip1, IPv6 ip2)
        {
            return new IPv6((ushort)(ip1.W1 & ip2.W1),
                (ushort)(ip1.W2 & ip2.W2),
                (ushort)(ip1.W3 & ip2.W3),
                (ushort)(ip1.W4 & ip2.W4),
                (ushort)(ip1.W5 & ip2.W5),
                (ushort)(ip1.W6 & ip2.W6),
                (ushort)(ip1.W7 & ip2.W7),
                (ushort)(ip1.W8 & ip2.W8));
        }
        public static IPv6 operator ~(IPv6 ip)
        {
            return new IPv6((ushort)~ip.W1,
                (ushort)~ip.W2,
                (ushort)~ip.W3,
                (ushort)~ip.W4,
                (ushort)~ip.W5,
                (ushort)~ip.W6,
                (ushort)~ip.W7,
                (ushort)~ip.W8);
        }
        /// <summary>
        /// Throws ArgumentNullException for null and FormatException for every other rejection. Hex
        /// groups above ffff and too many groups fail inside the loop as overflow or index errors,
        /// which are rewrapped below.
        /// </summary>
        public static IPv6 Parse(string s)
        {
            if (s == null) { throw new ArgumentNullException(nameof(s)); }
            var w = new ushort[8];

            // A bare '::' is taken as the all-zero address without splitting.
            if (s != "::")
            {
                var segments = s.Split(':');
                // Fewer than two colons are rejected, so '1:2' fails here.
                if (segments.Length < 3) { throw new FormatException("Input string is not in a correct format"); }
                // The grouping check only runs when more than one segment is empty. A single '::'
                // in the middle produces just one empty segment, while a leading or trailing '::'
                // produces two.
                if (segments.Count(n => n == "") > 1 && segments.GroupByOrder(n => n).Count(n => n.Key == "") > 1) { throw new FormatException("More than one compression"); }

                // k is the shift added to indexes after the first empty segment, set to 8 minus
                // the segment count so that the remaining groups end at w[7]. For '1::2' the
                // segments are ['1','','2']: w[0]=1, index 1 sets k=5, and '2' lands in w[7]. An
                // empty segment at index 0 is skipped, so for '::1' the shift is set at index 1.
                int k = 0;
                try
                {
                    for (int i = 0; i < segments.Length; i++)
                    {
                        if (segments[i] != "")
                        {
                            // HexNumber accepts hex digits with surrounding white space but no 0x
                            // prefix. A group over ffff throws OverflowException, and more than
                            // eight groups push the index past w[7]; both are caught below.
                            w[i + k] = ushort.Parse(segments[i], System.Globalization.NumberStyles.HexNumber);
                        }
                        else if (i != 0 && k == 0)
                        {
                            k = 8 - segments.Length;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new FormatException("Input string is not in a correct format", ex);
                }
            }

            // Input without '::' and with fewer than eight groups, such as '1:2:3', leaves the
            // remaining words zero.
            IPv6 ip = new IPv6(w);
            return ip;
        }
        /// <summary>
        /// Follows Parse's steps, but each failure returns false with ip set to the all-zero
        /// address.
        /// </summary>
        public static bool TryParse(string s, out IPv6 ip)
        {
            if (s == null) { ip = new IPv6(); return false; }

            var w = new ushort[8];

            if (s != "::")
            {
                var segments = s.Split(':');
                if (segments.Length < 3) { ip = new IPv6(); return false; }
                if (segments.Count(n => n == "") > 1 && segments.GroupByOrder(n => n).Count(n => n.Key == "") > 1) { ip = new IPv6(); return false; }

                var k = 0;
                for (int i = 0; i < segments.Length; i++)
                {
                    if (segments[i] != "")
                    {
                        // Here an explicit bounds check stands where Parse relies on a caught
                        // exception. With more than eight segments and a '::', k is negative.
                        if (i + k < 0 || i + k >= w.Length) { ip = new IPv6(); return false; }
                        if (!ushort.TryParse(segments[i], System.Globalization.NumberStyles.HexNumber, null, out w[i + k])) { ip = new IPv6(); return false; }
                    }
                    else if (i != 0 && k == 0)
                    {
                        k = 8 - segments.Length;
                    }
                }
            }

            ip = new IPv6(w);
            return true;

        }
        /// <summary>
        /// Parses the text and returns the form ToString produces, throwing as Parse does.
        /// </summary>
        public static string Reformat(string s) { return Parse(s).ToString(); }


        #endregion

        #region Ctor
        /// <summary>Sets IPv6 Address with 16 bytes.</summary>
        /// <exception cref="System.InvalidOperationException"><c>InvalidOperationException</c>.</exception>
        public IPv6(byte[] bb)
        {
            // A null array throws NullReferenceException here, and any length other than 16 throws
            // InvalidOperationException.
            if (!(bb.Length == 16))
            {
                throw new System.InvalidOperationException();
            }
            else
            {
                prvB1 = bb[0];
                prvB2 = bb[1];
                prvB3 = bb[2];
                prvB4 = bb[3];
                prvB5 = bb[4];
                prvB6 = bb[5];
                prvB7 = bb[6];
                prvB8 = bb[7];
                prvB9 = bb[8];
                prvB10 = bb[9];
                prvB11 = bb[10];
                prvB12 = bb[11];
                prvB13 = bb[12];
                prvB14 = bb[13];
                prvB15 = bb[14];
                prvB16 = bb[15];
            }
        }

        /// <summary>Sets IPv6 Address with 2 bytes, 8 times.</summary>
        /// <exception cref="System.InvalidOperationException"><c>InvalidOperationException</c>.</exception>
        public IPv6(ushort[] ww)
        {
            if (!(ww.Length == 8))
            {
                throw new System.InvalidOperationException();
            }
            else
            {
                // Division and remainder by 256 split each word into its high and low byte, e.g.
                // 0x2001 gives prvB1 0x20 and prvB2 0x01.
                prvB1 = (byte)((ww[0] / (int)(256)));
                prvB2 = (byte)((ww[0] % (int)(256)));
                prvB3 = (byte)((ww[1] / (int)(256)));
                prvB4 = (byte)((ww[1] % (int)(256)));
                prvB5 = (byte)((ww[2] / (int)(256)));
                prvB6 = (byte)((ww[2] % (int)(256)));
                prvB7 = (byte)((ww[3] / (int)(256)));
                prvB8 = (byte)((ww[3] % (int)(256)));
                prvB9 = (byte)((ww[4] / (int)(256)));
                prvB10 = (byte)((ww[4] % (int)(256)));
                prvB11 = (byte)((ww[5] / (int)(256)));
                prvB12 = (byte)((ww[5] % (int)(256)));
                prvB13 = (byte)((ww[6] / (int)(256)));
                prvB14 = (byte)((ww[6] % (int)(256)));
                prvB15 = (byte)((ww[7] / (int)(256)));
                prvB16 = (byte)((ww[7] % (int)(256)));
            }
        }

        public IPv6(ushort w1, ushort w2, ushort w3, ushort w4, ushort w5, ushort w6, ushort w7, ushort w8)
        {
            prvB1 = (byte)(w1 / 256);
            prvB2 = (byte)(w1 % 256);
            prvB3 = (byte)(w2 / 256);
            prvB4 = (byte)(w2 % 256);
            prvB5 = (byte)(w3 / 256);
            prvB6 = (byte)(w3 % 256);
            prvB7 = (byte)(w4 / 256);
            prvB8 = (byte)(w4 % 256);
            prvB9 = (byte)(w5 / 256);
            prvB10 = (byte)(w5 % 256);
            prvB11 = (byte)(w6 / 256);
            prvB12 = (byte)(w6 % 256);
            prvB13 = (byte)(w7 / 256);
            prvB14 = (byte)(w7 % 256);
            prvB15 = (byte)(w8 / 256);
            prvB16 = (byte)(w8 % 256);
        }
        #endregion

        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W1 { get { return (ushort)(prvB1 * 256 + prvB2); } }
        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W2 { get { return (ushort)(prvB3 * 256 + prvB4); } }
        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W3 { get { return (ushort)(prvB5 * 256 + prvB6); } }
        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W4 { get { return (ushort)(prvB7 * 256 + prvB8); } }
        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W5 { get { return (ushort)(prvB9 * 256 + prvB10); } }
        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W6 { get { return (ushort)(prvB11 * 256 + prvB12); } }
        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W7 { get { return (ushort)(prvB13 * 256 + prvB14); } }
        /// <summary>Represents each 2-bytes of IPv6</summary>
        public ushort W8 { get { return (ushort)(prvB15 * 256 + prvB16); } }
        /// <summary>Returns string represents of IPv6 Address.</summary>
        public override string ToString()
        {
            var uu = Array;
            var zeros = uu.GetCountGroups().Where(n => n.Key == 0);
            var max = zeros.Any() ? zeros.Max(n => n.Count) : 0;
            // Only a zero run of at least two words can become '::'. Among equally long runs, the
            // first one GetCountGroups yields is chosen, and a lone zero word prints as '0'.
            var g = zeros.FirstOrDefault(n => n.Count > 1 && n.Count == max);
            string ss = "";

            for (int i = 0; i < 8; i++)
            {
                // On reaching the run's Start, '::' is written once and i jumps to the run's last
                // index; clearing g stops it from firing again. For 1:0:0:0:0:0:0:2 with a run at
                // 1 of Count 6, this prints '1', then '1::', jumps to i=6, and the next pass
                // appends '2'.
                if (g != null && i >= g.Start)
                {
                    ss += "::";
                    i = g.Start + g.Count - 1;
                    g = null;
                }
                else
                {
                    // A colon goes only between words and never right after '::', so a run at the
                    // start gives '::1' rather than ':::1'.
                    if (ss != "" && !ss.EndsWith(":")) { ss += ":"; }
                    ss += uu[i].ToString("x");
                }
            }

            return ss;
        }

        public string ToString(string formatting)
        {
            if (string.IsNullOrEmpty(formatting)) { return ToString(); }
            // 'f' joins the eight words unpadded with no separators, while 'fd' pads each to four
            // digits for a fixed 32-character string. Letters are case-insensitive, and any other
            // format falls back to the default form.
            if (formatting.ToLower() == "f") { return W1.ToString("x") + W2.ToString("x") + W3.ToString("x") + W4.ToString("x") + W5.ToString("x") + W6.ToString("x") + W7.ToString("x") + W8.ToString("x"); }
            else if (formatting.ToLower() == "fd") { return W1.ToString("x4") + W2.ToString("x4") + W3.ToString("x4") + W4.ToString("x4") + W5.ToString("x4") + W6.ToString("x4") + W7.ToString("x4") + W8.ToString("x4"); }
            else { return ToString(); }
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is IPv6)
            {
                IPv6 v = (IPv6)obj;
                return (W1 == v.W1 && W2 == v.W2 && W3 == v.W3 && W4 == v.W4 && W5 == v.W5 && W6 == v.W6 && W7 == v.W7 && W8 == v.W8);
            }
            return false;
        }
        /// <summary>Returns the hash code for this IPv6 Address.</summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public ushort[] Array { get { return new ushort[] { W1, W2, W3, W4, W5, W6, W7, W8 }; } }
        /// <summary>
        /// Each word's BitConverter bytes are reversed. On a little-endian machine this yields the
        /// same high-byte-first 16 bytes that the byte[] constructor takes.
        /// </summary>
        public byte[] Binary { get { return Array.SelectMany(n => BitConverter.GetBytes(n).Reverse()).ToArray(); } }

        bool IEquatable<IPv6>.Equals(IPv6 other) { return Equals(other); }

        string IFormattable.ToString(string format, IFormatProvider formatProvider)
        {
            ICustomFormatter formatter = null;
            // A provider supplying an ICustomFormatter takes over formatting entirely; otherwise
            // the format string goes to ToString(string).
            if (formatProvider != null) { formatter = (formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter); }

            if (formatter != null) { return formatter.Format(format, this, null); }
            return ToString(format);
        }

        public int CompareTo(object obj)
        {
            if (obj != null && obj is IPv6)
            {
                return CompareTo((IPv6)obj);
            }
            // Null or a non-IPv6 object yields int.MaxValue, so this address sorts after it.
            return int.MaxValue;
        }
        public int CompareTo(IPv6 other)
        {
            // Differences of two ushorts are computed in int and cannot overflow, so the first
            // nonzero word difference, between -65535 and 65535, is returned directly. For
            // example, W1 0x2001 against 0x2000 gives 1.
            int i = (W1 - other.W1);
            if (i == 0)
            {
                i = (W2 - other.W2);
                if (i == 0)
                {
                    i = (W3 - other.W3);
                    if (i == 0)
                    {
                        i = (W4 - other.W4);
                        if (i == 0)
                        {
                            i = (W5 - other.W5);
                            if (i == 0)
                            {
                                i = (W6 - other.W6);
                                if (i == 0)
                                {
                                    i = (W7 - other.W7);
                                    if (i == 0)
                                    {
                                        i = (W8 - other.W8);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return i;
        }

    }
}
