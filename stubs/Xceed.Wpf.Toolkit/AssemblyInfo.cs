// Stand-in for the outside Xceed.Wpf.Toolkit library: maps its XAML schema URI to the stand-in's namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
