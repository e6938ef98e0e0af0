/*
 * Wraps the evaluation control STARParser_Control with a tree of functions and a list of variables
 * built from an ISyntaxHelper and a list of names. Double-clicking an entry inserts it at the
 * caret of the evaluation control's code box, which GetCodeBox also returns and caches after the
 * first lookup. Typing in a filter box stores the text in _filterFunctionsStr or _filterVarsStr
 * and reassigns the item filter, whose predicates read those fields. Switching tabs copies the
 * expression into the evaluation tab and, on the way back, offers to copy changes back if the two
 * texts differ.
 */
using CodeBoxControl;
using CodeBoxControl.CodeAssistant;
using SolmeNex.Core;
using static SolmeNex.Core.ErrorsManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolmeNex.ExecuteAndValidateExpression
{
  // Evaluate expression with Functions and Variables user boxes
  public partial class ExecuteAndValidateExpWrapperWithFuncAndVarBoxes : UserControl
  {
    /// <summary>
    /// Kept so FilterFunctionsList can tell whether the tree was built with categories and pick the
    /// matching filter.
    /// </summary>
    protected ISyntaxHelper originFunctionsHelper;

    protected String _filterFunctionsStr;
    protected String _filterVarsStr;

    protected CodeBox _lastFoundCodeBox;
    public ExecuteAndValidateExpWrapperWithFuncAndVarBoxes(SolmeNex.Core.ErrorsManager.ValidationTypes formValidationType, ISyntaxHelper helper = null, List<String> vars = null, string expression = "")
    {
      this.InitializeComponent();
      // Set before the helper fallback below, so for XSLT the code box already carries the XSLT
      // helper that the fallback picks up.
      STARParser_Control.FormValidationType = formValidationType;

      if (helper == null)
        helper = GetCodeBox().Helper;

      originFunctionsHelper = helper;
      this.GetCodeBox().Text = expression;

      InitFunctionsHelper(originFunctionsHelper);
      InitVarsHelper(vars);
    }

    #region Initialization methods

    protected void InitFunctionsHelper(ISyntaxHelper helper)
    {
      if (helper == null)
        return;

      if (helper.functionsWithCategories != null)
        InitFunctionsHelper_WithCategories(helper, helper.functionsWithCategories);
      else
        InitFunctionsHelper_WithoutCategories(helper, helper.functions);
    }

    /// <summary>
    /// Each category becomes an expanded parent node; each function child is shown as name plus
    /// parameter template, which is also the text a double-click inserts.
    /// </summary>
    protected void InitFunctionsHelper_WithCategories(ISyntaxHelper helper, Dictionary<String, List<String>> fwc)
    {
      // Create parent hood for topics
      var parentList = new ObservableCollection<TreeViewItem>();

      foreach (var item in fwc)
      {
        TreeViewItem parentItem = new TreeViewItem();
        parentItem.Header = item.Key;

        foreach (var childItem in item.Value)
        {
          //  Add child items
          TreeViewItem child1 = new TreeViewItem();
          child1.Header = childItem + helper.GetFunctionDescription(childItem).ParametersTemplate;
          child1.PreviewMouseDoubleClick += Function_PreviewMouseDoubleClick;

          // The tooltip gathers only the non-empty parts of the description, each after a blank
          // line and a heading except Format.
          var tooltip = new StringBuilder();
          if (!string.IsNullOrEmpty(helper.GetFunctionDescription(childItem).Format))
            tooltip.AppendLine(helper.GetFunctionDescription(childItem).Format);
          if (!string.IsNullOrEmpty(helper.GetFunctionDescription(childItem).ParameterTypes))
          {
            tooltip.AppendLine("");
            tooltip.AppendLine("Parameter types:");
            tooltip.AppendLine(helper.GetFunctionDescription(childItem).ParameterTypes);
          }
          if (!string.IsNullOrEmpty(helper.GetFunctionDescription(childItem).Note))
          {
            tooltip.AppendLine("");
            tooltip.AppendLine("Note:");
            tooltip.AppendLine(helper.GetFunctionDescription(childItem).Note);
          }
          if (!string.IsNullOrEmpty(helper.GetFunctionDescription(childItem).ReturnsValue))
          {
            tooltip.AppendLine("");
            tooltip.AppendLine("Returns Value:");
            tooltip.AppendLine(helper.GetFunctionDescription(childItem).ReturnsValue);
          }
          if (!string.IsNullOrEmpty(helper.GetFunctionDescription(childItem).Example))
          {
            tooltip.AppendLine("");
            tooltip.AppendLine("Example:");
            tooltip.AppendLine(helper.GetFunctionDescription(childItem).Example);
          }

          child1.ToolTip = tooltip;

          parentItem.Items.Add(child1);
        }

        parentItem.IsExpanded = true;
        // Add parent ite to the list
        parentList.Add(parentItem);
      }

      // And now create a Tree
      functionList.DataContext = parentList;

      // Setting up Filter
      functionList.Items.Filter = new Predicate<Object>(FilterFunctionsParentLvl);
    }

    /// <summary>
    /// Without categories the functions form a flat list filtered directly at item level.
    /// </summary>
    protected void InitFunctionsHelper_WithoutCategories(ISyntaxHelper helper, List<String> fl)
    {
      if (helper.functions != null)
      {
        var parentList = new ObservableCollection<TreeViewItem>();

        foreach (var item in fl)
        {
          TreeViewItem child1 = new TreeViewItem();
          child1.Header = item + helper.GetFunctionDescription(item).ParametersTemplate;
          child1.PreviewMouseDoubleClick += Function_PreviewMouseDoubleClick;

          parentList.Add(child1);
        }

        // And now create a Tree
        functionList.ItemsSource = parentList;

        // Setting up Filter
        functionList.Items.Filter = new Predicate<Object>(FilterFunctionsItemLvl);
      }
    }

    protected void InitVarsHelper(List<String> vars)
    {
      if (vars == null)
        return;

      if (vars != null)
      {
        List<String> varsList = new List<string>();
        foreach (var item in vars)
        {
          // Names already starting with "|" or ":" are kept; others are wrapped, so "amount"
          // becomes ":amount:".
          if (item.StartsWith("|") || item.StartsWith(":"))
            varsList.Add(item);
          else
            varsList.Add(":" + item + ":");
        }

        if (GetCodeBox() != null)
          GetCodeBox().ExtensionList = varsList;

        varList.ItemsSource = varsList;
        this.STARParser_Control.GetExpressionCodeBox().ExtensionList = varsList;
      }
    }

    #endregion

    #region Filtering Support methods 

    /// <summary>
    /// Installs the child filter on each category as it is evaluated, then hides categories whose
    /// filtered Items view is empty, so a category with no matching function disappears.
    /// </summary>
    private bool FilterFunctionsParentLvl(object item)
    {
      TreeViewItem parent = item as TreeViewItem;
      if (parent == null)
        return false;

      // Does filtering for a next lvl
      parent.Items.Filter = new Predicate<Object>(FilterFunctionsItemLvl);

      if (parent.Items == null || parent.Items.Count == 0)
        return false;

      return true;
    }

    private bool FilterFunctionsItemLvl(object item)
    {
      TreeViewItem child = item as TreeViewItem;
      if (child == null)
        return false;
      if (string.IsNullOrEmpty(_filterFunctionsStr))
        return true;
      if (child.Header != null)
      {
        // Case-insensitive substring match on the header: filter "sub" keeps "SubString(...)". An
        // empty filter shows all; a null header is hidden.
        if (child.Header.ToString().ToLower().IndexOf(_filterFunctionsStr.ToLower()) == -1)
          return false;
      }
      else
        return false;

      return true;
    }

    private bool FilterVarsItemLvl(object item)
    {
      if (item == null)
        return false;
      var child = item.ToString();
      if (child == null)
        return false;

      // Same rule as for functions, applied to the item's string form.
      if (string.IsNullOrEmpty(_filterVarsStr))
        return true;
      if (!string.IsNullOrEmpty(child))
      {
        if (child.ToString().ToLower().IndexOf(_filterVarsStr.ToLower()) == -1)
          return false;
      }
      else
        return false;

      return true;
    }

    protected void ClearFilterFunctionsList()
    {
      FilterFunctionsList();
    }

    protected void FilterFunctionsList(String filter = null)
    {
      // A null filter, as passed by ClearFilterFunctionsList, shows every function; reassigning
      // Filter makes the view re-evaluate with the new string.
      _filterFunctionsStr = filter;

      var helper = this.originFunctionsHelper;

      if (helper.functionsWithCategories != null)
        functionList.Items.Filter = new Predicate<Object>(FilterFunctionsParentLvl);
      else
        functionList.Items.Filter = new Predicate<Object>(FilterFunctionsItemLvl);
    }

    protected void ClearFilterVarsList()
    {
      FilterVarsList();
    }

    protected void FilterVarsList(String filter = null)
    {
      _filterVarsStr = filter;

      // Reassigning the predicate makes the list re-run it against the updated _filterVarsStr.
      varList.Items.Filter = new Predicate<Object>(FilterVarsItemLvl);
    }

    #endregion

    private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Requires a previously selected tab in RemovedItems, so the first selection when the
      // control loads does nothing.
      if (e.AddedItems != null && e.AddedItems.Count > 0 && e.RemovedItems != null && e.RemovedItems.Count > 0 && e.AddedItems[0] is TabItem)
      {
        if ((e.AddedItems[0] as TabItem).Name == "star_calc_tab")
        {
          // When switched to 'calculate' tab - copy the Expression from one tab to evaluation one

          this.STARParser_Control.SetExpressionToEvaluete(this.GetCodeBox().Text);

        }
        else if ((e.AddedItems[0] as TabItem).Name == "express_tab")
        {
          // If swithing back to Expression tab - check if Expression in the evaluation tab has been changed
          // And if it was changed - warn user and ask to copy changes back to original

          if (this.GetCodeBox().Text != this.STARParser_Control.GetExpression())
          {
            // The dialog offers only Yes and No and cannot be cancelled; Yes copies the evaluation
            // text back, and No keeps the original expression.
            var tdResult = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
            {
              Owner = Utils.ActiveWindow,
              Title = "Information",
              MainInstruction = ErrorInfo.getInstance().GetErrorMessage(ErrorInfo.WarningsCodes.EXPRESSION_IN_EVALSTAR_WAS_CHANGED),
              CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.YesNo,
              AllowDialogCancellation = false,
              MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information,
            });

            if (tdResult.Result == TaskDialogInterop.TaskDialogSimpleResult.Yes)
            {
              this.GetCodeBox().Text = this.STARParser_Control.GetExpression();
            }
          }
        }
      }
    }

    private void Variable_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      var senderVar = sender as ListBoxItem;

      if (senderVar != null)
      {
        var str = senderVar.Content as string;
        // Bare names are wrapped the same way as in InitVarsHelper before insertion.
        if (str != null && !str.StartsWith("|") && !str.StartsWith(":"))
          str = ":" + str + ":";
        CodeBox cb = null;

        cb = this.STARParser_Control.GetExpressionCodeBox();


        // Replaces the current selection, moves the caret past the inserted text, clears the
        // selection and returns keyboard focus to the box.
        cb.SelectedText = str;
        if (cb.SelectedText != null)
          cb.CaretIndex += cb.SelectedText.Length;
        cb.SelectionLength = 0;

        Keyboard.Focus(cb);
      }
    }

    private void Function_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      var senderFunc = sender as TreeViewItem;

      // Only a selected leaf is inserted; category nodes have children and are ignored.
      if (senderFunc == null || !senderFunc.IsSelected)
        return;

      if (senderFunc.Items.Count > 0)
      {
        return;
      }

      var str = senderFunc.Header as string;

      CodeBox cb = null;

      cb = this.STARParser_Control.GetExpressionCodeBox();

      cb.SelectedText = str;
      if (cb.SelectedText != null)
        cb.CaretIndex += str != null && str.IndexOf("(") != -1 ? str.IndexOf("(") + 2 : cb.SelectedText.Length;
      cb.SelectionLength = 0;

      Keyboard.Focus(cb);
    }

    #region Form helper methods

    public CodeBox GetCodeBox()
    {
      if (_lastFoundCodeBox == null)
        _lastFoundCodeBox = this.STARParser_Control.GetExpressionCodeBox();
      return _lastFoundCodeBox;
    }

    public void ProcessParentSizeChanged(double width, double height)
    {
      // Width 800 with LeftColumn.MinWidth 200 gives 570; a NaN or negative result falls back to
      // 500.
      double newWidth = width - LeftColumn.MinWidth - 30;  //  margin from each side
      if (double.IsNaN(newWidth) || newWidth < 0)
        newWidth = 500; // detault value for variables and function Grid

      RightColumn.MaxWidth = newWidth;
    }

    public void MarkReadOnlyMode(Boolean isReadOnly)
    {
      // Hidden rather than Collapsed keeps the overlay's layout space when read-only mode is off.
      if (isReadOnly)
        ReadOnlyContainer.Visibility = Visibility.Visible;
      else
        ReadOnlyContainer.Visibility = Visibility.Hidden;
    }

    #endregion

    #region Buttons support

    public Button GetOKButton()
    {
      return this.btn_OK;
    }

    public Button GetCancelButton()
    {
      return this.btn_Cancel;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // Closes the popup hosting this control, which is its direct parent.
      PopupChildWindow.ClosePopup(this.Parent);
    }

    #endregion

    #region Variable and functions filter buttons logic

    private void btn_ClearFlt_Click(object sender, RoutedEventArgs e)
    {
      this.tb_filterFunc.Text = "";
      FilterFunctionsList();
    }

    private void tb_filterFunc_KeyUp(object sender, KeyboardEventArgs e)
    {
      // Refilters on every key release, so the tree follows the text as it is typed.
      FilterFunctionsList(this.tb_filterFunc.Text);
    }

    private void btn_ClearFltVars_Click(object sender, RoutedEventArgs e)
    {
      this.tb_filterVars.Text = "";
      FilterVarsList();
    }

    private void tb_filterVars_KeyUp(object sender, KeyboardEventArgs e)
    {
      FilterVarsList(this.tb_filterVars.Text);
    }

    #endregion
  }
}
