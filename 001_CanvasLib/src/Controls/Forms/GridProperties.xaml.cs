/*
 * A scrollable two-column editor for string key/value pairs. The constructor builds a fixed number
 * of editable rows, with the existing pairs first and blank rows after. Every text box is hooked
 * so that any edit rebuilds the whole dictionary from the rows and assigns it to Values, which
 * raises OnValueChanged. CloseAction forces one final rebuild.
 */
using SolmeNex.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CanvasLib.Controls.Forms
{
  public  class GridProperties : UserControl
  {
    public event RoutedEventHandler OnValueChanged;

    private Dictionary<string, string> _values = new Dictionary<string, string>();
    /// <summary>
    /// Assigning replaces the dictionary and raises OnValueChanged but does not redraw the rows;
    /// the grid reads Values only once, in the constructor.
    /// </summary>
    public Dictionary<string, string> Values
    {
      get { return _values; }
      set 
      { 
        _values = value;
        if (OnValueChanged!=null) OnValueChanged(this,new RoutedEventArgs());
      }
    }
    /// <summary>
    /// Total row count: with 3 existing pairs, 147 blank rows are added; with 150 or more pairs,
    /// none are.
    /// </summary>
    private int gridLines = 150;
    private struct GridPair { public TextBox name, value; }
    private List<GridPair> gridPairs = new List<GridPair>();

    /// <summary>
    /// When true, edits and CloseAction leave Values untouched.
    /// </summary>
    private bool freeze = false;
    public GridProperties(Dictionary<string, string> values = null)
    {
      // No handler can be attached yet, so this first assignment raises no event.
      Values = values ?? new Dictionary<string, string>();
      InitPropertyGrid();
    }

    private void InitPropertyGrid()
    {
      this.Background = new SolidColorBrush(Color.FromArgb(255, 222, 236, 252));
      this.HorizontalAlignment = HorizontalAlignment.Stretch;
      this.VerticalAlignment = VerticalAlignment.Stretch;
      this.Content = new ScrollViewer() { Content = MakeGrid(), Background = this.Background };

    }

    private Grid MakeGrid()
    {
      gridPairs.Clear();
      List<List<FrameworkElement>> linesTbl = new List<List<FrameworkElement>>();
      foreach (KeyValuePair<string, string> kvp in Values)
      {
        List<FrameworkElement> line = PropsHelper.GetFullEditableCodeBoxPropLine(kvp.Key, kvp.Value, null);
        var name4Edit = line[0] as TextBox;
        if (name4Edit != null) name4Edit.TextChanged += (object sender, TextChangedEventArgs e) => { ChangeInGrid(); };
        var value4Edit = line[1] as TextBox;
        if (value4Edit != null) value4Edit.TextChanged += (object sender, TextChangedEventArgs e) => { ChangeInGrid(); };

        // Expects PropsHelper to return the name box at index 0 and the value box at index 1 of
        // each line.
        gridPairs.Add(new GridPair { name = line[0] as TextBox, value = line[1] as TextBox });
        linesTbl.Add(line);
      }
      for (int i = 0; i < gridLines - Values.Count; i++)
      {
        List<FrameworkElement> line = PropsHelper.GetFullEditableCodeBoxPropLine("", "", null);
        var name4Edit = line[0] as TextBox;
        if (name4Edit != null) name4Edit.TextChanged += (object sender, TextChangedEventArgs e) => { ChangeInGrid(); };
        var value4Edit = line[1] as TextBox;
        if (value4Edit != null) value4Edit.TextChanged += (object sender, TextChangedEventArgs e) => { ChangeInGrid(); };

        gridPairs.Add(new GridPair { name = line[0] as TextBox, value = line[1] as TextBox });        
        linesTbl.Add(line);
      }
      Grid g = PropsHelper.GetPropGrid(linesTbl, false);

      return g;
    }

    private void ChangeInGrid()
    {
      if (freeze) return;
      Dictionary<string, string> values = new Dictionary<string, string>();
      foreach (GridPair gp in gridPairs)
      {
        // Rows are read top to bottom: empty names are dropped and, for a repeated name, the first
        // row's value wins.
        if (!values.ContainsKey(gp.name.Text) && !string.IsNullOrEmpty(gp.name.Text)) values.Add(gp.name.Text, gp.value.Text);
      }
      Values = values;
    }

    public void CloseAction()
    {
      if (freeze) return;
      ChangeInGrid();
      
    }
 
  }
}
