/*
 * Rejects null-free values that are empty or whitespace, reading them either from a raw string or
 * from a binding expression whose data item is a CommentsLibraryEditor.Comment.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace RegressionTool.Components.Forms
{
    public class CommentValueValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null && (value is string || value is BindingExpression))
            {
                string str = string.Empty;
                // WPF passes a BindingExpression when the rule runs after the source is updated. A
                // data item that is not a Comment leaves str empty, so validation fails.
                if (value is BindingExpression)
                {
                    var b = ((value as BindingExpression).DataItem as CommentsLibraryEditor.Comment);
                    if (b != null)
                    {
                        str = b.CommentValue;
                    }
                } else
                {
                    str = value as string;
                }
                if (string.IsNullOrWhiteSpace(str))
                {
                    return new ValidationResult(false, "The value cannot be empty");
                }
            }
            // Null and any other value type pass unchecked.
            return new ValidationResult(true, "Everything is fine.");
        }
    }
}
