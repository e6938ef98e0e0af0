/*
 * Lets the user pick one test plan name from a list shown in a popup child window of the main
 * window. Clicking OK or double-clicking an item raises ItemWasSelected with the chosen name and
 * then closes the popup, while Cancel closes it without raising the event. A handler must be
 * attached before the choice is made to receive it.
 */
using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegressionTool.Editors.AdvancedTestSetEditor
{
    /// <summary>
    /// Interaction logic for TestPlanSelector.xaml
    /// </summary>
    public partial class TestPlanSelector : UserControl
    {
               public TestPlanSelector(IEnumerable<string> testPlanDefinitionNames)
        {
            InitializeComponent();
            listView.ItemsSource = testPlanDefinitionNames;
            // Preselects the first name so OK has an item to report; if nothing is selected, OK
            // passes null as the name.
            listView.SelectedIndex = 0;
        }

        private void okButton_Click (object sender, RoutedEventArgs e)
        {
            ProcessSelect(listView.SelectedItem as string);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            PopupGlobalChildWindow.Close(GlobalConfigs.mainWindow);
        }

        public class RoutedEventArgsForSelectItem : EventArgs
        {
            public string TestPlanName { get; set; }

            public RoutedEventArgsForSelectItem(string testPlanName)
            {
                TestPlanName = testPlanName;
            }

        }


        public delegate void ItemSelectedEventHandler(object sender, RoutedEventArgsForSelectItem e);

        public event ItemSelectedEventHandler ItemWasSelected;


        private void listView_item_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender here is the clicked ListViewItem, whose Content is the name taken from
            // ItemsSource.
            ProcessSelect((sender as ListViewItem).Content as string);
        }

        /// <summary>
        /// Used by both the OK and double-click paths; the popup is closed even when no handler is
        /// attached.
        /// </summary>
        private void ProcessSelect(string testPlanName)
        {
            if (ItemWasSelected != null)
            {
                ItemWasSelected(this,new RoutedEventArgsForSelectItem(testPlanName));
            }

            PopupGlobalChildWindow.Close(GlobalConfigs.mainWindow);
        }
    }
}
