/*
 * Keeps an observable list of parameter view models for binding and mirrors it into the model.
 * Every change to the list rebuilds the model's parameter list in the same order. The test case
 * source is handed on to each parameter view model as a function, not as a fixed list.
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
    /// <summary>The parameters of a test plan being edited; adding and removing them changes the plan's interface.</summary>
    public class TpExternalInterface_VM : NotifyPropertyChangedHelper
    {
        private readonly Func<IEnumerable<TestCaseSummary_VM>> _GetTestCasesList;
        private SimpleCommand _AddParameterCommand;
        private SimpleCommand _RemoveParameterCommand;

        public TpExternalInterface Model { get; private set; }
        public ObservableCollection<TpLaunchParameter_VM> Parameters { get; private set; }
        public TpLaunchParameter_VM SelectedParameter { get; set; }

        public SimpleCommand AddParameterCommand
        {
            // Each command is created on first read and reused after that. New parameters get the
            // same test case source as the loaded ones.
            get { return _AddParameterCommand ?? (_AddParameterCommand = new SimpleCommand(obj => Parameters.Add(new TpLaunchParameter_VM(_GetTestCasesList)))); }
        }

        public SimpleCommand RemoveParameterCommand
        {
            // With nothing selected, Remove gets null, finds no match and raises no change, so the
            // list and the model stay as they are.
            get { return _RemoveParameterCommand ?? (_RemoveParameterCommand = new SimpleCommand(obj => Parameters.Remove(SelectedParameter))); }
        }

        public TpExternalInterface_VM(TpExternalInterface model, Func<IEnumerable<TestCaseSummary_VM>> getTestCasesList)
        {
            Model = model;
            _GetTestCasesList = getTestCasesList;
            Parameters = new ObservableCollection<TpLaunchParameter_VM>(model.Parameters.Select(x => new TpLaunchParameter_VM(x, getTestCasesList)));
            Parameters.CollectionChanged += (s, e) =>
            {
                // Clearing and refilling keeps the model's list object itself while matching the
                // view's order after any add, remove or move.
                Model.Parameters.Clear();
                Model.Parameters.AddRange(Parameters.Select(x => x.Model));
            };
        }
    }
}
