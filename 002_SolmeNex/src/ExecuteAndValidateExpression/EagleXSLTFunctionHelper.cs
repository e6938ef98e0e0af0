/*
 * Supplies a code assistant with fixed lists of function names and a help record for each name.
 * The names come from two lists: the standard XSLT 1.0 string, number, boolean and node-set
 * functions, and a set of service commands. The functions property joins these two lists in that
 * order. GetFunctionDescription takes one of those names, lower-cases it, and fills a
 * FunctionDescription with its signature, parameter notes, argument template, description, example
 * and text to insert. Every property and GetInstance build new objects on each call, so callers
 * share no state and no call order is needed.
 */
using CodeBoxControl.CodeAssistant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolmeNex.ExecuteAndValidateExpression
{
    /// <summary>
    /// Implements ISyntaxHelper with hard-coded literals only. Nothing is read from files or
    /// configuration, and the class declares no fields, so instances carry no state of their own.
    /// </summary>
    public class EagleXSLTFunctionHelper : ISyntaxHelper
    {
        public Dictionary<string, List<string>> functionsWithCategories { get => null; }

        /// <summary>
        /// These entries are service commands, not XPath functions. Some are whole statement
        /// skeletons such as 'If( condition ) Then [value];;', and one keeps a trailing semicolon.
        /// GetFunctionDescription matches entries by their lower-cased form, so 'AddIfNotNull;' is
        /// looked up as 'addifnotnull;' with the semicolon kept. A new list is built on every read,
        /// so changing the returned list does not affect later reads.
        /// </summary>
        public List<string> special_functions { get => new List<string>() { "DescribeXSLTVar", "ConvertDate", "AddIfNotNull;", "If( condition ) Then [value];;", "Else [value];;", "XSL#" }; }

        /// <summary>
        /// Holds the 27 core XSLT/XPath 1.0 function names. Each one has a case with the same
        /// spelling in GetFunctionDescription. They are already lower-case, so the ToLower call
        /// there leaves them unchanged. Like special_functions, this list is rebuilt on every read.
        /// </summary>
        public List<string> xslt_1_0_functions
        {
            get => new List<string>() { "last", "position",
                    "count", "id", "local-name", "namespace-uri",
                    "name", "string", "concat", "starts-with", "contains",
                    "substring-before", "substring-after", "substring",
                    "string-length", "normalize-space", "translate", "boolean",
                    "not", "true", "false", "lang", "number", "sum", "floor",
                    "ceiling", "round" };
        }

        /// <summary>
        /// Combines both lists into 33 names: the 27 XSLT names first, then the 6 service entries.
        /// Anything that shows or searches this list sees the standard functions before the service
        /// commands.
        /// </summary>
        public List<string> functions 
        {
            get
            {
                // Each read allocates this list and reads both source properties, which allocate
                // their own lists, so three lists are built per access. Holding the result in a
                // local avoids rebuilding them inside a loop.
                List<string> retVal = new List<string>();
                retVal.AddRange(xslt_1_0_functions);
                retVal.AddRange(special_functions);

                return retVal;
            }
        }

        /// <summary>
        /// Looks up help text by name, ignoring case through name.ToLower(), and returns a new
        /// FunctionDescription on every call. A name with no matching case reaches default and
        /// comes back as a freshly constructed object with no fields assigned here. A null name
        /// throws NullReferenceException at the ToLower call. Example: 'ConvertDate' lowers to
        /// 'convertdate' and gets the date-conversion entry; 'Substring' lowers to 'substring' and
        /// gets the two-variant entry.
        /// </summary>
        public FunctionDescription GetFunctionDescription(string name)
        {
            // Created before the switch so that every path, default included, returns a non-null
            // object.
            FunctionDescription retval = new FunctionDescription();

            // Lower-casing lets callers pass the display spelling from functions, such as
            // 'DescribeXSLTVar', while every case label is written in lower case.
            switch (name.ToLower())
            {
                // The cases give each field the same role. Format is the signature line and
                // ParameterTypes describes the accepted arguments. ParametersTemplate is the
                // argument list in parentheses, ReturnsValue is the description, and Example is
                // sample usage. Text2Paste is the text to insert, which for the XPath functions is
                // the bare name without parentheses.
                case "last":
                    retval.Format = $"number last()";
                    // Functions that take no arguments get an empty string rather than null, here
                    // and in position, true and false.
                    retval.ParameterTypes = "";
                    retval.ParametersTemplate = $"()";
                    retval.ReturnsValue = "Returns the position of the last node in the context list.";
                    retval.Example = "last()";
                    retval.Text2Paste = "last";
                    break;

                case "position":
                    retval.Format = $"number position()";
                    retval.ParameterTypes = "";
                    retval.ParametersTemplate = $"()";
                    retval.ReturnsValue = "Returns the position of the current context node.";
                    retval.Example = "position()";
                    retval.Text2Paste = "position";
                    break;

                case "count":
                    retval.Format = $"number count( node-set )";
                    // Alias marks an argument written in pipes, like |ITEMS| in the example,
                    // instead of a literal. The trailing newline is part of the stored text.
                    retval.ParameterTypes =
                        " node-set( Alias )\n";
                    retval.ParametersTemplate = $"( node-set )";
                    retval.ReturnsValue = "Returns the number of nodes in the node-set.";
                    retval.Example = @"count( |ITEMS| )";
                    retval.Text2Paste = "count";
                    break;

                case "id":
                    retval.Format = $"node-set id( object )";
                    retval.ParameterTypes = " object( string )";
                    retval.ParametersTemplate = $"( object )";
                    retval.ReturnsValue = "Retruns the element specified by it's unique id.";
                    retval.Example = "id( \"foo\" )";
                    retval.Text2Paste = "id";
                    break;

                case "local-name":
                    retval.Format = $"string local-name( node-set )";
                    retval.ParameterTypes =
                        " node-set( Alias )\n";
                    retval.ParametersTemplate = $"( node-set )";
                    retval.ReturnsValue = "Returns the local-name for the first node in the node-set.";
                    retval.Example = "local-name( |ITEM| )";
                    retval.Text2Paste = "local-name";
                    break;

                case "namespace-uri":
                    retval.Format = $"string namespace-uri( node-set )";
                    retval.ParameterTypes =
                        " node-set( Alias )\n";
                    retval.ParametersTemplate = $"( node-set )";
                    retval.ReturnsValue = "Returns the namespace-uri for the first node in the node-set.";
                    retval.Example = "namespace-uri( |ITEM| )";
                    retval.Text2Paste = "namespace-uri";
                    break;

                case "name":
                    retval.Format = $"string name( node-set )";

                    retval.ParameterTypes =
                        " node-set( Alias )\n";
                    retval.ParametersTemplate = $"( node-set )";
                    retval.ReturnsValue = "Returns the name for the first node in the node-set.";
                    retval.Example = "name( |ITEM| )";
                    retval.Text2Paste = "name";
                    break;

                case "string":
                    retval.Format = $"string string( object )";
                    retval.ParameterTypes =
                        " object( Alias )\n";
                    retval.ParametersTemplate = $"( object )";
                    retval.ReturnsValue = "Returns the string representation of the object argument.";
                    retval.Example = "string( |ITEM| )";
                    retval.Text2Paste = "string";
                    break;

                case "concat":
                    // Format shows the optional repeating string* argument, but ParametersTemplate
                    // offers only the two required arguments, so the inserted template is the
                    // shortest valid call.
                    retval.Format = $"string concat( string, string, string* )";
                    retval.ParameterTypes = @"Alias or/and string";
                    retval.ParametersTemplate = $"( string, string )";
                    retval.ReturnsValue = "Returns the concatenation of its arguments.";
                    retval.Example = "concat( |ITEM|, \"str\", \"|ITEM2|\" )";
                    retval.Text2Paste = "concat";
                    break;

                case "starts-with":
                    retval.Format = $"boolean starts-with( string, string )";
                    retval.ParameterTypes = @"Alias or/and string";
                    retval.ParametersTemplate = $"( string, string )";
                    retval.ReturnsValue = "Returns true if the first argument string starts with the second argument string.";
                    retval.Example = "starts-with( |ITEM|, \"str\" )";
                    retval.Text2Paste = "starts-with";
                    break;

                case "contains":
                    retval.Format = $"boolean contains( string, string )";
                    retval.ParameterTypes = @"Alias or/and string";
                    retval.ParametersTemplate = $"( string, string )";
                    retval.ReturnsValue = "Returns true if the first argument string contains the second argument string.";
                    retval.Example = "contains( |ITEM|, \"str\" )";
                    retval.Text2Paste = "contains";
                    break;

                case "substring-before":
                    retval.Format = $"string substring-before( string, string )";
                    retval.ParameterTypes = @"Alias or/and string";
                    retval.ParametersTemplate = $"( string, string )";
                    retval.ReturnsValue = "Returns the substring of the first argument string that comes before the first occurrence of the second argument.";
                    retval.Example = "substring-before( |ITEM|, \"str\" )";
                    retval.Text2Paste = "substring-before";
                    break;

                // The braces around this case and around substring only scope its statements. The
                // break inside them still leaves the switch.
                case "substring-after":
                    {
                        retval.Format = $"string substring-after( string, string )";
                        retval.ParameterTypes = @"Alias or/and string";
                        retval.ParametersTemplate = $"( string, string )";
                        retval.ReturnsValue = "Returns the substring of the first argument string that comes after the first occurrence of the second argument.";
                        retval.Example = "substring-after( |ITEM|, \"str\" )";
                        retval.Text2Paste = "substring-after";
                        break;
                    }

                case "substring":
                    {
                        // Format, ReturnsValue and Example each hold two variants separated by \n,
                        // numbered to match each other. The three-argument form takes a start and
                        // a length; the two-argument form runs to the end of the string.
                        retval.Format =
                            "Variants of use:\n" +
                            "1. string substring( string, number, number )\n" +
                            "2. string substring( string, number )";
                        retval.ParameterTypes = @"Alias/string and numbers";
                        // The template offers the shorter two-argument variant.
                        retval.ParametersTemplate = $"( string, number )";
                        retval.ReturnsValue =
                            "1.Returns the substring of the first argument starting at the position specified by the second argument and the length specified by the third argument.\n" +
                            "2.Returns the substring of the first argument from the position specified by the second argument.";
                        // In the second example XPath counts positions from 1, so start 1 with
                        // length 4 on "2012-05-08" yields "2012".
                        retval.Example =
                            $"substring( |ITEM|, 5 )" +
                            "\n" +
                            "substring( \"2012-05-08\", 1, 4 )";
                        retval.Text2Paste = "substring";
                        break;
                    }

                case "string-length":
                    retval.Format = $"number string-length( string )";
                    retval.ParameterTypes = @"Alias or string";
                    retval.ParametersTemplate = $"( string )";
                    retval.ReturnsValue = "Returns the length of the string specified by the argument.";
                    retval.Example = "string-length( |ITEM| )";
                    retval.Text2Paste = "string-length";
                    break;

                case "normalize-space":
                    retval.Format = $"string normalize-space( string )";
                    retval.ParameterTypes = @"Alias or string";
                    retval.ParametersTemplate = $"( string )";
                    retval.ReturnsValue = "Returns a white-space normalized string specified by the argument.";
                    retval.Example = "normalize-space( |ITEM| )";
                    retval.Text2Paste = "normalize-space";
                    break;

                case "translate":
                    retval.Format = $"string translate( string, string, string )";
                    // Argument order follows the XPath function: the source string, then the
                    // characters to replace, then their replacements, matched by position.
                    retval.ParameterTypes = @"Alias or/and strings";
                    retval.ParametersTemplate = $"( string, string, string )";
                    retval.ReturnsValue = "Replaces characters in the string specified by the second argument with characters specified by the third argument.";
                    retval.Example = "translate( |ITEM|, \"rep\", |ITEM2| )";
                    retval.Text2Paste = "translate";
                    break;

                case "boolean":
                    retval.Format = $"boolean boolean( object )";
                    retval.ParameterTypes =
                        @"Alias or strings or number";
                    retval.ParametersTemplate = $"( object )";
                    retval.ReturnsValue = "Returns the boolean representation of the object argument.";
                    retval.Example = "boolean( 1 )";
                    retval.Text2Paste = "boolean";
                    break;

                case "not":
                    retval.Format = $"boolean not( boolean )";
                    retval.ParameterTypes = @"Boolean";
                    retval.ParametersTemplate = $"( boolean )";
                    retval.ReturnsValue = "Returns a boolean with the opposite value of its argument.";
                    // The example nests contains inside not, showing that a boolean argument can
                    // be another function call.
                    retval.Example = "not(contains( |ITEM|, \"Example\") )";
                    retval.Text2Paste = "not";
                    break;

                case "true":
                    retval.Format = $"boolean true()";
                    retval.ParameterTypes = "";
                    retval.ParametersTemplate = $"()";
                    retval.ReturnsValue = "Returns a boolean with the value of true.";
                    retval.Example = "true()";
                    retval.Text2Paste = "true";
                    break;

                case "false":
                    retval.Format = $"boolean false()";
                    retval.ParameterTypes = "";
                    retval.ParametersTemplate = $"()";
                    retval.ReturnsValue = "Returns a boolean with the value of false.";
                    retval.Example = "false()";
                    retval.Text2Paste = "false";
                    break;

                case "lang":
                    retval.Format = $"boolean lang( string )";
                    retval.ParameterTypes = @"String";
                    retval.ParametersTemplate = $"( string )";
                    retval.ReturnsValue = "Returns true if the language of the context node is the same as the languag specified by the argument.";
                    retval.Example = "lang( \"Example\" )";
                    retval.Text2Paste = "lang";
                    break;

                case "number":
                    retval.Format = $"number number( object )";
                    retval.ParameterTypes = @"Alias or strings or number ";
                    retval.ParametersTemplate = $"( object )";
                    retval.ReturnsValue = "Returns the number representation of the object argument.";
                    retval.Example = "number( |ITEM| )";
                    retval.Text2Paste = "number";
                    break;

                case "sum":
                    retval.Format = $"number sum( node-set )";
                    retval.ParameterTypes = @"Alias";
                    retval.ParametersTemplate = $"( node-set )";
                    retval.ReturnsValue = "Returns the sum of all nodes in the node-set.";
                    retval.Example = "sum( |ITEMS| )";
                    retval.Text2Paste = "sum";
                    break;

                case "floor":
                    retval.Format = $"number floor( number )";
                    retval.ParameterTypes = @"Number";
                    retval.ParametersTemplate = $"( number )";
                    retval.ReturnsValue = "Returns the largest integer value not greater than the argument.";
                    retval.Example = "floor( 5.6 )";
                    retval.Text2Paste = "floor";
                    break;

                case "ceiling":
                    retval.Format = $"number ceiling( number )";
                    retval.ParameterTypes = @"Number";
                    retval.ParametersTemplate = $"( number )";
                    retval.ReturnsValue = "Returns the smallest integer value not less than the argument.";
                    retval.Example = "ceiling( 5.6 )";
                    retval.Text2Paste = "ceiling";
                    break;

                case "round":
                    retval.Format = $"number round( number )";
                    retval.ParameterTypes = @"Number";
                    retval.ParametersTemplate = $"( number )";
                    retval.ReturnsValue = "Returns the integer value closest to the argument.";
                    retval.Example = "round( 5.6 )";
                    retval.Text2Paste = "round";
                    break;

                // From here on the labels are the lower-cased entries of special_functions. The
                // template ends with ';' and uses :var: as its placeholder, unlike the XPath
                // templates, which are only a parenthesised argument list.
                case "describexsltvar":
                    retval.Format = "node-set DescribeXSLTVar( var )";
                    retval.ParameterTypes = "XSLT Variable";
                    retval.ParametersTemplate = "( :var: );";
                    retval.ReturnsValue = "Service command to describe XSLT Variable in block above. " +
                        "By default, all xslt variables, declarated in the worksheet, describing in the header of XSLT document. " +
                        "But if you need describe xslt variable inside of some elements block (for example, inside ForEach block), please, use this function.";
                    retval.Example = "DescribeXSLTVar( :var: );";
                    retval.Text2Paste = "DescribeXSLTVar";
                    break;

                case "convertdate":
                    // Format shows an optional fourth argument in brackets, but ParametersTemplate
                    // offers only the three required ones. ReturnsValue limits input to the single
                    // M?/D?/YYYY h?:m?:s? layout and output to three layouts.
                    retval.Format = "string ConvertDate( string date, string inFormat, string outFormat [, string templateName] )";
                    retval.ParameterTypes = " First parameter is string or Alias as date\n Second parameter is special string (\"M?/D?/YYYY h?:m?:s?\") as inFormat\n Third parameter is special string (\"YYYY-MM-DD\") as outFormat\n Fourth argument is an optional argument to set name of the xslt template";
                    retval.ParametersTemplate = "( date, inFormat, outFormat )";
                    retval.ReturnsValue = "Convert the date with format inFormat to new date (as string) with format outFormat.\nAttention! Current version support only converting from \"M?/D?/YYYY h?:m?:s?\" to \"YYYY-MM-DD\", \"YYYY-MM-DD hh:mm:ss\" or \"YYYY-MM-DDThh:mm:ss\".";
                    // Four examples joined into one string by \n. The last one shows the optional
                    // template-name argument.
                    retval.Example = "ConvertDate( \"8/8/2012\", \"M?/D?/YYYY h?:m?:s?\", \"YYYY-MM-DD\" ) \n" +
                        "ConvertDate( |ALIAS_DATE|, \"M?/D?/YYYY h?:m?:s?\", \"YYYY-MM-DD\" ) \n" +
                        "ConvertDate( \"8/8/2012 2:30:45\", \"M?/D?/YYYY h?:m?:s?\", \"YYYY-MM-DD\" )" +
                        "\nConvertDate( \"8/8/2012 2:30:45\", \"M?/D?/YYYY h?:m?:s?\", \"YYYY-MM-DD\", \"MyTemplateOfDate\" )";
                    retval.Text2Paste = "ConvertDate";
                    break;

                // The label keeps the trailing semicolon because the list entry has it. A name
                // passed as 'AddIfNotNull' without the semicolon lowers to a different string and
                // falls to default.
                case "addifnotnull;":
                    retval.Format = $"AddIfNotNull;";
                    retval.ParameterTypes = "";
                    // The template is empty because this command takes no arguments and is
                    // inserted whole through Text2Paste.
                    retval.ParametersTemplate = $"";
                    retval.ReturnsValue = @"Service command, which add xsl:if block. If using this function in expression then node will be added to result xml only if all aliases, linked with this node, will be not empty.";
                    retval.Example = "AddIfNotNull;";
                    retval.Text2Paste = "AddIfNotNull;";
                    break;

                case "if":
                    retval.Format = $"If( condition ) Then [value];;";
                    retval.ParameterTypes = "";
                    retval.ParametersTemplate = "";
                    retval.ReturnsValue = "Service command to add xsl:choose block with inner xsl:when and xsl:otherwise blocks.\n" +
                        "Please, adapt all values in [] to your custom case and set condition correctly.\n" +
                        "You can use many 'If-Then' pairs in expression, but only one 'Else' allowed.\n" +
                       "<b>Attention!</b>Need use single quotes in condtion to indentify const string value, but after 'Then' keyword single quot will be used such as char (part of string value)";
                    // The example chains two If-Then pairs ending in a single Else, the shape that
                    // ReturnsValue describes.
                    retval.Example = "If( |XrefType|='CUSIP' ) Then |XrefID|;;\n" +
                        "If( |XrefType|='SEDOL' ) Then |XrefID2|;;\n" +
                        "Else ConstValueString;;";
                    // For If and Else, Text2Paste is the whole statement skeleton with a trailing
                    // space, not just the name. The user replaces condition and [value] after
                    // insertion.
                    retval.Text2Paste = "If( condition ) Then [value];; ";
                    break;

                case "else":
                    retval.Format = $"Else [value];;";
                    retval.ParameterTypes = "";
                    retval.ParametersTemplate = "";
                    retval.ReturnsValue = "Service command to add xsl:otherwise block. Please, adapt all values in [] to your custom case.";
                    retval.Example = "If( |XrefType|='CUSIP' ) Then |XrefID|;;\n" +
                        "Else ConstValueString;;";
                    retval.Text2Paste = "Else [value];; ";
                    break;

                // For XSL#, only Format and Text2Paste carry content. ReturnsValue and Example are
                // set to empty strings, not left null.
                case "xsl#":
                    retval.Format = $"XSL#[value]";
                    retval.ParameterTypes = "";
                    retval.ParametersTemplate = "";
                    retval.ReturnsValue = "";
                    retval.Example = "";
                    retval.Text2Paste = "XSL#[value]";
                    break;

                // An unknown name leaves retval as constructed instead of throwing, so callers get
                // an empty description rather than an error.
                default:
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Returns a new instance on every call rather than a cached one. Because the class holds
        /// no state, separate instances behave the same.
        /// </summary>
        public static EagleXSLTFunctionHelper GetInstance()
        {
            return new EagleXSLTFunctionHelper();
        }

        public DataResult GetScript(string name, string text, bool validate = false)
        {
            return null;
        }

        public DataResult validateScript(string name, DataResult dataObj)
        {
            return null;
        }
    }
}
