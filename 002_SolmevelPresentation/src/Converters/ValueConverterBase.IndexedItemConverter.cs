/*
 * Maps a bound value to an item, then returns the part of that item chosen by PickValue. The item
 * is found by position in IndexedItems, or by its string key in KeyItems when the list is empty.
 * Any failure during lookup falls back to a configured item or to the default.
 * EnumToResourceConverter instead looks up a resource string named by the value's text, using a
 * ResourceManager found or built when ResourceType is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Data;
using System.Windows;
using Solmevel.Localization;
using System.Windows.Media;
using System.Windows.Markup;
using System.Globalization;
using System.Resources;

namespace Solmevel.Presentation.Converters {
/// <summary>
/// Child elements written inside the converter in XAML are added to IndexedItems.
/// </summary>
[ContentProperty("IndexedItems")]
public abstract class IndexedItemConverter<T>: IValueConverter {
public IndexedItemConverter() {
IndexedItems = new List<T>();
KeyItems = new Dictionary<string, T>();
FallBackItemIndex = -1;
}//Constructor(ItemType)

public virtual List<T> IndexedItems { get; }
public virtual Dictionary<string, T> KeyItems { get; }
public T FallBackItem { get; set; }
public int FallBackItemIndex  { get; set; }
protected virtual object PickValue(T item) { return item; }
protected virtual int Index(int i) { return i; }


object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) {
int index = 0;
try {
if (value is bool) {
// true maps to index 1 and false stays 0, so a two-item list picks its item by bool.
if ((bool)value) index = 1;
} else
index = Convert.ToInt32(value);
T result;
// With an empty list the index text is the key, so value 3 looks up KeyItems["3"]. A missing key
// or an out-of-range index throws and lands in the catch.
if (IndexedItems.Count == 0)
result = KeyItems[Index(index).ToString()];
else
result = IndexedItems[Index(index)];
return PickValue(result);
} catch {
// Fallback order: FallBackItem first, then the item at FallBackItemIndex when it lies inside the
// list, then the default of T.
if (FallBackItem != null) return PickValue(FallBackItem);
if ((FallBackItemIndex > -1) && (FallBackItemIndex < IndexedItems.Count)) return PickValue(IndexedItems[FallBackItemIndex]);
// For a reference T there is no item to pick from, so null is returned without calling PickValue.
if (default(T) == null) return null;
return PickValue(default(T));
}//catch
}//Convert

object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
}//IndexedItemConverter

public class IndexedImageConverter: IndexedItemConverter<ImageItem> {
protected override object PickValue(ImageItem item) { return item.Source; }
}//IndexedImageConverter

public class ImageItem { public ImageSource Source { get; set; } }

public class EnumToResourceConverter: ValueConverterBase {
private Type prvResourceType;
private System.Resources.ResourceManager prvResourceManager;

public Type ResourceType { get { return prvResourceType; } set {
if (value != prvResourceType) {
prvResourceType = value;
// Uses the static ResourceManager property that generated resource classes expose. Otherwise it
// builds a manager from the type's full name and assembly. This must be set before any conversion,
// because ConvertOverride reads the stored manager.
PropertyInfo rMProperty = prvResourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
if (rMProperty != null) {
prvResourceManager = (System.Resources.ResourceManager)rMProperty.GetValue(null, null);
} else
prvResourceManager = new System.Resources.ResourceManager(prvResourceType.FullName, prvResourceType.Assembly);
}//if
}}//set ResourceType


protected override object ConvertBackOverride(object value, Type targetType, object parameter) { return value; }
protected override object ConvertOverride(object value, Type targetType, object parameter) { return prvResourceManager.GetString(value.ToString()); }
}//EnumToResourceConverter

public class IndexedTextConverter: IndexedItemConverter<TextItem> {
protected override object PickValue(TextItem item) { return item.Text; }
}//IndexedTextConverter

/// <summary>
/// An item for using with IndexedTextConverter
/// </summary>
public class TextItem { public string Text { get; set; } public override string ToString() { return Text; } }
}//Solmevel.Presentation.Converters
