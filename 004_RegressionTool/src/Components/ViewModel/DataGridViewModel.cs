/*
 * Holds the state a data grid view binds to: ObservableCollections of list, delimited, XML grid
 * element, schedule and comment items, plus a filter stack, the column set, the current column and
 * the row height. Every setter stores the value and calls the inherited NotifyPropertyChanged with
 * its property name, without comparing it to the old value. Every field starts non-null, so
 * bindings read empty collections until a caller assigns new ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Scheduler;
using RegressionTool.Components.Forms;


namespace RegressionTool.Components.ViewModel
{
    class DataGridViewModel : Helpers.NotifyPropertyChangedHelper
    {
        private DataGridColumn _currentColumn;
        /// <summary>
        /// Null assignments are ignored, so once a column is set it cannot be cleared through this
        /// property.
        /// </summary>
        public DataGridColumn CurrentColumn
        {
            get { return _currentColumn; }
            set
            {
                if (value == null)
                    return;

                _currentColumn = value;
                NotifyPropertyChanged("CurrentColumn");
            }
        }


        private ObservableCollection<ComparisonDialogHelper.ListItem> _ListItems = new ObservableCollection<ComparisonDialogHelper.ListItem>();
        /// <summary>
        /// The setter notifies only when the collection object is replaced; adding or removing
        /// items is reported by the ObservableCollection itself. The string passed must match the
        /// property name exactly for bindings to refresh.
        /// </summary>
        public ObservableCollection<ComparisonDialogHelper.ListItem> ListItems
        {
            get { return _ListItems; }
            set
            {
                _ListItems = value;
                NotifyPropertyChanged("ListItems");
            }
        }

        private ObservableCollection<ComparisonDialogHelper.ListItem> _ListItemstagValue = new ObservableCollection<ComparisonDialogHelper.ListItem>();
        public ObservableCollection<ComparisonDialogHelper.ListItem> ListItemstagValue
        {
            get { return _ListItemstagValue; }
            set
            {
                _ListItemstagValue = value;
                NotifyPropertyChanged("ListItemstagValue");
            }
        }
        private ObservableCollection<ComparisonDialogHelper.DelimitedItem> _ListItemsSingle = new ObservableCollection<ComparisonDialogHelper.DelimitedItem>();
        public ObservableCollection<ComparisonDialogHelper.DelimitedItem> ListItemsSingle
        {
            get { return _ListItemsSingle; }
            set
            {
                _ListItemsSingle = value;
                NotifyPropertyChanged("ListItemsSingle");
            }
        } 
        private ObservableCollection<ComparisonDialogHelper.DelimitedItem> _ListItemsSingleTagValue = new ObservableCollection<ComparisonDialogHelper.DelimitedItem>();
        public ObservableCollection<ComparisonDialogHelper.DelimitedItem> ListItemsSingleTagValue
        {
            get { return _ListItemsSingleTagValue; }
            set
            {
                _ListItemsSingleTagValue = value;
                NotifyPropertyChanged("ListItemsSingleTagValue");
            }
        }
        private ObservableCollection<XMLGridComparison.XMLGridComparisonDialogFull.GridElement> _ListItemsSingleXML = new ObservableCollection<XMLGridComparison.XMLGridComparisonDialogFull.GridElement>();
        public ObservableCollection<XMLGridComparison.XMLGridComparisonDialogFull.GridElement> ListItemsSingleXML
        {
            get { return _ListItemsSingleXML; }
            set
            {
                _ListItemsSingleXML = value;
                NotifyPropertyChanged("ListItemsSingleXML");
            }
        }

        private ObservableCollection<ComparisonDialogHelper.ListItem> _ListItemsXml = new ObservableCollection<ComparisonDialogHelper.ListItem>();
        public ObservableCollection<ComparisonDialogHelper.ListItem> ListItemsXml
        {
            get { return _ListItemsXml; }
            set
            {
                _ListItemsXml = value;
                NotifyPropertyChanged("ListItemsXml");
            }
        }
        private ObservableCollection<Scheduler.Scheduler.Schedule> _ListItemsSchedule = new ObservableCollection<Scheduler.Scheduler.Schedule>();
        public ObservableCollection<Scheduler.Scheduler.Schedule> ListItemsSchedule
        {
            get { return _ListItemsSchedule; }
            set
            {
                _ListItemsSchedule = value;
                NotifyPropertyChanged("ListItemsSchedule");
            }
        }
        private ObservableCollection<CommentsLibraryEditor.Comment> commentsCollection = new ObservableCollection<CommentsLibraryEditor.Comment>();
        public ObservableCollection<CommentsLibraryEditor.Comment> CommentsCollection
        {
            get { return commentsCollection; }
            set
            {
                commentsCollection = value;
                NotifyPropertyChanged("CommentsCollection");
            }
        }
        private List<string> _filterStack = new List<string>();
        /// <summary>
        /// Unlike the other collections this is a plain List, so changes made in place raise no
        /// notification; only assigning a new list does.
        /// </summary>
        public List<string> FilterStack
        {
            get { return _filterStack; }
            set
            {
                _filterStack = value;
                NotifyPropertyChanged("FilterStack");
            }
        }

        /// <summary>
        /// Does nothing; every default comes from the field initializers.
        /// </summary>
        public DataGridViewModel()
        {
            
        }

        ObservableCollection<DataGridColumn> _columns = new ObservableCollection<DataGridColumn>();
        /// <summary>
        /// Columns added to or removed from the existing collection are reported by its own
        /// CollectionChanged; this setter notifies only when the whole collection is swapped.
        /// </summary>
        public ObservableCollection<DataGridColumn> Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                NotifyPropertyChanged("Columns");
            }
        }

        /// <summary>
        /// Rows use a height of 18 until a caller assigns another value, which is then announced
        /// through RowsHeight.
        /// </summary>
        private double _RowsHeight = 18;
        public double RowsHeight
        {
            get { return _RowsHeight; }
            set
            {
                _RowsHeight = value;
                NotifyPropertyChanged("RowsHeight");
            }
        }

    }
}
