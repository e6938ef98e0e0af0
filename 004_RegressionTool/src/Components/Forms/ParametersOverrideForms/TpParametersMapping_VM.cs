/*
 * Lists every test case parameter that can be mapped next to the ones currently mapped, both as
 * record view models, and lets commands move entries between the two. Saved records are turned
 * back into view models by looking up their test case and parameter, so records that no longer
 * match are dropped. Apply passes a copy of the mapping to subscribers and then raises Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>
    /// Edits which parameters of a test plan's test cases one test plan parameter is passed to.
    /// </summary>
    public class TpParametersMapping_VM : NotifyPropertyChangedHelper
    {
        private SimpleCommand _AddCommand;
        private SimpleCommand _RemoveCommand;
        private SimpleCommand _ApplyCommand;
        private SimpleCommand _CloseCommand;

        public event Action<IEnumerable<TpParameterMappingRecord_VM>> Apply;
        public event Action Close;

        /// <summary>Every parameter of every test case of the plan that the parameter can be mapped to.</summary>
        public IEnumerable<TpParameterMappingRecord_VM> AvailableRecords { get; private set; }
        public ObservableCollection<TpParameterMappingRecord_VM> Mapping { get; private set; }
        public TpParameterMappingRecord_VM SelectedAvailableRecord { get; set; }
        public TpParameterMappingRecord_VM SelectedRecord { get; set; }

        public SimpleCommand AddCommand
        {
            get
            {
                return _AddCommand ?? (_AddCommand = new SimpleCommand(obj =>
                {
                    // Loaded records are objects built by BuildMappingVM, separate from those in
                    // AvailableRecords, so duplicates are checked with the comparer
                    // TpParameterMappingRecord_EC rather than by reference. With nothing selected,
                    // nothing is added.
                    if (SelectedAvailableRecord != null && !Mapping.Contains(SelectedAvailableRecord, TpParameterMappingRecord_EC.GetInstance()))
                        Mapping.Add(SelectedAvailableRecord);
                }));
            }
        }

        public SimpleCommand RemoveCommand
        {
            // With nothing selected, Remove gets null and changes nothing.
            get { return _RemoveCommand ?? (_RemoveCommand = new SimpleCommand(obj => Mapping.Remove(SelectedRecord))); }
        }

        public SimpleCommand ApplyCommand
        {
            get
            {
                return _ApplyCommand ?? (_ApplyCommand = new SimpleCommand(obj =>
                {
                    try
                    {
                        // Close is raised only if every Apply handler returns normally. If one
                        // throws, the error is reported and the window stays open for another try.
                        Apply?.Invoke(Mapping.ToList());
                        Close?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        DialogService.ReportException("Failed to apply parameters mapping", ex);
                    }
                }));
            }
        }

        public SimpleCommand CloseCommand
        {
            get { return _CloseCommand ?? (_CloseCommand = new SimpleCommand(obj => Close?.Invoke())); }
        }

        public TpParametersMapping_VM(IEnumerable<TestCaseSummary> testCases, IEnumerable<TpParameterMappingRecord> mapping)
        {
            // Each parameter of each test case becomes one available record, in test case order;
            // for example, two test cases with three and two parameters give five records. The
            // list is built once, when the view model is created.
            AvailableRecords = testCases.SelectMany(tc => tc.GetTcLaunchParameters().Select(p => new TpParameterMappingRecord_VM(tc, p))).ToList();
            Mapping = new ObservableCollection<TpParameterMappingRecord_VM>(BuildMappingVM(mapping, testCases));
        }

        /// <summary>The records whose test case and parameter are still in the plan; the others are dropped.</summary>
        public static IEnumerable<TpParameterMappingRecord_VM> BuildMappingVM(IEnumerable<TpParameterMappingRecord> mapping, IEnumerable<TestCaseSummary> testCases)
        {
            var result = new List<TpParameterMappingRecord_VM>();
            foreach (var record in mapping)
            {
                // Lookup is by test case ID and then by parameter name, and the first match wins.
                // If the test case or its parameter is no longer found, the lookup yields null and
                // the record is skipped.
                var testCase = testCases.FirstOrDefault(x => x.ID == record.TestCaseId);
                var parameter = testCase?.GetTcLaunchParameters().FirstOrDefault(x => x.Name == record.ParameterName);
                if (parameter != null)
                    result.Add(new TpParameterMappingRecord_VM(testCase, parameter));
            }
            return result;
        }
    }
}
