/*
 * Typed converters for XAML bindings. The two generic bases cast the untyped Convert and
 * ConvertBack arguments to source type S and target type T, and the three-parameter form also
 * turns the ConverterParameter into P, so concrete classes write only typed logic. The concrete
 * classes negate bools, move between DateTime and ShamsiDate, and format or parse dates, times and
 * numbers as text. StructToStringConverter holds the shared nullable-struct path: Format for
 * display, and a TypeCode switch with a Parse fallback for reading text back.
 */
using System;
using System.Windows.Markup;


namespace Solmevel.Presentation.Markup
{
	public abstract class MarkupValueConverterBase<S, T> : MarkupValueConverterBase
	{
		/// <summary>
		/// The unboxing cast (S)value throws when the binding passes null or another type and S is
		/// a non-nullable value type; a nullable S such as DateTime? accepts null.
		/// </summary>
		protected sealed override object ConvertOverride(object value, Type targetType, object parameter)
		{

			return (T)ConvertOverride((S)value);
		}

		protected sealed override object ConvertBackOverride(object value, Type targetType, object parameter)
		{
			return (S)ConvertBackOverride((T)value);
		}

		protected abstract T ConvertOverride(S value);

		protected abstract S ConvertBackOverride(T value);


	}

	public abstract class MarkupValueConverterBase<S, T, P> : MarkupValueConverterBase
	{
		/// <summary>
		/// The parameter passes through ConvertParameter in both directions, so a subclass always
		/// sees it typed as P.
		/// </summary>
		protected sealed override object ConvertOverride(object value, Type targetType, object parameter)
		{

			return ConvertOverride((S)value, ConvertParameter(parameter));
		}

		protected sealed override object ConvertBackOverride(object value, Type targetType, object parameter)
		{
			return ConvertBackOverride((T)value, ConvertParameter(parameter));
		}

		protected abstract T ConvertOverride(S value, P parameter);

		protected abstract S ConvertBackOverride(T value, P parameter);

		/// <summary>
		/// Enum targets accept a string, parsed ignoring case, or a number, first changed to the
		/// enum's underlying type: with P = Visibility, "hidden" gives Hidden and the integer 2
		/// gives Collapsed. Other P go through Convert.ChangeType, which returns null for a null
		/// parameter when P is a reference type such as string but throws when P is a value type.
		/// </summary>
		protected virtual P ConvertParameter(object parameters)
		{
            Type type = typeof(P);
            if (type.IsEnum && parameters != null)
            {
                if (parameters.GetType() == typeof(String))
                    return (P)Enum.Parse(type, parameters.ToString() , true);
                else
                {
                    object o = Convert.ChangeType(parameters, Enum.GetUnderlyingType(type));
                    return (P)Enum.ToObject(type, o);
                }
            }
            else 
			    return (P)Convert.ChangeType(parameters, typeof(P));
		}

	

	}

	/// <summary>
	/// Negation in both directions, so a two-way binding round-trips: true shows as false, and
	/// false written back stores true.
	/// </summary>
	public class OppositeConverter : MarkupValueConverterBase<bool, bool>
	{
		protected override bool ConvertOverride(bool value)
		{
			return !value;
		}

		protected override bool ConvertBackOverride(bool value)
		{
			return !value;
		}
	}

    /// <summary>
    /// Both directions pass null through; a value goes through ShamsiDate.FromGregorian forward and
    /// ToDateTime back.
    /// </summary>
    public class GregorianToJalaliConverter : MarkupValueConverterBase<DateTime?, Localization.ShamsiDate?>
    {
        protected override Localization.ShamsiDate? ConvertOverride(DateTime? value)
        {
            if (value.HasValue)
            {
                return Localization.ShamsiDate.FromGregorian(value.Value);
            }
            else
                return null;
        }



        protected override DateTime? ConvertBackOverride(Localization.ShamsiDate? value)
        {
            if (value.HasValue)
                return value.Value.ToDateTime();
            else
                return null;
        }

    }


    /// <summary>
    /// Same conversions as GregorianToJalaliConverter with source and target swapped, for sources
    /// that hold a ShamsiDate.
    /// </summary>
    public class JalaliToGregorian : MarkupValueConverterBase<Localization.ShamsiDate?, DateTime?>
    {
        protected override DateTime? ConvertOverride(Localization.ShamsiDate? value)
        {
            if (value.HasValue)
            {
                return value.Value.ToDateTime();
            }
            else
                return null;
        }



