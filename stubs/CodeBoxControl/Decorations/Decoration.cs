// Stand-in for the outside CodeBoxControl library: marks the ranges of a text it finds with a brush.
using System.Collections.Generic;
using System.Windows.Media;

namespace CodeBoxControl.Decorations
{
    public abstract class Decoration
    {
        public EDecorationType DecorationType { get; set; }
        public Brush Brush { get; set; }
        public abstract List<Pair> Ranges(string text);
    }
}
