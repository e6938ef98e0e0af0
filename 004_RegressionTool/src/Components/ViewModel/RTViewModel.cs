/*
 * Keeps seven DataGridViewModel instances, one per grid, each created when the view model is built
 * and exposed through a property. Assigning any of those properties replaces the whole instance
 * and raises PropertyChanged with that property's name, so a view bound to it reads the new model.
 * Changes made inside an instance are not reported by this class.
 */
using System.ComponentModel;

namespace RegressionTool.Components.ViewModel
{
    // This class holds the models of the data grids declared in the XAML
    class RTViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChangedEventHandler uses to notify the Class about changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. Listeners match on that name, so it must be
        /// spelled exactly as the property is.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            // The event is null while no handler is attached, for example before any binding
            // subscribes, and then nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// Created up front, so the getter returns a model before any assignment. Every grid field
        /// below follows the same pattern.
        /// </summary>
        private DataGridViewModel _dataGridMultiRowModel = new DataGridViewModel();
        public DataGridViewModel DataGridMultiRowModel
        {
            get { return _dataGridMultiRowModel; }
            set
            {
                // There is no equality check, so assigning the same instance again still raises
                // the event.
                _dataGridMultiRowModel = value;
                NotifyPropertyChanged("DataGridMultiRowModel");
            }
        }

        private DataGridViewModel _dataGridSingleRowModel = new DataGridViewModel();
        public DataGridViewModel DataGridSingleRowModel
        {
            get { return _dataGridSingleRowModel; }
            set
            {
                _dataGridSingleRowModel = value;
                NotifyPropertyChanged("DataGridSingleRowModel");
            }
        }

        private DataGridViewModel _dataGridSingleXMLModel = new DataGridViewModel();
        public DataGridViewModel DataGridSingleXMLModel
        {
            get { return _dataGridSingleXMLModel; }
            set
            {
                _dataGridSingleXMLModel = value;
                NotifyPropertyChanged("DataGridSingleXMLModel");
            }
        }

        private DataGridViewModel _dataGridXMLCompDialogFull = new DataGridViewModel();
        public DataGridViewModel DataGridXMLCompDialogFull
        {
            get { return _dataGridXMLCompDialogFull; }
            set
            {
                _dataGridXMLCompDialogFull = value;
                NotifyPropertyChanged("DataGridXMLCompDialogFull");
            }
        }

        private DataGridViewModel _dataGridSchedules = new DataGridViewModel();
        public DataGridViewModel DataGridSchedules
        {
            get { return _dataGridSchedules; }
            set
            {
                _dataGridSchedules = value;
                NotifyPropertyChanged("DataGridSchedules");
            }
        }

        private DataGridViewModel _dataGridComments = new DataGridViewModel();
        public DataGridViewModel DataGridComments
        {
            get { return _dataGridComments; }
            set
            {
                _dataGridComments = value;
                NotifyPropertyChanged("DataGridComments");
            }
        }

        private DataGridViewModel _dataGridConfigParameters = new DataGridViewModel();
        public DataGridViewModel DataGridConfigParameters
        {
            get { return _dataGridConfigParameters; }
            set
            {
                _dataGridConfigParameters = value;
                // As in the other setters, the name passed is the property's own, so listeners
                // bound to DataGridConfigParameters are told of the new instance.
                NotifyPropertyChanged("DataGridConfigParameters");
            }
        }
    }
}
