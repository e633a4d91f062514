using System.Windows;

// Theme styles of this assembly's controls (ShamsiDatePicker) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
