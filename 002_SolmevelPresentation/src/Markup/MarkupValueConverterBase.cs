/*
 * Base for converters that are also markup extensions: ProvideValueOverride returns the instance
 * itself, so XAML can create a converter inline, and the explicit IValueConverter methods forward
 * to two abstract overrides, dropping the culture argument. NullableMarkupValueConverter passes
 * values through, except that null or an empty string written back reaches the source as null.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Solmevel.Presentation.Markup
{
	public abstract class MarkupValueConverterBase : MarkupBase, IValueConverter
	{
		protected sealed override object ProvideValueOverride()
		{

			return (this);
		}
		protected abstract object ConvertOverride(object value, Type targetType, object parameter);

		protected abstract object ConvertBackOverride(object value, Type targetType, object parameter);
		#region IValueConverter Members

		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ConvertOverride(value, targetType, parameter);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ConvertBackOverride(value, targetType, parameter);
		}

		#endregion
	}

	public class NullableMarkupValueConverter : MarkupValueConverterBase
	{
		protected override object ConvertBackOverride(object value, Type targetType, object parameter)
		{
            if (value == null || value.Equals(""))
            {
                return null;
            }
			return value;
		}

		protected override object ConvertOverride(object value, Type targetType, object parameter)
		{
			return value;
		}

		
	}

}
