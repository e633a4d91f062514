/*
 * Wraps one text record from a device. The constructor runs a single regex over the string, and
 * each property reads one named group when asked, parsing it to a number, date, enum or string.
 * Nothing is checked up front, so a record that does not match fails only when a parsing property
 * is read. The optional groups (record ID, device IP, marked flag) just come back as null or
 * false.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Minolin.Timax.DeviceManager.Server
{
    public class TTraffic
    {
        static CultureInfo PrvCultureInfo = new CultureInfo("en");
        /// <summary>
        /// The pattern is unanchored and case-insensitive. It finds the first quoted,
        /// comma-separated run of user ID, time, date, hex type and hex mode, optionally preceded
        /// by "UNIC=&lt;digits&gt;" and followed by an IP and a marked/unmarked flag.
        /// </summary>
        static Regex sTimaxTrafficFormat = new Regex("(\"UNIC=(?<TrafficID>\\d*)\",)?\"(?<UserID>\\d+)\",\"(?<Time>[\\d:]+)\",\"(?<Date>[\\d/]+)\",\"(?<TrfficType>[\\dABCDEF]+)\",\"(?<TrafficMode>[\\dABCDEF]+)\"(,\"(?<DeviceIP>[\\d\\.]+)\")?(,\"(?<IsMarked>marked|unmarked)\")?", RegexOptions.IgnoreCase);
        
        Match prvMatch;
        public TTraffic(string TrafficData)
        {
            // A failed match does not throw here; it leaves every group empty.
            prvMatch = sTimaxTrafficFormat.Match(TrafficData);
            
        }
        public string TrafficID
        {
            get 
            {
                if (string.IsNullOrEmpty(prvMatch.Groups["TrafficID"].Value))
                {
                    return null;
                }
                return prvMatch.Groups["TrafficID"].Value; 
            }
        }
        public int UserID
        {
            get
            {
                // Throws FormatException when the group is empty, which is the case when the
                // record did not match.
                return int.Parse(prvMatch.Groups["UserID"].Value);
            }
        }
        public DateTime DateTime
        {
            get
            {
                // Date and time are joined with a space and parsed using English culture rules, so
                // a date written 3/4 is read as month 3, day 4.
                return DateTime.Parse(prvMatch.Groups["Date"].Value + " " + prvMatch.Groups["Time"].Value , PrvCultureInfo);
            }
        }
        public Common.AttendanceType TType
        {
            get
            {
                // The group is parsed as hex, so "E2" becomes 0xe2 and maps to Enter. More than
                // two hex digits overflow a byte and throw, and any value not listed falls back to
                // General.
                switch (byte.Parse(prvMatch.Groups["TrfficType"].Value, NumberStyles.HexNumber))
                {
                    case 0xed: return Common.AttendanceType.General;
                    case 0xe2: return Common.AttendanceType.Enter;
                    case 0xeb: return Common.AttendanceType.Exit;
                    case 0xca: return Common.AttendanceType.ServiceDelay;

                    case 0xc5:
                    case 0xc6:
                    case 0xc7:
                    case 0xc8:
                    case 0xcc:
                    case 0xcf:
                    case 0xe7:
                    case 0xe8:
                    case 0xe9: return Common.AttendanceType.Mission;

                    case 0xc1:
                    case 0xc2:
                    case 0xc3:
                    case 0xc4:
                    case 0xe4:
                    case 0xe5:
                    case 0xe6:
                    case 0xec:
                    case 0xef: return Common.AttendanceType.Vacation;
                }



                return Common.AttendanceType.General;
            }
        }
        public Common.VerificationMode VMode
        {
            get
            {
                switch (int.Parse(prvMatch.Groups["TrafficMode"].Value, NumberStyles.HexNumber))
                {
                    
                    case 0x02:
                    case 0x10:
                    case 0x22: return Common.VerificationMode.Card;
                    // 08 is decimal 8, the same value as 0x08.
                    case 08:
                    case 0x0a:
                    case 0x28: return Common.VerificationMode.Fingerprint;
                    case 0x20: return Common.VerificationMode.Password;
                }
                // Any mode value not listed is treated as Fingerprint.
                return Common.VerificationMode.Fingerprint;
            }
        }
        public string DeviceIP
        {
            get
            {
                string IP = prvMatch.Groups["DeviceIP"].Value;
                if (string.IsNullOrEmpty(IP))
                {
                    return null;
                }
                return IP;
            }
        }

        public bool IsMark
        {
            get
            {
                string Status = prvMatch.Groups["IsMarked"].Value;
                // Only the exact lowercase text "marked" yields true; "unmarked" or a missing flag
                // gives false.
                if(!string.IsNullOrEmpty(Status) && Status.Equals("marked"))
                {
                    return true;
                }
                return false;
            }
        }
    }

}
