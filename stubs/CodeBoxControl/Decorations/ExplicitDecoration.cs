// Stand-in for the outside CodeBoxControl library: marks one given range.
using System.Collections.Generic;

namespace CodeBoxControl.Decorations
{
    public class ExplicitDecoration : Decoration
    {
        public int Start { get; set; }
        public int Length { get; set; }

        public override List<Pair> Ranges(string text)
            => text != null && Start >= 0 && Length > 0 && Start + Length <= text.Length ? new List<Pair> { new Pair { Start = Start, Length = Length } } : new List<Pair>();
    }
}
