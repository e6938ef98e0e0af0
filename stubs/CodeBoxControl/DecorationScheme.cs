// Stand-in for the outside CodeBoxControl library's decoration types (how a CodeBox colours its text).
using System.Collections.Generic;

namespace CodeBoxControl.Decorations
{
    public class DecorationScheme
    {
        public string Name { get; set; }

        public List<Decoration> BaseDecorations { get; set; }
    }
}
