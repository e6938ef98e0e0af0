using System;
using System.Collections.Generic;
using System.Linq;
using SolmeNex.DataExchange;

namespace RegressionTool.Components.EditorsOfConfigFiles
{
    /// <summary>
    /// Edits the back-end's configuration files, those in the region's auto_tester/cfg folder
    /// (core_files.json ...): each is read from the region and saved back to it.
    /// </summary>
    public static class BackEndConfigEditor
    {
        public const string CONFIG_FOLDER = "dynamic/msgcenter/auto_tester/cfg/";

        public static void ShowDialog()
        {
            List<string> files = null;
            if (!Utils.ExecuteActionInBackground(() => files = Utils.ListFiles(new[] { CONFIG_FOLDER.TrimEnd('/') }), "Listing configuration files...") || files == null)
            {
                return;
            }
            // The listing gives region paths; only the files right in the folder are kept.
            var names = files.Select(x => x.Trim().Replace("\\", "/")).Where(x => x.Contains(CONFIG_FOLDER))
                .Select(x => x.Substring(x.IndexOf(CONFIG_FOLDER) + CONFIG_FOLDER.Length)).Where(x => x.Length > 0 && !x.Contains("/")).ToList();
            ConfigFileEditorView.Show("Back-End Configuration", names,
                name => Utils.ReadFileFromRegion(CONFIG_FOLDER + name, true),
                (name, text) =>
                {
                    Exception error;
                    Utils.SaveByList(new List<FileManager.FileInfo>
                    {
                        new FileManager.FileInfo { FileFolder = "EXPR#GetDirRoot() + '" + CONFIG_FOLDER + "'", FileName = name, FileData = text }
                    }, out error);
                    if (error != null) { throw error; }
                });
        }
    }
}
