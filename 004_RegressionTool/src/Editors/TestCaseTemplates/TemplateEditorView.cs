/*
 * Adapts a template to the editor tab interface. Each property, event and method of
 * IEditorTestCaseWindow is passed straight to Template, so the view holds no test case state of
 * its own. Every member reads Template, so a subclass must set it before any of them is used.
 */
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RegressionTool.Editors.TestCaseTemplates
{
    /// <summary>The tab of a template test case: a view over the template, which holds and saves the test case.</summary>
    public class TemplateEditorView : UserControl, IEditorTestCaseWindow
    {
        /// <summary>
        /// The setter is protected, so only a subclass supplies the template, as
        /// JMSOutboundTemplateView does in its constructor.
        /// </summary>
        public IEditorTestCaseWindow Template { get; protected set; }

        public string CurrentName { get => Template.CurrentName; set => Template.CurrentName = value; }
        public string PrevName { get => Template.PrevName; set => Template.PrevName = value; }
        public string SavePathInRegion { get => Template.SavePathInRegion; set => Template.SavePathInRegion = value; }
        public bool IsExsistInRegion { get => Template.IsExsistInRegion; set => Template.IsExsistInRegion = value; }
        /// <summary>
        /// Writes pass through as well. Clearing Dirty here clears it on the template, which is
        /// where the flag is kept.
        /// </summary>
        public bool Dirty { get => Template.Dirty; set => Template.Dirty = value; }
        public string DefinitionFileName { get => Template.DefinitionFileName; set => Template.DefinitionFileName = value; }
        public JiraLink JiraLink { get => Template.JiraLink; set => Template.JiraLink = value; }
        public ISourceControlLink SourceControlLink { get => Template.SourceControlLink; set => Template.SourceControlLink = value; }
        public IDataFilesStorageLink DataFilesStorageLink { get => Template.DataFilesStorageLink; set => Template.DataFilesStorageLink = value; }
        public bool IsLegacy { get => Template.IsLegacy; set => Template.IsLegacy = value; }
        public string TestCaseID { get => Template.TestCaseID; set => Template.TestCaseID = value; }
        /// <summary>
        /// Category and Description have no setters here, so the tab can read them but not change
        /// them.
        /// </summary>
        public string Category => Template.Category;
        public string Description => Template.Description;
        public string UserID { get => Template.UserID; set => Template.UserID = value; }
        public string DateModified { get => Template.DateModified; set => Template.DateModified = value; }

        /// <summary>
        /// Handlers are attached to the template's own events, so the template invokes them
        /// directly. Removing a handler must pass the same delegate that was added.
        /// </summary>
        public event Action<string> TestNameChanged { add => Template.TestNameChanged += value; remove => Template.TestNameChanged -= value; }
        public event Action RunRequested { add => Template.RunRequested += value; remove => Template.RunRequested -= value; }

        public bool IsValid(bool checkName = true) => Template.IsValid(checkName);
        /// <summary>
        /// The arguments, with these defaults when they are omitted, and the returned result all
        /// pass through unchanged.
        /// </summary>
        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
            => Template.Save(saveFolderPath, addNamePart, folderPathInRegion, saveTestPlanInNewDirect);
        public void Run() => Template.Run();
        public HashSet<string> GetRelevantFiles() => Template.GetRelevantFiles();
        public string BuildTestCaseInfo() => Template.BuildTestCaseInfo();
        public List<WorkflowItem> GetWorkflowItems() => Template.GetWorkflowItems();
    }
}