        protected override Localization.ShamsiDate? ConvertBackOverride(DateTime? value)
        {
            if (value.HasValue)
                return Localization.ShamsiDate.FromGregorian(value.Value);
            else
                return null;
        }

    }

	/// <summary>
	/// One-way display: null shows as an empty string, a missing or empty parameter uses DateTime's
	/// default ToString, and any other parameter is a format string, so "HH:mm" shows half past two
	/// in the afternoon as "14:30". ConvertBack throws NotSupportedException.
	/// </summary>
	public class DateTimeToStringConverter : MarkupValueConverterBase<DateTime?, string, string>
	{

		protected override string ConvertOverride(DateTime? value, string parameters)
		{
			if (value.HasValue)
			{
				if (String.IsNullOrEmpty(parameters))
				{
					return value.Value.ToString();
				}
				else
				{
					return value.Value.ToString(parameters);
				}
			}
			else
				return "";
		}

		protected override DateTime? ConvertBackOverride(string value, string parameters)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Each of these classes only fixes T; all formatting and parsing come from
	/// StructToStringConverter.
	/// </summary>
	public class SingleToStringConverter : StructToStringConverter<Single> { }

	public class DoubleToStringConverter : StructToStringConverter<Double> { }

	public class UshortToStringConverter : StructToStringConverter<UInt16> { }

	public class ByteToStringConverter : StructToStringConverter<Byte> { }

	public class UInt32ToStringConverter : StructToStringConverter<UInt32> { }

	public class Int32ToStringConverter : StructToStringConverter<Int32> { }

	public class Int64ToStringConverter : StructToStringConverter<Int64> { }

    public class IPv4ToStringConverter : StructToStringConverter<IPv4> { }

    /// <summary>
    /// Null shows as "". Any exception from the Shamsi conversion or formatting is caught and shown
    /// as "" instead of failing the binding. Text read back goes through ShamsiDate.TryParse; text
    /// it rejects becomes null.
    /// </summary>
    public class DateTimeToShamsiDateStringConverter : MarkupValueConverterBase<DateTime?, string, string>
    {

