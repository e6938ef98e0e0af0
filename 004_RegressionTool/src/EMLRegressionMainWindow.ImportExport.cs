using SolmeNex.Core;
using SolmeNex.Windows;
using Newtonsoft.Json;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using TaskDialogInterop;
using WForms = System.Windows.Forms;
using System.Windows.Media.Animation;
namespace RegressionTool
{
    /// <summary>
    /// Interaction logic for EMLRegressionMainWindow.xaml
    /// </summary>
    public partial class EMLRegressionMainWindow : Window, IWindowCanPopupGlobalChildWindow
    {
        /// <summary>
        /// Lets the user pick a dataset definition stored on the server and save a copy of it as a
        /// local .dts file. Nothing is written until both the server pick and the local save dialog
        /// succeed.
        /// </summary>
        private void ExportDatasetClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The browser is limited to .json items labelled "Dataset" under the server's
                // dataset definitions folder. The core dataset set from Utils is passed as the
                // last argument.
                var chooseRemoteFolderDialog = new BrowseFileFolderWindow(new Dictionary<string, string> { { ".json", "Dataset" } },
                                                                          BrowseFileFolderWindow.ItemsLocations.Server,
                                                                          BrowseFileFolderWindow.ItemsLocations.Server,
                                                                          "dynamic/msgcenter/auto_tester/datasetdefs/",
                                                                          0,
                                                                          1,
                                                                          BrowseFileFolderWindow.BrowserMode.Read,
                                                                          "",
                                                                          BrowseFileFolderWindow.ProcessMode.File,
                                                                          false,
                                                                          null,
                                                                          Utils.GetCoreDatasets());
                // The handler is attached before the browser is shown so that a download made
                // while it is open reaches the save step. arg.Content is the downloaded JSON text
                // and arg.Name is the item name, which may include folders.
                chooseRemoteFolderDialog.ItemWasDownloaded += (s, arg) =>
                {
                    string value = arg.Content;
                    string fileName = arg.Name;
                    // Only the part after the last slash is kept as the name to suggest. For
                    // example "team/orders.json" becomes "orders.json", and a name with no slash
                    // is left unchanged.
                    if (fileName.Contains('/'))
                    {
                        fileName = fileName.Substring(fileName.LastIndexOf('/') + 1);
                    }

                    Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
                    saveDialog.Title = "Save Dataset";
                    // The suggested name swaps the extension for .dts, so "orders.json" is offered
                    // as "orders.dts".
                    saveDialog.FileName = Path.GetFileNameWithoutExtension(fileName) + ".dts";
                    saveDialog.CheckPathExists = true;
                    saveDialog.Filter = "Dataset (*.dts)|*.dts";

                    bool? result = saveDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow);

                    // If the save dialog is cancelled, the browser stays open and the user can
                    // pick another item or close it. Only a confirmed save closes the browser and
                    // writes the file.
                    if (result is true)
                    {
                        Window window = Window.GetWindow(chooseRemoteFolderDialog);

                        window?.Close();

                        // The full path chosen by the user is used both as the file to write and
                        // as the source of the entry name inside the archive.
                        ExportDataset(saveDialog.FileName, value);
                    }
                };

                var options = new WindowOptions
                {
                    Title = "Choose Dataset",
                    ResizeMode = ResizeMode.NoResize,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                    Width = 0.50,
                    Height = 0.8,
                    MinWidth = 600,
                    MinHeight = 200,
                };

