using System.Windows;

// Themes/Generic.xaml of this assembly holds the default style of NumericTextBox.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
