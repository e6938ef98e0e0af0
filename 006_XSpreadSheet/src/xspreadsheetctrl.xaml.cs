/*
 * Makes the filter bar's toggle buttons act as a group where exactly one stays checked, and tells
 * ToolBarActionExecuted subscribers which filter was chosen, using each button's Tag.
 */
using System.Linq;
using System.Timers;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using XSpreadSheet.Tests;
using Newtonsoft.Json;
using XSpreadSheet.Controls;
using CodeBoxControl;
using CodeBoxControl.Decorations;
using XSpreadSheet.Grid;
using XSpreadSheet.Toolbar;

namespace XSpreadSheet
{
    /// <summary>
    /// Interaction logic for XSpreadSheetCtrl.xaml
    /// </summary>
    public partial class XSpreadSheetCtrl : UserControl, IXSpreadSheetCtrl
    {
         #region Filters

        /// <summary>
        /// Unchecks every other toggle button in the filter bar, then maps the checked button's Tag
        /// to a filter action. A Tag not in the list raises no event, and the value is always
        /// string.Empty.
        /// </summary>
        private void FilterBarBtn_Checked(object sender, RoutedEventArgs e)
        {
            var otherChecked = tabPanelGridV2_ctx.Children.OfType<ToggleButton>().Where(x => x.IsChecked == true && x != (sender as ToggleButton));
            // Unchecking the other buttons raises their Unchecked events, not Checked, so this
            // handler does not run again for them.
            if (otherChecked.Any()) otherChecked.ToList().ForEach(x => x.IsChecked = false);
            
            if (ToolBarActionExecuted != null)
            {
                switch ((sender as ToggleButton).Tag.ToString())
                {
                    case "all":
                        ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.Filter_All, string.Empty));
                        break;
                    case "simple":
                        ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.Filter_Simple, string.Empty));
                        break;
                    case "mapped":
                        ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.Filter_Mapped, string.Empty));
                        break;
                    case "not mapped":
                        ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.Filter_Notmapped, string.Empty));
                        break;
                    case "errors":
                        ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.Filter_Errors, string.Empty));
                        break;
                    case "search":
                        ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.Filter_Search, string.Empty));
                        break;

                }
                
            }
            
        }

        /// <summary>
        /// A click on a button that is already checked is swallowed, so buttons are unchecked only
        /// when another button in the bar is checked.
        /// </summary>
        private void FilterBarBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // dissable uncheck
            if ((sender as ToggleButton).IsChecked == true) e.Handled = true; 
        }

        #endregion
    }
}
