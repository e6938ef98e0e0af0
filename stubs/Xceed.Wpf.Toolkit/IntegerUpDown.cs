// Stand-in for the outside Xceed.Wpf.Toolkit library: an up-down box for whole numbers.
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
        protected override int Parse(string text) => int.Parse(text, NumberStyles.Number);
        protected override int Step(int value, int steps) => value + steps;
    }
}
