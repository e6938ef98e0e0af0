/*
 * Picks a DataTemplate for a row item by its runtime type, checked in order: the check box kinds,
 * then the combo box, then the date kinds. Anything else, including null and plain DefaultRowItem,
 * gets baseTemplate, and an unset template yields null.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components
{
    public class ViewModelTemplateSelector : DataTemplateSelector
    {
        public DataTemplate baseTemplate { get; set; }
        public DataTemplate checkBoxTemplate { get; set; }
        public DataTemplate comboBoxTemplate { get; set; }
        public DataTemplate dateBoxTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DefaultCheckBoxItem || item is CheckBoxRowItem) return checkBoxTemplate;
            if (item is ComboBoxRowItem) return comboBoxTemplate;
            if (item is DateRowItem || item is DefaultDateRowItem) return dateBoxTemplate;
            
            return baseTemplate;
        }
    }
}