                DialogService.ShowDialog(chooseRemoteFolderDialog, options);
            }
            catch (Exception exc)
            {
                // Failures while building or showing the browser are reported here, under a
                // dataset export message.
                DialogService.ReportException("Failed to export dataset definition", exc);
            }
        }

        /// <summary>
        /// Writes datasetContent into a new zip file at FileName. The zip holds one entry named
        /// "&lt;format&gt;/&lt;name&gt;.json", where format comes from the JSON and name comes from
        /// the chosen file. ImportDatasetClick later reads this layout back entry by entry.
        /// </summary>
        private void ExportDataset(string FileName, string datasetContent)
        {

            // The JSON is parsed only to read its top-level "format" value for the entry path. The
            // text stored in the archive is the original string, not a re-serialized copy.
            dynamic dataset = JsonConvert.DeserializeObject(datasetContent);

            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    // The archive is built in memory with leaveOpen set to true. Disposing a
                    // ZipArchive in Create mode is what writes the zip's central directory, so it
                    // must be disposed before the bytes are copied. leaveOpen keeps memoryStream
                    // usable after that disposal.
                    using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        // For example, a format of "csv" and a save path of "C:\data\orders.dts"
                        // give the entry "csv/orders.json". If the JSON has no format property,
                        // this line throws, and the catch below shows the error dialog.
                        var datasetZip = archive.CreateEntry(dataset.format.Value + "/" + Path.GetFileNameWithoutExtension(FileName) + ".json");
                        using (var stream = datasetZip.Open())
                        {
                            using (var writer = new StreamWriter(stream))
                            {
                                writer.Write(datasetContent);
                                writer.Flush();
                                writer.Close();
                            }

                        }
                    }

                    //copy from memory to file
                    using (var fileStream = new FileStream(FileName, FileMode.Create))
                    {
                        // After the archive is written, the stream position sits at the end, so it
                        // is rewound to copy the whole zip. FileMode.Create overwrites a file that
                        // already exists at that path.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStream.CopyTo(fileStream);
                    }

                }


                // The success dialog is shown only after the file has been fully written. Any
                // exception from archive creation or file writing goes to the error dialog
                // instead.
                var settings = new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = $"Dataset have been successfully exported.",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Success",
                    MainIcon = VistaTaskDialogIcon.Information
                };

                TaskDialogInterop.TaskDialog.Show(settings);

            }
            catch (Exception ex)
            {
                var settings = new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = $"Error occurred while exporting dataset. Reason: {ex.Message}",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Dataset Error",
                    MainIcon = VistaTaskDialogIcon.Error
                };

                TaskDialogInterop.TaskDialog.Show(settings);
            }
        }

        /// <summary>
        /// Reads a local .dts zip archive into a dictionary keyed by entry path and hands it to
        /// ImportDataset. Users whose region configuration does not allow creating datasets and
        /// matchings get a warning instead.
        /// </summary>
        private void ImportDatasetClick(object sender, RoutedEventArgs e)
        {
            // With no current region dialog or no configs loaded, the click does nothing and shows
            // no message.
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog == null || GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs == null)
                return;
            else if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.canUserCreateDatasetsAndMatchings == false)
            {
                TaskDialogOptions taskOption = new()
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "You are not allowed to create dataset definitions",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainIcon = VistaTaskDialogIcon.Warning
                };

                TaskDialogInterop.TaskDialog.Show(taskOption);
            }
            else
            {
                try
                {
                    var chooseRemoteFileDialog = new Forms.OpenFileDialog();
                    chooseRemoteFileDialog.Title = "Import Dataset";
                    chooseRemoteFileDialog.CheckPathExists = true;
                    chooseRemoteFileDialog.Filter = "Dataset|*.dts";
                    // The filter only accepts *.dts files; the code does not check whether the
                    // chosen file really is a zip.
                    chooseRemoteFileDialog.SupportMultiDottedExtensions = false;

                    // The `as` cast yields null when the active window does not implement the
                    // WinForms IWin32Window interface. Only an OK result continues to reading the
                    // file.
                    var fileRes = chooseRemoteFileDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow as System.Windows.Forms.IWin32Window);
                    if (fileRes == Forms.DialogResult.OK)
                    {

                        // The keys are entry full names such as "csv/orders.json", matching the
                        // layout ExportDataset writes. The values are the full text of each entry.
                        Dictionary<string, string> mth = new ();

                        using (var fileStream = File.OpenRead(chooseRemoteFileDialog.FileName))
                        {
                            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                            {
                                // Every entry is read, including any directory entries, which
                                // produce empty text. Two entries with the same full name make Add
                                // throw, and the catch below reports that.
                                foreach(var entry in archive.Entries)
                                {
                                    using(var fstream = entry.Open())
                                    {
                                        var sr = new StreamReader(fstream);
                                        mth.Add(entry.FullName, sr.ReadToEnd());
                                    }
                                }


                            }
                        }



                        // An archive with no entries ends the import without calling ImportDataset
                        // or showing a message.
                        if (mth.Count == 0)
                            return;

                        ImportDataset(mth);

                    }
                }
                catch (Exception exc)
                {

                    DialogService.ReportException("Error occurred while importing matching", exc);
                }
            }

        }

        /// <summary>
        /// Opens a matching definition from local or server storage in the current region dialog's
        /// matching definition window.
        /// </summary>
        private void OpenRemoteMatchingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // If reading the core matchings fails, the code reports a warning and continues
                // with an empty set, so the browser still opens.
                HashSet<string> currentMatchingKeys = new();
                try
                {
                    currentMatchingKeys = Utils.GetCoreMatchings();
                }
                catch (Exception ex)
                {
                    DialogService.ReportWarning("Failed to read core matchings from region", ex);
                }


                var chooseRemoteFolderDialog = new BrowseFileFolderWindow(new Dictionary<string, string> { { ".json", "Matching" } },
                                                                          BrowseFileFolderWindow.ItemsLocations.LocalAndServer,
                                                                          BrowseFileFolderWindow.ItemsLocations.Server,
                                                                          "dynamic/msgcenter/auto_tester/matchingdefs/",
                                                                          0,
                                                                          0,
                                                                          BrowseFileFolderWindow.BrowserMode.Read,
                                                                          "",
                                                                          BrowseFileFolderWindow.ProcessMode.File,
                                                                          true,
                                                                          null,
                                                                          currentMatchingKeys);


                // The browser is closed first, and then the content is opened. Errors here are
                // caught inside the handler and reported with the selected item's name.
                chooseRemoteFolderDialog.ItemWasDownloaded += (s, arg) =>
                {
                    try
                    {
                        Window window = Window.GetWindow(chooseRemoteFolderDialog);

                        window?.Close();

                        string value = arg.Content;
                        string fileName = arg.Name;

                        if (fileName.Contains('/'))
                        {
                            fileName = fileName.Substring(fileName.LastIndexOf('/') + 1);
                        }

                        // Removes the folder part and then the trailing .json from the name. For
                        // example "team/orders.json" becomes "orders", which is then passed as the
                        // definition name.
                        if (fileName.EndsWith(".json"))
                        {
                            fileName = fileName.Substring(0, fileName.LastIndexOf(".json"));
                        }

                        // This reads as "is not null". Without a region dialog, the browser still
                        // closes, but no matching window opens.
                        if (GlobalConfigs.toolbarInfo.CurrentRegionDialog is null is false)
                        {
                            GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenMatchingDefinitionWindow(value, fileName, arg.IsBoldName);
                        }

                    }
                    catch (Exception exc)
                    {
                        DialogService.ReportException($"Failed load selected matching definition '{arg.Name}' from region", exc);
                    }

                };

                var options = new WindowOptions
                {
                    Title = "Open Matching",
                    ResizeMode = ResizeMode.CanResize,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                    Width = 0.5,
                    Height = 0.8,
                    MinWidth = 600,
                    MinHeight = 200,
                };

                DialogService.ShowDialog(chooseRemoteFolderDialog, options);
            }
            catch (Exception exc)
            {
                DialogService.ReportException("Failed to read matching definition from region", exc);
            }
        }

        /// <summary>
        /// Lets the user pick a matching definition and save it locally as a .mth file through
        /// ExportMatching. It follows the same pick, save and close order as ExportDatasetClick.
        /// </summary>
        private void ExportMatchingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike OpenRemoteMatchingClick, this passes Utils.GetCoreMatchings() directly. A
                // failure to read the core matchings therefore goes to the outer catch, and no
                // browser is shown.
                var chooseRemoteFolderDialog = new BrowseFileFolderWindow(new Dictionary<string, string> { { ".json", "Matching" } },
                                                                          BrowseFileFolderWindow.ItemsLocations.LocalAndServer,
                                                                          BrowseFileFolderWindow.ItemsLocations.Server,
                                                                          "dynamic/msgcenter/auto_tester/matchingdefs/",
                                                                          0,
                                                                          0,
                                                                          BrowseFileFolderWindow.BrowserMode.Read,
                                                                          "",
                                                                          BrowseFileFolderWindow.ProcessMode.File,
                                                                          false,
                                                                          null,
                                                                          Utils.GetCoreMatchings());
                chooseRemoteFolderDialog.ItemWasDownloaded += (s, arg) =>
                {
                    string value = arg.Content;
                    // Path.GetFileNameWithoutExtension treats '/' as a separator, so
                    // "team/orders.json" already becomes "orders.mth" here.
                    string fileName = Path.GetFileNameWithoutExtension(arg.Name) + ".mth";

                    if (fileName.Contains('/'))
                    {
                        fileName = fileName.Substring(fileName.LastIndexOf('/') + 1);
                    }

                    Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
                    saveDialog.Title = "Save Matching";
                    saveDialog.FileName = fileName;
                    saveDialog.CheckPathExists = true;
                    saveDialog.Filter = "Matching (*.mth)|*.mth";

                    bool? result = saveDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow);
                    // As with datasets, a cancelled save keeps the browser open. Only a confirmed
                    // path closes it and passes the path and JSON text to ExportMatching.
                    if (result is true)
                    {
                        Window window = Window.GetWindow(chooseRemoteFolderDialog);
                        window?.Close();

                        ExportMatching(saveDialog.FileName, value);
                    }
                };

                var options = new WindowOptions
                {
                    Title = "Choose Matching",
                    ResizeMode = ResizeMode.NoResize,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                    Width = 0.50,
                    Height = 0.8,
                    MinWidth = 600,
                    MinHeight = 200,
                };

                DialogService.ShowDialog(chooseRemoteFolderDialog, options);
            }
            catch (Exception exc)
            {
                DialogService.ReportException("Failed to export matching definition", exc);
            }
        }
    }
}
