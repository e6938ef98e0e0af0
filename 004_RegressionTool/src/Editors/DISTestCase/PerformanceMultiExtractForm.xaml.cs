/*
 * Edits the list of simple extracts that make up a complex extract and returns them as a new
 * ComplexExtract. The constructor loads the extracts and registers each one in two label panels,
 * then sets IsPerformance before RequestType, because both setters change the same grid columns.
 * The panels group extracts by the display label built from their run and user counts or from
 * their parameter set. Reference counts and an extract-to-label map keep the panels in step as
 * extracts are edited, dropped on or deleted. Dropping a label on a row copies its values into
 * that extract, and dropping a row reorders the list. Apply runs the validation for the current
 * mode and request type, then raises SaveForm and closes the window.
 */
#region Classes

using SolmeNex.Core;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DragEventArgs = System.Windows.DragEventArgs;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>
    ///     Interaction logic for PerformanceMultiExtractForm.xaml
    /// </summary>
    public partial class PerformanceMultiExtractForm : UserControl, INotifyPropertyChanged
    {        
        #region Properties
        /// <summary>
        /// Characters rejected in extract names by the REST validation; the same list is joined
        /// with ", " into that error message.
        /// </summary>
        public static List<char> InvalidNameChars = new List<char>() { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
        /// <summary>
        /// Bound rows of the grid; their order is the order of the extracts and is changed only by
        /// reorderExtracts, and GetExtracts hands back this same collection.
        /// </summary>
        public ObservableCollection<SimpleExtract> Extracts { get; set; } = new ObservableCollection<SimpleExtract>();
        /// <summary>
        /// Read from GlobalConfigs.toolbarInfo on every access, so it reflects the current value;
        /// null means no Swagger is available, which blocks REST.
        /// </summary>
        private Swagger _Swagger { get { return GlobalConfigs.toolbarInfo.Swagger; } }

        /// <summary>
        /// Raised only by ApplyButton_Click, after validation passes and before the hosting window
        /// closes.
        /// </summary>
        public EventHandler SaveForm;
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Fields

        /// <summary>
        /// One entry per distinct performance display label, shown in PerfomanceLabelsListView once
        /// the constructor binds it.
        /// </summary>
        private ObservableCollection<PerfomanceLabel> perfomanceLabelsCollection = new ObservableCollection<PerfomanceLabel>();
        private ObservableCollection<ParameterLabel> parametersLabelsCollection = new ObservableCollection<ParameterLabel>();

        /// <summary>
        /// How many extracts currently share each parameter display label; an entry is removed when
        /// its count would reach zero, so a present key always means at least one extract uses it.
        /// </summary>
        private Dictionary<string, int> counterIndexesOfParameterLabel = new Dictionary<string, int>();
        /// <summary>
        /// The display label each extract is counted under, needed to decrement the right counter
        /// when the extract's values change or it is deleted.
        /// </summary>
        private Dictionary<SimpleExtract, string> mappingExtractToParameterLabel = new Dictionary<SimpleExtract, string>();

        /// <summary>
        /// Performance-label counterparts of the two parameter-label dictionaries above, kept by
        /// the same rules.
        /// </summary>
        private Dictionary<string, int> counterIndexesOfPerfomanceLabel = new Dictionary<string, int>();
        private Dictionary<SimpleExtract, string> mappingExtractToPerfomanceLabel = new Dictionary<SimpleExtract, string>();

        private RequestType _RequestType = RequestType.ExtractorWorkflow;
        private bool _IsPerformance = false;

        /// <summary>
        /// One or more ASCII letters, digits, underscores or hyphens, so an empty name or one with
        /// spaces fails; used only by performance-mode validation.
        /// </summary>
        private Regex _NameAndDescRegex = new Regex(@"^[A-Za-z0-9_-]+$");
        #endregion

        /// <summary>
        /// Switching the request type changes which grid columns and output-format cells are
        /// available when not in performance mode.
        /// </summary>
        public RequestType RequestType
        {
            get
            {
                return _RequestType;
            }
            set
            {
                #region swagger
                // When REST is chosen without Swagger, a warning is shown and _RequestType keeps
                // its old value, yet the column update below uses the requested value and
                // PropertyChanged is still raised.
                if (value == RequestType.REST && _Swagger == null) { DialogService.ReportWarning("Swagger on region is unavailable or missing"); }
                else { _RequestType = value; }
                #endregion

                // In performance mode the IsPerformance setter alone decides column visibility.
                if (IsPerformance == false)
                {
                    foreach (var column in Grid.Columns)
                    {
                        // Columns are matched by header text, so renaming a header in the XAML
                        // silently stops these rules from applying to it.
                        string header = column.Header.ToString();
                        // Output Format appears for REST and SOAP; Service, Sync and Timeout only
                        // for SOAP; Name for SOAP and REST.
                        if (header == "Output Format") { column.Visibility = (value == RequestType.REST || value == RequestType.SOAP) ? Visibility.Visible : Visibility.Collapsed; }
                        if (header ==  "Service" || header == "Sync" || header == "Timeout") { column.Visibility = (value == RequestType.SOAP) ? Visibility.Visible : Visibility.Collapsed; }
                        if (header == "Name") { column.Visibility = (value == RequestType.SOAP || value == RequestType.REST) ? Visibility.Visible : Visibility.Collapsed; }
                    }
                    // Every REST extract may edit its output format; under SOAP only extracts
                    // whose ServiceType is ExtractService may, and under any other type none may.
                    foreach (SimpleExtract extract in Extracts) { extract.OutputFormat_IsEnabled = (value == RequestType.REST) || (value == RequestType.SOAP && extract.ServiceType == ServiceType.ExtractService); }
                }

                NotifyPropertyChanged("RequestType");
            }
        }

        public bool IsPerformance
        {
            get
            {
                return _IsPerformance;
            }
            set
            {
                // The field is set before the loop so that the RequestType and IsPerformance
                // getters read the new state while columns are recomputed.
                _IsPerformance = value;

                var performanceVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                var nonPerformanceVisibility = value ? Visibility.Collapsed : Visibility.Visible;

                NotifyPropertyChanged("IsPerformance");

                foreach (var column in Grid.Columns)
                {
                    string header = column.Header.ToString();
                    // The Description column keeps whatever visibility it already has in both
                    // modes.
                    if (header == "Description") { continue; }
                    if (value == true)
                    {
                        // Performance mode hides the four SOAP and output columns and shows every
                        // other column.
                        column.Visibility = (
                                                header == "Service" ||
                                                header == "Output Format" ||
                                                header == "Sync" ||
                                                header == "Timeout"
                                            ) ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        // Outside performance mode only Feed Type, Parameters and the header-less
                        // column are shown, plus Name and Output Format under REST; the
                        // RequestType setter then adds the SOAP columns when needed, e.g. under
                        // SOAP it re-shows Name, Output Format, Service, Sync and Timeout.
                        column.Visibility = (
                                                header == "Feed Type" ||
                                                header == "Parameters" ||
                                                header == "" ||
                                                (RequestType == RequestType.REST && (header == "Name" || header == "Output Format"))
                                            ) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                // The request type selector exists only outside performance mode, and the label
                // panel with its splitter only inside it.
                RequestTypePanel.Visibility = nonPerformanceVisibility;
                PerfomanceLabelsSplitter.Visibility = performanceVisibility;
                LabelsGrid.Visibility = performanceVisibility;
            }

        }

        /// <summary>
        /// Builds the form from an existing model; label bookkeeping is filled before the UI
        /// exists, and the ItemsSource bindings are attached last.
        /// </summary>
        public PerformanceMultiExtractForm(ComplexExtract extractModel)
        {
            Extracts.Clear();

            foreach (var item in extractModel.Extracts)
            {
                Extracts.Add(item);

                // Every loaded extract is offered a performance label, but a parameter label only
                // if it has at least one parameter.
                addPerfomanceLabel(item);
                if (item.Parameters.Count > 0) { addParameterLabel(item); }
            }

            // Must run before the two setters below, which touch Grid, RequestTypePanel and the
            // label panel created here.
            InitializeComponent();

            // IsPerformance first, so that RequestType can refine the non-performance column
            // layout afterwards.
            IsPerformance = extractModel.IsPerformance;
            RequestType = extractModel.RequestType;

            PerfomanceLabelsListView.ItemsSource = perfomanceLabelsCollection;
            ParametersLabelsListView.ItemsSource = parametersLabelsCollection;
        }


        #region LabelsLogic

        #region Helpers

        /// <summary>
        /// Registers the extract under the label built from its RunsCount and UsersCount. An empty
        /// display label leaves the extract unmapped. The first extract with a given text adds the
        /// label object with count 1 and later ones only increment, so three extracts with equal
        /// counts give one list entry with count 3.
        /// </summary>
        private void addPerfomanceLabel(SimpleExtract extract)
        {
            var label = new PerfomanceLabel(extract.RunsCount, extract.UsersCount);

            if (string.IsNullOrEmpty(label.DisplayLabel)) { return; }

            if (!counterIndexesOfPerfomanceLabel.ContainsKey(label.DisplayLabel))
            {
                counterIndexesOfPerfomanceLabel[label.DisplayLabel] = 1;
                perfomanceLabelsCollection.Add(label);
            }
            else
            {
                counterIndexesOfPerfomanceLabel[label.DisplayLabel]++;
            }

            mappingExtractToPerfomanceLabel[extract] = label.DisplayLabel;
        }

        /// <summary>
        /// Same bookkeeping for parameter sets; the parameters are copied into a SortedDictionary,
        /// so the label holds them ordered by key and apart from the extract's own dictionary.
        /// </summary>
        private void addParameterLabel(SimpleExtract extract)
        {
            var label = new ParameterLabel() { Parameters = new SortedDictionary<string, string>(extract.Parameters) };

            if(string.IsNullOrEmpty(label.DisplayLabel)) { return; }

            if (!counterIndexesOfParameterLabel.ContainsKey(label.DisplayLabel))
            {
                counterIndexesOfParameterLabel[label.DisplayLabel] = 1;
                parametersLabelsCollection.Add(label);
            }
            else
            {
                counterIndexesOfParameterLabel[label.DisplayLabel]++;
            }

            mappingExtractToParameterLabel[extract] = label.DisplayLabel;
        }

        /// <summary>
        /// Requires the extract to be mapped, otherwise the indexer throws, which is why callers
        /// check ContainsKey first. The last user of a label removes its list entry and counter;
        /// otherwise the count drops by one. The mapping entry is removed in both cases.
        /// </summary>
        private void DeleteParameterLabel(SimpleExtract extract)
        {
            var displaylabel = mappingExtractToParameterLabel[extract];

            if (counterIndexesOfParameterLabel[displaylabel] == 1)
            {
                var label = parametersLabelsCollection.Where(x => x.DisplayLabel == displaylabel).FirstOrDefault();
                if (label != null) { parametersLabelsCollection.Remove(label); }

                counterIndexesOfParameterLabel.Remove(displaylabel);
            }
            else
            {
                counterIndexesOfParameterLabel[displaylabel]--;
            }

            mappingExtractToParameterLabel.Remove(extract);
        }

        /// <summary>
        /// Performance-label counterpart of DeleteParameterLabel, under the same precondition.
        /// </summary>
        private void DeletePerfomanceLabel(SimpleExtract extract)
        {
            var displaylabel = mappingExtractToPerfomanceLabel[extract];

            if (counterIndexesOfPerfomanceLabel[displaylabel] == 1)
            {
                var label = perfomanceLabelsCollection.Where(x => x.DisplayLabel == displaylabel).FirstOrDefault();
                if (label != null) { perfomanceLabelsCollection.Remove(label); }

                counterIndexesOfPerfomanceLabel.Remove(displaylabel);
            }
            else
            {
                counterIndexesOfPerfomanceLabel[displaylabel]--;
            }

            mappingExtractToPerfomanceLabel.Remove(extract);
        }

        /// <summary>
        /// Merges a parameter label into one extract: a key is taken only if the extract already
        /// has it or it is among the defaults prepared for the extract's feed type, and FeedType is
        /// never copied. E.g. extract {A:1}, defaults {A,B} and label {A:2,B:3,C:4} give {A:2,B:3}.
        /// </summary>
        private void copyParameterLabel(SimpleExtract extract, ParameterLabel label)
        {
            // Works on a copy so the extract's dictionary is replaced only once, after the merge.
            var selfParameters = new Dictionary<string, string>(extract.Parameters);

            var feedType = FeedTypeConverter.ObjectNameToFeedType(extract.ObjectName, ActionType.Extract);

            SortedDictionary<string, string> parameters = new SortedDictionary<string, string>();
            CustomExtractParametersForm form = new CustomExtractParametersForm(extract, IsPerformance);

            // If the feed type cannot be resolved from ObjectName, no defaults are prepared and
            // only keys the extract already has can be copied.
            if (!string.IsNullOrEmpty(feedType)) { form.PrepareDefaultParameters(feedType, parameters, Components.Helpers.WebServiceTypeEnum.SOAP); }

            foreach (var item in label.Parameters)
            {
                if ((parameters.ContainsKey(item.Key) || selfParameters.ContainsKey(item.Key)) && !item.Key.Equals("FeedType")) { selfParameters[item.Key] = item.Value; }
            }

            extract.Parameters = selfParameters;

            // The label is rebuilt from the merged result, not taken from the dropped label,
            // because the extract may have received only part of it.
            var newlabel = new ParameterLabel() { Parameters = new SortedDictionary<string, string>(extract.Parameters) };
            refreshParameterLabelsView(newlabel, extract);
        }

        /// <summary>
        /// Moves the extract from its current parameter label to the given one. An unmapped extract
        /// is registered fresh from its own parameters, and an unchanged text does nothing.
        /// Otherwise, if the extract was the old label's only user, that list entry is rewritten in
        /// place; if not, a new entry is added when the new text is not yet counted. Counts are
        /// then incremented for the new text and decremented for the old.
        /// </summary>
        private void refreshParameterLabelsView(ParameterLabel label, SimpleExtract extract)
        {
            if (mappingExtractToParameterLabel.ContainsKey(extract))
            {
                var displayLabel = mappingExtractToParameterLabel[extract];

                if (label.DisplayLabel == displayLabel) { return; }

                var labelForEdit = parametersLabelsCollection.Where(x => x.DisplayLabel == displayLabel).FirstOrDefault();
                if (labelForEdit != null)
                {
                    mappingExtractToParameterLabel[extract] = label.DisplayLabel;

                    // Captured before the increment, so it records whether the new text already
                    // had an entry before this move.
                    var isFindDisplayLabel = counterIndexesOfParameterLabel.ContainsKey(label.DisplayLabel);

                    if (counterIndexesOfParameterLabel.ContainsKey(displayLabel) && counterIndexesOfParameterLabel[displayLabel] == 1) { labelForEdit.Parameters = label.Parameters; }
                    else if (!counterIndexesOfParameterLabel.ContainsKey(label.DisplayLabel)) { parametersLabelsCollection.Add(label); }
                    incrementCountOfLabels(label.DisplayLabel);

                    decrementCountOfLabels(displayLabel);
                    // Runs when the old text has lost its last user and the new text already
                    // existed: the old entry, possibly rewritten above, would duplicate the
                    // existing one and is removed. E.g. alone on X and moving to an existing Y,
                    // the X entry goes and Y's count becomes 2.
                    if (!counterIndexesOfParameterLabel.ContainsKey(displayLabel) & isFindDisplayLabel) { parametersLabelsCollection.Remove(labelForEdit); }
                }
            }
            else { addParameterLabel(extract); }
        }

        /// <summary>
        /// Performance-label counterpart of refreshParameterLabelsView; a rewritten entry takes the
        /// new runs, users and display text.
        /// </summary>
        private void refreshPerfomanceLabelsView(PerfomanceLabel label, SimpleExtract extract)
        {
            if (mappingExtractToPerfomanceLabel.ContainsKey(extract))
            {
                var displayLabel = mappingExtractToPerfomanceLabel[extract];

                if (label.DisplayLabel == displayLabel) { return; }

                var labelForEdit = perfomanceLabelsCollection.Where(x => x.DisplayLabel == displayLabel).FirstOrDefault();
                if (labelForEdit != null)
                {
                    mappingExtractToPerfomanceLabel[extract] = label.DisplayLabel;

                    var isFindDisplayLabel = counterIndexesOfPerfomanceLabel.ContainsKey(label.DisplayLabel);

                    if (counterIndexesOfPerfomanceLabel.ContainsKey(displayLabel) && counterIndexesOfPerfomanceLabel[displayLabel] == 1)
                    {
                        labelForEdit.RunsCount = label.RunsCount;
                        labelForEdit.UsersCount = label.UsersCount;
                        labelForEdit.DisplayLabel = label.DisplayLabel;
                    }
                    else if (!counterIndexesOfPerfomanceLabel.ContainsKey(label.DisplayLabel)) { perfomanceLabelsCollection.Add(label); }
                    incrementCountOfPerfLabels(label.DisplayLabel);

                    decrementCountOfPerfLabels(displayLabel);
                    if (!counterIndexesOfPerfomanceLabel.ContainsKey(displayLabel) & isFindDisplayLabel) { perfomanceLabelsCollection.Remove(labelForEdit); }
                }
            }
            else { addPerfomanceLabel(extract); }
        }

        #endregion


        #endregion

        #region Get extract models

        /// <summary>
        /// Writes the feed type resolved from each ObjectName into the FeedType parameter,
        /// replacing any earlier value, then returns the live collection itself.
        /// </summary>
        public IEnumerable<SimpleExtract> GetExtracts()
        {
            string feedType = String.Empty;

            foreach (var extract in Extracts)
            {
                feedType = FeedTypeConverter.ObjectNameToFeedType(extract.ObjectName, ActionType.Extract);
                if (extract.Parameters.ContainsKey("FeedType")) { extract.Parameters["FeedType"] = feedType; }
                else { extract.Parameters.Add("FeedType", feedType); }
            }

            return Extracts;
        }

        /// <summary>
        /// Packages the current request type, mode and extracts, so the FeedType parameters are
        /// refreshed every time a model is taken.
        /// </summary>
        public ComplexExtract GetExtractModel()
        {
            IEnumerable<SimpleExtract> extracts = GetExtracts();
            return new ComplexExtract(RequestType, IsPerformance, extracts);
        }

        #endregion

        #region MouseEvents
        /// <summary>
        /// The row's delete icon: labels are released before the extract leaves the list so the
        /// counters stay in step with the rows.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataContext = (sender as Image).DataContext as SimpleExtract;
            if (dataContext == null) { return; }

            if (mappingExtractToParameterLabel.ContainsKey(dataContext)) { DeleteParameterLabel(dataContext); }
            if (mappingExtractToPerfomanceLabel.ContainsKey(dataContext)) { DeletePerfomanceLabel(dataContext); }

            Extracts.Remove(dataContext);
        }

        /// <summary>
        /// Without a baseline, the user picks one JSON file. Its root must be an array of at least
        /// two objects, and the property names of its first two elements, except "server", become
        /// baseline parameters once each in first-seen order. With a baseline, the editor reopens
        /// on the stored parameters and path.
        /// </summary>
        private void AddOrCustomizeJMeterBaseline(object sender, RoutedEventArgs e)
        {
            SimpleExtract extract = (sender as Button).DataContext as SimpleExtract;

            if (!extract.HasBaseline)
            {
                OpenFileDialog fileDialog = new OpenFileDialog
                {
                    Title = "Choose File",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = "JSON file|*.json",
                    Multiselect = false,
                    SupportMultiDottedExtensions = true
                };
                System.Windows.Forms.DialogResult dialogResult = fileDialog.ShowDialog();
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        List<string> propertyNames = new List<string>();
                        // Replaced before parsing, so a file that is too short or fails to parse
                        // leaves an empty list while HasBaseline stays false.
                        extract.BaselineParameters = new List<BaselineParameter>();

                        JArray jsonArray = JArray.Parse(File.ReadAllText(fileDialog.FileName));
                        // Fewer than two elements ends here without opening the editor or
                        // reporting anything.
                        if (jsonArray.Count < 2) { return; }

                        // The cast throws if the element is not an object; any exception in this
                        // block is swallowed by the catch below and no editor opens.
                        JObject before = (JObject)jsonArray[0];
                        foreach (JProperty prop in before.Properties())
                        {
                            string propertyName = prop.Name;
                            if (!propertyNames.Contains(propertyName) && propertyName != "server")
                            {
                                propertyNames.Add(propertyName);
                                extract.BaselineParameters.Add(new BaselineParameter(propertyName));
                            }
                        }
                        JObject after = (JObject)jsonArray[1];
                        foreach (JProperty prop in after.Properties())
                        {
                            string propertyName = prop.Name;
                            if (!propertyNames.Contains(propertyName) && propertyName != "server")
                            {
                                propertyNames.Add(propertyName);
                                extract.BaselineParameters.Add(new BaselineParameter(propertyName));
                            }
                        }

                        OpenJMeterBaselineEditor(extract.BaselineParameters, extract, fileDialog.FileName);
                    }
                    catch { }
                }
            }
            else
            {
                OpenJMeterBaselineEditor(extract.BaselineParameters, extract, extract.BaselineFilePath);
            }
        }

        /// <summary>
        /// Opens the baseline editor; the extract is changed only when the editor raises SaveForm,
        /// which copies the parameters and path and marks the baseline present.
        /// </summary>
        private void OpenJMeterBaselineEditor(List<BaselineParameter> parameters, SimpleExtract extract, string baselineFilePath)
        {
            JMeterBaselineEditor form = new JMeterBaselineEditor(parameters, baselineFilePath);
            EventHandler ApplyButton_Click = null;

            ApplyButton_Click = (object obj, EventArgs args) =>
            {
                PopupGlobalChildWindow.Closed -= ApplyButton_Click;
                extract.BaselineParameters = form.GetParameters().ToList();
                extract.BaselineFilePath = form.BaselineFilePath;
                extract.HasBaseline = true;
            };
            form.SaveForm += ApplyButton_Click;

            var opt = new WindowOptions() { Title = "JMeter Baseline Editor", SizeType = WindowOptions.SizeTypeEnum.OwnerRelative, Width = 1, Height = 1 };
            DialogService.ShowDialog(form, opt);
        }

        /// <summary>
        /// Opens the parameter dialog for one row. On apply the dialog writes its values into the
        /// extract, then both labels are recomputed: a non-empty label text moves the extract to
        /// it, and an empty text releases its current label. The parameter label is left alone when
        /// the extract has no parameters.
        /// </summary>
        private void CustomizeParameters(object sender, RoutedEventArgs e)
        {
            SimpleExtract extract = (sender as Button).DataContext as SimpleExtract;

            CustomExtractParametersForm form = new CustomExtractParametersForm(extract, IsPerformance);
            form.Apply_Click += (Dictionary<string, string> parameters) => 
            {
                form.GetAllValues(extract);

                if (extract.Parameters.Count > 0)
                {
                    var label = new ParameterLabel() { Parameters = new SortedDictionary<string, string>(extract.Parameters) };

                    if (!string.IsNullOrEmpty(label.DisplayLabel)) { refreshParameterLabelsView(label, extract); }
                    else if (mappingExtractToParameterLabel.ContainsKey(extract)) { DeleteParameterLabel(extract); }
                }

                var performanceLabel = new PerfomanceLabel(extract.RunsCount, extract.UsersCount);

                if (!string.IsNullOrEmpty(performanceLabel.DisplayLabel)) { refreshPerfomanceLabelsView(performanceLabel, extract); }
                else if (mappingExtractToPerfomanceLabel.ContainsKey(extract)) { DeletePerfomanceLabel(extract); }
            };
            var opt = new WindowOptions() { Title = "Custom Workflow Parameters", SizeType = WindowOptions.SizeTypeEnum.OwnerRelative, Width = 1, Height = 1 };
            DialogService.ShowDialog(form, opt);
        }
        #endregion

        #region CounterIndexes

        #region ParametersLablesCounter
        /// <summary>
        /// Creates the counter at 1 or increments it.
        /// </summary>
        private void incrementCountOfLabels(string displayLabel)
        {
            if (counterIndexesOfParameterLabel.ContainsKey(displayLabel)) { counterIndexesOfParameterLabel[displayLabel]++; }
            else { counterIndexesOfParameterLabel[displayLabel] = 1; }
        }

        /// <summary>
        /// Requires the key to exist; removal at 1 keeps the counters free of zero values.
        /// </summary>
        private void decrementCountOfLabels(string displayLabel)
        {
            if (counterIndexesOfParameterLabel[displayLabel] == 1) { counterIndexesOfParameterLabel.Remove(displayLabel); }
            else { counterIndexesOfParameterLabel[displayLabel]--; }
        }
        #endregion

        #region PerfomanceLablesCounter
        /// <summary>
        /// Performance-label counterparts of the two parameter-label counter helpers above.
        /// </summary>
        private void incrementCountOfPerfLabels(string displayLabel)
        {
            if (counterIndexesOfPerfomanceLabel.ContainsKey(displayLabel)) { counterIndexesOfPerfomanceLabel[displayLabel]++; }
            else { counterIndexesOfPerfomanceLabel[displayLabel] = 1; }
        }

        private void decrementCountOfPerfLabels(string displayLabel)
        {
            if (counterIndexesOfPerfomanceLabel[displayLabel] == 1) { counterIndexesOfPerfomanceLabel.Remove(displayLabel); }
            else { counterIndexesOfPerfomanceLabel[displayLabel]--; }
        }
        #endregion

        #endregion

        #region Validation
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks the key handled, which blocks it, unless it is an unshifted digit, a letter,
            // Backspace, Delete, Left, Right or OemMinus. Letters pass with any modifier; digits
            // are refused only when the modifiers are exactly Shift.
            e.Handled = !(((e.Key >= Key.D0) && (e.Key <= Key.D9) && Keyboard.Modifiers != ModifierKeys.Shift) ||
                ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9) && Keyboard.Modifiers != ModifierKeys.Shift) ||
                ((e.Key >= Key.A) && (e.Key <= Key.Z)) ||
                (e.Key == Key.Back) || (e.Key == Key.Delete) ||
                (e.Key == Key.Left) || (e.Key == Key.Right)||
                (e.Key == Key.OemMinus));
        }

        /// <summary>
        /// On success SaveForm is raised and the hosting window is closed; on failure the message
        /// is shown and the window stays open.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            string errorMsg;
            if (ValidateExtracts(out errorMsg))
            {
                SaveForm?.Invoke(sender, e);
                Window.GetWindow(this).Close();
            }
            else { DialogService.ReportException(errorMsg); }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Runs the checks for the current mode in order and stops at the first failure with its
        /// message; an empty Extracts list passes every check.
        /// </summary>
        public bool ValidateExtracts(out string errorMessage)
        {
            errorMessage = string.Empty;

            if (IsPerformance)
            {
                if (Extracts.Any(x => string.IsNullOrEmpty(FeedTypeConverter.ObjectNameToFeedType(x.ObjectName, ActionType.Extract))))
                {
                    errorMessage = "Some extracts contain incorrect or empty Feed Type";
                    return false;
                }
                // Names are compared with ==, which is case-sensitive, so "Abc" and "abc" count as
                // unique.
                if (Extracts.Any(x => string.IsNullOrEmpty(x.Name) || Extracts.Any(y => (x != y && x.Name == y.Name))))
                {
                    errorMessage = "Some extracts contain empty or non-unique Name";
                    return false;
                }
                if (Extracts.Any(x => _NameAndDescRegex.IsMatch(x.Name) == false))
                {
                    errorMessage = "Some extract names contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _";
                    return false;
                }

                if (Extracts.Any(x => x.Name.Contains(" ")))
                {
                    errorMessage = "Some extracts contain 'whitespace' in their name";
                    return false;
                }
            }
            else
            {
                if (RequestType == RequestType.REST)
                {
                    if (Extracts.Any(x => String.IsNullOrEmpty(x.Name))) { errorMessage = "Some extracts have empty Name"; return false; }
                    if (Extracts.Any(x => string.IsNullOrEmpty(FeedTypeConverter.ObjectNameToFeedType(x.ObjectName, ActionType.Extract))))
                    {
                        errorMessage = "Some extracts contain incorrect or empty Feed Type";
                        return false;
                    }

                    #region swagger
                    if (_Swagger == null) { errorMessage = "Swagger on region is unavailable or missing."; return false; }
                    // Relies on the empty-name check above having already rejected null names.
                    if (Extracts.Any(x => InvalidNameChars.Any(y => x.Name.Contains(y)))) { errorMessage = "Some extract names contains invalid characters. The following characters are not allowed: " + string.Join(", ", InvalidNameChars); return false; }
                    // This check uses each extract's FeedType property, while the earlier checks
                    // resolve from ObjectName; the message lists ObjectName values.
                    if (Extracts.Any(x => _Swagger.GetRESTResourceForFeedType(x.FeedType) == null))
                    {
                        var Missing = Extracts.Where(x => _Swagger.GetRESTResourceForFeedType(x.FeedType) == null).Select(x => x.ObjectName);
                        errorMessage = "The following feed types do not present in Swagger on the region: " + string.Join(", ", Missing) + ".";
                        return false;
                    }
                    // An extract whose feed type has an empty parameter list in Swagger fails, and
                    // the error message lists the ObjectName of each such extract.
                    if (Extracts.Any(x => _Swagger.GetParametersList(x.FeedType, WebServiceTypeEnum.SOAP).Count == 0))
                    {
                        var Missing = Extracts.Where(x => _Swagger.GetParametersList(x.FeedType, WebServiceTypeEnum.SOAP).Count == 0).Select(x => x.ObjectName);
                        errorMessage = "There are no parameters defined in Swagger on the region for the following feed types: " + string.Join(", ", Missing) + ".";
                        return false;
                    }
                    #endregion
                }
                else if (RequestType == RequestType.SOAP)
                {
                    // SOAP needs only a resolvable feed type for each extract.
                    if (Extracts.Any(x => string.IsNullOrEmpty(FeedTypeConverter.ObjectNameToFeedType(x.ObjectName, ActionType.Extract))))
                    {
                        errorMessage = "Some extracts contain incorrect or empty Feed Type";
                        return false;
                    }
                }
                else
                {
                    // For any other request type each ObjectName may appear only once, and each
                    // must resolve to a feed type.
                    if (Extracts.Any(x => Extracts.Any(y => (x != y && x.ObjectName == y.ObjectName)) ||
                        (string.IsNullOrEmpty(FeedTypeConverter.ObjectNameToFeedType(x.ObjectName, ActionType.Extract)))))
                    {
                        errorMessage = "Some extracts contain incorrect or non-unique Feed Type";
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region PerfomanceLabels

        #region Expander

        private void CollapsePerfomanceLabels_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CollapsePerfomanceLabels();
        }

        /// <summary>
        /// Shrinks the label panel to its expand strip; the splitter is disabled so the collapsed
        /// column cannot be dragged open.
        /// </summary>
        private void CollapsePerfomanceLabels()
        {
            PerfomanceLabelsSplitter.IsEnabled = false;
            ExpandPerfomanceLabelsColumn.Width = GridLength.Auto;
            PerfomanceLabelsInnerColumn.Width = GridLength.Auto;
            ExpanderColumn.Width = GridLength.Auto;

            PerfomanceLabelsGrid.Visibility = Visibility.Collapsed;
            ExpanderColumn.MinWidth = 0;
            PerfomanceLabelsExpandGrid.Visibility = Visibility.Visible;
        }

        private void ExpandPerfomanceLabels_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExpandPerfomanceLabels();
        }

        /// <summary>
        /// Restores a 1:2 star split between label panel and form; MinWidth 25 stops the panel
        /// being dragged to nothing, and the splitter is re-enabled last.
        /// </summary>
        private void ExpandPerfomanceLabels()
        {
            ExpanderColumn.Width = new GridLength(1, GridUnitType.Star);
            ExtractFormColumn.Width = new GridLength(2, GridUnitType.Star);
            PerfomanceLabelsInnerColumn.Width = new GridLength(1, GridUnitType.Star);
            ExpandPerfomanceLabelsColumn.Width = GridLength.Auto;

            PerfomanceLabelsGrid.Visibility = Visibility.Visible;
            ExpanderColumn.MinWidth = 25;
            PerfomanceLabelsExpandGrid.Visibility = Visibility.Collapsed;

            PerfomanceLabelsSplitter.IsEnabled = true;
        }

        #endregion

        #region ApplyToAll

        /// <summary>
        /// The menu item's DataContext is not the label, so the handler walks up the visual tree to
        /// the ContextMenu whose DataContext is; it returns if none is found. Each extract then
        /// takes the label's counts, so afterwards all of them are counted under this one label.
        /// </summary>
        private void PerfomanceLabels_Apply_To_All_Click(object sender, RoutedEventArgs e)
        {
            MenuItem perfomanceTag = sender as MenuItem;
            if (perfomanceTag == null) { return; }

            DependencyObject obj = perfomanceTag;
            while (obj != null && VisualTreeHelper.GetParent(obj) != null && !(obj is ContextMenu))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            ContextMenu cm = obj as ContextMenu;
            if (cm == null) return;

            var label = cm.DataContext as PerfomanceLabel;
            foreach (var item in Extracts)
            {
                item.UsersCount = label.UsersCount;
                item.RunsCount = label.RunsCount;

                refreshPerfomanceLabelsView(label, item);
            }
        }

        /// <summary>
        /// Applies a parameter label to every extract through copyParameterLabel, so each receives
        /// only keys it has or that are defaults for its feed type.
        /// </summary>
        private void ParametersLabels_Apply_To_All_Click(object sender, RoutedEventArgs e)
        {
            MenuItem parameterTag = sender as MenuItem;
            if (parameterTag == null) { return; }

            DependencyObject obj = parameterTag;
            while (obj != null && VisualTreeHelper.GetParent(obj) != null && !(obj is ContextMenu))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            ContextMenu cm = obj as ContextMenu;
            if (cm == null) return;

            var label = cm.DataContext as ParameterLabel;
            foreach (var item in Extracts) { copyParameterLabel(item, label); }
        }
        #endregion

        #region PreviewMouseLeftButton
        private void Label_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListViewItem)
            {
                ListViewItem dataContext = sender as ListViewItem;
                // DoDragDrop returns only when the drag ends, so the item is selected after the
                // drop has been handled.
                DragDrop.DoDragDrop(dataContext, dataContext.DataContext, DragDropEffects.Move);
                dataContext.IsSelected = true;
            }
        }
        #endregion

        #region DragOver
        /// <summary>
        /// Shared drop handler for rows, text boxes and autocomplete boxes; the payload type
        /// decides the action: a performance label copies its counts, a parameter label merges its
        /// parameters, and an extract reorders the list.
        /// </summary>
        private void PerfomanceLabel_Drop(object sender, DragEventArgs e)
        {
            SimpleExtract extract = null;
            if (sender is DataGridRow) { extract = (sender as DataGridRow).DataContext as SimpleExtract; }
            if (sender is TextBox) { extract = (sender as TextBox).DataContext as SimpleExtract; }
            if (sender is AutoCompleteTextBox) { extract = (sender as AutoCompleteTextBox).DataContext as SimpleExtract; }

            if (extract == null) { return; }

            PerfomanceLabel performanceLabel = e.Data.GetData(typeof(PerfomanceLabel)) as PerfomanceLabel;
            if (performanceLabel == null)
            {
                ParameterLabel parameterLabel = e.Data.GetData(typeof(ParameterLabel)) as ParameterLabel;
                
                if (parameterLabel != null) { copyParameterLabel(extract, parameterLabel); }
                else
                {
                    SimpleExtract droppedData = e.Data.GetData(typeof(SimpleExtract)) as SimpleExtract;
                    if (droppedData != null) { reorderExtracts(extract, droppedData); }
                }
            }
            else
            {
                extract.UsersCount = performanceLabel.UsersCount;
                extract.RunsCount = performanceLabel.RunsCount;

                refreshPerfomanceLabelsView(performanceLabel, extract);
            }
        }

        /// <summary>
        /// Here targetIndex is the dragged extract's position and sourceIndex the drop row's.
        /// Dragging down inserts after the row, then removes the old, unshifted position: [A,B,C,D]
        /// with A dropped on C gives [B,C,A,D]. Dragging up inserts at the row, and the old
        /// position has shifted by one: D dropped on B gives [A,D,B,C]. Dropping a row on itself
        /// leaves the list unchanged.
        /// </summary>
        private void reorderExtracts(SimpleExtract target, SimpleExtract droppedData)
        {
            int targetIndex = Extracts.IndexOf(droppedData);
            int sourceIndex = Extracts.IndexOf(target);

            if (targetIndex < sourceIndex)
            {
                Extracts.Insert(sourceIndex + 1, droppedData);
                Extracts.RemoveAt(targetIndex);
            }
            else
            {

                int removeIndex = targetIndex + 1;
                // Checked before the insert, so after it removeIndex is still within the grown
                // list.
                if (Extracts.Count + 1 > removeIndex)
                {
                    Extracts.Insert(sourceIndex, droppedData);
                    Extracts.RemoveAt(removeIndex);
                }
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Accepts every effect and marks the event handled so that the drop targets accept the
            // drop.
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        /// <summary>
        /// Dragging a row header carries the row's extract, which PerfomanceLabel_Drop treats as a
        /// reorder; the row is selected once the drag returns.
        /// </summary>
        private void TestCaseItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRowHeader tag = sender as DataGridRowHeader;
            DragDrop.DoDragDrop(tag, tag.DataContext, DragDropEffects.Move);
            (tag.TemplatedParent as DataGridRow).IsSelected = true;
        }

        #endregion

        #endregion

        private void AddExtract_Click(object sender, RoutedEventArgs e)
        {
            SimpleExtract model = new SimpleExtract();
            // A new row may edit its output format unless the request type is SOAP.
            model.OutputFormat_IsEnabled = (RequestType == RequestType.SOAP) ? false : true;
            Extracts.Add(model);
            // Only a performance label is registered here; a parameter label appears once
            // parameters are applied.
            addPerfomanceLabel(model);
        }
    }
}
