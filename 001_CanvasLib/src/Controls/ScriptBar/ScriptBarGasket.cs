/*
 * Holds the script text for a script bar together with a list of completion strings. Setting
 * ScriptValue normalizes the text and raises OnChange. The Intellisense methods append entries to
 * isvs and wrap variable names in colons.
 */
using System.Collections.Generic;
using System.Windows;

namespace CanvasLib.Controls.ScriptBar
{
  public class ScriptBarGasket
  {
    public event ScriptBarGasketEvent OnChange;
    public object owner;

    public ScriptBarGasket() { }

    protected string m_script = "";
    public string ScriptValue
    {
      get { return m_script; }
      // Null becomes "" and one trailing CRLF is cut at the last '\r', so "x\r\n" becomes "x",
      // while "x\r\n\r\n" keeps one CRLF.
      set
      {
        m_script = value;
        if (m_script == null) m_script = "";
        if (m_script.EndsWith("\r\n")) m_script = m_script.Substring(0, m_script.LastIndexOf("\r"));
        if (OnChange != null) OnChange(this, new RoutedEventArgs());
      }
    }


    public bool isCondition = false;

    public int slotIdx = 0;


    public List<string> isvs = new List<string>();
    /// <summary>
    /// Completion item whose name, info and type are dependency properties, so UI bindings can read
    /// them.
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
      public static readonly DependencyProperty nameProperty =
        DependencyProperty.Register("name", typeof(string), typeof(IS_info), new UIPropertyMetadata(null));
      public static readonly DependencyProperty infoProperty =
        DependencyProperty.Register("info", typeof(string), typeof(IS_info), new UIPropertyMetadata(null));
      public static readonly DependencyProperty typeProperty =
        DependencyProperty.Register("type", typeof(string), typeof(IS_info), new UIPropertyMetadata(null));
    }
       

    public void IntellisenseAddVar(string name)
    {
      // For example, "A" is stored as ":A:".
      string name1 = ":" + name + ":";
      this.isvs.Add(name1);
    }
    public void IntellisenseAddAlias(string name)
    {
      string name1 = name;
      this.isvs.Add(name1);
    }
    /// <summary>
    /// Slots are stored exactly like aliases, without colons.
    /// </summary>
    public void IntellisenseAddSlot(string name)
    {
      IntellisenseAddAlias(name);
    }
    public void IntellisenseAddExchangeVar(string name, string exch_name)
    {
      // Name "N" of exchange "E" is stored as ":E.N:".
      string name1 = ":" + exch_name + "." + name + ":";
      this.isvs.Add(name1);
    }
  }
}