        protected override string ConvertOverride(DateTime? value, string parameters)
        {
            if (value == null)
                return "";
            else
            {
                try
                {
                    if (!String.IsNullOrEmpty(parameters))
                    {
                        return Localization.ShamsiDate.FromGregorian(value.Value).ToString(parameters, null);
                    }
                    else
                        return Localization.ShamsiDate.FromGregorian(value.Value).ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        protected override DateTime? ConvertBackOverride(string value, string parameters)
        {
            Localization.ShamsiDate jd;
            if (Localization.ShamsiDate.TryParse(value, out jd))
            {
                return jd.ToDateTime();
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A null Time? prints as an empty string, since Nullable ToString returns "" without a value;
    /// text Time.TryParse rejects converts back to null.
    /// </summary>
    public class TimeToTimeStringConverter : MarkupValueConverterBase<Time?, string>
    {

        protected override string ConvertOverride(Time? value)
        {
            return value.ToString();
        }

        protected override Time? ConvertBackOverride(string value)
        {
            Time  time;
            if (Time.TryParse(value,out time))
            {
                return time;
            }
            else
            {
                return null;
            }
        }
    }


	/// <summary>
	/// Shows hours and minutes and ignores any format parameter. Parsing keeps only the Hours and
	/// Minutes components, so "1.02:30:45" reads back as 02:30:00, and display drops days too: 26
	/// hours shows as "02:00". The colon is escaped because custom TimeSpan formats reject an
	/// unescaped colon.
	/// </summary>
	public class TimeHHMMToStringConverter : StructToStringConverter<TimeSpan>
	{
		protected override TimeSpan Parse(Type type, string value, out bool result)
		{
			TimeSpan ret = base.Parse(type, value, out result);
			return new TimeSpan(ret.Hours, ret.Minutes , 0);
		}

		protected override string Format(TimeSpan value, string formatting)
		{
			return value.ToString("hh\\:mm");
		}
	}
    /// <summary>
    /// Parsing keeps hours, minutes and seconds but drops days and fractions, so "1.02:03:04.5"
    /// reads back as 02:03:04; display uses the base Format.
    /// </summary>
    public class TimeToStringConverter : StructToStringConverter<TimeSpan>
    {
        protected override TimeSpan Parse(Type type, string value, out bool result)
        {
            TimeSpan ret = base.Parse(type, value, out result);
            return new TimeSpan(ret.Hours, ret.Minutes, ret.Seconds);
        }


    }

	/// <summary>
	/// Null displays as null, not "", and text that fails to parse converts back to null.
	/// </summary>
	public abstract class StructToStringConverter<T> : MarkupValueConverterBase<T?, string, string>
		where T : struct
	{

		/// <summary>
		/// Fallback for types the TypeCode switch does not cover. Only TimeSpan and IPv4 are parsed
		/// here; for any other T, result stays false and default T is returned, so
		/// ConvertBackOverride yields null.
		/// </summary>
		protected virtual T Parse(Type type, string value, out bool result)
		{
			result = false;
			object conv = new T();
			if (type == typeof(TimeSpan))
			{
				TimeSpan temp;
				result = TimeSpan.TryParse(value, out temp);
                conv = temp;
			}
            else if (type == typeof(IPv4))
            {
                IPv4 temp;
                result = IPv4.TryParse(value, out temp);
                conv = temp;
            }
			return (T)conv;
		}

		/// <summary>
		/// A non-empty format is used only when T implements IFormattable, with a null provider, so
		/// the current culture applies: a Double 3.14159 with parameter "F2" shows as "3.14".
		/// Otherwise plain ToString runs, except that DateTime with no format gets the fixed
		/// pattern below.
		/// </summary>
		protected virtual string Format(T value, string formatting)
		{
			Type type = typeof(T);
			if (String.IsNullOrEmpty(formatting) && type == typeof(DateTime))
			{
				formatting = "yyyy/dd/MM HH:mm:ss.ffffff";
			}
			if (!String.IsNullOrEmpty(formatting) && value is IFormattable)
				return ((IFormattable)value).ToString(formatting, null);
			else
				return value.ToString();

		}


		protected sealed override string ConvertOverride(T? value, string parameters)
		{
			if (value.HasValue)
			{
				return Format(value.Value, parameters);

			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Primitive types use their own TryParse under the current culture; TimeSpan and other
		/// structs whose TypeCode is Object fall to the virtual Parse. Empty or invalid text, such
		/// as "12a" for Int32, leaves result false and returns null, so the source is set to null
		/// rather than left as it was.
		/// </summary>
		protected sealed override T? ConvertBackOverride(string value, string parameters)
		{
			Type type = typeof(T);
			bool result = false;
			object conv = null;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					bool conv_Boolean;
					result = Boolean.TryParse(value, out conv_Boolean);
					conv = conv_Boolean;
					break;
				case TypeCode.Byte:
					byte conv_Byte;
					result = Byte.TryParse(value, out conv_Byte);
					conv = conv_Byte;
					break;
				case TypeCode.DateTime:
					DateTime conv_DateTime;
					result = DateTime.TryParse(value, out conv_DateTime);
					conv = conv_DateTime;
					break;
				case TypeCode.Decimal:
					decimal conv_Decimal;
					result = Decimal.TryParse(value, out conv_Decimal);
					conv = conv_Decimal;
					break;
				case TypeCode.Double:
					double conv_Double;
					result = Double.TryParse(value, out conv_Double);
					conv = conv_Double;
					break;
				case TypeCode.Int16:
					Int16 conv_Int16;
					result = Int16.TryParse(value, out conv_Int16);
					conv = conv_Int16;
					break;
				case TypeCode.Int32:
					Int32 conv_Int32;
					result = Int32.TryParse(value, out conv_Int32);
					conv = conv_Int32;
					break;
				case TypeCode.Int64:
					Int64 conv_Int64;
					result = Int64.TryParse(value, out conv_Int64);
					conv = conv_Int64;
					break;
				case TypeCode.SByte:
					sbyte conv_SByte;
					result = sbyte.TryParse(value, out conv_SByte);
					conv = conv_SByte;
					break;
				case TypeCode.Single:
					float conv_Single;
					result = Single.TryParse(value, out conv_Single);
					conv = conv_Single;
					break;
				case TypeCode.UInt16:
					UInt16 conv_UInt16;
					result = UInt16.TryParse(value, out conv_UInt16);
					conv = conv_UInt16;
					break;
				case TypeCode.UInt32:
					UInt32 conv_UInt32;
					result = UInt32.TryParse(value, out conv_UInt32);
					conv = conv_UInt32;
					break;
				case TypeCode.UInt64:
					UInt64 conv_UInt64;
					result = UInt64.TryParse(value, out conv_UInt64);
					conv = conv_UInt64;
					break;
				default:
					conv = Parse(type, value, out result);
					break;
			}
			if (result)
			{
				return (T?)conv;
			}
			else
			{
				return null;
			}
		}

	}


}
