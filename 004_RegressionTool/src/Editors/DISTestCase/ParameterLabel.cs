using RegressionTool.Components.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>A set of extract parameters that can be dropped on other extracts; FeedType stays each extract's own.</summary>
    public class ParameterLabel : NotifyPropertyChangedHelper
    {
        private SortedDictionary<string, string> _Parameters = new SortedDictionary<string, string>();

        public SortedDictionary<string, string> Parameters
        {
            get => _Parameters;
            set { _Parameters = value; NotifyPropertyChanged(nameof(DisplayLabel)); }
        }

        /// <summary>E.g. "A=1; B=2"; empty when only FeedType is set.</summary>
        public string DisplayLabel => string.Join("; ", Parameters.Where(x => x.Key != "FeedType").Select(x => $"{x.Key}={x.Value}"));
    }
}
