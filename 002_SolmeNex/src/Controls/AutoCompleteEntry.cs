namespace SolmeNex.Controls
{
    /// <summary>An entry offered by a LookUpTextBox: the name shown and matched, and its keywords.</summary>
    public class AutoCompleteEntry
    {
        public string DisplayName { get; set; }

        public string[] KeywordStrings { get; set; }

        public AutoCompleteEntry(string name, params string[] keywords)
        {
            DisplayName = name;
            KeywordStrings = keywords;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
