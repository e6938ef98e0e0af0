using Newtonsoft.Json;
using System.Collections.Generic;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>
    /// The accounting events an accounting processing or STAR event step raises, optionally through Star2Pace with its
    /// own parameters.
    /// </summary>
    public class AccountingEventsModel
    {
        public bool IsStar2Pace { get; set; }
        public EventRecord Star2PaceRecord { get; set; }
        public List<EventRecord> Events { get; set; } = new List<EventRecord>();

        public AccountingEventsModel() { }

        public AccountingEventsModel(bool isStar2Pace, Dictionary<string, string> star2PaceParameters, List<EventRecord> events)
        {
            IsStar2Pace = isStar2Pace;
            Star2PaceRecord = isStar2Pace ? new EventRecord("Star2Pace", star2PaceParameters) : null;
            Events = events ?? new List<EventRecord>();
        }

        /// <summary>The configuration the workflow reads: the model as the test case definition stores it, on one line.</summary>
        public string GenerateConfig() => TestCaseDefinition.BuildAccountingEventsModel(this).ToString(Formatting.None);
    }
}
