using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace XPanels.Controls.Export_And_Import.Extensions.Controls
{
    /// <summary>
    /// A node of the migration tree: a category, a panel or an extension (with its content and the
    /// transaction type it extends). Checking a node checks all under it; a parent shows checked
    /// when all its children are, unchecked when none are, and null (partly) otherwise.
    /// </summary>
    public class ExtItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string ExtName { get; set; }
        public bool isEnabled { get; set; }
        public bool isExpanded { get; set; }
        public FontWeight FWeight { get; set; }
        public string RefType { get; set; }
        public string Content { get; set; }

        ExtItem parent;
        List<ExtItem> _children;
        public List<ExtItem> children
        {
            get { return _children; }
            set
            {
                _children = value;
                if (value != null) value.ForEach(c => c.parent = this);
            }
        }

        bool? _isChecked = false;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set { setChecked(value, true); }
        }

        void setChecked(bool? value, bool down)
        {
            if (value == _isChecked) return;
            _isChecked = value;
            if (down && value.HasValue && _children != null) _children.ForEach(c => c.setChecked(value, true));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            if (parent != null) parent.setChecked(parent.childrenState(), false);
        }

        bool? childrenState()
        {
            if (_children.All(c => c._isChecked == true)) return true;
            if (_children.All(c => c._isChecked == false)) return false;
            return null;
        }
    }
}
