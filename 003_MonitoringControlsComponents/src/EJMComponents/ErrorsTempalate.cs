/*
 * Pulls known error sentences out of a block of log text and joins them into a shorter message.
 * ErrorGenertor upper-cases the input, then tries each pattern of a fixed list in turn without
 * regard to case, and appends the first group of every match. The result follows pattern order,
 * not the order in which the errors appear in the text. The input must not be null, since ToUpper
 * is called on it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MonitoringControls.Components.EJMComponents
{
  /// <summary>
  /// Known error patterns for task zip logs viewer
  /// </summary>
  public class ErrorsTempalate
  {
    /// <summary>
    /// This function will check errors given by user and 
    /// genetate more readable error and return it.
    /// </summary>
    /// <param name="fullError">error data</param>
    /// <returns>return error</returns>
    public static string ErrorGenertor(string fullError)
    {
      string generatedError = String.Empty;
      // Because of this the returned text is upper case too; the patterns still match because each
      // Regex is built with IgnoreCase.
      fullError = fullError.ToUpper();
      // Each pattern wraps its whole sentence in one capturing group, which Groups[1] reads below;
      // the \W+ runs absorb the quotes, colons or spaces around the variable parts.
      List<string> allinputErrorsArray = new List<string>{@"(The Security Alias\W+\d+\W+does not exist in SECURITY_MASTER table.)",
                                                       @"(a row already exist in xreference table with xref type\W+\S+\W+and xref id\W+\S+\W+for SECURITY_ALIAS\W+\d+\W+)", 
                                                       @"(\WSECURITYDBO\W+XREFERENCE_HIST\W+CANCEL_IND\W+\S+\W+invalid identifier.)",
                                                       @"(Entity ID is not found\W+\S+\W)",
                                                       @"(Entity ID\W+\w+\W+is not allowed for SPOKE\W+EntityList\W+\w+\W+)",
                                                       @"(Format of Held Effective Date should be - yyyy-mm-dd or yyyymmdd. Input value is incorrect - '\S+[^']')",
                                                       @"(Position sources are incorrect - \w+)",
                                                       @"(CashAct sources are incorrect - \w+)",
                                                       @"(Effective date is not found for Process Center = '\S+[^']')",
                                                       @"(Effective date is not found in Position table.)",
                                                       @"(Task cancelled.)",
                                                       @"(Entity ID '\S+' is not allowed for master EntityList \(\w+\).)",
                                                       @"(Position source is not found - \w+.)",
                                                       @"(CashActivity source is not found - \w+.)",
                                                       @"(The XREF_TYPE can not be NULL.)",
                                                       @"(No Rows Updated in XREFERENCE for XREF_SECURITY_ALIAS \W+\d+\W+)",
                                                       @"(Security is not found in SECURITY_MASTER table for Primary Asset Id/Type:\W+\S+\W+\S+\W+)",
                                                       @"(Multiple records are found for Primary Asset Id/Type:\W+\S+\W+\S+\W+)"
                                                     };

      foreach (string errorItem in allinputErrorsArray)
      {
        // Concatenating empty strings leaves the pattern unchanged; the Regex is rebuilt on each
        // loop pass.
        Regex errorIDRegex = new Regex(@"" + errorItem + "", RegexOptions.IgnoreCase);
        // Every match of a pattern is appended, so an error that occurs three times in the log
        // appears three times in the result.
        for (Match m = errorIDRegex.Match(fullError); m.Success; m = m.NextMatch())
        {
          // Matches are joined with no separator between them.
          generatedError = generatedError + m.Groups[1].Value;
        }
      }
      // Empty when no pattern matched.
      return generatedError;
    }
  }
}
