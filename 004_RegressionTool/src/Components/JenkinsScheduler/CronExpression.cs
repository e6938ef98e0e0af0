using System;
using System.Linq;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.JenkinsScheduler
{
    /// <summary>
    /// A Jenkins schedule "minute hour day-of-month month days": a time of day and the days of the
    /// week it runs on (0 is Sunday; 7 and the names SUN..SAT are read too); day of month and month
    /// are kept as read.
    /// </summary>
    public class CronExpression : NotifyPropertyChangedHelper, ICloneable
    {
        private static readonly string[] DayNames = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
        private readonly bool[] days = Enumerable.Repeat(true, 7).ToArray();
        private int minute;
        private int hour;
        // A minute or hour read as something other than a number (H, */15, 1-5 ...) is kept as
        // its text and written back unchanged until a number is set.
        private string minuteText;
        private string hourText;
        // So is a days field read as something other than days (H, */2 ...), until a day is set.
        private string daysText;
        private string dayOfMonth = "*";
        private string month = "*";

        public int Minute { get { return minute; } set { minute = value; minuteText = null; NotifyPropertyChanged(nameof(Minute)); } }
        public int Hour { get { return hour; } set { hour = value; hourText = null; NotifyPropertyChanged(nameof(Hour)); } }

        public bool Sunday { get { return days[0]; } set { SetDay(0, value); } }
        public bool Monday { get { return days[1]; } set { SetDay(1, value); } }
        public bool Tuesday { get { return days[2]; } set { SetDay(2, value); } }
        public bool Wednesday { get { return days[3]; } set { SetDay(3, value); } }
        public bool Thursday { get { return days[4]; } set { SetDay(4, value); } }
        public bool Friday { get { return days[5]; } set { SetDay(5, value); } }
        public bool Saturday { get { return days[6]; } set { SetDay(6, value); } }

        /// <summary>True when every day is chosen, false when none is, null otherwise; setting true or false chooses all or none.</summary>
        public bool? IsAllDays
        {
            get { return days.All(x => x) ? true : days.Any(x => x) ? (bool?)null : false; }
            set
            {
                if (value.HasValue)
                    for (int i = 0; i < 7; i++)
                        SetDay(i, value.Value);
            }
        }

        /// <summary>Every day at 00:00.</summary>
        public CronExpression()
        {
        }

        /// <summary>Reads "minute hour day-of-month month days", where days is "*" or a list of days and ranges such as "1-5,SUN".</summary>
        public CronExpression(string cron)
        {
            string[] parts = (cron ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 5)
                throw new FormatException($"'{cron}' is not a cron expression of five fields.");
            if (!int.TryParse(parts[0], out minute))
                minuteText = parts[0];
            if (!int.TryParse(parts[1], out hour))
                hourText = parts[1];
            dayOfMonth = parts[2];
            month = parts[3];
            if (parts[4] == "*")
                return;
            if (!parts[4].Split(',', '-').All(x => Array.IndexOf(DayNames, x.ToUpperInvariant()) >= 0 || int.TryParse(x, out _)))
            {
                daysText = parts[4];
                return;
            }
            for (int i = 0; i < 7; i++)
                days[i] = false;
            foreach (string item in parts[4].Split(','))
            {
                string[] range = item.Split('-');
                int first = ParseDay(range[0]);
                int last = range.Length > 1 ? ParseDay(range[1]) : first;
                for (int day = first; day <= last; day++)
                    days[day % 7] = true;
            }
        }

        private static int ParseDay(string day)
        {
            int index = Array.IndexOf(DayNames, day.ToUpperInvariant());
            return index >= 0 ? index : int.Parse(day);
        }

        private void SetDay(int day, bool value)
        {
            days[day] = value;
            daysText = null;
            NotifyPropertyChanged(Enum.GetName(typeof(DayOfWeek), day));
            NotifyPropertyChanged(nameof(IsAllDays));
        }

        public string BuildCronString()
        {
            string dayList = daysText ?? (IsAllDays == true ? "*" : string.Join(",", Enumerable.Range(0, 7).Where(x => days[x])));
            return $"{minuteText ?? Minute.ToString()} {hourText ?? Hour.ToString()} {dayOfMonth} {month} {dayList}";
        }

        /// <summary>The cron string, as the schedule list shows it.</summary>
        public override string ToString()
        {
            return BuildCronString();
        }

        public object Clone()
        {
            var clone = new CronExpression { minute = minute, hour = hour, minuteText = minuteText, hourText = hourText, daysText = daysText, dayOfMonth = dayOfMonth, month = month };
            days.CopyTo(clone.days, 0);
            return clone;
        }
    }
}
