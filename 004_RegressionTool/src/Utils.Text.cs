using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace RegressionTool
{
    public static partial class Utils
    {
        /// <summary>
        /// Splits comment message (2023-04-24T18:15:14.517Z: Some message: John Doe) into parts: comment date, comment message and user
        /// </summary>
        public static void splitCommentMessage(string originalMessage, out string commentDate, out string commentMessage, out string commenter)
        {
            commentDate = null;
            commentMessage = null;
            commenter = null;

            if (originalMessage == null)
                return;

            //New format: ISO 8601 datetime " + ":" + {user-defined message} + " + ":" + <user info>
            // An ISO 8601 time holds colons of its own, so the date ends at the first colon after
            // it; the M/d/yyyy date the grids write ends at the first colon.
            int firstIndexOfColon = originalMessage.IndexOf(':', Regex.Match(originalMessage, @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}(:\d{2}(\.\d+)?)?(Z|[+-]\d{2}:\d{2})?").Length);
            int lastIndexOfColon = originalMessage.LastIndexOf(':');
            // With no colon or only one colon, the whole text is the message, and date and
            // commenter stay null.
            if (firstIndexOfColon == -1 || firstIndexOfColon == lastIndexOfColon)
            {
                //Comment is not prefixed with date, this can be in case if imported bundle was bundled with older version
                commentMessage = originalMessage;
            }
            else
            {
                commentDate = originalMessage.Substring(0, firstIndexOfColon);
                commentMessage = originalMessage.Substring(firstIndexOfColon + 1, lastIndexOfColon - firstIndexOfColon - 1);
                commenter = originalMessage.Substring(lastIndexOfColon + 1);
            }
        }
        public static List<string> GetValuesOfXmlElementByName(XmlElement xmlElementToSearch, string nodeNameToSearch)
        {
            var nodeValues = new List<string>();
            XmlNodeList elementsList = xmlElementToSearch.GetElementsByTagName(nodeNameToSearch);
            int numberOfElements = elementsList.Count;
            if (numberOfElements == 0)
            {
                // Returns null, not an empty list, when no element matches. Callers must check for
                // null.
                return null;
            }
            else
            {
                for (int i = 0, size = elementsList.Count; i < size; i++)
                {
                    nodeValues.Add(elementsList.Item(i).InnerText);
                }
                return nodeValues;
            }
        }

        public static string GetErrorDetails(Exception ex)
        {
            if (ex is AggregateException)
            {
                string retUserError = string.Empty;
                foreach (Exception paralelEx in (ex as AggregateException).InnerExceptions)
                {
                    retUserError += paralelEx.Message + "; ";
                }
                return retUserError;
            }
            else
            {
                // For non-aggregate exceptions only the inner message is returned. This is null
                // when there is no inner exception.
                return ex.InnerException?.Message;
            }                                
        }

    }
}
