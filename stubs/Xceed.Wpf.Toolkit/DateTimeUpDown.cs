// Stand-in for the outside Xceed.Wpf.Toolkit library: an up-down box for a date and time. The
// buttons move the value by a minute when the format shows no seconds or coarser, else by a second.
using System;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimeUpDown : UpDownBase<DateTime>
    {
        private static readonly string[] Formats = { "F", "D", "T", "d", "t" };

        public DateTimeFormat Format { get; set; } = DateTimeFormat.FullDateTime;

        protected override string EffectiveFormat => Format == DateTimeFormat.Custom ? FormatString : Formats[(int)Format];

        protected override DateTime Parse(string text)
            => DateTime.TryParseExact(text, EffectiveFormat, null, System.Globalization.DateTimeStyles.None, out DateTime exact) ? exact : DateTime.Parse(text);

        protected override DateTime Step(DateTime value, int steps)
            => (EffectiveFormat ?? "").Contains("s") || Format == DateTimeFormat.LongTime ? value.AddSeconds(steps) : value.AddMinutes(steps);
    }
}
