// Stand-in for the outside CodeBoxControl library: marks every match of a regular expression.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CodeBoxControl.Decorations
{
    public class RegexDecoration : Decoration
    {
        public string RegexString { get; set; }

        public override List<Pair> Ranges(string text)
        {
            var ranges = new List<Pair>();
            if (!string.IsNullOrEmpty(RegexString) && text != null)
                foreach (Match m in Regex.Matches(text, RegexString))
                    ranges.Add(new Pair { Start = m.Index, Length = m.Length });
            return ranges;
        }
    }
}
