// Stand-in for the outside Xceed.Wpf.Toolkit library: an up-down box for decimal numbers.
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : UpDownBase<decimal>
    {
        protected override decimal Parse(string text) => decimal.Parse(text, NumberStyles.Number);
        protected override decimal Step(decimal value, int steps) => value + steps;
    }
}
