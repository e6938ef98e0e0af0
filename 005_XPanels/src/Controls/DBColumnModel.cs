/*
 * Wraps one table field as a list row. Name, Type, IsDBKey and IsKeyEnabled read straight from the
 * field, and IsSelected is the only state held here.
 */
using System.ComponentModel;

namespace XPanels.Controls
{
    public class DBColumnModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every getter except IsSelected dereferences this field, so it must be set before the row
        /// is bound.
        /// </summary>
        public DBListTables.DBTableField field = null;

        private bool _isSelected;

        /// <summary>
        /// Selection defaults to true. ColumnSelector passes false for its ignored audit columns.
        /// </summary>
        public DBColumnModel(DBListTables.DBTableField field, bool isSelected = true)
        {
            this.field = field;
            _isSelected = isSelected;
        }

        public string Name
        {
            get
            {
                return field.column_name;
            }
            set
            {
                OnPropertyChanged("Name");
            }
        }

        public string Type
        {
            get
            {
                return field.data_type;
            }
            set
            {
                OnPropertyChanged("Type");
            }
        }

        public bool IsDBKey
        {
            get
            {
                return field.key;
            }
            set
            {
                OnPropertyChanged("IsDBKey");
            }
        }

        public bool IsKeyEnabled
        {
            get
            {
                return field.key_enabled;
            }
            set
            {
                OnPropertyChanged("IsKeyEnabled");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // A change is raised only when the value really changes, so when
                // HeaderCheckBox_Checked sets rows that already match, those rows notify nothing.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
