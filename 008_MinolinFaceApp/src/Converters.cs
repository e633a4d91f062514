/*
 * Holds a cancellation flag for background work and WPF value converters that turn connection
 * states, in/out modes and day indices into display text for bindings. Each converter maps an enum
 * or an integer to fixed text, and an enum value that has no case gives an empty string.
 */
using System;
using Minolin.Face.Socket;
using System.Windows.Data;
using Solmevel.Presentation.Converters;
namespace Minolin.Face.App
{
    /// <summary>
    /// A per-operation token. The UI thread sets Canceled, and the worker that received this
    /// instance checks it before posting results back, so running work is not stopped; only its
    /// result is dropped.
    /// </summary>
    public class AsyncParam
    {
        public bool Canceled { get; set; }
    }

    #region Converters
    /// <summary>
    /// Maps each ConnectionState to a fixed display label, and any value without a case falls
    /// through to the empty string.
    /// </summary>
    [ValueConversion(typeof(ConnectionState), typeof(string))]
    public class StateConverter : ValueConverterBase<ConnectionState, string>
    {
        protected override ConnectionState ConvertBackOverride(string value)
        {
            throw new NotImplementedException();
        }

        protected override string ConvertOverride(ConnectionState value)
        {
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
                case ConnectionState.IncorrectPassword:
                    return "خطای رمز دستگاه";
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// Turns the InOutMode that GetInOutMode resolves from a traffic code into a display label.
    /// </summary>
    public class InOutTypeConverter : ValueConverterBase<InOutMode, string>
    {
        protected override InOutMode ConvertBackOverride(string value)
        {
            throw new NotImplementedException();
        }

        protected override string ConvertOverride(InOutMode value)
        {
            switch (value)
            {
                case InOutMode.Enter:
                    return "ورود";
                case InOutMode.Exit:
                    return "خروج";
                case InOutMode.Service:
                    return "تاخیر سرویس";
                case InOutMode.Mission:
                    return "مأموریت";
                case InOutMode.Vacation:
                    return "مرخصی";
                // Normal is what GetInOutMode returns for unmapped codes, so it gets the
                // ordinary label.
                case InOutMode.Normal:
                    return "عادی";
                default:
                    return "";
            }
        }
    }
    #region WeekDay

    /// <summary>
    /// Uses the value as a 0-based index into WeekDayNames, so 0 gives the array's first entry. A
    /// value outside 0 to 6 throws IndexOutOfRangeException.
    /// </summary>
    public class WeekDayConverter : ValueConverterBase<int, string>
    {
        public static readonly string[] WeekDayNames = new string[] { "شنبه", "یکشنبه", "دوشنبه", "سه شنبه", "چهار شنبه", "پنجشنبه", "جمعه" };
        protected override int ConvertBackOverride(string value)
        {
            throw new NotImplementedException();
        }

        protected override string ConvertOverride(int value)
        {
            return WeekDayNames[value];
        }
    }

    public class MonthDayConverter : ValueConverterBase<int, string>
    {
        protected override int ConvertBackOverride(string value)
        {
            throw new NotImplementedException();
        }

        protected override string ConvertOverride(int value)
        {
            // Treats the value as a 0-based index, so 0 shows as "1" and 30 as "31".
            return (value + 1).ToString();
        }
    }
    #endregion
    #endregion
}
