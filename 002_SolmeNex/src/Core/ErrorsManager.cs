using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SolmeNex.ExecuteAndValidateExpression;
using System.Windows;

namespace SolmeNex.Core
{
    public static class ErrorsManager
    {
        public enum ValidationTypes
        {
            Undefined,
            Nothing,
            ErrorOnly,
            WarningAndError,
            EagleMC,
            StarCalc,
            XSLT,
            XEL,
            Formula,
            Transformation
        }

        /// <summary>
        /// Shows the error to the user, over owner or the active window, on the UI thread. A user
        /// cancel is not an error and is not shown.
        /// </summary>
        public static void ReportException(Exception ex, Window owner = null)
        {
            if (ex == null || ex is UserCancelException) return;
            string text = ex.Message;
            Action show = () =>
            {
                Window w = owner ?? Utils.ActiveWindow;
                if (w != null) MessageBox.Show(w, text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                else MessageBox.Show(text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            };
            if (Application.Current != null) Application.Current.Dispatcher.Invoke(show);
            else Console.Error.WriteLine(text);
        }

        /// <summary>
        /// Checks expression as its type asks: XSLT with the XSLT validator; StarCalc, EagleMC, XEL
        /// and Formula with the STAR parser, in the context contextContentPath (name:'value' lines).
        /// Other types are not checked. errors gets the parser's errors. The objects the expression
        /// names as :object.field: are registered for the worksheet validationId.
        /// </summary>
        public static void ValidateExpression(string expression, string comment, ref string contextContentPath, ref string errors, ValidationTypes type, string validationId)
        {
            if (!string.IsNullOrEmpty(validationId) && expression != null)
                lock (complexObjectsToCheck)
                {
                    HashSet<string> titles;
                    if (!complexObjectsToCheck.TryGetValue(validationId, out titles)) complexObjectsToCheck[validationId] = titles = new HashSet<string>();
                    foreach (Match m in Regex.Matches(expression, @":([^:'""()+=!\s]+)\.[^:'""()+=!\s]+:")) titles.Add(m.Groups[1].Value);
                }
            string result = "";
            if (type == ValidationTypes.XSLT)
                XSLTValidator.CheckXSLTExpression(expression, ref errors);
            else if (type == ValidationTypes.StarCalc || type == ValidationTypes.EagleMC || type == ValidationTypes.XEL || type == ValidationTypes.Formula)
                ExecuteAndValidateExpWrapperControl.CheckExpression(expression, contextContentPath, ref result, ref errors);
        }

        /// <summary>Per worksheet (validation id), the titles of the objects its expressions refer to.</summary>
        static readonly Dictionary<string, HashSet<string>> complexObjectsToCheck = new Dictionary<string, HashSet<string>>();

        public static void ResetComplexObjectsToCheck(string validationId)
        {
            lock (complexObjectsToCheck) complexObjectsToCheck.Remove(validationId ?? "");
        }

        /// <summary>True when title was registered for the worksheet, so its expressions must be checked again.</summary>
        public static bool RemoveComplexObjectToCheck(string validationId, string title)
        {
            HashSet<string> titles;
            lock (complexObjectsToCheck)
                return complexObjectsToCheck.TryGetValue(validationId ?? "", out titles) && titles.Remove(title ?? "");
        }
    }
}
