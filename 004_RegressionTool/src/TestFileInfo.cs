using System.Collections.Generic;

namespace RegressionTool
{
    /// <summary>A test file chosen to run: a file, or a ZIP archive with the entries chosen in it.</summary>
    public class TestFileInfo
    {
        public string FilePath { get; }
        public bool IsArchive { get; }
        public HashSet<string> ArchiveEntries { get; }

        public TestFileInfo(string filePath, bool isArchive, HashSet<string> archiveEntries)
        {
            FilePath = filePath;
            IsArchive = isArchive;
            ArchiveEntries = archiveEntries;
        }
    }
}
