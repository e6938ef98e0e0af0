/*
 * Backs a panel with an expression code box, a context box of name:value lines and an output box.
 * Eval_Click first rewrites dotted :a.b: names to use underscores. For StarCalc it then turns dq_
 * calls into :dummy_var: and @tag@ fields into :tag:. It passes the result to
 * CheckAndExecuteExpression, which prepares the code with PrepareParserCode and the context with
 * PrepareParserCtx before calling STARParser; for XSLT it calls XSLTValidator instead. The static
 * helpers also let callers compile or run an expression without the UI, and CheckExpression
 * accepts XML fragments too.
 */
using CodeBoxControl.Decorations;
using SolmeNex.ExecuteAndValidateExpression.Interop;
using SolmeNex.Core;
using static SolmeNex.Core.ErrorsManager;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace SolmeNex.ExecuteAndValidateExpression
{
  /// <summary>
  /// Interaction logic for ExecuteAndValidateExpWrapper.xaml
  /// </summary>
  public partial class ExecuteAndValidateExpWrapperControl : UserControl
  {
    /// <summary>
    /// Matches a call such as dq_lookup('a,b',(x)) as one unit: arguments are comma-separated,
    /// quoted strings may hold backslash-escaped quotes, and the balancing group "child" only lets
    /// the match close once nested parentheses are balanced.
    /// </summary>
    public const string DataQueryCallPattern = @"(?<func>(?>(dq_[a-zA-Z0-9-_]*)))\((?:(?<arg>(?:(?>[^,()']+)|'(?>[^\\']+|\\')*'|\((?:(?>[^()']+)|'(?>[^\\']+|\\')*'|(?<child>\()|(?<-child>\)))*(?(child)(?!))\))+)?\s*(?(?=,),\s*|(?=\))))+\)";

    private readonly string demoCtx = "FILE_NAME:'20131223_~CMYCORRID_01_~C_SOMEPROCESS921AF98E.dat'\ncorrIdSep:'_~C'";
    private readonly string demoCode =
      "if(Find(:FILE_NAME:,:corrIdSep:)!=-1) then\n" +
      "[\n" +
      "  :corrIDfromFile: := SubString(:FILE_NAME:,Find( :FILE_NAME:, |corrIdSep|, 0, 1 ) + StringLength(:corrIdSep:),Find( :FILE_NAME:, :corrIdSep:, 0, 2 ) - Find( :FILE_NAME:, :corrIdSep:, 0, 1 ) - StringLength(:corrIdSep:));\n" +
      "];\n" +
      ":corrIDfromFile:";

    /// <summary>
    /// Stays Undefined until set; with Undefined, Eval_Click evaluates nothing and shows only the
    /// empty Start/End frame.
    /// </summary>
    private ValidationTypes _formValidationType = ValidationTypes.Undefined;

    // We need it to mark Start/End of logs
    private readonly String _logStart = "------------------- Start Output -----------------:\n";
    private readonly String _logEnd = "\n-------------------- End Output ------------------";

    public ExecuteAndValidateExpWrapperControl()
    {
      this.InitializeComponent();

      cbCode.DecorationScheme = DecorationSchemes.DataQuery;
    }

    public SolmeNex.Core.ErrorsManager.ValidationTypes FormValidationType
    {
      get
      {
        return _formValidationType;
      }
      set
      {
        // Only XSLT swaps the code box helper; any other value leaves whatever helper the box
        // already has.
        _formValidationType = value;
        if(_formValidationType == ValidationTypes.XSLT)
        {
          this.cbCode.Helper = new EagleXSLTFunctionHelper();
        }
      }
    }

    public void SetExpressionToEvaluete(string expression)
    {
      this.cbCode.Text = expression;
    }

    public string GetExpression()
    {
      return this.cbCode.Text;
    }
    public CodeBoxControl.CodeBox GetExpressionCodeBox()
    {
      return this.cbCode;
    }

    #region Event Handlers

    private void LoadDemoData_Click(object sender, RoutedEventArgs e)
    {
      this.cbCtx.Text = demoCtx;
      this.cbCode.Text = demoCode;
    }

    private void Eval_Click(object sender, RoutedEventArgs e)
    {
      String expression = this.cbCode.Text;
      string context = this.cbCtx.Text;

      // CheckAndExecuteExpression takes result before errors, so the local errors receives the
      // parser's result and resultError receives its error text.
      string errors = "", resultError = "";

      // Evaluating
      // Evaluation for XSLT variables with '.' syntax doesn't work,
      // that's why we'll use '_'

      MatchCollection match = Regex.Matches(expression, @"(\:[^'"":)(+=!]+?\.[^'"":)(+=!]+?\:)");
      // Each matched name is replaced everywhere in the string, so ":a.b: + :a.b:" becomes ":a_b:
      // + :a_b:" after the first match.
      foreach (var v in match)
        expression = expression.Replace(v.ToString(), v.ToString().Replace(".", "_"));

      match = Regex.Matches(context, @"([^'"":)(+=!]+?\.[^'"":)(+=!]+?\:)");
      foreach (var v in match)
        context = context.Replace(v.ToString(), v.ToString().Replace(".", "_"));

      int retCode = 0;

      if (FormValidationType == ValidationTypes.StarCalc)
      {
        // Data-query calls are collapsed to a placeholder variable before the tag rewrite, so
        // their arguments are never treated as tags.
        expression = Regex.Replace(expression, DataQueryCallPattern, ":dummy_var:");

        // Handle field from TAG: got something in format: @settlementType@ and converted it to :settlementType:
        MatchCollection allTagExpressions = Regex.Matches(expression, @"(\@[^.'"":@)(+=!]*?\@)");
        foreach (Match singleExp in allTagExpressions)
        {
          // if the pattern is matched
          if (singleExp is Match)
          {
            // Converting
            char[] charArray = expression.ToCharArray();
            // Only the two delimiter characters change, so the string keeps its length and the
            // indices of later matches from the same collection stay valid; "@settlementType@"
            // becomes ":settlementType:".
            charArray[singleExp.Index] = ':';
            charArray[singleExp.Index + singleExp.Length - 1] = ':';

            expression = new string(charArray);
          }
        }

        // The prepare step runs here with isSkipPreparePart false, so PrepareParserCode keeps real
        // variable names and the context is rebuilt by PrepareParserCtx.
        CheckAndExecuteExpression(expression, context, ref errors, ref resultError, false);
      }
      else if (FormValidationType == ValidationTypes.XSLT)
      {
        retCode = XSLTValidator.CheckXSLTExpression(expression, ref resultError);
      }

      // Error text takes priority; otherwise the parser's result is framed by the start and end
      // markers.
      if (!string.IsNullOrEmpty(resultError))
        tbOut.Text = _logStart + resultError + _logEnd;
      else
        tbOut.Text = _logStart + errors + _logEnd;
    }

    #endregion

    #region Marshalling

    public static String PrepareParserCtx(String ctx)
    {
      var ret = new StringBuilder();
      // Splits on each character of Environment.NewLine; the empty pieces this leaves between \r
      // and \n have no colon and are dropped by the col1 > 0 check.
      var listArr = (ctx ?? "").Split(Environment.NewLine.ToCharArray());

      foreach (var item in listArr.ToList())
      {
        // Outer spaces and colons are removed first, so ":a:'v':" is read as name "a" and value
        // 'v'.
        String trimStr = item.Trim(' ').Trim(':');
        var col1 = trimStr.IndexOf(':');
        if (col1 > 0)
        {
          var varName = trimStr.Substring(0, col1);
          var number = 0;
          // A purely numeric name gets a "tag" prefix, so "12:'x'" becomes "tag12:x".
          if (int.TryParse(varName, out number))
            varName = "tag" + varName;

          ret.Append(varName);
          ret.Append(":");
          // Colons inside the value are escaped so they cannot be read as separators in the flat
          // name:value:name:value string, and surrounding quotes are dropped.
          ret.Append(trimStr.Substring(col1 + 1).Replace(":", "\\5C3A").Trim('\''));
          ret.Append(":");
        }
      }

      // Example: "FILE_NAME:'a.dat'\ncorrIdSep:'_~C'" yields
      // "dummy_var:0:FILE_NAME:a.dat:corrIdSep:_~C", so dummy_var is always defined with value 0.
      return "dummy_var:0:" + ret.ToString().Trim(':');
    }

    public static int CheckExpression(string expression, string context, ref string result, ref string errors, bool isSkipPreparePart = false)
    {
      // A null expression or one starting with "py#" returns 1 without being parsed.
      if (expression == null || expression.StartsWith("py#"))
      {
        return 1;
      }

      // Check if input expression is XML
      String _expression = expression.Trim();
      if (_expression.StartsWith("<") && _expression.EndsWith(">"))
      {
        // Wrapping in ROOT lets a fragment with several top-level elements parse as one document;
        // a parse failure returns 0 with the exception message in errors.
        expression = string.Format("<ROOT>{0}</ROOT>", _expression);
        try
        {
          XDocument doc = XDocument.Parse(expression);
        }
        catch (Exception ex)
        {
          errors = ex.Message;
          return 0;
        }

        return 1;
      }

      // Replacing to be able parse
      if (!isSkipPreparePart)
      {
        if (!string.IsNullOrEmpty(expression))
          expression = PrepareParserCode(expression);
      }

      // Just check for validity
      return STARParser.API_CSTARCompileExpression(expression, ref result, ref errors);
    }

    public static int CheckAndExecuteExpression(string expression, string context, ref string result, ref string errors, bool isSkipPreparePart = false)
    {
      // Replacing to be able parse
      if (!isSkipPreparePart)
      {

        if (expression == null)
          expression = "";
        if (context == null)
          context = "";

        if (!string.IsNullOrEmpty(expression))
          expression = PrepareParserCode(expression, false);

        context = PrepareParserCtx(context);
      }

      return STARParser.API_CSTARExecuteExpression(expression, context, ref result, ref errors);

    }

    public static String PrepareParserCode(String code, Boolean replaceVariables = true)
    {
      // HTML entities are decoded before matching, so encoded characters in the code take part in
      // the patterns below.
      var newCode = new StringBuilder((System.Web.HttpUtility.HtmlDecode(code)));

      // Here we'll replace |var| and @var@ (and all similar in between) to :var:, to be able parse
      const string matchPattern = @"(\|[^'"":)(+=!]*?\|)|(\@[^.'"":)(+=!]*?\@)";
      Regex regEx = new Regex(matchPattern);
      MatchCollection allMatches = regEx.Matches(newCode.ToString());

      foreach (Match singleMatch in allMatches)
      {
        if (singleMatch.Length > 0)
        {
          // Edits in place keep the length unchanged, so indices from the one Matches call stay
          // correct: "|x| + @y@" becomes ":x: + :y:". The @ form cannot contain a dot.
          newCode[singleMatch.Index] = ':';
          newCode[singleMatch.Index + singleMatch.Length - 1] = ':';
        }
      }

      if (replaceVariables)
      {
        // Replacing :varname: to a dummy variable - because we don't care about actual value,
        // We need to validate StarCalc syntax here
        const String replacePattern = ":dummy_var:";
      
        String codeToProcess = newCode.ToString();
        // Escaped quotes are replaced first so the quoted-literal pattern below does not end a
        // string at them.
        codeToProcess = codeToProcess.Replace(@"\'", @"&quote;");



        // Order matters: data-query calls go first, then every quoted literal becomes '0' so names
        // inside strings are not rewritten, then each :name: or :a.b: becomes :dummy_var:.
        // Example: ":x: + 'abc'" becomes ":dummy_var: + '0'".
        codeToProcess = Regex.Replace(codeToProcess, DataQueryCallPattern, replacePattern, RegexOptions.IgnoreCase);
        codeToProcess = Regex.Replace(codeToProcess, @"(['][^']*['])", @"'0'");
        codeToProcess = Regex.Replace(codeToProcess, @"\:(([^'"":)(+=!.]+?)|([^'"":)(+=!.]+?\.[^'"":)(+=!.]+?))\:", replacePattern);
        // Any run of 11 or more digits is replaced by 0.
        codeToProcess = Regex.Replace(codeToProcess, @"[0-9]{11,}", @"0");
        return codeToProcess;

      }

      return newCode.ToString();
    }

    #endregion

    #region Context expander logic

    /// <summary>
    ///   Change <see cref ="Row" >height</see>, relative <see cref ="Expander" >isExpanded</see> parameter
    /// </summary>
    private void Context_expander_Expanded(object sender, RoutedEventArgs e)
    {
      // Expanded: the row sizes to its content with at least 80 units and the splitter is shown;
      // collapsing restores a fixed 30 and hides the splitter.
      ContentRow.Height = GridLength.Auto;
      ContentRow.MinHeight = 80;
      ContentRowSplitter.Visibility = Visibility.Visible;
    }

    private void Context_expander_Collapsed(object sender, RoutedEventArgs e)
    {
      ContentRow.Height = new GridLength(30);
      ContentRow.MinHeight = 30;
      ContentRowSplitter.Visibility = Visibility.Collapsed;
    }

    #endregion
  }
}
