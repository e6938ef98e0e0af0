/*
 * Binds a ComparisonRecord to an editor form: pass-through properties read and write the model,
 * IDataErrorInfo supplies per-field messages, and commands open file pickers or an XPath picker.
 * The model's PropertyChanged is forwarded, together with the derived names HasMatching and
 * XPaths_DisplayText whenever their inputs change. Global toolbar events refresh the matching list
 * and the initial-load flag. Both file pickers share _LastUsedPath, so each dialog opens in the
 * folder of the previous pick, and their errors go to DialogService rather than being thrown.
 */
using RegressionTool.Commands;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Forms = System.Windows.Forms;

namespace RegressionTool.Editors.TestCaseTemplates.PythonTransform
{
    public class ComparisonRecord_VM : NotifyPropertyChangedHelper, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// The directory of the last file picked in either dialog; it stays null until a pick
        /// succeeds.
        /// </summary>
        private string _LastUsedPath;
        private RelayCommand _RefreshMatchingsList;
        private RelayCommand _SelectFileForChecksum;
        private RelayCommand _SetStaticFile;
        private RelayCommand _EditXPathsToCompareCommand;

        #endregion

        #region Properties -> Error Providers

        /// <summary>
        /// Used by bindings that validate through IDataErrorInfo, with the bound property name as
        /// the key. An empty string means no error, and any name not listed, such as
        /// MatchingDefinition, always passes.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                //
                // Standard Errors
                //

                string errorMessage = string.Empty;

                switch (columnName)
                {
                    case "FileMask":
                        {
                            if (string.IsNullOrEmpty(FileMask))
                                errorMessage = "This field can't be empty";
                            break;
                        }
                    case "Checksum":
                        {
                            if (string.IsNullOrEmpty(Checksum))
                                errorMessage = "This field can't be empty";
                            break;
                        }
                    case "BaselineFile":
                        {
                            // A null file and a file with an empty Name both count as empty.
                            if (BaselineFile == null || string.IsNullOrEmpty(BaselineFile.Name))
                                errorMessage = "This field can't be empty";
                            break;
                        }
                }

