/*
 * A WPF control whose code only overrides its default style key, so its whole look comes from a
 * default style keyed to ShamsiDatePicker.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solmevel.Presentation.Controls
{
    public class ShamsiDatePicker : Control
    {
        static ShamsiDatePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ShamsiDatePicker), new FrameworkPropertyMetadata(typeof(ShamsiDatePicker)));
        }

        public ShamsiDatePicker()
        {
        }
    }
}
