// Stand-in for the outside Xceed.Wpf.DataGrid library: the arguments of a grid's SelectionChanged event.
using System.Collections.Generic;
using System.Windows;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridSelectionChangedEventArgs : RoutedEventArgs
    {
        public IList<SelectionInfo> SelectionInfos { get; set; }
    }
}
