/*
 * Shows the rows of an XML result in a grid. ApplyData parses the string and turns each row
 * element into a StarJodDefinitionGridItem from four known child elements. It adds the items to
 * the observable collection that the constructor binds as the grid's ItemsSource, and ClearData
 * empties it.
 */
using MonitoringControls.Components.CommonGrid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace MonitoringControls.Components.EJMComponents
{
  public partial class StarJobDefinitionGroup : UserControl
  {
    public ObservableCollection<StarJodDefinitionGridItem> gridItems =
          new ObservableCollection<StarJodDefinitionGridItem>();

    public StarJobDefinitionGroup()
    {
      InitializeComponent();

      dataGrid.ItemsSource = gridItems;
    }

    internal void ApplyData(string data)
    {
      // Clearing first makes each call replace the grid contents instead of adding to them.
      gridItems.Clear();

      // Parse throws on malformed XML, and by then the grid has already been cleared.
      XDocument xmlSource = XDocument.Parse(data);
      Regex r = new Regex(@"(?:""(?<text>[^""]*)"")|(?:'(?<text>[^']*)')");
      IEnumerable<XElement> rows = xmlSource.Root.Descendants("row");
      foreach (XElement el in rows)
      {
        StarJodDefinitionGridItem rowItm = new StarJodDefinitionGridItem();
        // Only direct child elements are read; other names are ignored, and a repeated child
        // overwrites the earlier value.
        IEnumerable<XNode> items = el.Nodes().OfType<XElement>();
        foreach (var itm in items)
        {
          string nm = ((XElement)itm).Name.LocalName;
          if (nm == "RESULT_GROUP")
            rowItm.event_name = ((XElement)itm).Value;
          else if (nm == "EVENT_TYPE")
            rowItm.event_type = ((XElement)itm).Value.Trim();
          else if (nm == "PROFILE_OWNER")
            rowItm.owner = ((XElement)itm).Value.Trim();
          else if (nm == "SCHEDULE_STEP_ID")
            rowItm.step_id = ((XElement)(itm)).Value;
        }

        // Rows without a non-empty RESULT_GROUP value are dropped.
        if (!string.IsNullOrEmpty(rowItm.event_name))
        {
          gridItems.Add(rowItm);
        }
      }

      dataGrid.Sort(new SortDescription("group", ListSortDirection.Ascending));
    }

    public void ClearData()
    {
      gridItems.Clear();
    }
  }

  public class StarJodDefinitionGridView : CommonGridView
  {
    public StarJodDefinitionGridView() : base()
    {

    }
  }

  public class StarJodDefinitionGridItem
  {
    public string step_id { get; set; }    
    public string event_name { get; set; }
    public string event_type { get; set; }
    public string owner { get; set; }
  }
}
