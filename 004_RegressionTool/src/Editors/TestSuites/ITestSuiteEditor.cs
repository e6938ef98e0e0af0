namespace RegressionTool.Editors.TestSuites
{
    // in order for the "TEST Suite" wizard to build a valid TestSuiteInfo object
    // it can ask the current editor to build the TestSuiteInfo based on editor input fields
    public interface ITestSuiteEditor : IEditorWindow
    {
        /// <summary>
        /// Returns the suite description as a string built from the editor's input fields.
        /// </summary>
        string BuildTestSuiteInfo();
    }
}
