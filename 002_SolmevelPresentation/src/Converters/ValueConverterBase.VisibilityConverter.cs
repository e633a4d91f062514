using System;
using System.Windows;
using Solmevel.Localization;
using System.Windows.Markup;

namespace Solmevel.Presentation.Converters {
/// <summary>
/// Converter that converts bool to visibility
/// </summary>
public class VisibilityConverter: ValueConverterBase<bool, Visibility, string> {

/// <summary>
/// Any non-empty parameter keeps the layout space by returning Hidden instead of Collapsed.
/// </summary>
protected override Visibility ConvertOverride(bool value, string parameter) { 
if (value) 
return Visibility.Visible; 
else if (string.IsNullOrEmpty(parameter))
return Visibility.Collapsed;
else return Visibility.Hidden;
}//ConvertOverride

/// <summary>
/// Only one-way bindings are supported.
/// </summary>
protected override bool ConvertBackOverride(Visibility value, string parameter) {
throw new NotSupportedException();
}//ConvertBackOverride
}//VisibilityConverter

/// <summary>
/// Converter that converts bool to visibility so that false is Visible
/// </summary>
public class OppositeVisibilityConverter: ValueConverterBase<bool, Visibility, string> {

/// <summary>
/// The inverse of VisibilityConverter: false is Visible, and the parameter selects Hidden over
/// Collapsed.
/// </summary>
protected override Visibility ConvertOverride(bool value, string parameter) {
if (!value) return Visibility.Visible;
if (string.IsNullOrEmpty(parameter))
return Visibility.Collapsed;
else return Visibility.Hidden;
}//ConvertOverride

protected override bool ConvertBackOverride(Visibility value, string parameter) {
throw new NotSupportedException();
}//ConvertBackOverride
}//OppositeVisibilityConverter

public class IndexVisibilityConverter: IndexedItemConverter<VisibilityItem> {
protected override object PickValue(VisibilityItem item) { return item.Visibility; }
}//IndexVisibilityConverter

/// <summary>
/// An item for using with IndexVisibilityConverter
/// </summary>
public class VisibilityItem { public Visibility Visibility { get; set; } public override string ToString() { return Visibility.ToString(); } }
}//Solmevel.Presentation.Converters
