using RegressionTool.Components.Controls.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>The comparison details of a compare phase, shared with the view that edits them.</summary>
    public class ComparisonDetailsModel
    {
        public ObservableCollection<ComparisonDetail> Details { get; } = new ObservableCollection<ComparisonDetail>();

        public bool HasDetails => Details.Count > 0;

        public void SetDetails(IEnumerable<ComparisonDetail> details)
        {
            Details.Clear();
            foreach (var detail in details ?? Enumerable.Empty<ComparisonDetail>())
                Details.Add(detail);
        }
    }
}