                return errorMessage;
            }
        }
        public string Error
        {
            get
            {
                // Reading the object-level error always throws, so validation works only per
                // property through the indexer.
                throw new NotSupportedException();
            }
        }

        #endregion

        #region Properties -> Public

        /// <summary>
        /// Read live from the global details; the InitialLoad_Finished handler in the constructor
        /// announces changes to it.
        /// </summary>
        public bool IsInitialLoad_Finished => GlobalConfigs.toolbarInfo.Details.IsInitialLoad_Finished;
        public List<MatchingItem> AvailableMatchingDefinitions => GlobalConfigs.toolbarInfo.Details.AvailableMatchingDefinitions;
        public ComparisonRecord Model { get; }

        public string FileMask
        {
            get
            {
                return Model.FileMask;
            }
            set
            {
                Model.FileMask = value;
            }
        }
        public ChecksumCalculationAlgorithmEnum ChecksumAlgorithm
        {
            get
            {
                return Model.ChecksumAlgorithm;
            }
            set
            {
                Model.ChecksumAlgorithm = value;
            }
        }
        public string Checksum
        {
            get
            {
                return Model.Checksum;
            }
            set
            {
                Model.Checksum = value;
            }
        }
        /// <summary>
        /// Read-only because SelectStaticFile changes the existing DataFile in place through
        /// SetDataFile rather than replacing it.
        /// </summary>
        public DataFile BaselineFile => Model.BaselineFile;
        public string MatchingDefinition
        {
            get
            {
                return Model.MatchingDefinition;
            }
            set
            {
                Model.MatchingDefinition = value;
            }
        }
        public bool HasMatching
        {
            get
            {
                // Any non-empty definition counts: "" gives false, and any other text gives true.
                return !string.IsNullOrEmpty(MatchingDefinition);
            }
        }
        public string XPaths_DisplayText
        {
            get
            {
                // Empty when no XPaths are set or when a matching definition is chosen; otherwise
                // a set holding "/a" and "/b" is shown as "/a, /b".
                return (Model.XPathsToCompare is null || HasMatching) ? string.Empty : string.Join(", ", Model.XPathsToCompare);
            }
        }

        /// <summary>
        /// Only asks the global details to refresh; the new list reaches the view through the
        /// AvailableMatchingDefinitions_Changed handler registered in the constructor.
        /// </summary>
        public RelayCommand RefreshMatchingsListCommand => _RefreshMatchingsList ??
                    (_RefreshMatchingsList = new RelayCommand(obj =>
                    {
                        GlobalConfigs.toolbarInfo.Details.RefreshAvailableMatchingDefinitions();
                    }));
        public RelayCommand SelectFileForChecksumCommand => _SelectFileForChecksum ??
                    (_SelectFileForChecksum = new RelayCommand(obj =>
                    {
                        SelectFileForCheckSum();
                    }));
        public RelayCommand SetStaticFileCommand => _SetStaticFile ??
                    (_SetStaticFile = new RelayCommand(obj =>
                    {
                        SelectStaticFile();
                    }));
        public RelayCommand EditXPathsToCompareCommand => _EditXPathsToCompareCommand ??
                    (_EditXPathsToCompareCommand = new RelayCommand(obj =>
                    {
                        EditXPathsToCompare();
                    }));

        #endregion

        #region Constructors

        public ComparisonRecord_VM() : this(new ComparisonRecord())
        {

        }
        public ComparisonRecord_VM(ComparisonRecord record)
        {
            this.Model = record;
            // Forwards each model change, then raises the derived properties, which have no model
            // counterpart and would otherwise never notify.
            this.Model.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);
                // HasMatching is computed from MatchingDefinition, so it is refreshed with it.
                if (e.PropertyName == nameof(this.MatchingDefinition))
                    NotifyPropertyChanged(nameof(this.HasMatching));
                // XPaths_DisplayText depends on both the XPath set and HasMatching, so a change to
                // either one refreshes it.
                if (e.PropertyName == nameof(ComparisonRecord.XPathsToCompare) || e.PropertyName == nameof(this.MatchingDefinition))
                    NotifyPropertyChanged(nameof(this.XPaths_DisplayText));
            };
            GlobalConfigs.toolbarInfo.Details.AvailableMatchingDefinitions_Changed += () =>
            {
                NotifyPropertyChanged(nameof(AvailableMatchingDefinitions));
            };
            GlobalConfigs.toolbarInfo.Details.InitialLoad_Finished += () =>
            {
                NotifyPropertyChanged(nameof(IsInitialLoad_Finished));
            };
        }

        #endregion

        #region Configuring

        public void SelectFileForCheckSum()
        {
            try
            {
                #region Configuring Forms Dialog

                Forms.OpenFileDialog dialog = new Forms.OpenFileDialog
                {
                    Title = "Choose File",
                };
                // Reopens in the folder of the previous pick from either dialog; the first time
                // the dialog uses its own default.
                if (!string.IsNullOrEmpty(this._LastUsedPath))
                {
                    dialog.InitialDirectory = this._LastUsedPath;
                }
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                dialog.Filter = "Data file|*.*";
                dialog.Multiselect = false;
                dialog.SupportMultiDottedExtensions = true;

                #endregion

                Forms.DialogResult dResult = Forms.DialogResult.None;
                // The dialog is shown through the WPF application dispatcher, so it runs on the UI
                // thread. Invoke is synchronous, so dResult has been set before it is checked
                // below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    dResult = dialog.ShowDialog();
                }));
                if (dResult == Forms.DialogResult.OK)
                {
                    if (dialog.FileNames != null && dialog.FileNames.Length > 0)
                    {

                        #region Prepares Last Used Path Info

                        FileInfo selectedFile = new FileInfo(dialog.FileNames[0]);

                        // If reading DirectoryName fails, the empty catch keeps the previous
                        // _LastUsedPath and the pick still goes ahead.
                        try
                        {
                            this._LastUsedPath = selectedFile.DirectoryName;
                        }
                        catch { }

                        #endregion

                        // The checksum work is passed to Utils.ExecuteActionInBackground with a
                        // "Calculating checksum..." message, and the model computes the value from
                        // the chosen file.
                        Utils.ExecuteActionInBackground(() =>
                        {
                            #region Calculates the Checksum

                            Model.CalculateChecksumFromFile(selectedFile);

                            #endregion
                        }, "Calculating checksum...", "Loading", null, null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in the dialog or the selection are shown to the user rather than
                // propagated to the command.
                DialogService.ReportException("Failed to calculate checksum for file", ex);
            }
        }
        public void SelectStaticFile()
        {
            try
            {
                #region Configuring Forms Dialog

                Forms.OpenFileDialog dialog = new Forms.OpenFileDialog
                {
                    Title = "Choose Data Files",
                };
                if (!string.IsNullOrEmpty(this._LastUsedPath))
                {
                    dialog.InitialDirectory = this._LastUsedPath;
                }
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                dialog.Filter = "Data file|*.*";
                dialog.Multiselect = false;
                dialog.SupportMultiDottedExtensions = true;

                #endregion

                Forms.DialogResult dResult = Forms.DialogResult.None;
                // Same synchronous dispatcher call as in SelectFileForCheckSum, so dResult is
                // ready when it is checked.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    dResult = dialog.ShowDialog();
                }));
                if (dResult == Forms.DialogResult.OK)
                {
                    if (dialog.FileNames != null && dialog.FileNames.Length > 0)
                    {

                        #region Prepares Last Used Path Info

                        FileInfo selectedFile = new FileInfo(dialog.FileNames[0]);

                        try
                        {
                            this._LastUsedPath = selectedFile.DirectoryName;
                        }
                        catch { }

                        #endregion

                        #region Read Input File

                        // Changes the existing DataFile in place, which is why BaselineFile needs
                        // no setter.
                        BaselineFile.SetDataFile(selectedFile);

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to read file", ex);
            }
        }
        public void EditXPathsToCompare()
        {
            // Opens a picker preloaded with the current XPaths; the callback receives the user's
            // selection.
            AvailableValuesForm.ShowDialog("XPaths to Compare", Model.XPathsToCompare, (selectedXPaths) =>
            {
                // A new SortedSet drops duplicate entries and replaces the collection through the
                // model's setter instead of changing the old collection. That setter is the route
                // by which an XPathsToCompare change can reach the constructor's handler and
                // refresh XPaths_DisplayText.
                Model.XPathsToCompare = new SortedSet<string>(selectedXPaths);
            });
        }

        #endregion
    }
}
