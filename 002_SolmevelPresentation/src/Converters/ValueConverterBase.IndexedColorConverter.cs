/*
 * Holds two converters. One maps an index or key to the brush held in a ColorItem. The other turns
 * a double into a lettered number string and works one way only.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Solmevel.Localization;
using System.Windows.Media;
using System.Windows.Markup;

namespace Solmevel.Presentation.Converters {
public class IndexedColorConverter: IndexedItemConverter<ColorItem> {
protected override object PickValue(ColorItem item) {
// A null entry in the list would otherwise throw here and send Convert into its fallback path;
// with this guard it yields null instead.
if (item == null) return null;
return item.Color; 
}
public override List<ColorItem> IndexedItems { get { return base.IndexedItems; }}
public override Dictionary<string, ColorItem> KeyItems { get { return base.KeyItems; }}
}//IndexedColorConverter

public class ColorItem { public Brush Color { get; set; } }

public class LetterDoubleWithoutDecimalConvertor: ValueConverterBase<double, string> {
protected override string ConvertOverride(double value) {
// Convert.ToInt64 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. A value beyond the long
// range throws OverflowException.
return LetterdNumber.Generate(System.Convert.ToInt64(value), default(Localization.LetteredNumberFormat));
}//ConvertOverride

protected override double ConvertBackOverride(string value) {
throw new NotSupportedException();
}//ConvertBackOverride
}//LetterDoubleWithoutDecimalConvertor
}//Solmevel.Presentation.Converters
