/*
 * A WPF form for naming a new attribute, node or node list and choosing the parent path it goes
 * under. The constructors fill the parent combo box with candidate paths and preselect the last
 * one. The three properties lock the parent choice, enable or disable the type panel, or hide the
 * node-list option. On OK, ProcessAddRow checks the parent and the name, turns the checked radio
 * button into a NewRowTypes value, raises RowWasAdded with a RoutedEventArgsForAddRow and closes
 * the hosting popup; Cancel only closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SolmeNex.Core;

namespace CanvasLib.Controls.Forms
{
  /// <summary>
  /// Логика взаимодействия для AddRowForm.xaml
  /// </summary>
  public partial class AddRowForm : UserControl
  {
    public enum NewRowTypes { Undefined, Attribute, Node, NodeList}
    /// <summary>
    /// Carries the new row's name, type and parent path to RowWasAdded handlers.
    /// </summary>
    public class RoutedEventArgsForAddRow : EventArgs
    {
      private string _name = "";

      public string Name
      {
        get { return _name; }
        // Attribute names are stored with exactly one leading '@' and every other '@' removed,
        // while other types have every '@' removed; for example "a@b" becomes "@ab" as an
        // Attribute and "ab" as a Node. Null or empty input stores "".
        set
        {
          if (!string.IsNullOrEmpty(value))
          {
            if (RowType == NewRowTypes.Attribute) _name = "@" + value.Replace("@", "");
            else _name = value.Replace("@", "");
          }
          else _name = "";
        }
      }
      public NewRowTypes RowType { get; set; }
      public string ParentPath { get; set; }
      public string FullPath { get; set; }

      public RoutedEventArgsForAddRow(string name, NewRowTypes rowType, string parentPath)
      {
        // RowType must be set before Name, because the Name setter reads it to decide on the '@'
        // prefix.
        RowType = rowType;
        Name = name;
        ParentPath = parentPath;
        // parentPath must be non-empty, since its last character is read. A '/' is appended only
        // when missing, so "/a" and "/a/" both give FullPath "/a/x" for name "x". FullPath uses
        // the name argument as passed, and ParentPath keeps the path without the added slash.
        if (parentPath[parentPath.Length - 1] != '/') parentPath += '/';
        FullPath = parentPath + name;
      }

    }
    public delegate void RowAddEventHandler(object sender, RoutedEventArgsForAddRow e);
    public event RowAddEventHandler RowWasAdded;
    //описывает создание нового атрибута или ноды
    private bool _RootOnly = false;
    public bool RootOnly
    {
      get { return _RootOnly; }
      set
      {
        // Turning root-only on selects the first combo entry and locks the box; turning it off
        // unlocks the box but keeps the current selection.
        if (value)
          cbParentNode.SelectedIndex = 0;
        cbParentNode.IsEnabled = !value;
        _RootOnly = value;
      }
    }
    private bool _AllowTypeChange = false;
    public bool AllowTypeChange
    {
      get { return _AllowTypeChange; }
      set
      {
        typePanel.IsEnabled = value;
        _AllowTypeChange = value;
      }
    }
    private bool _AllowNodeList = false;
    public bool AllowNodeList
    {
      get { return _AllowNodeList; }
      set 
      {
        rbNodeList.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
        _AllowNodeList = value; 
      }
    }
        
    public AddRowForm()
    {
      InitializeComponent();
      cbParentNode.Items.Add(new ComboBoxItem() { Content = "/" });
      cbParentNode.SelectedIndex = 0;
    }
    public AddRowForm(string[] parentNodePaths)
    {
      InitializeComponent();
      // Null or empty paths are skipped and the last added path is preselected; if every entry was
      // skipped, nothing is selected.
      for (int i = 0; i < parentNodePaths.Length; i++)
      {
        if (string.IsNullOrEmpty(parentNodePaths[i]))
          continue;
        cbParentNode.Items.Add(new ComboBoxItem() { Content = parentNodePaths[i] });
      }
      if (cbParentNode.Items.Count > 0) cbParentNode.SelectedIndex = cbParentNode.Items.Count - 1;
    }
    public AddRowForm(string parentNodePath)
    {
      InitializeComponent();

      if (string.IsNullOrEmpty(parentNodePath))
      {
        cbParentNode.Items.Add(new ComboBoxItem() { Content = "/" });
      }
      // Each segment extends a cumulative path, so "/a/b" splits into "", "a" and "b" and yields
      // "/", "/a/" and "/a/b/", with the deepest one preselected below.
      if (parentNodePath != null)
      {
        string[] pathes = parentNodePath.Split(new char[] { '/' });
        string path = "";
        foreach (string p in pathes)
        {
          path += (p + "/");
          cbParentNode.Items.Add(new ComboBoxItem() { Content = path });
        }
      }
      if (cbParentNode.Items.Count > 0) cbParentNode.SelectedIndex = cbParentNode.Items.Count - 1;
    }

    protected void ProcessAddRow()
    {
      ComboBoxItem cb_item = (cbParentNode.SelectedItem as ComboBoxItem);
      // A selected parent whose content is null or empty text shows one error, and a blank name
      // shows another; in both cases the form stays open.
      if ((cb_item != null) && (!((cbParentNode.SelectedItem != null) && (cb_item.Content != null)) || (String.IsNullOrEmpty (cb_item.Content.ToString ())))) {
        MessageBoxResult result = MessageBox.Show (ErrorInfo.getInstance ().GetErrorMessage (16), "Error");
      } else if (String.IsNullOrEmpty (tbName.Text)) {
        MessageBoxResult result = MessageBox.Show (ErrorInfo.getInstance ().GetErrorMessage (17), "Error");
      }
      else
      {
        if (RowWasAdded != null)
        {
          // If no radio button is checked, the type stays Undefined and the event is still raised.
          NewRowTypes RowType = NewRowTypes.Undefined;
          if (rbNode.IsChecked.HasValue && rbNode.IsChecked.Value)
          {
            RowType = NewRowTypes.Node;
          }
          else if (rbAttribute.IsChecked.HasValue && rbAttribute.IsChecked.Value)
          {
            RowType = NewRowTypes.Attribute;
          }
          else if (rbNodeList.IsChecked.HasValue && rbNodeList.IsChecked.Value)
          {
            RowType = NewRowTypes.NodeList;
          }

          ComboBoxItem cmbItem = cbParentNode.SelectedItem as ComboBoxItem;
          if (cmbItem != null) RowWasAdded(this, new RoutedEventArgsForAddRow(tbName.Text, RowType, cmbItem.Content.ToString()));
        }

        // The popup closes after any input that passed the checks, whether or not a handler was
        // attached.
        CloseParentWindow();
      }
    }

    private void CloseParentWindow()
    {
      PopupChildWindow.ClosePopup(Parent);
    }

    private void Btn_Ok_Click(object sender, RoutedEventArgs e)
    {
      ProcessAddRow();
    }
    private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
      CloseParentWindow();
    }
  }
}
