/*
 * Markup extension returning whatever its Value property holds; ImageSourceMarkup fixes that type
 * to ImageSource.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;


namespace Solmevel.Presentation.Markup
{
	public abstract class TypeMarkup<T> : MarkupExtension 
    {
        public T Value { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Value;
        }
    }

    public class ImageSourceMarkup : TypeMarkup<ImageSource>
    {

    }
}
