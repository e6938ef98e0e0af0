using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors
{
    /// <summary>
    /// What the editors of the test plans kept as folders (simple and legacy advanced) share: the name, the
    /// state of publishing, the links and the check of the name before publishing.
    /// </summary>
    public abstract class TestPlanEditor : UserControl, IEditorWindow
    {
        private string currentName;
        protected bool dirty;

        public event Action<string> TestNameChanged;
        public event Action RunRequested;

        public string CurrentName
        {
            get { return currentName; }
            set
            {
                currentName = value;
                TestNameChanged?.Invoke(value);
            }
        }
        public string PrevName { get; set; }
        public string SavePathInRegion { get; set; }
        public bool IsExsistInRegion { get; set; }
        public string DefinitionFileName { get; set; }
        public JiraLink JiraLink { get; set; }
        public ISourceControlLink SourceControlLink { get; set; }
        public IDataFilesStorageLink DataFilesStorageLink { get; set; }

        /// <summary>A changed name counts as dirty whatever the flag says; clearing the flag takes the name as saved.</summary>
        public bool Dirty
        {
            get { return dirty || CurrentName != PrevName; }
            set
            {
                dirty = value;
                if (!value)
                    PrevName = CurrentName;
            }
        }

        public bool IsValid(bool checkName = true)
        {
            return !checkName || TestSuiteEditor.IsValidName(CurrentName, "Failed to publish test plan");
        }

        public abstract bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false);

        public void Run()
        {
            RunRequested?.Invoke();
        }

        public abstract HashSet<string> GetRelevantFiles();

        protected void Name_Changed(object sender, TextChangedEventArgs e)
        {
            CurrentName = ((TextBox)sender).Text;
        }
    }
}
