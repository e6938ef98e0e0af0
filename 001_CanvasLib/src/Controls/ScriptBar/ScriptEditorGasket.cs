/*
 * Holds the script text edited for a shape and the completion items offered while editing it.
 * Setting ScriptValue normalizes the text and then either raises OnChange or, when there is no
 * subscriber and the owner is a ShapeGrid, writes the text into the grid cell at slotIdx and
 * colIdx. After that it asks the owner to validate. The Intellisense methods fill isvs with typed
 * IS_info entries, and the two Get methods split that list into plain names and function
 * descriptions for the code assistant.
 */
using System.Collections.Generic;
using System.Windows;

using SolmeNex.Core;


namespace CanvasLib.Controls.ScriptBar
{
  public class ScriptEditorGasket
  {
    public enum x_row_direction { IN, OUT, UNDEFINED}
    public event ScriptGasketEvent OnChange;
    public Shape owner; 

    public ScriptEditorGasket(){}

    protected string m_script = "";

    public string ScriptValue
    {
      get { return m_script;}
      // Null becomes "" and one trailing CRLF is removed, so "x\r\n" becomes "x". Validate runs
      // after every assignment when an owner is set, whether or not OnChange fired.
      set {
        m_script = value;
        if (m_script == null) m_script = "";
        if (m_script.EndsWith("\r\n")) m_script = m_script.Substring(0, m_script.LastIndexOf("\r"));
        if (OnChange != null) OnChange(this, new RoutedEventArgs());
        else if (owner is ShapeGrid) (owner as ShapeGrid).SetCellExpression(m_script, slotIdx, colIdx);
        if (owner != null) owner.Validate();
      }
    }

    public bool isCondition = false;

    public int slotIdx = 0;
    /// <summary>
    /// Stays -1 unless the editor belongs to a single grid cell; it is passed to SetCellExpression
    /// together with slotIdx.
    /// </summary>
    public int colIdx = -1; // if its grid and the element was exactly cell editor
    public x_row_direction direction = x_row_direction.UNDEFINED;
    public bool isEditEnabled = true;
    public bool isStarCalcValidationEnabled = true;
    public ErrorsManager.ValidationTypes validationType = ErrorsManager.ValidationTypes.XEL;

    public List<IS_info> isvs = new List<IS_info>();
    /// <summary>
    /// Completion item whose type string ("var", "alias", "exch_var" or "fx") drives the split in
    /// the Get methods and the icon chosen by TypeToImageSourceConverter.
    /// </summary>
    public class IS_info : DependencyObject
    {
      public string text2paste;
      public string name
      {
        get { return (string)GetValue(nameProperty); }
        set { SetValue(nameProperty, value); }
      }
      public string info
      {
        get { return (string)GetValue(infoProperty); }
        set { SetValue(infoProperty, value); }
      }
      public string type
      {
        get { return (string)GetValue(typeProperty); }
        set { SetValue(typeProperty, value); }
      }

      // optional parameters for custom functions
      public string format = "";
      public string parametersTemplate = "";
      public static readonly DependencyProperty nameProperty =
        DependencyProperty.Register("name", typeof(string), typeof(IS_info), new UIPropertyMetadata(null));
      public static readonly DependencyProperty infoProperty =
        DependencyProperty.Register("info", typeof(string), typeof(IS_info), new UIPropertyMetadata(null));
      public static readonly DependencyProperty typeProperty =
        DependencyProperty.Register("type", typeof(string), typeof(IS_info), new UIPropertyMetadata(null));
    }

    /// <summary>
    /// Returns every non-function name in list order, duplicates included.
    /// </summary>
    public List<string> GetSimpleExtensions ()
    {
      List<string> simple_extensions = new List<string> ();
      foreach (IS_info i_s in isvs)
        if (i_s.type != "fx")
          simple_extensions.Add (i_s.name);
      return simple_extensions;
    }

    /// <summary>
    /// Only "fx" entries are used, and the first entry for each name wins. The Intellisense helpers
    /// here create only var, alias and exch_var entries, so function entries have to be added to
    /// isvs directly.
    /// </summary>
    public Dictionary<string, CodeBoxControl.CodeAssistant.FunctionDescription> GetFxExtensions ()
    {
      Dictionary<string, CodeBoxControl.CodeAssistant.FunctionDescription> fx_extensions = new Dictionary<string, CodeBoxControl.CodeAssistant.FunctionDescription> ();
      foreach (IS_info i_s in isvs)
        if (i_s.type == "fx")
          if (!fx_extensions.ContainsKey (i_s.name))
            fx_extensions.Add (i_s.name, new CodeBoxControl.CodeAssistant.FunctionDescription () { Note = i_s.info, Text2Paste = i_s.text2paste, Format = i_s.format, ParametersTemplate = i_s.parametersTemplate});
      return fx_extensions;
    }

    public void IntellisenseAddVar(string name)
    {
      string name1 = ":" + name + ":";
      this.isvs.Add(new IS_info() { name = name1, text2paste = name1, info = "Variable", type = "var" });
    }
    public void IntellisenseAddAlias(string name)
    {
      string name1 = name;
      this.isvs.Add(new IS_info() { name = name1, text2paste = name1, info = "Alias", type = "alias" });
    }
    public void IntellisenseAddSlot(string name)
    {
      string name1 = name;
      // Slots share the alias type and therefore the alias icon; they differ only in their info
      // text.
      this.isvs.Add(new IS_info() { name = name1, text2paste = name1, info = "Slot", type = "alias" });
    }
    public void IntellisenseAddExchangeVar(string name, string exch_name)
    {
      string name1 = ":" + exch_name + "." + name + ":";
      // Stored as ":exch.name:", with the exchange name quoted in the info text.
      this.isvs.Add(new IS_info() { name = name1, text2paste = name1, info = "Result of the '" + exch_name + "' exchange.", type = "exch_var" });
    }
    public void IntellisenseAddCommonGlobalVars()
    {
      IntellisenseAddVar("FILE_NAME");
      IntellisenseAddVar("NO_OF_MESSAGE_RECORDS");
      IntellisenseAddVar("RUNNING_STREAM_ID");
      IntellisenseAddVar("SCHEDULE_DEF_INSTANCE");
      IntellisenseAddVar("SCHEDULE_DEF_INSTANCE");
      IntellisenseAddVar("MESSAGE_NUMBER");
      IntellisenseAddVar("RES_MESSAGE");
    }
    public void IntellisenseAddPythonGlobalVars()
    {
      IntellisenseAddVar("FILE_NAME");
    }
    public void IntellisenseAddFunctions()
    {
    }
  }
}
