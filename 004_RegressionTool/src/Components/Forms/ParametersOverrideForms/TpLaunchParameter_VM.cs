/*
 * Wraps a TpLaunchParameter model for editing. Scalar properties pass straight through to the
 * model, while the mapping is kept as a list of view-model records that is stored on both sides.
 * Mapping edits arrive through the dialog's Apply event and go through ChangeParameterMapping,
 * which derives the allowed values and the custom-value flag from the bound physical parameters.
 * Test cases are not held; they are pulled from the supplied delegate at construction and each
 * time the dialog opens.
 */
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    public class TpLaunchParameter_VM : NotifyPropertyChangedHelper
    {
        private RelayCommand _OpenParametersMappingDialogCmd;
        private RelayCommand _OpenAvailableValuesDialogCmd;

        #region Properties

        public RelayCommand OpenParametersMappingDialogCmd
        {
            get
            {
                // Any exception while building or showing the dialog is reported through
                // DialogService instead of leaving the command.
                return _OpenParametersMappingDialogCmd ?? (_OpenParametersMappingDialogCmd = new RelayCommand(obj =>
                {
                    try
                    {
                        OpenParameterMappingView();
                    }
                    catch (Exception exc)
                    {
                        DialogService.ReportException("Failed to open parameters mapping dialog", exc);
                    }
                }));
            }
        }

        public RelayCommand OpenAvailableValuesDialogCmd
        {
            get
            {
                return _OpenAvailableValuesDialogCmd ?? (_OpenAvailableValuesDialogCmd = new RelayCommand(obj =>
                {
                    try
                    {
                        OpenAvailableValuesDialog();
                    }
                    catch (Exception exc)
                    {
                        DialogService.ReportException("Failed to open parameters mapping dialog", exc);
                    }
                }));
            }
        }

        public TpLaunchParameter Model { get; }

        public string Name
        {
            get { return Model.Name; }
            set { Model.Name = value; }
        }

        public string Value
        {
            get { return Model.Value; }
            set { Model.Value = value; }
        }

        public string DefaultValue
        {
            get { return Model.DefaultValue; }
            set { Model.DefaultValue = value; }
        }

        public bool IsCustomValueAllowed
        {
            get { return Model.IsCustomValueAllowed; }
            set { Model.IsCustomValueAllowed = value; }
        }

        public string Description
        {
            get { return Model.Description; }
            set { Model.Description = value; }
        }

        public IEnumerable<TpParameterMappingRecord_VM> Mapping
        {
            get { return _Mapping; }
            set
            {
                _Mapping = value;
                NotifyPropertyChanged(nameof(Mapping));
                NotifyPropertyChanged(nameof(Mapping_DisplayText));
            }
        }
        /// <summary>
        /// Formats each record as {test case name,parameter name} and joins them with a comma and
        /// space, e.g. two records give "{Login,Timeout}, {Logout,Retries}". The Mapping setter
        /// raises this together with Mapping.
        /// </summary>
        public string Mapping_DisplayText
        {
            get
            {
                return (Mapping != null) ?
                    string.Join(", ", Mapping.Select(x => "{" + x.TestCase.Name + "," + x.Parameter.Name + "}")) :
                    string.Empty;
            }
        }

        public IEnumerable<string> AvailableValues
        {
            get { return Model.AvailableValues; }
            set { Model.AvailableValues = value; }
        }
        /// <summary>
        /// Reads the model's list rather than the wrapper property. The constructor's
        /// PropertyChanged handler re-raises this whenever the model reports AvailableValues.
        /// </summary>
        public string AvailableValues_DisplayText
        {
            get
            {
                return (Model.AvailableValues != null) ?
                    string.Join(", ", Model.AvailableValues) : string.Empty;
            }
        }

        /// <summary>
        /// The getter is private, so only this class can pull the test case list; outside code can
        /// only replace the delegate.
        /// </summary>
        public Func<IEnumerable<TestCaseSummary_VM>> GetTestCasesList
        {
            private get { return _GetTestCasesList; }
            set { _GetTestCasesList = value; }
        }
        private Func<IEnumerable<TestCaseSummary_VM>> _GetTestCasesList;
        private IEnumerable<TpParameterMappingRecord_VM> _Mapping;

        #endregion

        #region Constructors

        public TpLaunchParameter_VM(Func<IEnumerable<TestCaseSummary_VM>> getTestCasesList)
            : this(new TpLaunchParameter(), getTestCasesList)
        {
        }

        public TpLaunchParameter_VM(TpLaunchParameter model, Func<IEnumerable<TestCaseSummary_VM>> getTestCasesList)
        {
            if (getTestCasesList == null) { throw new ArgumentNullException(nameof(getTestCasesList)); }
            GetTestCasesList = getTestCasesList;

            if (model == null) { throw new ArgumentNullException(nameof(model)); }
            Model = model;
            var testCases = GetTestCasesList();
            Mapping = TpParametersMapping_VM.BuildMappingVM(Model.Mapping, testCases.Select(x=>x.Model));

            // Model change names are re-raised unchanged, which works for bindings because the
            // wrapper properties use the same names as the model's.
            Model.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);
                if (e.PropertyName == nameof(AvailableValues))
                {
                    NotifyPropertyChanged(nameof(AvailableValues_DisplayText));
                }
            };
        }

        /// <summary>
        /// Starts from an empty model and fills it through ChangeParameterMapping. This path leaves
        /// GetTestCasesList unset and does not subscribe to model changes.
        /// </summary>
        public TpLaunchParameter_VM(string name, IEnumerable<TpParameterMappingRecord_VM> mapping)
        {
            Model = new TpLaunchParameter();
            Name = name;
            ChangeParameterMapping(mapping);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the mapping and recomputes the allowed values from the physical parameters it
        /// binds. If a WarningException is thrown, nothing has changed yet, because all state is
        /// written after the checks.
        /// </summary>
        public void ChangeParameterMapping(IEnumerable<TpParameterMappingRecord_VM> newMapping)
        {
            if (newMapping == null) throw new ArgumentNullException(nameof(newMapping));

            //remove duplicates
            newMapping = newMapping.Distinct(TpParameterMappingRecord_EC.GetInstance());

            IEnumerable<string> newValues = null;
            // If any bound parameter forbids custom values, only values that every restricted
            // parameter accepts are allowed: A {x,y,z} and B {y,z,w} give {y,z} with custom values
            // off. Parameters that allow custom values are ignored here.
            if (newMapping.Any(x => !x.Parameter.IsCustomValueAllowed))
            {
                foreach (var parameter in newMapping.Select(x=>x.Parameter).Where(x=>!x.IsCustomValueAllowed))
                {
                    //calculate available values as intersection between all bound to current parameter physical parameters
                    newValues = newValues != null ? newValues.Intersect(parameter.AvailableValues) : parameter.AvailableValues;
                }
                if (!newValues.Any())
                {
                    throw new WarningException("Defined mapping for parameter '" + Name + "' contains a list of parameters with disjoint sets of possible values!");
                }

                // Distinct matters when there is only one restricted parameter, since its list is
                // taken as-is; {x,x,y} becomes {x,y}.
                AvailableValues = newValues.Distinct();
                IsCustomValueAllowed = false;
            }
            else
            {
                //calculate available values as union across all bound to current parameter physical parameters
                foreach (var parameter in newMapping.Select(x => x.Parameter))
                {
                    newValues = newValues != null ? newValues.Union(parameter.AvailableValues) : parameter.AvailableValues;
                }

                // With no restricted parameter, the union of all lists is offered and custom
                // values are on. An empty mapping skips the loop and leaves an empty list.
                AvailableValues = (newValues ?? Enumerable.Empty<string>()).Distinct();
                IsCustomValueAllowed = true;
            }
            // IsEndpoint is only raised here and never cleared, so it stays true once any mapped
            // parameter was an endpoint. TpLaunchParameter uses it to translate endpoint values
            // when serializing.
            if(newMapping.Select(x=>x.Parameter).Any(x=>x.IsEndpoint))
            {
                this.Model.IsEndpoint = true;
            }
            // ToList runs the Distinct query once, so later reads of Mapping see a fixed list; the
            // setter also refreshes Mapping_DisplayText.
            Mapping = newMapping.ToList();
            // The model gets the underlying records, so its Serialize writes the same mapping the
            // view shows.
            Model.Mapping = Mapping != null ? Mapping.Select(x => x.Model) : Enumerable.Empty<TpParameterMappingRecord>();
        }

        public void OpenParameterMappingView()
        {
            IEnumerable<TestCaseSummary_VM> testCases = null;
            if (GetTestCasesList != null)
            {
                testCases = GetTestCasesList();
            }
            var vm = new TpParametersMapping_VM(testCases.Select(x => x.Model), Model.Mapping);
            // Applying in the dialog goes through ChangeParameterMapping, so the derived values
            // and the endpoint flag are recomputed the same way as elsewhere.
            vm.Apply += newMapping =>
            {
                ChangeParameterMapping(newMapping);
            };
            var view = new TpParametersMappingView(vm);

            vm.Close += () => Window.GetWindow(view)?.Close();

            WindowOptions options = new WindowOptions()
            {
                Title = "Parameters Mapping",
                SizeType = WindowOptions.SizeTypeEnum.OwnerRelative
            };

            DialogService.ShowDialog(view, options);
        }
        /// <summary>
        /// The form starts from the model's list. Applied values replace AvailableValues without
        /// touching the mapping or IsCustomValueAllowed.
        /// </summary>
        private void OpenAvailableValuesDialog()
        {
            AvailableValuesForm avForm = new AvailableValuesForm(this.Model.AvailableValues);
            avForm.Apply_Click += (newValues) =>
            {
                AvailableValues = newValues;
            };

            WindowOptions options = new WindowOptions()
            {
                Title = "Available Values",
                SizeType = WindowOptions.SizeTypeEnum.OwnerRelative
            };
            DialogService.ShowDialog(avForm, options);
        }

        #endregion
    }
}
