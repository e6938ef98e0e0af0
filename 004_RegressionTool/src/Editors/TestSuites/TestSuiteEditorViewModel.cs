using System.Collections.ObjectModel;
using System.Linq;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.TestSuites
{
    /// <summary>The suite or plan edited in a TestSuiteEditor, and the region's test cases it can include.</summary>
    public class TestSuiteEditorViewModel : NotifyPropertyChangedHelper
    {
        public TestSuiteModel Model { get; }

        /// <summary>The region's test cases not yet included in the suite.</summary>
        public ObservableCollection<TestCaseSummary> AvailableTestCases { get; } = new ObservableCollection<TestCaseSummary>();

        public TestSuiteEditorViewModel(TestSuiteModel model)
        {
            Model = model;
        }

        public string Name
        {
            get { return Model.CurrentName; }
            set { Model.CurrentName = value; NotifyPropertyChanged(nameof(Name)); }
        }

        public string Description
        {
            get { return Model.Description; }
            set { Model.Description = value; NotifyPropertyChanged(nameof(Description)); }
        }

        public TestSuiteCategory Category
        {
            get { return Model.Category; }
            set { Model.Category = value; NotifyPropertyChanged(nameof(Category)); }
        }

        /// <summary>
        /// Fills the included cases, which the info file names by id only, from the region's test cases, and
        /// lists the others as available. An included id the region no longer has stays as it is.
        /// </summary>
        public void SetAvailableTestCases(System.Collections.Generic.IDictionary<string, TestCaseSummary> allTestCases)
        {
            for (int i = 0; i < Model.IncludedTestCases.Count; i++)
            {
                TestCaseSummary included = Model.IncludedTestCases[i];
                if (included.ID != null && allTestCases.TryGetValue(included.ID, out TestCaseSummary full))
                {
                    full.StopTestSuiteOnFailure = included.StopTestSuiteOnFailure;
                    Model.IncludedTestCases[i] = full;
                }
            }
            AvailableTestCases.Clear();
            foreach (TestCaseSummary testCase in allTestCases.Values.Where(x => !Model.IncludedTestCases.Any(y => y.ID == x.ID)).OrderBy(x => x.Name))
                AvailableTestCases.Add(testCase);
        }

        public void Include(TestCaseSummary testCase)
        {
            AvailableTestCases.Remove(testCase);
            Model.IncludedTestCases.Add(testCase);
        }

        public void Exclude(TestCaseSummary testCase)
        {
            Model.IncludedTestCases.Remove(testCase);
            AvailableTestCases.Add(testCase);
        }

        /// <summary>Moves an included case by offset places (-1 up, 1 down), within the list's bounds.</summary>
        public void Move(TestCaseSummary testCase, int offset)
        {
            int index = Model.IncludedTestCases.IndexOf(testCase);
            int target = index + offset;
            if (index >= 0 && target >= 0 && target < Model.IncludedTestCases.Count)
                Model.IncludedTestCases.Move(index, target);
        }
    }
}
