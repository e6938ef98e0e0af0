/*
 * Holds the data for one context-menu entry: header text, a command with its parameter, and an
 * icon type. Each setter stores the value and then calls the inherited NotifyPropertyChanged with
 * the property's name, so bindings can follow changes made after the item is created.
 */
using RegressionTool.Components.Helpers;
using System.Windows.Input;

namespace RegressionTool.Components.Controls.CustomContextMenu
{
    public class ExtendedMenuItemModel : NotifyPropertyChangedHelper
   {
        /// <summary>
        /// Selects which icon the item shows; None is the starting value set in _IconType.
        /// </summary>
        public enum IconTypeEnum
        {
             None
            ,Refresh
            ,Delete
            ,Add
            ,Edit
            ,Create
            ,Run
            ,LeftArrow
            ,RightArrow
        }

        public string Header
        {
            get
            {
                return _Header;
            }

            set
            {
                _Header = value;
                // The name passed must match the property name exactly. The call runs even when
                // the new value equals the old one.
                NotifyPropertyChanged("Header");
            }
        }

        public ICommand Command
        {
            get
            {
                return _Command;
            }

            set
            {
                _Command = value;
                NotifyPropertyChanged("Command");
            }
        }

        public object CommandParameter
        {
            get
            {
                return _CommandParameter;
            }

            set
            {
                _CommandParameter = value;
                NotifyPropertyChanged("CommandParameter");
            }
        }

        public IconTypeEnum IconType
        {
            get
            {
                return _IconType;
            }

            set
            {
                _IconType = value;
                NotifyPropertyChanged("IconType");
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so reading Header before any set still
        /// returns a string.
        /// </summary>
        private string _Header = string.Empty;
        private ICommand _Command;
        /// <summary>
        /// Stored as given; nothing here checks it against Command.
        /// </summary>
        private object _CommandParameter;

        private IconTypeEnum _IconType = IconTypeEnum.None;


        public ExtendedMenuItemModel()
        {

        }
    }
}
