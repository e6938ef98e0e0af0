using RegressionTool.Components.Helpers;
using System.IO;

namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>
    /// A data or baseline file of a test case: a local file (Static) or a file name in the region (Dynamic).
    /// </summary>
    public class DataFile : NotifyPropertyChangedHelper
    {
        private string _Name;
        public string Name { get => _Name; set { _Name = value; NotifyPropertyChanged(nameof(Name)); } }

        public FileType Type { get; set; } = FileType.Dynamic;

        public FileInfo FileInfo { get; private set; }

        /// <summary>The local path of a static file, the name of a dynamic one.</summary>
        public string Path => (Type == FileType.Static && FileInfo != null) ? FileInfo.FullName : Name;

        public DataFile() { }

        public DataFile(string name) { Name = name; }

        public DataFile(FileInfo fileInfo) { SetDataFile(fileInfo); }

        public void SetDataFile(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
            Type = FileType.Static;
            Name = fileInfo.Name;
        }
    }
}
