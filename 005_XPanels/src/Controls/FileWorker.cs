using System;
using SolmeNex.Core;
using SolmeNex.DataExchange;

namespace XPanels.Controls
{
    public static class FileWorker
    {
        /// <summary>
        /// The content of a server file: "" when it does not exist, "[ERROR]: ..." when it cannot
        /// be read.
        /// </summary>
        public static string GetFileData(string path)
        {
            try
            {
                FileManager fm = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
                // Read from the region's dynamic folder, where the import writes these files.
                const string folder = "EXPR#GetDirRoot()+'dynamic/'";
                if (string.IsNullOrEmpty(fm.GetListFiles(path, true, folder))) return "";
                FileManager.FileInfo fi = fm.GetDataFromFile(new FileManager.FileInfo { FileName = path, FileFolder = folder });
                return fi.isNegative ? "[ERROR]: " + fi.message : fi.FileData ?? "";
            }
            catch (Exception ex)
            {
                return "[ERROR]: " + ex.Message;
            }
        }
    }
}
