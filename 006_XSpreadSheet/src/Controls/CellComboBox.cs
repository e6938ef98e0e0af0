/*
 * Serves as a combo box cell editor that restyles its drop-down button when editable and forwards
 * caret and undo settings to its inner text box. On template application it asks the Desktop
 * Window Manager whether composition is on, then gives the toggle button a style from a shared
 * resource dictionary with margin, border and padding setters added; without composition it also
 * zeroes the template border's thickness. The inner text box it captures there is then used by
 * selection handling and by the CaretIndex and IsUndoEnabled setters, so those reach it only after
 * OnApplyTemplate has run.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Reflection;

namespace XSpreadSheet.Controls
{
  public class CellComboBox : ComboBox, ICellEditor
  {

    /// <summary>
    /// Reports through the out parameter whether desktop composition is enabled, which picks the
    /// styling branch in OnApplyTemplate.
    /// </summary>
    [DllImport("dwmapi.dll")]
    public static extern IntPtr DwmIsCompositionEnabled(out bool pfEnabled);


    public bool IsAutoWidthByContentEnabled
    {

      get
      {
        return _IsAutoWidthEnabled;
      }

      set
      {
        _IsAutoWidthEnabled = value;
      }

    }


    override public void OnApplyTemplate()
    {
      if (IsEditable) {
        ResourceDictionary resource = new ResourceDictionary() { Source = new Uri("/XSpreadSheet;component/Styles/CellEditorsStyles.xaml", UriKind.RelativeOrAbsolute) };

        bool isEnabled = false;   // DWM - Desktop Window Manager
        DwmIsCompositionEnabled(out isEnabled);
        if (isEnabled) {
          // With a null name this returns the first ToggleButton found in depth-first visual-tree
          // order.
          ToggleButton toggleBtn = FindChild<ToggleButton>(this, null);
          if (toggleBtn != null) {
            if (resource.Contains("ExpandCollapseToggleButtonStyle")) {
              Style toggleBtnStyle = (Style)(resource)["ExpandCollapseToggleButtonStyle"];
              // The margin copies the combo's top, right and bottom border widths with zero on the
              // left, so the button sits inside the border, while its 1-pixel left border draws a
              // divider from the text area.
              toggleBtnStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, BorderThickness.Top, BorderThickness.Right, BorderThickness.Bottom)));
              toggleBtnStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1, 0, 0, 0)));
              toggleBtnStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(1, 0, 0, 0)));
              toggleBtn.Style = toggleBtnStyle;
            }
          }

        }
        else {          
          // Decorator itself has no BorderThickness, so reflection sets it on any decorator type
          // that exposes one, such as Border; other types are left alone.
          if (GetTemplateChild("Border") is Decorator borderDecorator) {
            PropertyInfo bordThickInfo = borderDecorator.GetType().GetProperty("BorderThickness");
            if (bordThickInfo != null) bordThickInfo.SetValue(borderDecorator, new Thickness(0), null);
          }

          ToggleButton toggleBtn = FindChild<ToggleButton>(this, null);
          if (toggleBtn != null) {
            if (resource.Contains("ExpandCollapseToggleButtonStyle")) {
              Style toggleBtnStyle = (Style)(resource)["ExpandCollapseToggleButtonStyle"];
              toggleBtnStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1, 0, 0, 0)));
              toggleBtn.SetValue(FrameworkElement.MarginProperty, new Thickness(0));
              toggleBtn.Style = toggleBtnStyle;
            }
          }

        }

        // Stays null unless the control is editable and the template has a text box under this
        // part name.
        if (GetTemplateChild("PART_EditableTextBox") is TextBox textBox) editableTextBox = textBox;
      }

      base.OnApplyTemplate();
    }

    /// <summary>
    /// Depth-first search that returns null for a null parent; a child of type T whose name does
    /// not match is skipped without searching below it.
    /// </summary>
    public static T FindChild<T>(DependencyObject parent, string childName)
      where T : DependencyObject
    {
      if (parent == null) return null;

      T foundChild = null;
      int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < childrenCount; i++) {
        var child = VisualTreeHelper.GetChild(parent, i);
        if (!(child is T childType)) {
          foundChild = FindChild<T>(child, childName);
          if (foundChild != null) {
            break;
          }
        }
        else if (!string.IsNullOrEmpty(childName)) {
          if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName) {
            foundChild = (T)child;
            break;
          }
        }
        else {
          foundChild = (T)child;
          break;
        }
      }

      return foundChild;
    }


    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      if (IsEditable && editableTextBox != null)
        if (e.AddedItems != null && e.AddedItems.Count > 0 && e.AddedItems[0] is ComboBoxItem) {
          // Only ComboBoxItem selections are copied into the text box; the caret then goes to the
          // end, e.g. after "Apple" it sits at index 5.
          editableTextBox.Text =  ((ComboBoxItem)e.AddedItems[0]).Content.ToString();
          editableTextBox.CaretIndex = editableTextBox.Text.Length; 
        }

      base.OnSelectionChanged(e);
    }



    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);
    }


    #region ICellEditor members

    int _caretIndex = 0;
    public int CaretIndex {

      get
      {
        return _caretIndex;
      }

      set
      {
        // Negative values are ignored; a value set before the text box exists is stored but not
        // pushed to it later.
        if (value >= 0) {
          _caretIndex = value;
          if(editableTextBox != null) editableTextBox.CaretIndex= _caretIndex;
        }
      }

    }


    bool _isUndoEnabled = false;
    public bool IsUndoEnabled
    {

      get
      {
        return _isUndoEnabled;
      }

      set
      {
        // Like CaretIndex, this reaches the text box only if it has already been captured.
        _isUndoEnabled = value;
        if (editableTextBox != null) editableTextBox.IsUndoEnabled = _isUndoEnabled;
      }

    }

    /// <summary>
    /// Filled in by OnApplyTemplate and null before then.
    /// </summary>
    public TextBox editableTextBox = null;
    private bool _IsAutoWidthEnabled = false;


    #endregion



  }

}
