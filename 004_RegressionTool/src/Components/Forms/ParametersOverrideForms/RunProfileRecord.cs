namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>A saved run profile of a test case or test plan: the region path of its file.</summary>
    public class RunProfileRecord
    {
        public string Path { get; private set; }
        /// <summary>The file name without its .cfg extension.</summary>
        public string Name { get { return System.IO.Path.GetFileNameWithoutExtension(Path.Replace(@"\", "/")); } }
        public bool IsTestCaseProfile { get; private set; }

        public RunProfileRecord(string path, bool isTestCaseProfile)
        {
            Path = path;
            IsTestCaseProfile = isTestCaseProfile;
        }

        public override bool Equals(object obj)
        {
            return obj is RunProfileRecord other && other.Path == Path;
        }

        public override int GetHashCode()
        {
            return Path?.GetHashCode() ?? 0;
        }
    }
}
