/*
 * Builds a text log of timing records in a static string that Reset starts over with a heading
 * line. Time measures one action directly. StartTimer and StopTimer share one stopwatch and the
 * StartAt and EndAt stamps. ShowResults copies the log to the clipboard and shows it through
 * DialogService.ShowInfo.
 */
using System;
using System.Diagnostics;

namespace RegressionTool.Components.Helpers
{
    public class MeasureTimeHelper
    {
        private static Stopwatch _sw = new Stopwatch();
        private static MeasureTimeHelper _instance = new MeasureTimeHelper();

        public MeasureTimeHelper Instance
        {
            get { return _instance; }
        }

        public static DateTime? StartAt { get; private set; }
        public static DateTime? EndAt { get; private set; }

        private static string _Results = string.Empty;

        public static void Reset(string operation)
        {
            _Results = operation;
        }
        public static void Time(Action action, string name)
        {
            var startAt = DateTime.Now;
            var sw = Stopwatch.StartNew();

            // If action throws, the stopwatch is left running and no record is added.
            action();

            sw.Stop();

            var endAt = DateTime.Now;

            AddRecord(startAt.ToLongTimeString(), endAt.ToLongTimeString(), sw.ElapsedMilliseconds.ToString() + "ms", name);
        }

        public static void AddRecord(Stopwatch sw, string name)
        {
            // StartAt and EndAt must both be set, as StartTimer followed by StopTimer does, or
            // Value throws.
            AddRecord(StartAt.Value.ToLongTimeString(), EndAt.Value.ToLongTimeString(), sw.ElapsedMilliseconds.ToString() + "ms", name);
        }
        public static void AddRecord(string start, string end, string time, string name)
        {
            //strings should be added to avoid explicit typing of these values when calling the method
            _Results += Environment.NewLine + " startAt [" + start + "] | endAt [" + end + "] | " + name + " - " + time;
        }

        public static void ShowResults()
        {
            System.Windows.Clipboard.SetText(_Results);
            DialogService.ShowInfo("Performance Results", _Results);
        }

        public static void StartTimer()
        {
            StartAt = DateTime.Now;
            // Restart zeroes the shared stopwatch, so overlapping StartTimer calls share one
            // measurement.
            _sw.Restart();
        }

        public static void StopTimer(string name)
        {
            _sw.Stop();
            EndAt = DateTime.Now;
            AddRecord(_sw, name);
        }
    }
}
