using System.Collections.Generic;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>One accounting (STAR) event to raise, with its parameters.</summary>
    public class EventRecord
    {
        public string EventName { get; set; }
        public Dictionary<string, string> Parameters { get; set; }

        public EventRecord(string eventName, Dictionary<string, string> parameters)
        {
            EventName = eventName;
            Parameters = parameters ?? new Dictionary<string, string>();
        }

        /// <summary>An event needs a name.</summary>
        public bool IsValid() => !string.IsNullOrWhiteSpace(EventName);
    }
}
