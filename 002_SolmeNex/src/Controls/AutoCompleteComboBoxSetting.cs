using System;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Describes filtering settings for AutoCompleteComboBox.
    /// </summary>
    public class AutoCompleteComboBoxSetting
    {
        static AutoCompleteComboBoxSetting defaultSetting = new AutoCompleteComboBoxSetting();

        /// <summary>
        /// Creates predicate for filtering AutoCompleteComboBox suggestions. 
        /// Override this method to implement custom filtering logic.
        /// </summary>
        /// <param name="query">Query entered by user.</param>
        /// <param name="stringFromItem">Provide this function to convert an item of item source to string.</param>
        public virtual Func<object, bool> GetFilter(string query, Func<object, string> stringFromItem)
        {
            // Matching is a case-insensitive substring test anywhere in the item text. An empty
            // query matches every item, and stringFromItem must not return null.
            return item => stringFromItem(item).IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// The default upper limit on the number of suggestions. Subclasses may override it.
        /// </summary>
        public virtual int MaxSuggestionCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// The default wait after typing before filtering runs. Subclasses may override it.
        /// </summary>
        public virtual TimeSpan Delay
        {
            get
            {
                return TimeSpan.FromMilliseconds(300);
            }
        }

        public static AutoCompleteComboBoxSetting Default
        {
            get
            {
                return defaultSetting;
            }
            set
            {
                // Default can never be null, so callers can use it without a null check.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                defaultSetting = value;
            }
        }
    }
}
