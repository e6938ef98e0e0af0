using System;
using System.Collections.Generic;
using System.Xml;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors
{
    /// <summary>An editor tab of a test case or test plan, which saves, publishes and runs it.</summary>
    public interface IEditorWindow
    {
        string CurrentName { get; set; }
        string PrevName { get; set; }
        string SavePathInRegion { get; set; }
        bool IsExsistInRegion { get; set; }
        bool Dirty { get; set; }
        string DefinitionFileName { get; set; }
        JiraLink JiraLink { get; set; }
        ISourceControlLink SourceControlLink { get; set; }
        IDataFilesStorageLink DataFilesStorageLink { get; set; }

        event Action<string> TestNameChanged;
        event Action RunRequested;

        bool IsValid(bool checkName = true);
        bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false);
        void Run();
        HashSet<string> GetRelevantFiles();
    }

    /// <summary>An editor of one test case.</summary>
    public interface IEditorTestCaseWindow : IEditorWindow
    {
        bool IsLegacy { get; set; }
        string TestCaseID { get; set; }
        string Category { get; }
        string Description { get; }
        string UserID { get; set; }
        string DateModified { get; set; }
        string BuildTestCaseInfo();
        List<WorkflowItem> GetWorkflowItems();
    }

    /// <summary>
    /// An editor that exports its test set as an XML document with its comparisons, or, when it
    /// holds a package catalog, as the package of its cases: the export to regions before
    /// revision 130 (Utils.OldExport). None of the editors here holds such documents.
    /// </summary>
    public interface ILegacyExportEditor : IEditorWindow
    {
        object CarCatalog { get; }
        XmlDocument GetData();
        XmlDocument GetComparisonData();
    }
}
