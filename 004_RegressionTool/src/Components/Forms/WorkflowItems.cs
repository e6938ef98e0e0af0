/*
 * Models workflows, each holding a tree of info entries, with check, enable and expand flags on
 * them. Names starting with "eagle_wrf" or found in a fixed set are always created unchecked and
 * disabled, whatever the constructor arguments say.
 */
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Components.Forms
{
    public class WorkflowItem
    {
        public List<InfoItem> InfoItems { get; private set; } = new List<InfoItem>();
        public string Name { get; private set; } = string.Empty;
        public bool IsChecked { get; set; } = false;
        public bool IsEnabled { get; set; } = true;
        public bool IsExpanded { get; set; } = false;
        /// <summary>
        /// The name must not be null, since StartsWith is called on it. For a forced name both
        /// arguments are ignored: a name starting with "eagle_wrf" gives IsChecked false and
        /// IsEnabled false even when true is passed for both. The public setters can still change
        /// the flags later.
        /// </summary>
        public WorkflowItem(string name, bool isChecked = true, bool isEnabled = true)
        {
            Name = name;
            if (name.StartsWith("eagle_wrf") || RT_WORKFLOWS.Contains(name))
            {
                IsChecked = false;
                IsEnabled = false;
            }
            else
            {
                IsChecked = isChecked;
                IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Exact, case-sensitive names that the constructor checks in addition to the "eagle_wrf"
        /// prefix.
        /// </summary>
        private static HashSet<string> RT_WORKFLOWS = new HashSet<string>
        {
            "eagle_autotest_rest_call",
            "eagle_autotest_soap_call_wrf",
            "eagle_wrf_execute_sql",
            "eagle_wrf_execute_stream",
            "welrilor_acquire_workflow",
            "welrilor_compare_workflow",
            "welrilor_regression_workflow",
            "welrilor_sql_acquire_workflow",
            "welrilor_autotest_jmeter",
            "welrilor_autotest_accounting_processing",
            "welrilor_autotest_accounting_setup",
            "welrilor_autotest_py_transformation"
        };

        /// <summary>
        /// Shallow copy: the clone shares the same InfoItems list, so items added through one are
        /// seen through the other.
        /// </summary>
        public WorkflowItem Clone()
        {
            return (WorkflowItem) MemberwiseClone();
        }
    }
    /// <summary>
    /// Tree node whose Items holds child InfoItems of the same type.
    /// </summary>
    public class InfoItem
    {
        public List<InfoItem> Items { get; private set; } = new List<InfoItem>();
        public string Name { get; private set; } = string.Empty;
        public bool IsExpanded { get; set; } = false;
        public bool IsEnabled { get; set; } = true;
        public InfoItem(string name)
        {
            Name = name;
        }
    }
}
