/*
 * Hosts a grid of sub-step rows that callers fill one at a time. AddItem appends a
 * StarSubStepsGridItem to the private collection bound as the grid's ItemsSource, and ClearData
 * empties it. StarSubStepsGridItem holds every column as a string.
 */
using MonitoringControls.Components.CommonGrid;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.EJMComponents
{
  /// <summary>
  /// Interaction logic for StarSubSteps.xaml
  /// </summary>
  public partial class StarSubSteps : UserControl
  {
    /// <summary>
    /// Because the collection is observable, additions and clears show in the grid without
    /// rebinding.
    /// </summary>
    private ObservableCollection<StarSubStepsGridItem> gridItems =
          new ObservableCollection<StarSubStepsGridItem>();
    public StarSubSteps()
    {
      // DataContext is set to the control itself before InitializeComponent, so bindings in the
      // markup resolve against this instance.
      this.DataContext = this;
      InitializeComponent();

      dataGrid.ItemsSource = gridItems;
    }

    public void ClearData()
    {
      gridItems.Clear();
    }

    public void AddItem(StarSubStepsGridItem itm)
    {
      gridItems.Add(itm);
    }
  }

  public class StarSubStepsGridView : CommonGridView
  {
    public StarSubStepsGridView() : base()
    {

    }
  }

  public class StarSubStepsGridItem
  {
    public string status { get; set; }
    public string end_status { get; set; }
    public string event_type { get; set; }
    public string sq_instance { get; set; }
    public string start_date { get; set; }
    public string end_date { get; set; }
    public string run_status { get; set; }
    public string entities_completed { get; set; }
    public string total_no_of_entities { get; set; }
    public string status_data { get; set; }
    public string run_by { get; set; }
    public string exec_status { get; set; }
    public string collated_result_size { get; set; }
    public string entiti_list_name { get; set; }
  }
}
