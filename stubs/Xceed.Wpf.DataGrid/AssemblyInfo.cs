// Stand-in for the outside Xceed.Wpf.DataGrid library: maps its XAML schema URI to the stand-in's namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
