// Stand-in for the outside CodeBoxControl library: the decoration schemes of the languages the project
// edits. Each marks the tokens a double click selects whole: :variables:, |items|, @tags@ and quoted
// strings (strings in gray); the XML scheme marks tags and attribute values.
using System.Collections.Generic;
using System.Windows.Media;

namespace CodeBoxControl.Decorations
{
    public static class DecorationSchemes
    {
        private static DecorationScheme Scheme(string name, params (string regex, Brush brush)[] tokens)
        {
            var scheme = new DecorationScheme { Name = name, BaseDecorations = new List<Decoration>() };
            foreach (var (regex, brush) in tokens)
                scheme.BaseDecorations.Add(new RegexDecoration { RegexString = regex, Brush = brush, DecorationType = EDecorationType.Immediate });
            return scheme;
        }

        private static DecorationScheme Expressions(string name)
            => Scheme(name, (@":[^:\s'""]+:", Brushes.Blue), (@"\|[^|\s'""]+\|", Brushes.Purple), (@"@[^@\s'""]+@", Brushes.DarkCyan), (@"'[^']*'|""[^""]*""", Brushes.Gray));

        public static DecorationScheme EagleMC => Expressions("EagleMC");
        public static DecorationScheme DataQuery => Expressions("DataQuery");
        public static DecorationScheme EIS => Expressions("EIS");
        public static DecorationScheme Xml => Scheme("Xml", (@"</?[\w:.-]+|/?>", Brushes.Blue), (@"""[^""]*""", Brushes.Gray));
    }
}
