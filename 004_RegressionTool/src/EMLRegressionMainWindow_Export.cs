/*
 * Packages a dataset matching for export as a zip file. It reads the format and the left and right
 * dataset names from the matching JSON, then loads those datasets' definition files from the
 * auto_tester store through FileManager. The matching and the loaded definitions are written into
 * an in-memory archive, which is then saved to the chosen path. Success or any caught exception is
 * reported in a task dialog, and errors are not rethrown.
 */
using Aga.Controls.Tree;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using TaskDialogInterop;

namespace RegressionTool
{
    public partial class EMLRegressionMainWindow
    {
        public void ExportMatching(string FileName, string matchingContent)
        {
            Dictionary<string, string> datasetDefs = new Dictionary<string, string>();

            // Parsing happens before the try block, so malformed JSON throws to the caller instead
            // of showing the error dialog.
            dynamic d = Newtonsoft.Json.JsonConvert.DeserializeObject(matchingContent);

            List<FileManager.FileInfo> filesToLoad = new List<FileManager.FileInfo>();

            try
            {
                filesToLoad.Add(new FileManager.FileInfo
                {
                    FileName = "/auto_tester/datasetdefs/" + d.format.Value + "/" + d.rightDataset.Value + ".json"
                });

                // When both sides name the same dataset, only one definition is requested, so the
                // archive holds a single definition file.
                if (d.rightDataset.Value != d.leftDataset.Value)
                {
                    filesToLoad.Add(new FileManager.FileInfo
                    {
                        FileName = "/auto_tester/datasetdefs/" + d.format.Value + "/" + d.leftDataset.Value + ".json"
                    });
                }

                FileManager fileSet = new FileManager();

                List<FileManager.FileInfo> loadedFiles = fileSet.ReadByList(filesToLoad);

                // The matching goes at the archive root under the target file's stem; for example,
                // "out\m1.zip" gives "m1.json".
                datasetDefs.Add(Path.GetFileNameWithoutExtension(FileName) + ".json", matchingContent);

                // The order of the returned files is checked by name rather than assumed, so each
                // definition is keyed to its own side. If one file comes back with a non-matching
                // name, only the matching itself is archived.
                if (Path.GetFileNameWithoutExtension(loadedFiles[0].FileName).Equals(d.rightDataset.Value))
                {
                    datasetDefs.Add(d.format.Value + "/" + d.rightDataset.Value + ".json", loadedFiles[0].FileData);

                    if (filesToLoad.Count > 1)
                    {
                        datasetDefs.Add(d.format.Value + "/" + d.leftDataset.Value + ".json", loadedFiles[1].FileData);
                    }
                }
                else
                {
                    if (filesToLoad.Count > 1)
                    {
                        datasetDefs.Add(d.format.Value + "/" + d.rightDataset.Value + ".json", loadedFiles[1].FileData);

                        datasetDefs.Add(d.format.Value + "/" + d.leftDataset.Value + ".json", loadedFiles[0].FileData);
                    }
                }

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The leaveOpen argument is true so memoryStream stays usable after the
                    // archive is disposed. Disposing the archive finishes the zip, so the copy to
                    // disk must come after this block.
                    using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        foreach (KeyValuePair<string, string> entry in datasetDefs)
                        {
                            var zipArchiveEntry = archive.CreateEntry(entry.Key);

                            using (var stream = zipArchiveEntry.Open())
                            using (var streamWriter = new StreamWriter(stream))
                            {
                                streamWriter.Write(entry.Value);
                                streamWriter.Flush();
                                streamWriter.Close();
                            }
                        }
                    }

                    // FileMode.Create overwrites any existing file at this path.
                    using (var fileStream = new FileStream(FileName, FileMode.Create))
                    {
                        // Rewinding is needed because writing the archive left the position at the
                        // end, and copying from there would write nothing.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStream.CopyTo(fileStream);
                    }
                }

                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "Matching have been successfully exported.",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Success",
                    MainIcon = VistaTaskDialogIcon.Information
                });
            }
            catch (Exception ex)
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "Error occurred while exporting matching. Reason: " + ex.Message,
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Export Error",
                    MainIcon = VistaTaskDialogIcon.Error
                });
            }
        }
    }
}
