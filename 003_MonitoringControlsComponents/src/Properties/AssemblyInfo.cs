using System.Windows;

// The default styles of the part's controls (FormattedSlider) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
