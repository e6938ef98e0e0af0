/*
 * Checks user expressions for XPath syntax errors. CheckXSLTExpression replaces custom placeholder
 * tokens and dq_ calls with a plain path, decides whether the text should be treated as XPath, and
 * compiles it with XPathExpression, attaching a CustomContext. CustomContext returns descriptors
 * for a few extension functions and a variable object for any name; XPathRegExExtensionFunction
 * and XPathExtensionVariable are those objects. ParseXSLCommand separately checks XSL# fragments
 * as well-formed XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace SolmeNex.ExecuteAndValidateExpression
{
    public static class XSLTValidator
    {
        /// <summary>
        /// Copied once, at type initialisation, from the helper's list of XSLT 1.0 function names;
        /// IsXSLTFunction tests against this copy.
        /// </summary>
        public static List<string> XSLTFunctionsList = new List<string>(EagleXSLTFunctionHelper.GetInstance().xslt_1_0_functions);

        /// <summary>
        /// Returns 1 and sets errors when the rewritten expression fails to compile, otherwise 0. A
        /// null expression, and any text that fails the gate below, also return 0 without being
        /// compiled.
        /// </summary>
        public static int CheckXSLTExpression(string expression, ref string errors)
        {
            if (expression == null)
                return 0;
            string tmp = expression.Trim();
            // Replaces each @...@ token with ./node so placeholders become a valid path; for
            // example, "@Price@ > 0" becomes "./node > 0".
            tmp = Regex.Replace(tmp, @"(\@[^.'"":)(+=!]*?\@)", "./node");
            // Replaces each call to a function whose name starts with dq_ (in any case) with
            // ./node. Nested parentheses are matched through the balancing group child, and quoted
            // arguments are handled too, so "dq_trim(a, f(b))" becomes "./node".
            tmp = Regex.Replace(tmp, @"(?<func>(?>(dq_[a-zA-Z0-9-_]*)))\((?:(?<arg>(?:(?>[^,()']+)|'(?>[^\\']+|\\')*'|\((?:(?>[^()']+)|'(?>[^\\']+|\\')*'|(?<child>\()|(?<-child>\)))*(?(child)(?!))\))+)?\s*(?(?=,),\s*|(?=\))))+\)", "./node", RegexOptions.IgnoreCase);
            // The text is compiled only in two cases. The first is when CheckIfThen reports
            // unmatched If/Then. The second is when the text looks like XPath (it starts with a
            // known XSLT function call, holds |...| or @...@ tokens, or is wrapped in |...| or
            // :...:) and it does not start with AddIfNotNull; or DescribeXSLTVar(, contains no
            // XSL# or '<', and has no IF( in any case.
            if (CheckIfThen(tmp) ||
                ((IsXSLTFunction(tmp) || Regex.Matches(tmp, @"(\|[^.'"":)(+=!]*?\|)").Count > 0 ||
                Regex.Matches(tmp, @"(@[^.'"":@)(+=!]*?@)").Count > 0 || (tmp.StartsWith("|") && tmp.EndsWith("|")) ||
                (tmp.StartsWith(":") && tmp.EndsWith(":"))) &&
                (!tmp.StartsWith("AddIfNotNull;") &&
                    !tmp.StartsWith("DescribeXSLTVar(") &&
                    tmp.IndexOf("XSL#") == -1 &&
                    tmp.IndexOf("<") == -1 &&
                    tmp.ToUpper().IndexOf("IF(") == -1)))
            {
                // The remaining :...: and |...| tokens also become ./node; for example, ":Name: =
                // 'x'" becomes "./node = 'x'".
                tmp = Regex.Replace(tmp, @"([:][^:|'""]+[:])", "./node");
                tmp = Regex.Replace(tmp, @"([|][^:|'""]+[|])", "./node");

                try
                {
                    // Entities such as &lt; are decoded before compiling. Because tmp now differs
                    // from the input, the message mapping below can miss.
                    tmp = WebUtility.HtmlDecode(tmp);

                    // Create a new custom XsltContext.
                    var nameTable = new NameTable();
                    CustomContext context = new CustomContext(nameTable);

                    // Compile throws XPathException on a syntax error; the custom context is
                    // attached only after compiling succeeds.
                    XPathExpression xpe = XPathExpression.Compile(tmp);
                    xpe.SetContext(context);
                }
                catch (XPathException ex)
                {
                    // Puts the original expression back into the message in place of the rewritten
                    // text, so the user sees what they typed.
                    errors = ex.Message.Replace(tmp, expression);
                    return 1;
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns true only in one case: the text contains "if(" in some case, contains neither
        /// lowercase "if(" nor " then ", and the case-sensitive counts of "If" and " Then " differ.
        /// For example, "If(a)" counts 1 and 0, so it is true; "If(a) Then b" counts 1 and 1, so it
        /// is false.
        /// </summary>
        private static bool CheckIfThen(string expr)
        {
            if (expr.ToLower().IndexOf("if(") < 0)
                return false;

            int countIf = new Regex("If").Matches(expr).Count;
            int countThen = new Regex(" Then ").Matches(expr).Count;

            if ((new Regex(@"if[(]").Matches(expr).Count > 0) || (new Regex(" then ").Matches(expr).Count > 0))
                return false;
            else
                return !(countIf == countThen);
        }

        /// <summary>
        /// Checks an XSL# fragment for well-formed XML. It returns 1 with a message when nothing is
        /// left after removing XSL#, and 0 when there is no &lt;xsl: element. Otherwise it takes
        /// the text from XSL# up to the last '&gt;', strips XSL# and every xsl: prefix, wraps the
        /// rest in rootNode and parses it. Example: "XSL#&lt;xsl:value-of select='a'/&gt;" is
        /// parsed as "&lt;rootNode&gt;&lt;value-of select='a'/&gt;&lt;/rootNode&gt;" and returns 0;
        /// a parse exception puts its message in errors and returns 1.
        /// </summary>
        private static int ParseXSLCommand(string exprToCheck, ref string errors)
        {
            try
            {
                if (string.IsNullOrEmpty(exprToCheck.Replace("XSL#", "")))
                {
                    errors = "Expression is empty for function XSL#";
                    return 1;
                }

                if (exprToCheck.IndexOf("<xsl:") < 0)
                    return 0;

                // The length works out to LastIndexOf('>') - IndexOf("XSL#") + 1, so the slice
                // ends on the last '>'.
                string fn = exprToCheck.Substring(
                                exprToCheck.IndexOf("XSL#"),
                                exprToCheck.Length - exprToCheck.IndexOf("XSL#") - (exprToCheck.Length - exprToCheck.LastIndexOf(">") -1))
                                .Replace("XSL#", "")
                                .Replace("xsl:", "");

                if (!string.IsNullOrEmpty(fn))
                {
                    string expression = "<rootNode>";
                    expression += fn;
                    expression += "</rootNode>";
                    XDocument xDoc = XDocument.Parse(expression);
                    return 0;
                }
                else
                {
                    if (exprToCheck.StartsWith("XSL#<xsl:"))
                    {
                        errors = "Expression is not valid!";
                        return 1;
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                errors = ex.Message;
                return 1;
            }
        }

        /// <summary>
        /// True when str begins with a listed function name followed directly by '(', e.g.
        /// "concat(a,b)" if concat is listed; a space before the parenthesis prevents a match.
        /// </summary>
        public static bool IsXSLTFunction(string str)
        {
            bool isRet = false;

            foreach (string xsltFunction in XSLTFunctionsList)
            {
                if (str.IndexOf(xsltFunction + "(") == 0)
                {
                    isRet = true;
                    break;
                }
            }
            return isRet;
        }
    }

    /// <summary>
    /// Context attached to compiled expressions: it returns function descriptors for three names
    /// and a variable object for any variable name.
    /// </summary>
    public class CustomContext : XsltContext
    {
        private XsltArgumentList m_ArgList;

        public CustomContext()
            : base()
        {
        }

        public CustomContext(NameTable nt)
            : base(nt)
        {
        }

        /// <summary>
        /// Only this constructor sets ArgList; after the other two it stays null, and
        /// XPathExtensionVariable.Evaluate then returns null.
        /// </summary>
        public CustomContext(NameTable nt, XsltArgumentList argList)
            : base(nt)
        {
            m_ArgList = argList;
        }
        public XsltArgumentList ArgList
        {
            get { return m_ArgList; }
        }

        /// <summary>
        /// ConvertDate takes three or four string arguments and returns a string; ForEach and
        /// DescribeXSLTVar each take one argument of any type. Any other name gives null.
        /// </summary>
        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            XPathRegExExtensionFunction ret = null;
            switch (name)
            {
                case "ConvertDate":
                    ret = new XPathRegExExtensionFunction(name,
                        3,
                        4,
                        new XPathResultType[] { XPathResultType.String, XPathResultType.String, XPathResultType.String, XPathResultType.String },
                        XPathResultType.String);
                    break;
                case "ForEach":
                    ret = new XPathRegExExtensionFunction(name, 1, 1, new XPathResultType[] { XPathResultType.Any }, XPathResultType.Any);
                    break;
                case "DescribeXSLTVar":
                    ret = new XPathRegExExtensionFunction(name, 1, 1, new XPathResultType[] { XPathResultType.Any }, XPathResultType.NodeSet);
                    break;
            }
            return ret; ;

        }

        /// <summary>
        /// Any variable name is accepted; its value is looked up in ArgList only when the variable
        /// is evaluated.
        /// </summary>
        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return new XPathExtensionVariable(name);
        }

        /// <summary>
        /// Gives fixed answers: documents always compare as equal, and whitespace is kept for every
        /// node.
        /// </summary>
        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        public override bool Whitespace
        {
            get { return true; }
        }
    }
    /// <summary>
    /// Describes an extension function's argument count and types for the XPath engine, and runs
    /// two regex-based functions selected by name.
    /// </summary>
    public class XPathRegExExtensionFunction : IXsltContextFunction
    {
        private XPathResultType[] m_ArgTypes;
        private XPathResultType m_ReturnType;
        private string m_FunctionName;
        private int m_MinArgs;
        private int m_MaxArgs;

        public int Minargs
        {
            get { return m_MinArgs; }
        }

        public int Maxargs
        {
            get { return m_MaxArgs; }
        }

        public XPathResultType[] ArgTypes
        {
            get { return m_ArgTypes; }
        }

        public XPathResultType ReturnType
        {
            get { return m_ReturnType; }
        }

        public XPathRegExExtensionFunction(string name, int minArgs, int maxArgs, XPathResultType[] argTypes, XPathResultType returnType)
        {
            this.m_FunctionName = name;
            this.m_MinArgs = minArgs;
            this.m_MaxArgs = maxArgs;
            this.m_ArgTypes = argTypes;
            this.m_ReturnType = returnType;
        }

        /// <summary>
        /// Any name other than Split or Replace returns null.
        /// </summary>
        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            object ret = null;

            switch (m_FunctionName)
            {
                // For Split, args[1] is a regex pattern, args[0] the input and args[2] a 1-based
                // part number. For example, ("a,b,c", ",", 2) returns "b", and a part number past
                // the last part returns "".
                case "Split":
                    Regex rSpl = new Regex(args[1].ToString());
                    string[] splittedStr = rSpl.Split(args[0].ToString());
                    int counter = Convert.ToInt32(args[2]);
                    if (splittedStr.Length >= counter)
                        ret = splittedStr[counter - 1];
                    else
                        ret = "";
                    break;
                // For Replace, every match of pattern args[1] in args[0] is replaced by args[2].
                case "Replace":
                    Regex r = new Regex(args[1].ToString());

                    string s = r.Replace(args[0].ToString(), args[2].ToString());
                    ret = s;
                    break;
            }
            return ret;
        }
    }
    /// <summary>
    /// Variable object returned for any $name; it reads its value from the context's ArgList.
    /// </summary>
    public class XPathExtensionVariable : IXsltContextVariable
    {
        private string m_VarName;

        public XPathExtensionVariable(string VarName)
        {
            m_VarName = VarName;
        }

        /// <summary>
        /// The cast throws for any XsltContext that is not a CustomContext. The method returns the
        /// parameter with this name and a null namespace URI, or null when there is no ArgList.
        /// </summary>
        public object Evaluate(XsltContext xsltContext)
        {
            XsltArgumentList argList = ((CustomContext)xsltContext).ArgList;
            if (argList != null)
            {
                return argList.GetParam(m_VarName, null);
            }
            return null;

        }

        public bool IsLocal
        {
            get { return false; }
        }

        public bool IsParam
        {
            get { return false; }
        }

        public XPathResultType VariableType
        {
            get { return XPathResultType.Any; }
        }
    }

}
