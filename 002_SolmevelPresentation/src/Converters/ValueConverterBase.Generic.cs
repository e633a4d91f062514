using System;
using System.Windows;
using Solmevel.Localization;
using System.Windows.Markup;

namespace Solmevel.Presentation.Converters {
/// <summary>
/// Represents a base class for generic value converter.
/// </summary>
/// <typeparam name="S">Type of source value.</typeparam>
/// <typeparam name="T">Type of target value.</typeparam>
public abstract class ValueConverterBase<S, T>: ValueConverterBase {
/// <summary>
/// Converts a value. 
/// </summary>
/// <param name="value">The value produced by the binding source.</param>
/// <returns>A converted value. </returns>
/// <exception cref="InvalidCastException">Failed to cast source to type S.</exception>
protected abstract T ConvertOverride(S value);

/// <summary>
/// Converts a value.
/// </summary>
/// <param name="value">The value that is produced by the binding target.</param>
/// <returns>A converted value.</returns>
/// <exception cref="InvalidCastException">Failed to cast value to type T.</exception>
protected abstract S ConvertBackOverride(T value);
/// <summary>
/// Converts a generic value.
/// </summary>
sealed protected override object ConvertOverride(object value, Type targetType, object parameter) {
// ChangeType needs an IConvertible value. Null becomes null, so unboxing to a value-type S throws.
// Any failure throws and is not caught.
return ConvertOverride((S)Convert.ChangeType(value, typeof(S)));
}//ConvertOverride

/// <summary>
/// Converts a generic value.
/// </summary>
protected override object ConvertBackOverride(object value, Type targetType, object parameter) {
// This is not sealed, unlike ConvertOverride, so subclasses may replace the cast step when
// converting back.
return ConvertBackOverride((T)Convert.ChangeType(value, typeof(T)));
}//ConvertBackOverride

}// ValueConverterBase

/// <summary>
/// A Converter to convert values from one type to another of types that could not be null.
/// </summary>
/// <typeparam name="S">The value type that could not be null.</typeparam>
public abstract class NullableValueConverter<S> : ValueConverterBase 
where S:struct
{

/// <summary>
/// Receives only non-empty strings; null and "" are turned into null before this is called.
/// </summary>
protected abstract Nullable<S> ConvertBackOverride(string value);

protected virtual string ConvertOverride(S value)
{
return value.ToString();
}

sealed protected override object ConvertBackOverride(object value, Type targetType, object parameter)
{
// Only string-to-S? is accepted. Any other target type or source type throws
// InvalidOperationException.
if(targetType != typeof(Nullable<S>) || value != null && !(value is string))
throw new InvalidOperationException();
// Empty text means no value, so it maps to a null S?.
if(value == null || "".Equals(value))
return null; 
return (Object)ConvertBackOverride((string)value);
}

sealed protected override object ConvertOverride(object value, Type targetType, object parameter)
{
// Only a string target and an S or null source are accepted.
if(targetType != typeof(string) || value != null && !(value is S))
throw new InvalidOperationException();
if(value == null)
return "";
return ConvertOverride((S)value);
}

}//NullableValueConverter

}//Solmevel.Presentation.Converters
