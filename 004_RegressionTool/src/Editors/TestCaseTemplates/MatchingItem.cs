namespace RegressionTool.Editors.TestCaseTemplates
{
    /// <summary>A matching definition on the region: its file name and its path from the region root.</summary>
    public class MatchingItem
    {
        public string Name { get; }
        public string Path { get; }

        public MatchingItem(string name, string path)
        {
            Name = name;
            Path = path;
        }
    }
}
