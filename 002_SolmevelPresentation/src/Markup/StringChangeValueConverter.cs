/*
 * One-way converter that wraps a value's text in the optional Pre and Post strings: Pre "(" and
 * Post ")" turn 5 into "(5)". A null value or an unset affix counts as empty; ConvertBack throws.
 */
using System;


namespace Solmevel.Presentation.Markup
{
    public class StringChangeValueConverter : MarkupValueConverterBase
    {
        public string Pre { get; set; }
        public string Post { get; set; }
        protected override object ConvertOverride(object value, Type targetType, object parameter)
        {
            if(value == null)
                value = "";

            return (Pre == null ? "" : Pre) + value.ToString() + (Post == null ? "" : Post);
        }

        protected override object ConvertBackOverride(object value, Type targetType, object parameter)
        {
            throw new NotSupportedException();
        }
    }
}
