/*
 * A WPF user control that edits a list of activity filter rows held by a view model. Rows are
 * added or removed by clicking images, and Apply or Clear then keeps or drops the pending ones.
 * Apply marks each pending row that has a value as applied, toggles the hosting Popup if there is
 * one, and then drops every row still unapplied. Each change raises a "Vm" property notification.
 * ActivityBase is a separate class with the same notification helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MonitoringControls.Components.FilterForm
{
    /// <summary>
    /// Interaction logic for ActivityFilterForm.xaml
    /// </summary>
    public partial class ActivityFilterForm : UserControl, INotifyPropertyChanged
    {
        ActivityFilterViewModel vm = new ActivityFilterViewModel();
        public ActivityFilterViewModel Vm
        {
            get { return vm; }
            set
            {
                vm = value;
                Notify("Vm");
            }
        }

       
        public ActivityFilterForm()
        {
            // The initial view model becomes the DataContext before InitializeComponent, so the
            // XAML bindings resolve against it when they are created.
            DataContext = vm;
            InitializeComponent();
            InitializeUi();
            

        }
        void InitializeUi()
        {
           Background = Brushes.White;
           BorderBrush=Brushes.Black;
           BorderThickness = new Thickness(1);

        }
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // The toggle only happens when the control's direct parent is a Popup; otherwise the
            // pending rows are still cleared.
            Popup tempPopup = this.Parent as Popup;
            if (tempPopup != null)
            {
                tempPopup.IsOpen = !tempPopup.IsOpen;
            }
            Clear();
        }
        public void Clear()
        {
            // ToList takes a snapshot so rows can be removed from FilterItems while looping. For
            // example, rows [applied, pending, pending] leave only the applied row.
            foreach(var itm in Vm.FilterItems.ToList())
            {
                if (itm.IsApplied == false)
                {
                    Vm.FilterItems.Remove(itm);
                }
            }
            Notify("Vm");
        }

        public void ClearAll()
        {
            foreach (var itm in Vm.FilterItems.ToList())
            {

                Vm.FilterItems.Remove(itm);
            
            }
            Notify("Vm");
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A new row defaults to Comments / Contains with an empty value, so Apply will not
            // mark it and will remove it unless a value is entered.
            Vm.FilterItems.Add(new ActivityFilterItem() { FilterBy = ActivityFilterBy.Comments, FilterCondition = ActivityFilterConditionBy.Contains, FilterValue = "" });
            Notify("Vm");
        }

        private void removeItmImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row is taken from the clicked Image's DataContext; if that is not a filter row,
            // nothing is removed but the notification still fires.
            var item=(sender as Image).DataContext;

            var matchitem = item as ActivityFilterItem;
            if (matchitem!=null && Vm != null)
            {
                Vm.FilterItems.Remove(matchitem);
            }
            Notify("Vm");
        }
        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        public void Notify(string propertyName)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FilterPage.Visibility = System.Windows.Visibility.Visible;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var itm in Vm.FilterItems.ToList())
            {
                // Rows with a null or empty value stay unapplied, so the Clear call at the end
                // removes them. Rows that are already applied are left unchanged.
                if (itm.IsApplied == false && !String.IsNullOrEmpty(itm.FilterValue))
                {
                    itm.IsApplied = true;
                }
            }

            Popup tempPopup = this.Parent as Popup;
            if (tempPopup != null)
            {
                tempPopup.IsOpen = !tempPopup.IsOpen;
            }
            Clear();
        }
    }


    public class ActivityBase : INotifyPropertyChanged
    {
        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        public void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
