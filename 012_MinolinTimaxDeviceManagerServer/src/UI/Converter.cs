/*
 * Display converters for connection state, attendance type and day indices, plus the title and
 * description pair behind the settings window's error list. Each converter works in one direction
 * only: ConvertBackOverride throws NotSupportedException, so any binding that uses one must not
 * write back.
 */
using System;
using System.Windows.Data;
using Minolin.Timax.DeviceManager.Server.Common;

namespace Minolin.Timax.DeviceManager.Server.UI
{

    [ValueConversion(typeof(ConnectionState), typeof(string))]
    public class StateConverter : Solmevel.Presentation.Converters.ValueConverterBase<ConnectionState, string>
    {
        protected override ConnectionState ConvertBackOverride(string value)
        {
            throw new NotSupportedException();
        }

        protected override string ConvertOverride(ConnectionState value)
        {
            // Each of the four listed states maps to a fixed label. Any other value, such as an
            // integer cast to the enum, returns an empty string rather than throwing.
            switch (value)
            {
                case ConnectionState.Unknown:
                    return "نا معلوم";
                case ConnectionState.Disconnected:
                    return "عدم اتصال";
                case ConnectionState.Connecting:
                    return "در حال اتصال";
                case ConnectionState.Connected:
                    return "متصل";
                default:
                    return "";
            }
        }
    }

    public class InOutTypeConverter : Solmevel.Presentation.Converters.ValueConverterBase<AttendanceType, string>
    {
        protected override AttendanceType ConvertBackOverride(string value)
        {
            throw new NotSupportedException();
        }

        protected override string ConvertOverride(AttendanceType value)
        {
            // Six attendance types have labels. Any other value falls out of the switch to the
            // empty string below it.
            switch (value)
            {
                case AttendanceType.Enter:
                    return "ورود";
                case AttendanceType.Exit:
                    return "خروج";
                case AttendanceType.ServiceDelay:
                    return "تاخیر سرویس";
                case AttendanceType.Mission:
                    return "مأموریت";
                case AttendanceType.Vacation:
                    return "مرخصی";
                case AttendanceType.General:
                    return "عادی";
            }
            return "";
        }
    }

    public class WeekDayConverter : Solmevel.Presentation.Converters.ValueConverterBase<Int32, String>
    {
        /// <summary>
        /// There are seven names, in order. The array is public and static, so it is shared and not
        /// copied per converter.
        /// </summary>
        public static readonly String[] WeekDayNames = new String[] { "شنبه", "یکشنبه", "دوشنبه", "سه شنبه", "چهار شنبه", "پنجشنبه", "جمعه" };

        protected override int ConvertBackOverride(string value)
        {
            throw new NotSupportedException();
        }

        protected override string ConvertOverride(int value)
        {
            // The value is used directly as an index and must be 0 to 6. For example, 2 returns
            // the third name, while 7 or -1 throws IndexOutOfRangeException.
            return WeekDayNames[value];
        }
    }

    public class MonthDayConverter : Solmevel.Presentation.Converters.ValueConverterBase<Int32, String>
    {
        protected override int ConvertBackOverride(string value)
        {
            throw new NotSupportedException();
        }

        protected override string ConvertOverride(int value)
        {
            // Turns a zero-based index into a one-based label, so 0 shows "1" and 30 shows "31".
            return (value + 1).ToString();
        }
    }

    /// <summary>
    /// Rows of this type are added to SettingsWindow's error list by its Validate method.
    /// </summary>
    public class ErrorItem
    {
        public String Title { get; set; }
        public String Description { get; set; }
    }
}
