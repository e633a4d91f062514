/*
 * Attached bool property whose change callback calls Focus on the element when the new value is
 * true; a change to false does nothing. WPF runs the callback only when the value actually
 * changes, so focusing again needs a reset to false first.
 */
using System.Windows;

namespace Solmevel.Presentation
{
    // Small class that provides and IsFocused attached property for any UIElement-derived classes.
    public static class FocusExtension
    {
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool),
            typeof(FocusExtension), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The target must be a UIElement; on any other DependencyObject this cast throws.
            var element = (UIElement)d;
            if ((bool)e.NewValue)
                element.Focus();
        }
    }
}
