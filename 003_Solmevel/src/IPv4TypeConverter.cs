/*
 * Lets TypeDescriptor-based code turn IPv4 values into integers or strings and back. ConvertFrom
 * packs 32- and 64-bit integers into a four-byte array for the IPv4 constructor and sends strings
 * through IPv4.TryParse. ConvertTo reads ToUInt32 or ToString from the address, and any other
 * value or type falls through to the TypeConverter base.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace Solmevel
{
    public class IPv4TypeConverter : TypeConverter
    {
        /// <summary>
        /// Only the four integer type codes and String report true. Every other source reports
        /// false without consulting the base class, and that includes nullable integers, whose type
        /// code is Object.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            switch (Type.GetTypeCode(sourceType))
            {
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.String:
                    return true;
                default:
                    return false;
            }
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value != null)
            {
                switch (Type.GetTypeCode(value.GetType()))
                {
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.UInt32:
                    case TypeCode.UInt64:
                        // Int32 values are taken bit for bit, matching ConvertTo. For the other types
                        // Convert.ToUInt32 throws OverflowException for values below zero or above
                        // uint.MaxValue, so only 0..4294967295 gets through. BitConverter gives
                        // the bytes in the machine's byte order.
                        byte[] b = BitConverter.GetBytes(value is int ? unchecked((uint)(int)value) : Convert.ToUInt32(value));
                        return new IPv4(b, true);
                    // A string that IPv4.TryParse rejects yields null rather than an exception, so
                    // callers must check the result.
                    case TypeCode.String:
                        IPv4 ip;
                        if (IPv4.TryParse(value as string, out ip))
                        {
                            return ip;
                        }
                        return null;
                }
            }
            // Null and unsupported source types reach the base converter, which throws
            // NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            switch (Type.GetTypeCode(destinationType))
            {
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.String:
                    return true;
                default:
                    return false;
            }
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Only IPv4 instances are converted here; anything else, or a destination outside the
            // five listed, goes to the base converter.
            if (value != null && value is IPv4)
            {
                IPv4 ip = (IPv4)value;
                switch (Type.GetTypeCode(destinationType))
                {
                    case TypeCode.UInt32:
                        return ip.ToUInt32();
                    case TypeCode.UInt64:
                        return (ulong)ip.ToUInt32();
                    case TypeCode.Int32:
                        return (int)ip.ToUInt32();
                    case TypeCode.Int64:
                        return (long)ip.ToUInt32();
                    case TypeCode.String:
                        return ip.ToString();
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

}
