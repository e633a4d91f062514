/*
 * Represents a time of day to the second as three bytes, kept in the ranges 0–23, 0–59 and 0–59 by
 * the public constructor and setters. Text comes in through Parse or TryParse, as colon-separated
 * groups or a run of digits, and goes out as zero-padded HH:MM:SS. The integer conversions pack a
 * time as decimal hhmmss (14:30:05 gives 143005), which TimeTypeConverter unpacks again. Adding a
 * TimeSpan wraps past midnight, while subtracting two times yields a TimeSpan that is not wrapped.
 * TimeTypeConverter always handles strings, but handles other types only when the context is null.
 * NullableTimeTypeConverter turns null, blank text and DBNull into null first.
 */
namespace Solmevel {
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using System.Runtime.Serialization;
	using System.Security.Permissions;


	/// <summary>
	/// This attribute makes TypeDescriptor.GetConverter(typeof(Time)) return a TimeTypeConverter.
	/// </summary>
	[Serializable()]
	[TypeConverter(typeof(TimeTypeConverter))]
	[Localizable(false)]
	public struct Time : IComparable, IFormattable, IConvertible, ISerializable, IComparable<Time>, IEquatable<Time> {
		/// <summary>
		/// Matches two or three colon-separated groups of one or two digits, such as "9:05" or
		/// "14:30:05".
		/// </summary>
		private static Regex TimeStyle = new Regex("^([0-9]{1,2}\\:)?[0-9]{1,2}\\:[0-9]{1,2}$");
		/// <summary>
		/// The pattern is unanchored, so it matches any run of three to six digits inside the
		/// string. Characters around that run reach byte.Parse and fail there.
		/// </summary>
		private static Regex Digits = new Regex("[0-9]{3,6}");

		/// <summary>
		/// Set through the public constructor or the setters, hours stay within 0–23 and minutes
		/// and seconds within 0–59; default(Time) is 00:00:00.
		/// </summary>
		private byte prvHours;
		private byte prvMinutes;
		private byte prvSeconds;

		
		/// <summary>
		/// Empty input and unmatched text throw FormatException. A parse or range failure inside is
		/// rethrown as FormatException, with the cause as the inner exception.
		/// </summary>
		public static Time Parse(string time) {
			if (string.IsNullOrEmpty(time)) {
				throw new FormatException("String can not be null or empty.");
			}

			if (TimeStyle.IsMatch(time)) {
				var split = time.Split(new char[] {':'});
				try {
					// Two groups mean hours and minutes, with seconds set to 0, so "9:05" becomes
					// 09:05:00.
					if (split.Length == 2) {
						return new Time(byte.Parse(split[0]), byte.Parse(split[1]), 0);
					} else {
						return new Time(byte.Parse(split[0]), byte.Parse(split[1]), byte.Parse(split[2]));
					}
				} catch (Exception ex) {
					throw new FormatException("Invalid time string.", ex);
				}
			} else if (Digits.IsMatch(time)) {
				try {
					// The last four digits are minutes and seconds, and whatever comes before them
					// is hours: "143005" gives 14, 30, 05 and "93005" gives 9, 30, 05.
					if (time.Length > 4) {
						return new Time(byte.Parse(time.Substring(0, time.Length - 4)),
										byte.Parse(time.Substring(time.Length - 4, 2)),
										byte.Parse(time.Substring(time.Length - 2, 2)));
					} else {
						// Three or four digits mean hours then minutes: "930" gives 09:30:00 and
						// "1430" gives 14:30:00.
						return new Time(byte.Parse(time.Substring(0, time.Length - 2)),
										byte.Parse(time.Substring(time.Length - 2, 2)),
										0);
					}
				} catch (Exception ex) {
					throw new FormatException("Invalid time string.", ex);
				}
			} else {
				throw new FormatException("Invalid time string.");
			}
		}

