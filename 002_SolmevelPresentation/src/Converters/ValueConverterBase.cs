using System;
using System.Windows.Data;
using System.Windows;
using Solmevel.Localization;
using System.Windows.Markup;

namespace Solmevel.Presentation.Converters {
/// <summary>
/// Represents base class for converters.
/// </summary>
public abstract class ValueConverterBase: IValueConverter {

/// <summary>
/// When overridden in a derived class, contains logic to convert source value to target value.
/// </summary>
protected abstract object ConvertOverride(object value, Type targetType, object parameter);

/// <summary>
/// When overridden in a derived class, contains logic to convert target value back to source value.
/// </summary>
protected abstract object ConvertBackOverride(object value, Type targetType, object parameter);

/// <summary>
/// The culture is dropped; overrides receive value, targetType and parameter only.
/// </summary>
object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
{
return ConvertOverride(value, targetType, parameter);
}


/// <summary>
/// The culture is dropped here too, the same as in Convert.
/// </summary>
object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
{
return ConvertBackOverride(value, targetType, parameter);
}

}//ValueConverterBase
}//Solmevel.Presentation.Converters
