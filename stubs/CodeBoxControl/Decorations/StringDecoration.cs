// Stand-in for the outside CodeBoxControl library: marks every occurrence of a string.
using System;
using System.Collections.Generic;

namespace CodeBoxControl.Decorations
{
    public class StringDecoration : Decoration
    {
        public string String { get; set; }
        public StringComparison StringComparison { get; set; }

        public override List<Pair> Ranges(string text)
        {
            var ranges = new List<Pair>();
            if (string.IsNullOrEmpty(String) || text == null) return ranges;
            for (int i = text.IndexOf(String, StringComparison); i >= 0; i = text.IndexOf(String, i + String.Length, StringComparison))
                ranges.Add(new Pair { Start = i, Length = String.Length });
            return ranges;
        }
    }
}