		/// <summary>
		/// Follows the same rules as Parse, but every failure, including out-of-range parts such as
		/// "25:00", returns false and sets value to default(Time).
		/// </summary>
		public static bool TryParse(string time, out Time value) {
			if (string.IsNullOrEmpty(time)) {
				value = default(Time);
				return false;
			}

			if (TimeStyle.IsMatch(time)) {
				var split = time.Split(new char[] {':'});
				try {
					if (split.Length == 2) {
						value = new Time(byte.Parse(split[0]), byte.Parse(split[1]), 0);
					} else {
						value = new Time(byte.Parse(split[0]), byte.Parse(split[1]), byte.Parse(split[2]));
					}
				} catch {
					value = default(Time);
					return false;
				}
			} else if (Digits.IsMatch(time)) {
				try {
					if (time.Length > 4) {
						value = new Time(byte.Parse(time.Substring(0, time.Length - 4)),
										 byte.Parse(time.Substring(time.Length - 4, 2)),
										 byte.Parse(time.Substring(time.Length - 2, 2)));
					} else {
						value = new Time(byte.Parse(time.Substring(0, time.Length - 2)),
										 byte.Parse(time.Substring(time.Length - 2, 2)),
										 0);
					}
				} catch {
					value = default(Time);
					return false;
				}
			} else {
				value= default(Time);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Keeps only the clock part of the local DateTime.Now; the date is dropped.
		/// </summary>
		public static Time Now { get { return (Time)DateTime.Now; } }

		/// <summary>
		/// Adds only the span's hours, minutes and seconds, carrying between fields and wrapping
		/// past midnight; days in the span are ignored. Example: 23:59:30 plus 45 s gives s = 75
		/// and m = 60, then s = 15, h = 0 and m = 0, so 00:00:15. A negative span borrows instead:
		/// 00:00:10 minus 40 s gives 23:59:30.
		/// </summary>
		public static Time operator +(Time sh, TimeSpan span) {
			int s = sh.prvSeconds + span.Seconds;
			int m = sh.prvMinutes + span.Minutes + (s < 0 ? -1 : s / 60);
			s = (s + 60) % 60;
			int h = ((sh.prvHours + span.Hours + (m < 0 ? -1 : m / 60)) % 24 + 24) % 24;
			m = (m + 60) % 60;
			return new Time((byte)h, (byte)m, (byte)s);
		}

		/// <summary>
		/// Subtracts field by field with a borrow, so hours can go negative when t1 is earlier, and
		/// the result is not wrapped to a day. Example: 10:05:20 minus 08:10:30 gives s = 50 after
		/// a borrow, then m = 54 after a borrow, then h = 1, so 1:54:50.
		/// </summary>
		public static TimeSpan operator -(Time t1, Time t2) {
			int h = 0;
			int m = 0;
			int s = 0;
			s += t1.prvSeconds - t2.prvSeconds;
			if (s < 0) {
				s += 60;
				--m;
			}
			m += t1.prvMinutes - t2.prvMinutes;
			if (m < 0) {
				m += 60;
				--h;
			}
			h += t1.prvHours - t2.prvHours;
			return new TimeSpan(0, h, m, s, 0);
		}

		public static bool operator ==(Time t1, Time t2) {
			return (t1.prvHours == t2.prvHours &&
					t1.prvMinutes == t2.prvMinutes &&
					t1.prvSeconds == t2.prvSeconds);
		}

		/// <summary>
		/// Equivalent to the negation of ==: true when any one of hours, minutes or seconds
		/// differs.
		/// </summary>
		public static bool operator !=(Time t1, Time t2) {
			return !(t1.prvHours == t2.prvHours &&
					 t1.prvMinutes == t2.prvMinutes) ||
					 !(t1.prvSeconds == t2.prvSeconds);
		}

		/// <summary>
		/// Hours decide first, then minutes, then seconds; equal times give false.
		/// </summary>
		public static bool operator <(Time l, Time r) {
			if (l.prvHours < r.prvHours) {
				return true;
			} else if (l.prvHours > r.prvHours) {
				return false;
			} else {
				if (l.prvMinutes < r.prvMinutes) {
					return true;
				} else if (l.prvMinutes > r.prvMinutes) {
					return false;
				} else {
					if (l.prvSeconds < r.prvSeconds) {
						return true;
					} else {
						return false;
					}
				}
			}
		}

		public static bool operator >(Time l, Time r) {
			if (l.prvHours > r.prvHours) {
				return true;
			} else if (l.prvHours < r.prvHours) {
				return false;
			} else {
				if (l.prvMinutes > r.prvMinutes) {
					return true;
				} else if (l.prvMinutes < r.prvMinutes) {
					return false;
				} else {
					if (l.prvSeconds > r.prvSeconds) {
						return true;
					} else {
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Defined as the negation of &gt;, just as &gt;= is the negation of &lt;, so both are true
		/// for equal times.
		/// </summary>
		public static bool operator <=(Time l, Time r) {
			return !(l > r);
		}

		public static bool operator >=(Time l, Time r) {
			return !(l < r);
		}

		/// <summary>
		/// The span is at most 23:59:59 and has no days part.
		/// </summary>
		public static explicit operator TimeSpan(Time time) {
			return new TimeSpan(time.prvHours, time.prvMinutes, time.prvSeconds);
		}

		/// <summary>
		/// Days are dropped. A negative span has negative components, which do not fit a byte, so
		/// it ends in an exception from the cast or the constructor.
		/// </summary>
		public static explicit operator Time(TimeSpan time) {
			return new Time((byte)time.Hours, (byte)time.Minutes, (byte)time.Seconds);
		}

		/// <summary>
		/// Places the time on 1 January of year 1, whereas ToDateTime uses 1753.
		/// </summary>
		public static explicit operator DateTime(Time time) {
			return new DateTime(1, 1, 1, time.prvHours, time.prvMinutes, time.prvSeconds);
		}

		/// <summary>
		/// Keeps only the clock part; the date and any fraction of a second are dropped.
		/// </summary>
		public static explicit operator Time(DateTime date) {
			return new Time((byte)date.Hour, (byte)date.Minute, (byte)date.Second);
		}
		
		/// <summary>
		/// Each out-of-range part throws an ArgumentException naming the field.
		/// </summary>
		public Time(byte hours, byte minutes, byte seconds) {
			if (hours > 23) {
				throw new ArgumentException("Invalid Hour.");
			}
			if (minutes > 59) {
				throw new ArgumentException("Invalid Minute.");
			}
			if (seconds > 59) {
				throw new ArgumentException("Invalid Seconds.");
			}
			this.prvHours = hours;
			this.prvMinutes = minutes;
			this.prvSeconds = seconds;
		}

		/// <summary>
		/// Deserialization constructor. It reads the keys "hh", "mm" and "ss" that GetObjectData
		/// writes, and turns any read failure into InvalidOperationException.
		/// </summary>
		private Time(SerializationInfo info, StreamingContext context) {
			if (info == null) {
				throw new ArgumentNullException("info");
			}
			try {
				this.prvHours = info.GetByte("hh");
				this.prvMinutes = info.GetByte("mm");
				this.prvSeconds = info.GetByte("ss");
			} catch (Exception ex) {
				throw new InvalidOperationException("Can not deserialize.", ex);
			}
		}

		/// <summary>
		/// Setters change only this instance; because Time is a struct, any copy stored elsewhere
		/// keeps its old value.
		/// </summary>
		public byte Hours {
			get {
				return this.prvHours;
			}
			set {
				// Throws InvalidOperationException here, unlike the constructor's
				// ArgumentException.
				if (value > 23) {
					throw new InvalidOperationException("Invalid Hour.");
				}
				this.prvHours = value;
			}
		}

		public byte Minutes {
			get {
				return this.prvMinutes;
			}
			set {
				// The Minutes and Seconds setters throw a plain Exception for values above 59.
				if (value > 59) {
					throw new Exception("Invalid Minute.");
				}
				this.prvMinutes = value;
			}
		}

		public byte Seconds {
			get {
				return this.prvSeconds;
			}
			set {
				if (value > 59) {
					throw new Exception("Invalid Seconds.");
				}
				this.prvSeconds = value;
			}
		}

		/// <summary>
		/// A boxed Time with the same three fields is equal; null and every other type are not.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null || !(obj is Time)) {
				return false;
			} else {
				Time t = (Time)obj;
				return (this.prvHours == t.prvHours &&
						this.prvMinutes == t.prvMinutes &&
						this.prvSeconds == t.prvSeconds);
			}
		}
		
		public override int GetHashCode() {
			// Seconds since midnight, from 0 to 86399, so distinct valid times never collide. For
			// example, 01:02:03 gives (1*60+2)*60+3 = 3723.
			return ((this.prvHours * 60 + this.prvMinutes) * 60) + this.prvSeconds;
		}

		public override string ToString() {
			// Always zero-padded, as in 09:05:00, which is a form Parse's colon branch reads back.
			return prvHours.ToString("D2") + ":" + prvMinutes.ToString("D2") + ":" + prvSeconds.ToString("D2");
		}

		/// <summary>
		/// Throws on null or a non-Time instead of ordering them; otherwise it orders like
		/// CompareTo(Time).
		/// </summary>
		public int CompareTo(object obj) {
			if (obj == null || !(obj is Time)) {
				throw new InvalidOperationException("Obj is not comparable");
			}
			var other = (Time)obj;
			if (this.prvHours > other.prvHours) {
				return 1;
			} else if (this.prvHours < other.prvHours) {
				return -1;
			} else {
				if (this.prvMinutes > other.prvMinutes) {
					return 1;
				} else if (this.prvMinutes < other.prvMinutes) {
					return -1;
				} else {
					if (this.prvSeconds > other.prvSeconds) {
						return 1;
					} else if (this.prvSeconds < other.prvSeconds) {
						return -1;
					} else {
						return 0;
					}
				}
			}
		}

		/// <summary>
		/// A null provider, or one with no ICustomFormatter such as a culture, falls back to the
		/// fixed "HH:MM:SS" form.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider) {
			if (formatProvider == null) {    
				return this.ToString();    
			}    
				
			// If a custom formatter is found, it receives the boxed Time and the format string
			// unchanged.
			var fmt = formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;    
				
			if (fmt != null) {    
				return fmt.Format(format, this, null);    
			} else return this.ToString();
		}

		TypeCode IConvertible.GetTypeCode() {
			return TypeCode.Object;
		}

		/// <summary>
		/// Conversions to bool, char, the small integer types and the floating-point types always
		/// throw NotSupportedException.
		/// </summary>
		bool IConvertible.ToBoolean(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		byte IConvertible.ToByte(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		char IConvertible.ToChar(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Uses 1 January 1753 as the date part, and the provider is ignored.
		/// </summary>
		public DateTime ToDateTime(IFormatProvider provider) {
			return new DateTime(1753, 1, 1, this.prvHours, this.prvMinutes, this.prvSeconds);
		}

		decimal IConvertible.ToDecimal(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		double IConvertible.ToDouble(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		short IConvertible.ToInt16(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		public int ToInt32(IFormatProvider provider) {
			// Packs the time as the decimal digits hhmmss, so 14:30:05 gives 143005 and the
			// largest value is 235959.
			return (prvHours * 10000) + (prvMinutes * 100) + prvSeconds;
		}

		/// <summary>
		/// Uses the same hhmmss packing, widened to long.
		/// </summary>
		public long ToInt64(IFormatProvider provider) {
			return (prvHours * 10000) + (prvMinutes * 100) + prvSeconds;
		}

		sbyte IConvertible.ToSByte(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		float IConvertible.ToSingle(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Handles the provider like ToString(format, provider), but passes a null format.
		/// </summary>
		public string ToString(IFormatProvider provider) {
			if (provider == null) {    
				return this.ToString();    
			}    
				
			var fmt = provider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;  
				
			if (fmt != null) {    
				return fmt.Format(null, this, null);    
			} else return this.ToString();
		}

		/// <summary>
		/// A Nullable&lt;T&gt; target is first reduced to T, so Time? yields a Time, and int? is
		/// handled by the Int32 case below.
		/// </summary>
		public object ToType(Type conversionType, IFormatProvider provider) {
			if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition() == typeof(Nullable<>)) {
				conversionType = conversionType.GetGenericArguments()[0];
				if (conversionType == typeof(Time)) {
					return new Time(prvHours, prvMinutes, prvSeconds);
				}
			}
			if (conversionType == typeof(Time)) {
				return new Time(prvHours, prvMinutes, prvSeconds);
			} else if (conversionType == typeof(TimeSpan)) {
				// Gives the same span as the explicit TimeSpan cast.
				return new TimeSpan(0, prvHours, prvMinutes, prvSeconds);
			} else {
				// Int32, Int64, UInt32 and UInt64 use the hhmmss packing, DateTime uses ToDateTime
				// and String uses ToString(provider); every other listed code throws
				// NotSupportedException.
				switch (Type.GetTypeCode(conversionType)) {
					case TypeCode.Empty:
					case TypeCode.Object:
					case TypeCode.DBNull:
					case TypeCode.Boolean:
					case TypeCode.Char:
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						throw new NotSupportedException(conversionType.ToString());
					case TypeCode.DateTime:
						return this.ToDateTime(provider);
					case TypeCode.Int32:
						return this.ToInt32(provider);
					case TypeCode.Int64:
						return this.ToInt64(provider);
					case TypeCode.String:
						return this.ToString(provider);
					case TypeCode.UInt32:
						return this.ToUInt32(provider);
					case TypeCode.UInt64:
						return this.ToUInt64(provider);
				}
				return null;
			}
		}

		ushort IConvertible.ToUInt16(IFormatProvider provider) {
			throw new NotSupportedException();
		}

		public uint ToUInt32(IFormatProvider provider) {
			// The packed value is never negative, so the cast keeps it unchanged.
			return (uint)((prvHours * 10000) + (prvMinutes * 100) + prvSeconds);
		}

		public ulong ToUInt64(IFormatProvider provider) {
			return (ulong)((prvHours * 10000) + (prvMinutes * 100) + prvSeconds);
		}

		/// <summary>
		/// Writes the three bytes under the keys that the private deserialization constructor reads
		/// back.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			if (info == null) {
				throw new ArgumentNullException("info");
			}
			info.AddValue("hh", this.prvHours);
			info.AddValue("mm", this.prvMinutes);
			info.AddValue("ss", this.prvSeconds);
		}

		/// <summary>
		/// Returns exactly -1, 0 or 1, ordering the same way as the &lt; and &gt; operators.
		/// </summary>
		public int CompareTo(Time other) {
			if (this.prvHours > other.prvHours) {
				return 1;
			} else if (this.prvHours < other.prvHours) {
				return -1;
			} else {
				if (this.prvMinutes > other.prvMinutes) {
					return 1;
				} else if (this.prvMinutes < other.prvMinutes) {
					return -1;
				} else {
					if (this.prvSeconds > other.prvSeconds) {
						return 1;
					} else if (this.prvSeconds < other.prvSeconds) {
						return -1;
					} else {
						return 0;
					}
				}
			}
		}

		/// <summary>
		/// Compares field by field without boxing, matching both == and Equals(object).
		/// </summary>
		public bool Equals(Time other) {
			return (this.prvHours == other.prvHours &&
					this.prvMinutes == other.prvMinutes &&
					this.prvSeconds == other.prvSeconds);
		}
	}

	/// <summary>
	/// Accepts strings whatever the context; integers, DateTime, TimeSpan and Time are accepted
	/// only when the context is null.
	/// </summary>
	public class TimeTypeConverter : TypeConverter {
		/// <summary>
		/// A shared instance, usable because the converter holds no instance state.
		/// </summary>
		public static readonly TimeTypeConverter Default = new TimeTypeConverter();

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			if (sourceType == typeof(string)) {
				return true;
			} else if (context == null) {
				if (sourceType == typeof(int) || sourceType == typeof(uint) || sourceType == typeof(long) || sourceType == typeof(ulong) || sourceType == typeof(Time) || sourceType == typeof(DateTime) || sourceType == typeof(TimeSpan)) {
					return true;
				}
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			// InstanceDescriptor is offered regardless of context, so a value can be recreated
			// through the public (byte, byte, byte) constructor.
			if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor)) {
				return true;
			} else if (context == null) {
				if (destinationType == typeof(int) || destinationType == typeof(uint) || destinationType == typeof(long) || destinationType == typeof(ulong) || destinationType == typeof(Time) || destinationType == typeof(DateTime) || destinationType == typeof(TimeSpan)) {
					return true;
				}
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string) {
				// Surrounding whitespace is trimmed first. An empty or unparseable string throws
				// ArgumentException, not FormatException.
				string s = ((string)value).Trim();
				if (s.Length == 0) {
					throw new ArgumentException();
				}
				Time sh;
				if (Time.TryParse(s, out sh)) {
					return sh;
				} else {
					throw new ArgumentException();
				}
			} else if (context == null && value != null) {
				if (value is Time) {
					return value;
				}
				if (value is TimeSpan) {
					TimeSpan ts = (TimeSpan)value;
					try {
						// Only the hours, minutes and seconds components are used, and any failure
						// is rewrapped as ArgumentException.
						return new Time((byte)ts.Hours, (byte)ts.Minutes, (byte)ts.Seconds);
					} catch (Exception ex) {
						throw new ArgumentException("", ex);
					}
				}
				string sv = null;
				switch (Type.GetTypeCode(value.GetType())) {
					case TypeCode.DateTime:
						DateTime dt = (DateTime)value;
						return new Time((byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second);
					case TypeCode.Int32:
						// Pads the number to six digits and splits it as hhmmss, reversing
						// ToInt32: 93005 becomes "093005", which gives 09:30:05.
						sv = ((Int32)value).ToString("D6");
						return new Time(byte.Parse(sv.Substring(0, 2)), byte.Parse(sv.Substring(2, 2)), byte.Parse(sv.Substring(4)));
					case TypeCode.Int64:
						sv = ((Int64)value).ToString("D6");
						return new Time(byte.Parse(sv.Substring(0, 2)), byte.Parse(sv.Substring(2, 2)), byte.Parse(sv.Substring(4)));
					case TypeCode.UInt32:
						sv = ((UInt32)value).ToString("D6");
						return new Time(byte.Parse(sv.Substring(0, 2)), byte.Parse(sv.Substring(2, 2)), byte.Parse(sv.Substring(4)));
					case TypeCode.UInt64:
						sv = ((UInt64)value).ToString("D6");
						return new Time(byte.Parse(sv.Substring(0, 2)), byte.Parse(sv.Substring(2, 2)), byte.Parse(sv.Substring(4)));
					default:
						// Any other non-string type under a null context throws instead of
						// reaching the base converter.
						throw new NotSupportedException();

				}
			}
			// Reached for null values, and for non-string values when a context is given.
			return base.ConvertFrom(context, culture, value);
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (destinationType == null) {
				throw new ArgumentNullException("destinationType");
			}
			if (value is Time) {
				if (destinationType == typeof(string)) {
					// Uses the HH:MM:SS form of Time.ToString and ignores the culture.
					return value.ToString();
				}
				Time sh1 = (Time)value;
				if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor)) {
					System.Reflection.ConstructorInfo constructor = typeof(Time).GetConstructor(new Type[] {
						typeof(byte),
						typeof(byte),
						typeof(byte)
					});
					// If no matching constructor is found, the code falls through to the checks
					// below.
					if (constructor != null) {
						return new System.ComponentModel.Design.Serialization.InstanceDescriptor(constructor, new object[] {
							sh1.Hours,
							sh1.Minutes,
							sh1.Seconds
						});
					}
				}
				// Further targets are served only without a context, mirroring CanConvertTo; with
				// a context they go to the base converter.
				if (context == null) {
					if (destinationType == typeof(Time)) {
						return value;
					}
					if (destinationType == typeof(TimeSpan)) {
						return new TimeSpan(0, sh1.Hours, sh1.Minutes, sh1.Seconds);
					}
					switch (Type.GetTypeCode(destinationType)) {
						case TypeCode.DateTime:
							// The date part is 1 January 1753, as set by ToDateTime.
							return sh1.ToDateTime(null);
						case TypeCode.Int32:
							return sh1.ToInt32(null);
						case TypeCode.Int64:
							return sh1.ToInt64(null);
						case TypeCode.UInt32:
							return sh1.ToUInt32(null);
						case TypeCode.UInt64:
							return sh1.ToUInt64(null);
						default:
							throw new NotSupportedException();
					}
				}
			}
			// Reached for non-Time values, and for a Time with a context and a target other than
			// string or InstanceDescriptor.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Null, blank text and DBNull become null; every other input is handled as in
	/// TimeTypeConverter.
	/// </summary>
	public class NullableTimeTypeConverter : TimeTypeConverter {
		/// <summary>
		/// Hides the base Default, so NullableTimeTypeConverter.Default returns this subclass.
		/// </summary>
		public static new readonly NullableTimeTypeConverter Default = new NullableTimeTypeConverter();

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			if (sourceType == typeof(System.DBNull)) {
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			// Null input returns null here rather than an exception from the base converter.
			if (value == null) {
				return null;
			}
			if (value is string) {
				string s = ((string)value).Trim();
				if (s.Length == 0) {
					return null;
				}
			}
			if (Convert.IsDBNull(value)) {
				return null;
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			// A null value requested as text stays null instead of going to the base converter.
			if (value == null && destinationType == typeof(string)) {
				return null;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
