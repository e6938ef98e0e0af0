/*
 * Turns an XML document of row elements into job definition items and shows them in a data grid
 * sorted by run group. The grid is bound once to an observable collection, so ApplyData and
 * ClearData change what is shown only by editing that collection. ApplyData clears it, reads each
 * row's child elements into one item, keeps only items with an event name, then sorts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using MonitoringControls.Components.EJMComponents;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;



namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Interaction logic for JobDefinitionGroup.xaml
    /// </summary>
    public partial class JobDefinitionGroup : UserControl
    {

        /// <summary>
        /// The grid's ItemsSource is this same instance, so assigning a new collection to the field
        /// would leave the grid showing the old one.
        /// </summary>
        public ObservableCollection<JodDefinitionGridItem> gridItems = new ObservableCollection<JodDefinitionGridItem>();
        public JobDefinitionGroup()
        {
            InitializeComponent();

            dataGrid.ItemsSource = gridItems;

        }

    

        /// <summary>
        /// Called from External method to apply the grid content.
        /// </summary>
        internal void ApplyData(string data)
        {
             gridItems.Clear();
            // The clear runs first, so malformed XML makes this parse throw and leaves the grid
            // empty.
            XDocument xDoc = XDocument.Parse(data);


            Regex regexText = new Regex("(?:\"(?<text>[^\"]*)\")|(?:'(?<text>[^']*)')");
            IEnumerable<XElement> rowNodes =  
                xDoc.Root.Descendants("row");


            foreach (XElement xe in rowNodes)
            {

                JodDefinitionGridItem dataItem = new JodDefinitionGridItem();
                IEnumerable<XElement> nodes = xe.Nodes().OfType<XElement>();
                foreach (XNode xnode in nodes)
                {
                    
                     XElement element = (XElement)xnode;
                     // Upper-casing makes matching case-insensitive, so run_group matches
                     // RUN_GROUP, while unknown element names are ignored.
                     string elementName = element.Name.LocalName.ToUpper();
                    // Empty or non-numeric text makes Convert.ToInt32 throw, which ends the load
                    // partway through the rows.
                    if (elementName == "RUN_GROUP")
                        dataItem.group = Convert.ToInt32(element.Value) ;
                    else if (elementName == "PROCESS_LONG_DESC")
                        dataItem.event_type = element.Value.Trim() ;
                    else if (elementName == "PROCESS_NAME")
                        dataItem.event_name = element.Value;
                    else if (elementName == "NEXT_GROUP_SUCCESS")
                    {
                        // Exact text "0" becomes "Stop As Succeeded" and "-1" becomes "Stop As
                        // Failed", while any other value, such as "3", is shown as given.
                        dataItem.on_success = element.Value.Equals("0") ? "Stop As Succeeded" : element.Value.Equals("-1") ? "Stop As Failed" : element.Value;
                    }
                    else if (elementName == "NEXT_GROUP_FAIL")
                    {
                        dataItem.on_failure = element.Value.Equals("0") ? "Stop As Succeeded" : element.Value.Equals("-1") ? "Stop As Failed" : element.Value;
                    }
                }
               // Rows without a PROCESS_NAME element, or with an empty one, are dropped.
               if(!string.IsNullOrEmpty(dataItem.event_name))
                {
                    
                    gridItems.Add(dataItem);
                  
                }
                
            }

 
           // The sort key is the property name as text, so renaming JodDefinitionGridItem.group
           // requires changing this string.
           SortDescription sortDescription  = new SortDescription("group", ListSortDirection.Ascending); 

            dataGrid.Sort(sortDescription);
            
            
        }
        /// <summary>
        /// Called from External method to clear the grid content.
        /// </summary>
        public void ClearData()
        {
            this.gridItems.Clear();
        }



    }
}
