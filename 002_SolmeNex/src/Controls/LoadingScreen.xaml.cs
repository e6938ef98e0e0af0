/*
 * A self-bound status overlay: the constructor makes the control its own DataContext, so its XAML
 * binds straight to the loader and error-box visibility and text properties. Each setter raises
 * PropertyChanged under the property's public name, which lets the bindings refresh. Both boxes
 * start collapsed with empty text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Interaction logic for LoadingScreen.xaml
    /// </summary>
    public partial class LoadingScreen : UserControl, INotifyPropertyChanged
    {
        public LoadingScreen()
        {
            // Set before InitializeComponent, so bindings created while the XAML loads already
            // resolve against this control's own properties.
            this.DataContext = this;
            InitializeComponent();
        }

        #region props

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The string passed must equal the public property name, not the field name (for example
        /// "LoadBoxDescr"). Otherwise bound elements never refresh. When there are no subscribers,
        /// nothing is raised.
        /// </summary>
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        private Visibility _loaderVisibility = Visibility.Collapsed;
        public Visibility LoaderVisibility
        {
            get { return _loaderVisibility; }
            set
            {
                // Setters notify even when the new value equals the old one.
                _loaderVisibility = value;
                NotifyPropertyChanged("LoaderVisibility");
            }
        }

        private Visibility _errorBoxVisibility = Visibility.Collapsed;
        public Visibility ErrorBoxVisibility
        {
            get { return _errorBoxVisibility; }
            set
            {
                _errorBoxVisibility = value;
                NotifyPropertyChanged("ErrorBoxVisibility");
            }
        }

        private string _errorBoxDescr = "";
        public string ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set
            {
                _errorBoxDescr = value;
                NotifyPropertyChanged("ErrorBoxDescr");
            }
        }

        private string _loaderBoxDescr = "";
        public string LoadBoxDescr
        {
            get { return _loaderBoxDescr; }
            set
            {
                _loaderBoxDescr = value;
                NotifyPropertyChanged("LoadBoxDescr");
            }
        }

        #endregion
    }
}
