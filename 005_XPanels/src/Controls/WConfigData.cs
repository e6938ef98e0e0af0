using SolmeNex.DataExchange;

namespace XPanels.Controls
{
    public static class WConfigData
    {
        public static readonly string PATH_TO_PROFILE_VERSION = XPanel.PATH_TO_PROFILE + "version.txt";

        /// <summary>
        /// Version of the extract profiles on the server: the first line of the version file in
        /// the profile folder, or "" when there is none.
        /// </summary>
        public static string profileVersion
        {
            get
            {
                FileManager.FileInfo fi = new FileManager().GetDataFromFile(new FileManager.FileInfo { FileName = PATH_TO_PROFILE_VERSION });
                return fi.isNegative || string.IsNullOrEmpty(fi.FileData) ? "" : fi.FileData.Split('\n')[0].Trim();
            }
        }
    }
}
