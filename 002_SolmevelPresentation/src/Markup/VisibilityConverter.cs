/*
 * One-way converters from bool to Visibility: VisibilityConverter shows the element for true,
 * OppositeVisibilityConverter for false. In the hiding case a non-empty ConverterParameter picks
 * Hidden, which keeps layout space, and no parameter picks Collapsed, so false with parameter "x"
 * gives Hidden. ConvertBack throws NotSupportedException.
 */
using System.Windows;

namespace Solmevel.Presentation.Markup
{
	public class VisibilityConverter : MarkupValueConverterBase<bool, Visibility, string>
	{
		protected override Visibility ConvertOverride(bool value, string parameter)
		{
			if (value)
				return Visibility.Visible;
			else
			{
				if (string.IsNullOrEmpty(parameter))
					return Visibility.Collapsed;
				else
					return Visibility.Hidden;
			}
		}

		protected override bool ConvertBackOverride(Visibility value, string parameter)
		{
			throw new System.NotSupportedException();
		}
	}

    public class OppositeVisibilityConverter : MarkupValueConverterBase<bool, Visibility, string>
    {
        protected override Visibility ConvertOverride(bool value, string parameter)
        {
            if (!value)
                return Visibility.Visible;
            else
            {
                if (string.IsNullOrEmpty(parameter))
                    return Visibility.Collapsed;
                else
                    return Visibility.Hidden;
            }
        }

        protected override bool ConvertBackOverride(Visibility value, string parameter)
        {
            throw new System.NotSupportedException();
        }
    }
}
