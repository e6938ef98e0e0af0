/*
 * Turns a script function name into tooltip text for an editor. GetFunctionDescription maps the
 * name, by exact case-sensitive match, to a FunctionDescription holding up to five strings.
 * GetFunctionTooltip calls it and builds a new wrapping TextBlock that lists each non-empty field
 * under a bold heading in a fixed order: Format, Parameter Types, Returns Value, Note, Example. An
 * unrecognised name yields a description whose fields are all empty, so its tooltip shows only the
 * Format heading followed by the name itself. Nothing is cached or shared between calls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CanvasLib.Helpers
{
    /// <summary>
    /// Static class helps to provide tooltip description for xScript functions
    /// </summary>
    public static class FunctionsHintHelper
    {
        /// <summary>
        /// Return descriptor object for function
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static FunctionDescription GetFunctionDescription(string name)
        {
            // Every field of a new FunctionDescription starts as an empty string. A name the
            // switch does not list therefore returns this object unchanged rather than null, and
            // callers need no null check.
            FunctionDescription null_need = new FunctionDescription();

            // String switch cases compare ordinally and case-sensitively: "AtoF" matches but
            // "atof" or "ATOF" does not. Key casing varies; for instance "IF", "LEFT", "MID" and
            // "RIGHT" are all capitals while "nop" is all lowercase, so callers must pass names
            // spelled exactly as listed. Each case assigns Format, ParameterTypes, ReturnsValue
            // and Example; only Convert and CreateVariable also assign Note.
            switch (name)
            {
                #region

                // Fills all four regular fields with non-empty text, so its tooltip shows Format,
                // Parameter Types, Returns Value and Example sections. The leading space on each
                // ParameterTypes line indents the list under its heading, and each embedded
                // newline in the stored strings becomes a line break in the TextBlock.
                case "AtoF":
                    null_need.Format = "double AtoF(object[, decsep[, thoussep]])";
                    null_need.ParameterTypes = " object(String)\n decsep(String)\n thoussep(String)";
                    null_need.ReturnsValue = "• Converts the object to type, Double. It is possible to indicate a decimal separator (decsep) and thousands separator (thoussep). If they are indicated, then during conversion, these symbols are omitted, that is, not taken into consideration.\n• If parameters have types other than those needed, zero (0.0) is returned.";
                    null_need.Example = "AtoF('47,000.54','.',',')";
                    break;

                // Same four-section layout as AtoF. The Returns Value text holds two bullet points
                // split by a newline and is rendered in italics by GetFunctionTooltip.
                case "AtoI":
                    null_need.Format = "integer AtoI(object)";
                    null_need.ParameterTypes = " object(String)";
                    null_need.ReturnsValue = "• Converts objectto type Integer.\n• If parameters have types other than those needed, zero (0) is returned.";
                    null_need.Example = "Atoi('47')";
                    break;

                // Another four-section entry; Example is a non-empty literal, so an Example
                // heading follows the Returns Value block.
                case "AtoL":
                    null_need.Format = "long AtoL(object)";
                    null_need.ParameterTypes = " object(String)";
                    null_need.ReturnsValue = "• Converts object to type Long.\n• If parameters have types other than those needed, zero (0l) is returned.";
                    null_need.Example = "Atol('47')";
                    break;

                // The richest entry: all five fields are non-empty. The tooltip places Note after
                // Returns Value and before Example, because GetFunctionTooltip fixes that order
                // regardless of the assignment order here. Note gets no heading, so its text
                // appears as a plain paragraph separated by a blank line.
                case "Convert":
                    null_need.Format = "string Convert(object, p2[,p3[, p4[, p5[, p6]]]])";
                    null_need.ParameterTypes = " • object\n • p2\n • p3\n • p4\n • p5\n • p6";
                    null_need.ReturnsValue = "• If objectis of type String, then it is returned unchanged no matter what values the other \nparameters include.\n• If objectis of type Date, then p2must have type String representing format, according \n to which object is represented as string.";
                    null_need.Example = "Convert(-1234567890.987654321, 3, '.', ',', 3, '(')";
                    null_need.Note = "Format can have the following special symbols: \n• If objectis of type Time, then p2 must have type String representing format, according \nto which objectis represented as string.\nFormat can have the following special symbols: \n• objecthas one of numeric types Integer, Long, or Double.\nIn this case, next types are assumed with their descriptions: \n• A conversion of numeric type tostring type isattempted by:\n• Using a specified thousand separator, if any,\n• Using a decimal separator, if any,\n• Grouping thousands by a specified number, and\n• If the number is negative, inserting a negative sign in front of the number.\n• If the negative character is '(', and the number is negative, the resulting string is \nenclosed in parenthesis. Otherwise, an empty string is returned.\nyyyy - Replaced with 4 digit year.\nyy - Replaced with 2 digit year.\nmm - Replaced with month number.\ndd - Replaced with day in the month number.\nhh - Replaced with number of hours.\nmm - Replaced with number of minutes.\nss - Replaced with number of seconds.\np2 Integer Contains the number of the decimal.\np3 String Contains the decimal separator. If omitted, the default value \nis “.”\np4 String Contains the thousand separator. If omitted, the default \nvalue is “” (empty string).\np5 Integer Contains the number of thousands to separate. If omitted, \nthe default value is 3.\np6 String Contains a negative sign. If omitted, the default value is “-“";

                    break;

                // ParameterTypes is an empty string, so the Parameter Types heading is skipped
                // entirely. The Example text is two bullet lines separated by a newline, shown
                // under the Example heading.
                case "CountStrings":
                    null_need.Format = "integer CountStrings(countInObject, countWhatObject, countStartFrom, countInHowMany)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function counts the number of occurrences, non-overlapping, of the string.";
                    null_need.Example = "• CountStrings('122333444455555', '55') = 2\n• CountStrings('1223334444', 'NEW') = 0";
                    break;

                // ParameterTypes and Example are empty while Note is set. The tooltip therefore
                // reads Format, Returns Value, then the note as an unheaded paragraph, and ends
                // without an Example section.
                case "CreateVariable":
                    null_need.Format = "CreateVariable(name, type)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function creates new variables.";
                    null_need.Example = "";
                    null_need.Note = "The assignment sign ( := ) can also be used for creating a variable.";
                    break;

                // Only Format and ReturnsValue carry text, giving a two-section tooltip: the
                // Format heading and signature, a blank line, then the Returns Value heading and
                // italic text.
                case "CurrentTime":
                    null_need.Format = "time CurrentTime()";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "Returns value of type Time for the current time in the format hh:mm:ss.uuu.";
                    null_need.Example = "";
                    break;

                // ReturnsValue here ends with its own newline, and GetFunctionTooltip appends
                // another after the section, so this tooltip ends with an extra empty line.
                // Example is empty, so no Example section appears.
                case "Date":
                    null_need.Format = "date Date(object, format)";
                    null_need.ParameterTypes = "object - String\nformat - String";
                    null_need.ReturnsValue = "• Makes an attempt to convert the string that is contained in objectusing the format, to \ntype Date.\n• The format string can contain the following special symbols: \nobject - String\nformat - String\ny - For year representation.\nm - For month representation.\nd - For day in the month representation.\n• The number of consecutive special letters indicates the maximum number of digits in \nthe corresponding area. For example,mmindicates that the number of the month \ncontains at a maximum, two digits, but it can contain less too.\nAll of this is done to enable the leading zeroes to be omitted. If any of these fields are \nomitted, the default values of the current date are taken.\nOther symbols in the format string are not taken into consideration, but the \ncorresponding symbol must be present in the date string too. Otherwise, the date is \nconsidered to be in the incorrect format.\nFor example,date('14.05.1973', 'dd/mm/yyyy')causes an error because the \ndelimiter in the format does not match the actual one in the date ('.' instead of '/'). If \nthe given data is an incorrect date, the object is marked as containing an invalid date.\n";
                    null_need.Example = "";
                    break;

                // ParameterTypes begins with a space, so its single line is indented by one
                // character under its heading. Example is empty.
                case "ExecuteMethod":
                    null_need.Format = "any ExecuteMethod(name)";
                    null_need.ParameterTypes = " name - String";
                    null_need.ReturnsValue = "• Makes an attempt to execute the method specified by the string, name.\nIf the attempt is successful, the result of the method execution is returned, having the \ntype and the value defined by the method of execution. \nIf the attempt fails, stated by the message“...there is no such method…,” the object \nof type, Undefined is returned.\n• If a parameter has a type other than what is needed, the object of type, Undefined is \nreturned.";
                    null_need.Example = "";
                    break;

                // ParameterTypes has three newline-separated lines, so the Parameter Types section
                // spans three lines in the tooltip.
                case "Find":
                    null_need.Format = "integer Find(where, what[, start])";
                    null_need.ParameterTypes = "where - String\nwhat - String\nstart - Integer";
                    null_need.ReturnsValue = "• Looks for what in where, and returns the index. If where is not found, the return index is \nequal to –1. If start is omitted or is negative, the search is done from the beginning of \nwhere.\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;

                // GetDay, GetMonth and GetYear assign identical ParameterTypes and ReturnsValue
                // strings, so their tooltips differ only in the Format line.
                case "GetDay":
                    null_need.Format = "integer GetDay(object)";
                    null_need.ParameterTypes = "object - Date";
                    null_need.ReturnsValue = "• Returns the day of the day/month/year for the object respectively.\n• If a parameter has a type other than what is needed, zero is returned.\nwhere - String\nwhat - String\nstart  - Integer\nobject - Date";
                    null_need.Example = "";
                    break;

                // Distinguished from GetDay only by its Format text.
                case "GetMonth":
                    null_need.Format = "integer GetMonth(object)";
                    null_need.ParameterTypes = "object - Date";
                    null_need.ReturnsValue = "• Returns the day of the day/month/year for the object respectively.\n• If a parameter has a type other than what is needed, zero is returned.\nwhere - String\nwhat - String\nstart  - Integer\nobject - Date";
                    null_need.Example = "";
                    break;

                // Likewise differs from GetDay only in Format.
                case "GetYear":
                    null_need.Format = "integer GetYear(object)";
                    null_need.ParameterTypes = "object - Date";
                    null_need.ReturnsValue = "• Returns the day of the day/month/year for the object respectively.\n• If a parameter has a type other than what is needed, zero is returned.\nwhere - String\nwhat - String\nstart  - Integer\nobject - Date";
                    null_need.Example = "";
                    break;

                // Parameter Types lists three lines. The Returns Value block starts with a
                // sentence and then three bullet lines, all kept in one italic run.
                case "GetLine":
                    null_need.Format = "string GetLine(object[, lineNo[, pos]])";
                    null_need.ParameterTypes = "object - String\nlineNo - Integer\npos - Integer";
                    null_need.ReturnsValue = "Returns line number lineNostarting from position posfrom the string object.\n• If lineNois omitted, or is negative, it is assumed that lineNo is equal to 1.\n• If posis omitted, or is negative, it is assumed that posis equal to 0 (start of the string).\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;

                // Follows the GetLine layout: three parameter lines, a multi-line italic Returns
                // Value, and no Example section because Example is empty.
                case "GetLines":
                    null_need.Format = "string GetLines(object[, startLine[, howMuch]])";
                    null_need.ParameterTypes = "object - String\nstartLine - Integer\nhowMuch - Integer";
                    null_need.ReturnsValue = "Returns howMuchlines, starting from line number startLine(1 based), from the string\nobject.\n• If startLineis omitted, or is negative, it is assumed that startLineis equal to 1.\n• If startLineis bigger than the number of lines, an empty string is returned.\n• If there is no line with indicated line number, lineNo, or if position posindicates after the \nend of the string, an empty string is returned.\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;

                // With ParameterTypes and Example empty, this tooltip has just the Format and
                // Returns Value sections.
                case "GetTypeName":
                    null_need.Format = "string GetTypeName(expr)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "Returns the string type identifierfor the indicated expression.";
                    null_need.Example = "";
                    break;

                // The key is all capitals, so "Guid" or "guid" falls through to the empty
                // description. The Format string is shown exactly as stored, including the space
                // inside the parentheses.
                case "GUID":
                    null_need.Format = "string GUID( )";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function generates a unique SimpleString identifier.";
                    null_need.Example = "";
                    break;

                // Format here describes a statement rather than a call, but it is shown verbatim
                // like any other. Only the exact key "IF" reaches this case, while "If" or "if"
                // gets the empty description.
                case "IF":
                    null_need.Format = "IF (expression) THEN [statements_if_true;] ELSE [statements_if_false;]";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function conditionally executes a group of statements, depending on the value of an \nexpression.";
                    null_need.Example = "";
                    break;

                // A distinct key from "IF": matching compares whole names, so "IIF" never falls
                // into the IF case. Three parameter lines and a bulleted italic Returns Value
                // follow the Format.
                case "IIF":
                    null_need.Format = "any IIF(logexpr, res1, res2)";
                    null_need.ParameterTypes = "logexpr - Any type\nres1 - Any type\nres2 - Any type";
                    null_need.ReturnsValue = "• Any value can be returned.\n• iifchecks logical expression logexpr, and if it is true, it returns res1. Otherwise, it \nreturns res2.\n• The logical expression is true only if it is:\n• Of type Date, and the date is valid,\n• Of type Time, and the time is valid,\n• Of time, String, and the string is non-empty, and \n• Of one of numeric type Integer, Double, or Long, and contains non-zero.";
                    null_need.Example = "";
                    break;

                // One parameter line and a two-bullet Returns Value. Example is empty, so the
                // tooltip ends after Returns Value.
                case "IsAlpha":
                    null_need.Format = "integer IsAlpha(object)";
                    null_need.ParameterTypes = "object - String";
                    null_need.ReturnsValue = "• Checks where the string, contained in object, contains only from alpha symbols. \n1 (one) is returned upon success; 0 (zero) is returned upon failure.\n• If a parameter has a type other than what is needed, zero is returned.";
                    null_need.Example = "";
                    break;

                // Two parameter lines; the tooltip has Format, Parameter Types and Returns Value
                // sections.
                case "IsAlphaNumeric":
                    null_need.Format = "integer IsAlphaNumeric(object[, separator])";
                    null_need.ParameterTypes = "object - String\nseparator - String";
                    null_need.ReturnsValue = "• Checks where the string, contained in object, represents an alphanumeric value. It \ncontains only from alphas, digits, and can be the first symbol of a separator string – \nused as a decimal separator. 1 (one) is returned upon success; 0 (zero) is returned \nupon failure.\n• If a parameter has a type other than what is needed, zero is returned.";
                    null_need.Example = "";
                    break;

                // One parameter line listing accepted types, a two-bullet italic Returns Value,
                // and no Example section.
                case "IsDefined":
                    null_need.Format = "integer IsDefined(varname)";
                    null_need.ParameterTypes = "varname - String or Integer or Long";
                    null_need.ReturnsValue = "• Checks if there is a variable with the name, varname and returns 1 (one) if such \nvariable exists. Otherwise, 0 (zero) is returned.\n• If parameters have types other than those needed, 0 (zero) is returned.";
                    null_need.Example = "";
                    break;

                // A single-line ParameterTypes and a plain, unbulleted Returns Value make three
                // sections in total.
                case "IsNull":
                    null_need.Format = "integer IsNull(object)";
                    null_need.ParameterTypes = "object - Any type";
                    null_need.ReturnsValue = "Checks if type of objectis Null, and returns 1 upon success. Otherwise, \n0 (zero) is returned.";
                    null_need.Example = "";
                    break;

                // Same two-parameter layout as IsAlphaNumeric, so both tooltips have Format,
                // Parameter Types and Returns Value sections.
                case "IsNumeric":
                    null_need.Format = "integer IsNumeric(object[, separator])";
                    null_need.ParameterTypes = "object - String\nseparator - String";
                    null_need.ReturnsValue = "• Checks where the string, contained in object, represents a numeric value.\nIt contains only from digits, and can be the first symbol of the separator string – used \nas a decimal separator.\n1 (one) is returned upon success; 0 (zero) is returned upon failure.\n• If a parameter has a type other than what is needed, zero is returned.";
                    null_need.Example = "";
                    break;

                // All-capital key. ParameterTypes and Example are empty, so only Format and
                // Returns Value appear.
                case "LEFT":
                    null_need.Format = "string LEFT(leftObjects, leftHowMuch)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function returns the left substring of its first parameter,the length of the resulting \nstring indicated by the second parameter. If the length of the original string is less than the \nsecond parameter, the original string is returned unchanged.\nThis function attemptsto convert parameters to the needed types, in contrast to the \nsubstring function.";
                    null_need.Example = "";
                    break;

                // Lower and Upper share the same ParameterTypes lines and nearly the same Returns
                // Value wording, so their tooltips look alike apart from the Format line.
                case "Lower":
                    null_need.Format = "string Lower(object[, startPos[, howMuch]])";
                    null_need.ParameterTypes = "object - String\nstartPos - Integer\nHowMuch - Integer";
                    null_need.ReturnsValue = "• Changes the case of the symbols in string objectstarting with position startPos. At \nmaximum, howMuchcharacters change the case.\n• If startPosis omitted, or is negative, it is assumed to be equal to the start of the string.\n• If howMuch is omitted, or is negative, it is assumed that all symbols must change the \ncase.\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;

                case "MakeNumber":
                    null_need.Format = "MakeNumber(expr1, expr2)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function creates the number from a specified mantissa and exponent.";
                    null_need.Example = "";
                    break;

                // All-capital key like LEFT and RIGHT; two sections only, since ParameterTypes and
                // Example are empty.
                case "MID":
                    null_need.Format = "string MID(midObject, midStart, midHowMuch)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function returns the substring of its first parameter, starting at the position specified \nby the first parameter. The length of the resulting string is indicated by the third parameter.";
                    null_need.Example = "";
                    break;

                // ParameterTypes and Example are empty; the Returns Value block has two bullet
                // lines.
                case "NoOfLines":
                    null_need.Format = "integer NoOfLines(expr)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "• The number of lines (base 1) the expression, expr contains.\n• If parameters have types other than those needed, 0 is returned.";
                    null_need.Example = "";
                    break;

                // The only all-lowercase key, so "Nop" or "NOP" does not match. ParameterTypes
                // holds a sentence rather than being empty, so a Parameter Types section still
                // appears for this parameterless function.
                case "nop":
                    null_need.Format = "void nop()";
                    null_need.ParameterTypes = "There are no parameters.";
                    null_need.ReturnsValue = "• The value of type, Undefined is always returned.\n• This is a non-operation function. It is required under certain circumstances because its \nexecution speed is fast. It is recommended for use over other functions.\n• Typically, this function is used in iif, and only when the action for one of two conditions \nexists.\n• iif(isDefined(15), nop(), createVariable(15, “Value”))\nIn this example, Variable 15 is created only when it does not exist.\n• If Variable 15 did not exist, this expression is somewhat slower than \ncreateVariable(15, “Value”).\n• If Variable 15 did exist, this expression is much faster than createVariable(15, \n“Value”).";
                    null_need.Example = "";
                    break;

                // PadLeft and PadRight share the same shape: Format plus Returns Value, with
                // ParameterTypes and Example empty.
                case "PadLeft":
                    null_need.Format = "string PadLeft(padObject, padChar, padMaxLen)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function pads objects from the left sidewith a symbol, specified in the second \nparameter, so that the resulting string has at a minimum, the padMaxLen symbols.";
                    null_need.Example = "";
                    break;

                case "PadRight":
                    null_need.Format = "string PadRight(padObject, padChar, padMaxLen)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function pads objects fromthe right side with a symbol, specified in the second \nparameter, so that the resulting string has at a minimum, the padMaxLen symbols.";
                    null_need.Example = "";
                    break;

                // Single parameter line; the Returns Value text is bulleted, with one bullet
                // wrapped onto a second line by an embedded newline.
                case "RemoveMethod":
                    null_need.Format = "integer RemoveMethod(name)";
                    null_need.ParameterTypes = "Name - String";
                    null_need.ReturnsValue = "• Makes an attempt to remove the already compiled method with a name.\n• If the method was found and successfully removed, 1 (one) is returned. Otherwise,\n0 (zero) is returned.\n• If parameters have types other than those needed, zero (0l) is returned.";
                    null_need.Example = "";
                    break;

                // Five newline-separated parameter lines make a five-line Parameter Types section.
                case "Replace":
                    null_need.Format = "string Replace(object, what, with, [, from[, howMuch]])";
                    null_need.ParameterTypes = "object - String\nwhat - String\nwith - String\nfrom - Integer\nhowMuch - Integer";
                    null_need.ReturnsValue = "• Substitutes howMuchoccurrences of the string what, with the string with, starting with \nposition from in object. The result of the substitution is returned.\n• If fromis omitted, or is negative, itis assumed that its value is 0, the start of the string.\n• If howMuchis omitted, or is negative, it is assumed to replace all occurrences of what\nwith with.\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;

                // Format has no return-type prefix and ParameterTypes is empty, so the tooltip
                // shows the Format line and Returns Value only.
                case "RFind":
                    null_need.Format = "RFind(findWhere, FindWhat, startPos=’-1’, occurrence=’1’)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function searches the backward position of the n-th occurrence of the second \nparameter in its first parameter, beginning with the position specified in its third parameter.";
                    null_need.Example = "";
                    break;

                // All-capital key; only Format and Returns Value are shown.
                case "RIGHT":
                    null_need.Format = "RIGHT(rightObject, rightHowMuch)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "This function returns the right substring of its first parameter, the length of the resulting \nstring indicated by the second parameter. If the length of the original string is less than the \nsecond parameter, the original string is returned unchanged.";
                    null_need.Example = "";
                    break;

                // Two parameter lines and a long bulleted Returns Value; Example is empty.
                case "SetMethod":
                    null_need.Format = "integer SetMethod(name, code)";
                    null_need.ParameterTypes = "name - String\ncode - String";
                    null_need.ReturnsValue = "• Makes an attempt to compile expression code, and if the compilation is successful, \nassociates the compiled expression with the method name.\nIf there is already an existing compiled expression with this name, it is overwritten. \nThis is done only in the case where the code is different from the code of the newly \ncompiled expression. This is to avoid having to compile the same compiled \nexpression twice.\n• Upon the successful creation of methods, 1 (one) is returned. Otherwise, 0 (zero) is \nreturned.\n• If parameters have types other than those needed, zero (0l) is returned.";
                    null_need.Example = "";
                    break;

                // Two-section tooltip: Format and Returns Value.
                case "StringLength":
                    null_need.Format = "integer StringLength(expr)";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "The length of the expression expr if it isof type String. Otherwise, it returns 0.";
                    null_need.Example = "";
                    break;

                case "SubString":
                    null_need.Format = "string SubString(object, [start[, howMuch]])";
                    null_need.ParameterTypes = "object - String\nstart - Integer\nhowMuch  - Integer";
                    null_need.ReturnsValue = "• Returns the substring of the string objectstarting with position startand containing \nhowMuchcharacters.\n• If startis omitted, or is negative, it isassumed that start is equal to 0.\n• If howMuchis omitted, or is negative, howMuchis assumed to be the length of the \nstring.\n• If start+howMuchis bigger than the length of the string, all characters are taken from \nthe position startuntil the end of the string.\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;

                // Same structure as Date: two parameter lines, a long bulleted Returns Value that
                // embeds format samples, and no Example section.
                case "Time":
                    null_need.Format = "time Time(object, format)";
                    null_need.ParameterTypes = "object - String\nformat - String";
                    null_need.ReturnsValue = "• Makes an attempt to convert the string contained in objectusing the format format, to \ntype Time.\n• Format string can contain the following special symbols: \nh - For hours representation.\nm - For minutes representation.\ns - For seconds representation.\n• The number of consecutive special letters indicates the maximum number of digits in \nthe corresponding area.\nFor example, mmindicates that the number of minutes contains at a maximum, two \ndigits, but can contain fewer digits too. All of this is done to allow the leading zeroes \nto be omitted. If any of the fields are omitted, the default valuesof the current date \nare taken.\n• Other symbols in the format string are not taken into consideration, but the \ncorresponding symbol must be present in the date string too. Otherwise, the date is \nconsidered to be in an incorrect format.\nFor example,date('14:05:33', 'hh/mm/ss')causes an error because the delimiter in \nthe format does not match the actual one in the date, using '.' instead of '/'.\nIf the given data is an incorrect time, the object is marked as containing an invalid \ntime.";
                    null_need.Example = "";
                    break;

                // Like CurrentTime, a two-section tooltip.
                case "Today":
                    null_need.Format = "date Today()";
                    null_need.ParameterTypes = "";
                    null_need.ReturnsValue = "Returns the value of type Date for the current day.";
                    null_need.Example = "";
                    break;

                // One parameter line, a two-bullet Returns Value, and no Example.
                case "Trim":
                    null_need.Format = "string Trim(object)";
                    null_need.ParameterTypes = "object - String";
                    null_need.ReturnsValue = "• Removes the leading and trailing blank characters from the specified string objectand \nreturns the resulting object.\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;

                // Matches only "Upper"; its Parameter Types lines are the same as Lower's.
                case "Upper":
                    null_need.Format = "string Upper(object[, startPos[, howMuch]])";
                    null_need.ParameterTypes = "object - String\nstartPos - Integer\nHowMuch - Integer";
                    null_need.ReturnsValue = "• Changes the case of the symbols in string objectstarting with position startPos. At a \nmaximum, howMuchcharacters change the case.\n• If startPosis omitted, or is negative, it is assumed to be equal to the start of the string.\n• If howMuchis omitted, or is negative, it is assumed that all symbols must change the \ncase.\n• If parameters have types other than those needed, an empty string is returned.";
                    null_need.Example = "";
                    break;
                    #endregion
            }

            // Returned whether or not a case matched. Each call allocates a fresh object, so
            // callers may modify it without affecting later lookups.
            return null_need;
        }

        /// <summary>
        /// Return tooltiptip for xScript function
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static TextBlock GetFunctionTooltip(string name)
        {
            // Looks the name up first; every section below is driven by which of its fields are
            // non-empty.
            FunctionDescription desc = GetFunctionDescription(name);

            // Wrapping lets long description lines break to fit the tooltip width. The
            // comma-separated family string lists fallback fonts that WPF tries in order.
            TextBlock tip = new TextBlock()
            {
                FontFamily = new FontFamily("Arial,Helvetica,sans-serif"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12
            };

            // The Format heading is always written. When Format is empty, as for any unlisted
            // name, the raw name is shown beneath it instead; for example, "Foo" yields the Format
            // heading, then Foo.
            tip.Inlines.Add(new Bold(new Run("Format\n")));
            if (!string.IsNullOrEmpty(desc.Format))
                tip.Inlines.Add(desc.Format);
            else
                tip.Inlines.Add(name);
            tip.Inlines.Add("\n");


            // Each optional section starts with an extra newline. Since the previous section
            // already ended with one, this leaves a blank line between sections.
            if (!string.IsNullOrEmpty(desc.ParameterTypes))
            {
                tip.Inlines.Add("\n");
                tip.Inlines.Add(new Bold(new Run("Parameter Types\n")));
                tip.Inlines.Add(desc.ParameterTypes);
                tip.Inlines.Add("\n");
            }

            if (!string.IsNullOrEmpty(desc.ReturnsValue))
            {
                tip.Inlines.Add("\n");
                tip.Inlines.Add(new Bold(new Run("Returns Value\n")));
                // Only the Returns Value text is italic; other section bodies are added as plain
                // strings.
                tip.Inlines.Add(new Italic(new Run(desc.ReturnsValue)));
                tip.Inlines.Add("\n");
            }

            // Note has no heading, so it reads as a paragraph continuing after Returns Value. Only
            // Convert and CreateVariable reach this branch.
            if (!string.IsNullOrEmpty(desc.Note))
            {
                tip.Inlines.Add("\n");
                tip.Inlines.Add(desc.Note);
                tip.Inlines.Add("\n");
            }

            // Example comes last. Worked case: GUID has only Format and ReturnsValue, so its
            // tooltip is the Format heading, the signature, a blank line, then Returns Value and
            // the italic text, with no Parameter Types or Example section.
            if (!string.IsNullOrEmpty(desc.Example))
            {
                tip.Inlines.Add("\n");
                tip.Inlines.Add(new Bold(new Run("Example\n")));
                tip.Inlines.Add(desc.Example);
                tip.Inlines.Add("\n");
            }

            return tip;
        }

        /// <summary>
        /// Plain data holder whose public fields are initialised to empty strings, so unset fields
        /// are never null. GetFunctionTooltip treats null and empty alike anyway, since it tests
        /// each field with IsNullOrEmpty.
        /// </summary>
        public class FunctionDescription
        {
            public string Format = "";
            public string ParameterTypes = "";
            public string ReturnsValue = "";
            public string Example = "";
            public string Note = "";
        }
    }
}
