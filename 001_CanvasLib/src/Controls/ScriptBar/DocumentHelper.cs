/*
 * Searches a WPF text range for a string by calling the framework's internal TextFindEngine.Find
 * through reflection. It returns the matching TextRange, or null when there is no match. The
 * reflected method is looked up once and reused.
 */
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;

namespace CanvasLib.Controls.ScriptBar
{
    public static class DocumentHelper
    {
        /// <summary>
        /// Cached reflected Find method, shared by all callers; it stays null until the first
        /// search over a non-empty range.
        /// </summary>
        static MethodInfo findMethod = null;
        /// <summary>
        /// invoke TextFindEngine.Find(...) by reflection 
        /// </summary>
        public static TextRange FindText(TextPointer findContainerStartPosition, TextPointer findContainerEndPosition, string input, FindFlags flags, CultureInfo cultureInfo)
        {
            TextRange result = null;
            //Validate TextRange
            if (findContainerStartPosition.CompareTo(findContainerEndPosition) < 0)
            {
                try
                {
                    if (null == findMethod)
                    {
                        findMethod = (typeof(FrameworkElement).Assembly.GetType("System.Windows.Documents.TextFindEngine")
                            .GetMethod("Find", BindingFlags.Public | BindingFlags.Static));
                    }
                    object res = findMethod.Invoke(null,
                        new object[] { findContainerStartPosition, findContainerEndPosition, input, flags, CultureInfo.CurrentCulture });
                    result = res as TextRange;
                }
                //in the case that input text not found, will get exception
                catch (System.ApplicationException)
                {
                    result = null;
                }
            }
            return result;
        }
    }
}
