/*
 * Backs an editor for an outbound JMS test case template by exposing a JMSOutboundTemplate model
 * to bindings through pass-through properties and forwarding the model's PropertyChanged events
 * under the same names. The stream choice lists are filtered from a global list of available
 * streams by the chosen service type. They are announced again whenever the service type or that
 * global list changes. Commands open file, folder and baseline dialogs through DialogService and
 * write their results back into the model. A loading flag guards a background refresh of the
 * stream list, and the constructor also ties that flag to the global initial load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RegressionTool.Editors.PerformanceTestCase;
using System.ComponentModel;
using System.Xml.Serialization;
using RegressionTool.Commands;
using Newtonsoft.Json;
using RegressionTool.Components.Controls.Forms;
using System.Linq;
using RegressionTool.Components.Helpers;
using System.Windows;
using Environment = System.Environment;
using System.Windows.Forms;
using SolmeNex.Windows;
using System.IO;
using RegressionTool.Components.Forms;

namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    public class JMSOutboundTemplate_VM : NotifyPropertyChangedHelper
    {
        #region Commands
        /// <summary>
        /// Each command is created on first access and cached in its backing field, so every
        /// binding that reads the property gets the same RelayCommand instance.
        /// </summary>
        private RelayCommand _LoadMessageFromFileCmd;
        public RelayCommand LoadMessageFromFileCmd
        {
            get { return _LoadMessageFromFileCmd ?? (_LoadMessageFromFileCmd = new RelayCommand(obj => LoadFromFile())); }
        }

        private RelayCommand _SelectExtractLocationCmd;
        public RelayCommand SelectExtractLocationCmd
        {
            get { return _SelectExtractLocationCmd ?? (_SelectExtractLocationCmd = new RelayCommand(obj => SelectExtractLocation())); }
        }

        private RelayCommand _ConfigureBaselineCmd;
        public RelayCommand ConfigureBaselineCmd
        {
            get { return _ConfigureBaselineCmd ?? (_ConfigureBaselineCmd = new RelayCommand(obj => ConfigureBaseline())); }
        }        

        private RelayCommand _ReloadAvailableStreamsCmd;
        public RelayCommand ReloadAvailableStreamsCmd
        {
            get
            {
                return _ReloadAvailableStreamsCmd ?? (_ReloadAvailableStreamsCmd = new RelayCommand(obj =>
                {
                    try
                    {
                        // The loading flag doubles as a re-entry guard, so a second click while a
                        // refresh is running does nothing instead of starting a second worker.
                        if (IsAvailableStreamsLoading)
                            return;

                        IsAvailableStreamsLoading = true;

                        var worker = new System.ComponentModel.BackgroundWorker();
                        System.ComponentModel.DoWorkEventHandler handler = null;

                        // The handler is kept in a variable so it can unsubscribe itself when it
                        // runs. The worker is local and used once, so this only drops the
                        // reference to the lambda.
                        handler = (sender, args) =>
                        {
                            worker.DoWork -= handler;

                            // Any failure inside the refresh is swallowed here on the worker
                            // thread. The worker therefore always reaches RunWorkerCompleted,
                            // which clears the loading flag.
                            try
                            {
                                GlobalConfigs.toolbarInfo.Details.RefreshAvailableStreams();
                            }
                            catch { }
                        };

                        worker.DoWork += handler;
                        worker.RunWorkerCompleted += (sender, e) => IsAvailableStreamsLoading = false;                        
                        worker.RunWorkerAsync();
                    }
                    catch (Exception ex)
                    {
                        // This catch only sees failures while the worker is being set up or
                        // started. The flag is reset here because RunWorkerCompleted will not fire
                        // in that case.
                        IsAvailableStreamsLoading = false;
                        DialogService.ReportException("Failed to load list of available streams from region", ex);
                    }
                }));
            }
        }

        private RelayCommand _OpenNewMatchingEditorCommand;
        public RelayCommand OpenNewMatchingEditorCommand
        {
            get
            {
                return _OpenNewMatchingEditorCommand ?? (_OpenNewMatchingEditorCommand = new RelayCommand(obj =>
                {
                    try
                    {
                        // Nothing happens when no region dialog is open, because the matching
                        // definition window is opened through that dialog.
                        if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
                            GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenMatchingDefinitionWindow(null, null, false);
                    }
                    catch (Exception ex)
                    {
                        DialogService.ReportException("Failed to open matching definition tab", ex);
                    }

                }));
            }
        }

        #endregion

        #region Proerties

        /// <summary>
        /// Starts false here but is overwritten in the constructor, which sets it to true until the
        /// global initial load has finished.
        /// </summary>
        private bool _IsAvailableStreamsLoading = false;
        public bool IsAvailableStreamsLoading
        {
            get => _IsAvailableStreamsLoading;
            set
            {
                _IsAvailableStreamsLoading = value;
                NotifyPropertyChanged("IsAvailableStreamsLoading");
            }
        }

        /// <summary>
        /// Outbound ("O") streams whose delivery method fits the service type: JMSPTP for MC and
        /// MC2JMS for MC2. For example, with MC selected, a stream with Direction "O" and
        /// DeliveryMethod "MC2JMS" is left out. The result is null for any other service type or
        /// when the global stream list is null. The query is deferred, so it reads the global list
        /// when the binding enumerates it.
        /// </summary>
        public IEnumerable<string> AvailableWriterStreams
        {
            get
            {
                switch (ServiceType)
                {
                    case JMSServiceType.MC:
                        return GlobalConfigs.toolbarInfo.Details.AvailableStreams?
                            .Where(x => x.Direction == "O")
                            .Where(x => x.DeliveryMethod == "JMSPTP")
                            .Select(x => x.Name);
                    case JMSServiceType.MC2:
                        return GlobalConfigs.toolbarInfo.Details.AvailableStreams?
                            .Where(x => x.Direction == "O")
                            .Where(x => x.DeliveryMethod == "MC2JMS")
                            .Select(x => x.Name);
                }

                return null;
            }
        }

        /// <summary>
        /// Same filtering as AvailableWriterStreams, but for inbound ("I") streams. It likewise
        /// returns null when no case matches or no stream list is loaded.
        /// </summary>
        public IEnumerable<string> AvailableReaderStreams
        {
            get
            {
                switch (ServiceType)
                {
                    case JMSServiceType.MC:
                        return GlobalConfigs.toolbarInfo.Details.AvailableStreams?
                        .Where(x => x.Direction == "I")
                        .Where(x => x.DeliveryMethod == "JMSPTP")
                        .Select(x => x.Name);
                    case JMSServiceType.MC2:
                        return GlobalConfigs.toolbarInfo.Details.AvailableStreams?
                            .Where(x => x.Direction == "I")
                            .Where(x => x.DeliveryMethod == "MC2JMS")
                            .Select(x => x.Name);
                }

                return null;
            }
        }

        public JMSOutboundTemplate Model { get; }

        public string CurrentName
        {
            get => Model.CurrentName;
            set { Model.CurrentName = value; }
        }

        public string Category
        {
            get => Model.Category;
            set { Model.Category = value; }
        }

        public string TestCaseDescription
        {
            get => Model.TestCaseDescription;
            set { Model.TestCaseDescription = value; }
        }

        public string AcquireComment
        {
            get => Model.AcquireComment;
            set => Model.AcquireComment = value;
        }

        public ObservableCollection<ConfigRecord> ConfigRecords
        {
            get { return Model.ConfigRecords; }
            set { Model.ConfigRecords = value; }
        }

        /// <summary>
        /// False when ConfigRecords is null or empty. The constructor's relay raises a change for
        /// this property whenever the model reports a ConfigRecords change.
        /// </summary>
        public bool IsAcquireExpanded => ConfigRecords != null && ConfigRecords.Any();

        public JMSServiceType ServiceType
        {
            get { return Model.ServiceType; }
            // Both stream lists depend on the service type, so they are announced again here. A
            // change to the value itself reaches bindings only if the model raises it, through the
            // constructor's relay.
            set
            {
                Model.ServiceType = value;
                NotifyPropertyChanged("AvailableWriterStreams");
                NotifyPropertyChanged("AvailableReaderStreams");
            }
        }

        public string ReaderStream
        {
            get { return Model.ReaderStream; }
            set { Model.ReaderStream = value; }
        }

        /// <summary>
        /// Static map from message type to display text, shared by every editor instance and meant
        /// to serve as a binding source for a choice list.
        /// </summary>
        private static Dictionary<JMSMessageType, string> _MessageTypes = new Dictionary<JMSMessageType, string>()
        {
            {JMSMessageType.RTR, "RTR"},
            {JMSMessageType.Message, "Message"}
        };
        public static Dictionary<JMSMessageType, string> MessageTypes { get => _MessageTypes; }
        public JMSMessageType MessageType
        {
            get { return Model.MessageType; }
            set { Model.MessageType = value; }
        }

        public string MessageTemplate
        {
            get { return Model.MessageTemplate; }
            set { Model.MessageTemplate = value; }
        }

        public int ReplicationFactor
        {
            get { return Model.ReplicationFactor; }
            set { Model.ReplicationFactor = value; }
        }

        public bool GenerateCorrId
        {
            get { return Model.GenerateCorrId; }
            set { Model.GenerateCorrId = value; }
        }

        private JMSCompareRecord_VM _ACKsCompareOptions;
        /// <summary>
        /// Display text for ACK comparison modes. The TSR choices reuse this same dictionary
        /// instance, so editing it changes both lists.
        /// </summary>
        private static Dictionary<JMSCompareType, string> _ACKsCompareTypes = new Dictionary<JMSCompareType, string>()
        {
            {JMSCompareType.NONE, "Don't Compare"},
            {JMSCompareType.STATUS, "Compare Statuses"},
            {JMSCompareType.BASELINE, "Compare to Baseline"},
        };
        public static Dictionary<JMSCompareType, string> ACKsCompareTypes { get => _ACKsCompareTypes; }
        public JMSCompareRecord_VM ACKsCompareOptions
        {
            get { return _ACKsCompareOptions; }
            set
            {
                _ACKsCompareOptions = value;
                NotifyPropertyChanged("ACKsCompareOptions");
            }
        }

        public bool RequireACKs
        {
            get { return Model.RequireACKs; }
            set { Model.RequireACKs = value; }
        }

        public string ACKsWriterStream
        {
            get { return Model.ACKsWriterStream; }
            set { Model.ACKsWriterStream = value; }
        }

        private JMSCompareRecord_VM _TSRsCompareOptions;
        /// <summary>
        /// Returns the ACK dictionary itself rather than a separate copy.
        /// </summary>
        public static Dictionary<JMSCompareType, string> TSRsCompareTypes { get => ACKsCompareTypes; }
        public JMSCompareRecord_VM TSRsCompareOptions
        {
            get { return _TSRsCompareOptions; }
            set
            {
                _TSRsCompareOptions = value;
                NotifyPropertyChanged("TSRsCompareOptions");
            }
        }

        public bool RequireTSRs
        {
            get { return Model.RequireTSRs; }
            set { Model.RequireTSRs = value; }
        }

        public string TSRsWriterStream
        {
            get { return Model.TSRsWriterStream; }
            set { Model.TSRsWriterStream = value; }
        }

        private static Dictionary<ExtractDestinationEnum, string> _ExtractDestinations = new Dictionary<ExtractDestinationEnum, string>()
        {
            { ExtractDestinationEnum.APP_SERVER, "Location" },
            { ExtractDestinationEnum.JMS_DESTINATION, "Queue" }
        };
        public static Dictionary<ExtractDestinationEnum, string> ExtractDestinations { get => _ExtractDestinations; }

        /// <summary>
        /// Unlike the ACK and TSR choices, extract comparison offers no STATUS option.
        /// </summary>
        private static Dictionary<JMSCompareType, string> _ExtractCompareTypes = new Dictionary<JMSCompareType, string>()
        {
            { JMSCompareType.NONE, "Don't Compare" },
            { JMSCompareType.BASELINE, "Compare to Baseline"}
        };
        public static Dictionary<JMSCompareType, string> ExtractCompareTypes { get => _ExtractCompareTypes; }
        public ExtractDestinationEnum ExtractDestination
        {
            get { return Model.ExtractDestination; }
            set { Model.ExtractDestination = value; }
        }

        private JMSCompareRecord_VM _ExtractCompareOptions;
        public JMSCompareRecord_VM ExtractCompareOptions
        {
            get { return _ExtractCompareOptions; }
            set
            {
                _ExtractCompareOptions = value;
                NotifyPropertyChanged("ExtractCompareOptions");
            }
        }

        public string ExtractWriterStream
        {
            get { return Model.ExtractWriterStream; }
            set { Model.ExtractWriterStream = value; }
        }

        public string ExtractLocation
        {
            get { return Model.ExtractLocation; }
            set { Model.ExtractLocation = value; }
        }

        /// <summary>
        /// Read-only here; its value comes from the model alone.
        /// </summary>
        public bool SendOnly => Model.SendOnly;
        #endregion

        /// <summary>
        /// The parameterless constructor builds a new, empty model and delegates to the main
        /// constructor.
        /// </summary>
        public JMSOutboundTemplate_VM() : this(new JMSOutboundTemplate()) { }

        public JMSOutboundTemplate_VM(JMSOutboundTemplate model)
        {
            // This subscribes to a global object that outlives the editor. Each editor instance
            // stays referenced by that event after it is closed.
            GlobalConfigs.toolbarInfo.Details.InitialLoad_Finished += () => { IsAvailableStreamsLoading = false; };
            // If the initial load is still running, the editor starts in the loading state, and
            // the InitialLoad_Finished handler above clears it later.
            IsAvailableStreamsLoading = !GlobalConfigs.toolbarInfo.Details.IsInitialLoad_Finished;

            Model = model;
            // Model property names are forwarded unchanged. This only reaches bindings because the
            // pass-through properties here share the model's property names.
            Model.PropertyChanged += (s, e) => {
                NotifyPropertyChanged(e.PropertyName);
                if (e.PropertyName == "ConfigRecords")
                    NotifyPropertyChanged("IsAcquireExpanded");
            };

            // Each compare-options view model wraps the matching record held by the model. These
            // setters go through the notifying properties, so bindings see the initial values.
            ACKsCompareOptions = new JMSCompareRecord_VM(Model.ACKsCompareOptions);
            TSRsCompareOptions = new JMSCompareRecord_VM(Model.TSRsCompareOptions);
            ExtractCompareOptions = new JMSCompareRecord_VM(Model.ExtractCompareOptions);

            // When the global stream list is replaced or refreshed, both filtered lists are
            // announced again so that combo boxes re-query them.
            GlobalConfigs.toolbarInfo.Details.AvailableStreams_Changed += () => {
                NotifyPropertyChanged("AvailableWriterStreams");
                NotifyPropertyChanged("AvailableReaderStreams");
            };
        }

        public bool IsValid()
        {
            string validationMessage = string.Empty;
            if (string.IsNullOrEmpty(MessageTemplate))
                validationMessage += $"'Message Template' field can not be empty!{Environment.NewLine}";
            return true;
        }

        /// <summary>
        /// Collects the tolerance of each checked metric, in dictionary enumeration order, and lets
        /// the performance baseline form edit them.
        /// </summary>
        private void ConfigureBaseline()
        {
            var toleranceList = new List<ToleranceRecord>();
            foreach (var metric in Model.MetricsInList.Values.Where(x => x.IsChecked == true))
                toleranceList.Add(metric.Tolerance);

            PerformanceBaselineForm performance = new PerformanceBaselineForm(toleranceList);
            var windowOptions = new WindowOptions()
            {
                Title = "Performance Metrics",
                ResizeMode = ResizeMode.CanResize,
                StartupLocation = WindowStartupLocation.CenterScreen,
                SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                Height = 0.7,
                Width = 0.5
            };

            // Applied values are copied by position, so updatedRecords[i] lands on
            // toleranceList[i]. This relies on the form returning records in the order of the list
            // it was given.
            performance.Apply_Click += (List<ToleranceRecord> updatedRecords) => {
                for (var counter = 0; counter < updatedRecords.Count; counter++)
                    toleranceList[counter].CopyValues(updatedRecords[counter]);
            };

            DialogService.ShowDialog(performance, windowOptions);
        }

        /// <summary>
        /// Replaces the message template with the text of a file the user picks. Files over 100 KB
        /// are rejected, and every failure is reported through one catch.
        /// </summary>
        public void LoadFromFile()
        {
            OpenFileDialog fdialog = new OpenFileDialog();
            fdialog.Title = "Choose File";
            fdialog.CheckFileExists = true;
            fdialog.CheckPathExists = true;
            fdialog.Filter = "All|*.*";
            fdialog.Multiselect = false;
            fdialog.SupportMultiDottedExtensions = true;

            try
            {
                var result = fdialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The extended-length path prefix lets files with paths beyond the usual
                    // Windows limit be opened.
                    using (FileStream fs = File.OpenRead(Utils.AddExtendedLengthPathPrefix(fdialog.FileName)))
                    {
                        // The limit is 100 * 1024 = 102400 bytes, inclusive, so a file of exactly
                        // 102400 bytes is still read.
                        if (fs.Length <= (100 * 1024))
                        {
                            using (StreamReader reader = new StreamReader(fs))
                            {
                                Model.MessageTemplate = reader.ReadToEnd();
                            }
                        }
                        else
                            throw new Exception("Selected file is bigger then 100 KB. Please select another file");
                    }
                }
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to load 'Message Template' from file", e);
            }
        }

        /// <summary>
        /// Opens a folder browser and stores the chosen item's full path as the extract location.
        /// The browser window closes itself when an item is chosen.
        /// </summary>
        public void SelectExtractLocation()
        {
            try
            {
                var windowOptions = new WindowOptions()
                {
                    SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                    Width = 0.5,
                    Height = 0.7,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    Title = $"Select Extract Location"
                };
                // The filter dictionary offers only a "Folder" entry. The two location arguments
                // are passed straight to the browser window.
                var chooseRemoteFolderDialog = new BrowseFileFolderWindow(
                        new Dictionary<string, string>
                        {
                            { "Folder", "Folder" }
                        }
                        , BrowseFileFolderWindow.ItemsLocations.LocalAndServer
                        , BrowseFileFolderWindow.ItemsLocations.Server);

                // The model is set directly, and the window hosting the browser is closed from
                // inside the selection handler. GetWindow can return null if the control is not
                // hosted, hence the null-conditional close.
                chooseRemoteFolderDialog.ItemWasSelected += (s, arg) =>
                {
                    Model.ExtractLocation = arg.FullPath;
                    var hostWindow = System.Windows.Window.GetWindow(chooseRemoteFolderDialog);
                    hostWindow?.Close();
                };

                // The browser is shown as a dialog, and this call returns once its host window is
                // closed by the selection handler or by the user.
                DialogService.ShowDialog(
                    chooseRemoteFolderDialog,
                    windowOptions);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to select extract location on the region", ex);
            }
        }
    }
}
