using System;
using RegressionTool.Components.View;

namespace RegressionTool
{
    /// <summary>A view of one comparison's results, opened from a results table row.</summary>
    public interface ComparisonResultsDialog
    {
        /// <summary>Raised with the compared file's id when the user applies review changes to the mismatches profile.</summary>
        event Action<string, bool> onApplyPressed;
        void loadResults();
        void exportToExcel(string fileName);
        DataGridView FindDataGridView();
    }
}
