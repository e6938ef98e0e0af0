/*
 * Hosts an editor for a workflow profile whose rows are held by the ShapeRunViewModel set as
 * DataContext. The constructor hands the profile text, or the embedded sample, to ParseData. Edit
 * handlers compare each row with its DefItem and set its TextMode and brushes. Override means the
 * value equals the default, Custom means it differs, and Updated means there is no default value.
 * Run turns rows not in Updated mode into parameters and runs the workflow synchronously. Only on
 * success does it save the profile, refresh activity grids in open MTWindow windows, and close the
 * host window.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using Microsoft.Win32;
using TaskDialogInterop;
using Binding = System.Windows.Data.Binding;

#endregion

namespace MonitoringControls.Components {
    /// <summary>
    /// Interaction logic for AdvancedProfileDialog.xaml
    /// </summary>
    public partial class AdvancedProfileDialog : UserControl {
        /// <summary>
        /// Backing field for FileName. Run passes only the file name part of it as the workflow's
        /// name argument, while Upload appends the whole value to the workflows path.
        /// </summary>
        public string _fileName;

        public string FileName {
            get { return _fileName; }
            set { _fileName = value; }
        }
        /// <summary>
        /// Each execution flips WorkflowNameBox between read-only and editable, so two executions
        /// restore the starting state.
        /// </summary>
        public void Executed_Open(object sender, ExecutedRoutedEventArgs e) {
            WorkflowNameBox.IsReadOnly = !WorkflowNameBox.IsReadOnly;
        }

        /// <summary>
        /// The command is always enabled, so whatever input triggers it is never greyed out or
        /// ignored.
        /// </summary>
        public void CanExecute_Open(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }
        /// <summary>
        /// fileData defaults to EmbededTemplate, so a dialog built with no arguments shows the
        /// sample profile and an empty FileName.
        /// </summary>
        public AdvancedProfileDialog(string fileName = "", string fileData = EmbededTemplate) {
            InitializeComponent();
            FileName = fileName;

            // DataContext is read only after InitializeComponent; if it is not a
            // ShapeRunViewModel, nothing is parsed and the rows stay as the markup left them.
            var viewModel = DataContext as ShapeRunViewModel;

            if (viewModel != null) viewModel.ParseData(fileData);
            Keyboard.Focus(this);
        }

        /// <summary>
        /// Classifies a text row against its default each time the text changes. Equal to a
        /// non-empty default gives Override with grey fill and border. Differing from a non-empty
        /// default gives Custom with a white fill. An empty or null default gives Updated, which
        /// getPubParams later skips. Rows with no RowItemBase context or no DefItem are left
        /// untouched.
        /// </summary>
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e) {

            var textBox = sender as TextBox;

            if (textBox == null) return;

            var item = textBox.DataContext as RowItemBase;
            if (item == null) return;
            var item2 = item.DefItem;
            if (item2 == null) return;

            // string.Equals here is ordinal and case-sensitive, so typing "abc" against a default
            // of "ABC" is treated as Custom.
            if (!string.IsNullOrEmpty(item2.Value) && item2.Value.Equals(textBox.Text)) {
                item.BrushSet = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.TextMode = ItemTextMode.Override;
                item.Value = textBox.Text;
            } else if (!string.IsNullOrEmpty(item2.Value) && !item2.Value.Equals(textBox.Text)) {
                item.Value = textBox.Text;

                item.BrushSet = System.Windows.Media.Brushes.White;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;

                item.TextMode = ItemTextMode.Custom;
            } else {
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;
                item.BrushSet = System.Windows.Media.Brushes.White;
                item.TextMode = ItemTextMode.Updated;
                item.Value = textBox.Text;
            }
        }

        /// <summary>
        /// Override only when the default is also true; otherwise Custom, as the value differs
        /// from the default. Either way BoolValue ends up true.
        /// </summary>
        private void CellBox_OnChecked(object sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBox;
            if (checkBox == null) return;

            var item = checkBox.DataContext as RowItemBase;
            if (item == null) return;
            var item2 = item.DefItem;
            if (item2 == null) return;

            // A null IsChecked (third state) counts as unchecked and falls into the Custom branch.
            if ((checkBox.IsChecked.HasValue && checkBox.IsChecked.Value) && (item2.BoolValue)) {
                item.BrushSet = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.TextMode = ItemTextMode.Override;
            } else {

                // Unlike text rows, a checkbox row that differs from its default gets transparent
                // fill and border rather than white.
                item.BrushBorder = System.Windows.Media.Brushes.Transparent;
                item.BrushSet = System.Windows.Media.Brushes.Transparent;
                item.TextMode = ItemTextMode.Custom;



            }
            item.BoolValue = true;

        }
        /// <summary>
        /// After the branches BoolValue always ends false. The mode is Custom when the default is
        /// true and Override, equal to the default, when it is not.
        /// </summary>
        private void CellBox_OnUnchecked(object sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBox;
            if (checkBox == null) return;

            var item = checkBox.DataContext as RowItemBase;
            if (item == null) return;
            var item2 = item.DefItem;
            if (item2 == null) return;

            // This branch runs only if the box still reads checked when Unchecked is raised; the
            // usual path is one of the two branches below.
            if (checkBox.IsChecked.HasValue && checkBox.IsChecked.Value) {
                item.BrushSet = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.TextMode = ItemTextMode.Override;
            } else if (item2.BoolValue) {
                item.BrushSet = System.Windows.Media.Brushes.Transparent;
                item.BrushBorder = System.Windows.Media.Brushes.Orange;
                item.TextMode = ItemTextMode.Custom;
                if (checkBox.IsChecked != null) item.BoolValue = checkBox.IsChecked.Value;

            } else {
                item.BrushBorder = System.Windows.Media.Brushes.Transparent;
                item.BrushSet = System.Windows.Media.Brushes.Transparent;
                item.TextMode = ItemTextMode.Override;
                if (checkBox.IsChecked != null) item.BoolValue = checkBox.IsChecked.Value;
            }
            item.BoolValue = false;
        }

        /// <summary>
        /// Calls this control's own Close, not Window.Close.
        /// </summary>
        private void CloseBtn_OnClick(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Runs the workflow named in the view model with the current parameters. Saving,
        /// refreshing and closing happen only when RunWorkflowSync returns true. A false result or
        /// any exception, including a duplicate key thrown by getPubParams, shows the same error
        /// dialog, and the dialog stays open.
        /// </summary>
        private void RunBtn_OnClick(object sender, RoutedEventArgs e) {
            var viewModel = DataContext as ShapeRunViewModel;
            if (viewModel != null) {


                string mess = "There are some errors during canceling workflow";

                var mainIcon = VistaTaskDialogIcon.Error;
                try {


                    var FileManager = new FileManager();


                    var header = new Dictionary<string, string>();

                    // FileName may hold a path; GetFileName keeps only its last segment for the
                    // run call.
                    var fileName = FileName;

                    var name = System.IO.Path.GetFileName(fileName);

                    // Parameters are built before the call, so the run uses the values shown at
                    // the moment the button is pressed.
                    var pubParams = getPubParams();
                    if (FileManager.RunWorkflowSync(viewModel.WorkflowName, pubParams, name, false, "")) {

                        // Upload catches and reports its own exceptions, so a failed save still
                        // lets RefreshProcesses and Close run.
                        Upload();
                        RefreshProcesses();
                        Close();
                    }
                    else {
                        // The dialog result is not used; the dialog only informs and offers a
                        // Close button, owned by the currently active window.
                        TaskDialogResult res = TaskDialog.Show(new TaskDialogOptions
                        {
                            Owner = SolmeNex.Core.Utils.ActiveWindow,
                            Title = "Information",
                            MainInstruction = mess,
                            CommonButtons = TaskDialogCommonButtons.Close,
                            AllowDialogCancellation = true,
                            MainIcon = mainIcon
                        });
                    }
                }
                catch {

                    TaskDialogResult res = TaskDialog.Show(new TaskDialogOptions
                    {
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "Information",
                        MainInstruction = mess,
                        CommonButtons = TaskDialogCommonButtons.Close,
                        AllowDialogCancellation = true,
                        MainIcon = mainIcon
                    });
                }
            }
        }

        /// <summary>
        /// Flattens edited rows into a key/value map for the workflow run. Rows from
        /// DefaultRunWizardItem tables, and tables that are not RunWizardItem, are skipped. Each
        /// key is FeedType, FeedOrder and the upper-cased row key joined by underscores. For
        /// example, FeedType "NAV", FeedOrder 2 and key "fundids" give "NAV_2_FUNDIDS".
        /// Dictionary.Add throws if two rows produce the same key.
        /// </summary>
        private Dictionary<string, string> getPubParams() {

            var pubParams = new Dictionary<string, string>();
            var viewModel = DataContext as ShapeRunViewModel;
            if (viewModel != null) {
                foreach (var item in viewModel.TableList) {
                    if (item is DefaultRunWizardItem) {
                        continue;
                    }
                    var subItem = item as RunWizardItem;
                    if (subItem == null) continue;

                    var FeedOrder = subItem.FeedOrder;
                    var FeedType = subItem.FeedType;

                    foreach (var rowItem in item.Value) {

                        // Rows in Updated mode are left out; the edit handlers assign that mode
                        // when a row's default value is empty.
                        if (rowItem.TextMode == ItemTextMode.Updated) continue;

                        if (rowItem is CheckBoxRowItem) {
                            // Checkbox rows are sent as "Y" or "N" from BoolValue, not from their
                            // Value text.
                            pubParams.Add(FeedType + "_" + FeedOrder + "_" + rowItem.Key.ToUpper(), rowItem.BoolValue ? "Y" : "N");
                        }
                        else if (rowItem is DateRowItem) {
                            // A date row stored by the date handlers as yyyy/MM/dd is sent as
                            // yyyyMMdd. DateTime.Parse uses the current culture, and when it
                            // fails, for example on an empty value, the raw text is sent
                            // unchanged.
                            try {
                                var strVal = DateTime.Parse(rowItem.Value).ToString("yyyyMMdd");

                                pubParams.Add(FeedType + "_" + FeedOrder + "_" + rowItem.Key.ToUpper(), strVal);
                            }
                            catch {
                                pubParams.Add(FeedType + "_" + FeedOrder + "_" + rowItem.Key.ToUpper(), rowItem.Value);
                            }
                        }
                        else {
                            pubParams.Add(FeedType + "_" + FeedOrder + "_" + rowItem.Key.ToUpper(), rowItem.Value);
                        }
                    }

                }
            }
            return pubParams;
        }
        /// <summary>
        /// Sample profile text used as the constructor's default fileData; it is parsed by
        /// ParseData like any loaded profile.
        /// </summary>
        private const string EmbededTemplate =
            "120::PROFILEDWORKFLOW:MyTestWorkflow:120::" +
            "NAV_2_OUTPUTSYSTEMID:TEST:" +
            "NAV_2_PROCESSNAME:GPSNAVALL:" +
            "NAV_2_CLIENT:GPSTEST:" +
            "NAV_2_FEEDTYPE:NAV:" +
            "NAV_2_BUSINESSCALENDARNAME:G_PELBETIX_NYSE:" +
            "NAV_2_FEEDORDER:2:" +
            "NAV_2_SOURCEVALUE:STARDIRECT:" +
            "NAV_2_FIELDLAYOUT:ANACCDDTNV9EXEYSYTYUN8:" +
            "NAV_2_FUNDTYPE:Entity:" +
            "NAV_2_FUNDIDS:385,390:" +
            "NAV_2_DATESELECTIONTYPE:Daily:" +
            "NAV_2_EFFECTIVEDATE:20131125:" +
            "NAV_2_FROMDATE:20131126:" +
            "NAV_2_TODATE:20131127:" +
            "NAV_2_HEADER:FT ANACCDDTNV9EXEYSYTYUN8:" +
            "NAV_2_QUERYPROFILENAME:tab-whmultinav:" +
            "NAV_2_WHERECLAUSE::" +
            "NAV_2_APPLYFILEPREFIX:Y:" +
            "NAV_2_FILEPREFIXDEV:PREFIXDEV_:" +
            "NAV_2_FILEPREFIXTEST:PREFIXTEST_:" +
            "NAV_2_FILEPREFIXQA:PREFIXQA_:" +
            "NAV_2_FILEPREFIXPROD:PREFIXPROD_:" +
            "NAV_2_OUTPUTFILENAME:GPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_2_OUTPUTFILENAMEDEV:DEVGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_2_OUTPUTFILENAMETEST:TESTGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_2_OUTPUTFILENAMEQA:QAGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_2_OUTPUTFILENAMEPROD:PRODGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_2_ACCOUNTTRANSLATIONSOURCE::" +
            "NAV_2_ACCOUNTTRANSLATIONTYPE::" +
            "NAV_2_APPLYACCOUNTTRANSLATION:N:" +
            "NAV_2_APPLYHEADER:Y:" +
            "NAV_2_LEDGERPROFILETOTALFUND::" +
            "NAV_2_LEDGERPROFILECLASS::" +
            "NAV_2_LEDGERPROFILESECTOR::" +
            "120::" +
            "NAV_1_OUTPUTSYSTEMID:TEST:" +
            "NAV_1_PROCESSNAME:GPSNAVALL:" +
            "NAV_1_CLIENT:GPSTEST:" +
            "NAV_1_FEEDTYPE:NAV:" +
            "NAV_1_BUSINESSCALENDARNAME:G_PELBETIX_NYSE:" +
            "NAV_1_FEEDORDER:1:" +
            "NAV_1_SOURCEVALUE:STARDIRECT:" +
            "NAV_1_FIELDLAYOUT:9EACANCDDTN8NVXEYSYTYU:" +
            "NAV_1_FUNDTYPE:Entity:" +
            "NAV_1_FUNDIDS:385,390:" +
            "NAV_1_DATESELECTIONTYPE:Daily:" +
            "NAV_1_EFFECTIVEDATE:20131121:" +
            "NAV_1_FROMDATE:20131126:" +
            "NAV_1_TODATE:20131121:" +
            "NAV_1_HEADER:FT 9EACANCDDTN8NVXEYSYTYU:" +
            "NAV_1_QUERYPROFILENAME:tab-whmultinav:" +
            "NAV_1_WHERECLAUSE::" +
            "NAV_1_APPLYFILEPREFIX:Y:" +
            "NAV_1_FILEPREFIXDEV:PREFIXDEV_:" +
            "NAV_1_FILEPREFIXTEST:PREFIXTEST_:" +
            "NAV_1_FILEPREFIXQA:PREFIXQA_:" +
            "NAV_1_FILEPREFIXPROD:PREFIXPROD_:" +
            "NAV_1_OUTPUTFILENAME:GPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_1_OUTPUTFILENAMEDEV:DEVGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_1_OUTPUTFILENAMETEST:TESTGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_1_OUTPUTFILENAMEQA:QAGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_1_OUTPUTFILENAMEPROD:PRODGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_1_ACCOUNTTRANSLATIONSOURCE::" +
            "NAV_1_ACCOUNTTRANSLATIONTYPE::" +
            "NAV_1_APPLYACCOUNTTRANSLATION:N:" +
            "NAV_1_APPLYHEADER:Y:" +
            "NAV_1_LEDGERPROFILETOTALFUND::" +
            "NAV_1_LEDGERPROFILECLASS::" +
            "NAV_1_LEDGERPROFILESECTOR::" +
            "120::" +
            "NAV_3_OUTPUTSYSTEMID:TEST:" +
            "NAV_3_PROCESSNAME:GPSNAVALL:" +
            "NAV_3_CLIENT:GPSTEST:" +
            "NAV_3_FEEDTYPE:NAV:" +
            "NAV_3_BUSINESSCALENDARNAME:G_PELBETIX_NYSE:" +
            "NAV_3_FEEDORDER:3:" +
            "NAV_3_SOURCEVALUE:STARDIRECT:" +
            "NAV_3_FIELDLAYOUT:ANDTNVAC:" +
            "NAV_3_FUNDTYPE:Entity:" +
            "NAV_3_FUNDIDS:385,390:" +
            "NAV_3_DATESELECTIONTYPE:Daily:" +
            "NAV_3_EFFECTIVEDATE:20131121:" +
            "NAV_3_FROMDATE:20131126:" +
            "NAV_3_TODATE:20131121:" +
            "NAV_3_HEADER:FT ANDTNVAC:" +
            "NAV_3_QUERYPROFILENAME:tab-whmultinav:" +
            "NAV_3_WHERECLAUSE::" +
            "NAV_3_APPLYFILEPREFIX:Y:" +
            "NAV_3_FILEPREFIXDEV:PREFIXDEV_:" +
            "NAV_3_FILEPREFIXTEST:PREFIXTEST_:" +
            "NAV_3_FILEPREFIXQA:PREFIXQA_:" +
            "NAV_3_FILEPREFIXPROD:PREFIXPROD_:" +
            "NAV_3_OUTPUTFILENAME:GPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_3_OUTPUTFILENAMEDEV:DEVGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_3_OUTPUTFILENAMETEST:TESTGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_3_OUTPUTFILENAMEQA:QAGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_3_OUTPUTFILENAMEPROD:PRODGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):" +
            "NAV_3_ACCOUNTTRANSLATIONSOURCE::" +
            "NAV_3_ACCOUNTTRANSLATIONTYPE::" +
            "NAV_3_APPLYACCOUNTTRANSLATION:N:" +
            "NAV_3_APPLYHEADER:Y:" +
            "NAV_3_LEDGERPROFILETOTALFUND::" +
            "NAV_3_LEDGERPROFILECLASS::" +
            "NAV_3_LEDGERPROFILESECTOR::";

        /// <summary>
        /// Does nothing unless the control's Parent is a Window. Content is cleared before the
        /// window is closed, which detaches this control from it.
        /// </summary>
        private void Close() {
            var window = Parent as Window;
            if (window != null) {
                window.Content = null;
                window.Close();
            }

        }

        /// <summary>
        /// Walks every open window of the application and refreshes activityGrid1 on each MTWindow,
        /// so process lists shown elsewhere pick up the run just started.
        /// </summary>
        private void RefreshProcesses() {
            foreach (var window in Application.Current.Windows) {
                if (window is MTWindow) {
                    var item = window as MTWindow;
                    if (item == null) return;
                    item.activityGrid1.Refresh();
                }
            }
        }

        /// <summary>
        /// Saves the current profile without running the workflow and without closing the dialog.
        /// </summary>
        private void SaveBtn_OnClick(object sender, RoutedEventArgs e) {
            Upload();
        }

        /// <summary>
        /// Serialises the view model with GetExportData and saves it as a single file under
        /// /profile/workflows/ plus the full FileName, in AUTO process mode. Failures are passed to
        /// Utils.ReportException and not rethrown, so callers continue as if the save succeeded.
        /// Nothing happens when DataContext is not a ShapeRunViewModel.
        /// </summary>
        private void Upload() {
            var viewModel = DataContext as ShapeRunViewModel;
            if (viewModel != null) {
                var data = viewModel.GetExportData();

                var list = new List<FileManager.FileInfo>();
                list.Add(new FileManager.FileInfo { FileName = "/profile/workflows/" + FileName, FileData = data });
                var fileManager = new FileManager();
                try {
                    fileManager.SaveByList(list, FileManager.ProcessMode.AUTO);
                }
                catch (Exception exc) {
                    Utils.ReportException(exc, null);
                }

            }
        }

        /// <summary>
        /// Toggles the expander on a left click anywhere on it, not only on its header.
        /// </summary>
        private void Expander_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            var expander = sender as Expander;
            if (expander != null)
                expander.IsExpanded = (expander.IsExpanded == false);
        }

        /// <summary>
        /// Loads the template, reapplies the default style and lays the expander out, then sets
        /// IsExpanded true and back to false. The expander therefore ends collapsed whatever its
        /// starting state.
        /// </summary>
        private void FeedExpnd_Loaded(object sender, RoutedEventArgs e) {
            var expander = sender as Expander;
            expander.Template.LoadContent();
            expander.UpdateDefaultStyle();
            expander.UpdateLayout();
            expander.IsExpanded = true;
            expander.IsExpanded = false;
        }

        /// <summary>
        /// Scrolls the ListView's PART_Scroller by the wheel delta itself. For example, one upward
        /// notch with Delta 120 lowers the vertical offset by 120. The event is always marked
        /// handled, even when no scroller is found, so the ListView's own wheel handling never
        /// runs.
        /// </summary>
        private void ListViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var lvScroll = (ListView)sender;
            var scroller = lvScroll.Template.FindName("PART_Scroller", lvScroll) as ScrollViewer;
            if (scroller != null) { scroller.ScrollToVerticalOffset(scroller.VerticalOffset - e.Delta); }
            e.Handled = true;
        }

        /// <summary>
        /// Same three-way classification as the text rows, applied to a picked date formatted as
        /// yyyy/MM/dd. The slash in that format is the current culture's date separator, so both
        /// the stored text and the comparison with the default follow the culture. Clearing the
        /// date returns early and leaves the row's value and mode as they were.
        /// </summary>
        private void CellBox_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            var datePicker = sender as DatePicker;

            if (datePicker == null) return;

            var item = datePicker.DataContext as RowItemBase;
            if (item == null) return;
            var item2 = item.DefItem;
            if (item2 == null) return;
            if (!datePicker.SelectedDate.HasValue) return;
            string value = datePicker.SelectedDate.Value.ToString("yyyy/MM/dd");
            if (!string.IsNullOrEmpty(item2.Value) && item2.Value.Equals(datePicker.SelectedDate.Value.ToString("yyyy/MM/dd"))) {
                item.BrushSet = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.TextMode = ItemTextMode.Override;
                item.Value = datePicker.SelectedDate.Value.ToString("yyyy/MM/dd");
            } else if (!string.IsNullOrEmpty(item2.Value) && !item2.Value.Equals(datePicker.SelectedDate.Value.ToString("yyyy/MM/dd"))) {
                item.Value = value;

                item.BrushSet = System.Windows.Media.Brushes.White;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;

                item.TextMode = ItemTextMode.Custom;
            } else {
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;
                item.BrushSet = System.Windows.Media.Brushes.White;
                item.TextMode = ItemTextMode.Updated;
                item.Value = datePicker.SelectedDate.Value.ToString("yyyy/MM/dd");
            }
        }

        /// <summary>
        /// Repeats the SelectedDateChanged logic when the calendar popup closes, so the row's mode
        /// and brushes are reapplied even if the selection did not change.
        /// </summary>
        private void CellBox_CalendarClosed(object sender, RoutedEventArgs e) {
            var datePicker = sender as DatePicker;

            if (datePicker == null) return;

            var item = datePicker.DataContext as RowItemBase;
            if (item == null) return;
            var item2 = item.DefItem;
            if (item2 == null) return;
            if (!datePicker.SelectedDate.HasValue) return;
            string value = datePicker.SelectedDate.Value.ToString("yyyy/MM/dd");
            if (!string.IsNullOrEmpty(item2.Value) && item2.Value.Equals(datePicker.SelectedDate.Value.ToString("yyyy/MM/dd"))) {
                item.BrushSet = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                item.TextMode = ItemTextMode.Override;
                item.Value = datePicker.SelectedDate.Value.ToString("yyyy/MM/dd");
            } else if (!string.IsNullOrEmpty(item2.Value) && !item2.Value.Equals(datePicker.SelectedDate.Value.ToString("yyyy/MM/dd"))) {
                item.Value = value;

                item.BrushSet = System.Windows.Media.Brushes.White;
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;

                item.TextMode = ItemTextMode.Custom;
            } else {
                item.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;
                item.BrushSet = System.Windows.Media.Brushes.White;
                item.TextMode = ItemTextMode.Updated;
                item.Value = datePicker.SelectedDate.Value.ToString("yyyy/MM/dd");
            }
        }

        /// <summary>
        /// Makes the date picker's inner PART_TextBox borderless and transparent, so the row's own
        /// BrushSet and BrushBorder show through.
        /// </summary>
        private void CellBox_Loaded(object sender, RoutedEventArgs e) {
            var datePicker = sender as DatePicker;

            if (datePicker != null) {

                var textbox = (TextBox)datePicker.Template.FindName("PART_TextBox", datePicker);
                textbox.Background = Brushes.Transparent;
                textbox.BorderBrush = Brushes.Transparent;
                textbox.BorderThickness = new Thickness(0);

            }
        }
    }
}
