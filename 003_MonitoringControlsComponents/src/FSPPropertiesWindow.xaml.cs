/*
 * Shows a window for editing a named profile. The constructor loads the given data into the shared
 * ProfileDataModel singleton. When that produces artifacts, the window hosts a WrapperActivityGrid
 * over the model's processes and artifacts. OK pushes grid edits back into the model, serializes
 * it in two formats, saves both through one FileManager call and reports the outcome in a task
 * dialog. Cancel only closes. Because the model is a singleton, opening this window resets
 * whatever profile it held before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using SolmeNex.Profile;
using TaskDialogInterop;
using SolmeNex.Core;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using SolmeNex.DataExchange;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Class, which represents common system-definition properties window.
    /// </summary>
    public partial class SolutionPropertiesWindow : Window
    {
        #region Private properties

        private string wrfName;

        #endregion

        #region Construction and initialization

        /// <summary>
        /// Class, which represents common system-definition properties window.
        /// </summary>
        /// <param name="name">Profile name.</param>
        /// <param name="value">Processes.</param>
        public SolutionPropertiesWindow(string name, string value)
        {
            // Assigned before initControls runs, because initControls copies this value into the
            // model's solName.
            wrfName = name;
            InitializeComponent();

            initControls(value);
        }

        #region Activity grid

        /// <summary>
        /// Stays null when the loaded profile has no artifacts, and the OK handler then skips the
        /// save step.
        /// </summary>
        private WrapperActivityGrid wag = null;

        #endregion

        /// <summary>
        /// Initializes controls.
        /// </summary>
        /// <param name="data">Processes.</param>
        private void initControls(string data)
        {
            // The order matters: reset clears the previous profile, the name is set, the data is
            // parsed, and update is called before artifacts and processes are read below.
            ProfileDataModel.Instance.reset();
            ProfileDataModel.Instance.solName = wrfName;
            ProfileDataModel.Instance.load(data, false);
            ProfileDataModel.Instance.update();

            if (ProfileDataModel.Instance.artifacts != null)
            {
                wag = new WrapperActivityGrid();
                wag.ActivityGrid.RootItem = ProfileDataModel.Instance.processes;
                wag.ArtifactsRootItem = ProfileDataModel.Instance.artifacts;
                BodyContainerGrid.Children.Add(wag);
            }
        }

        #endregion

        #region Events processing

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            string message = "Profile is saved and published successfully";

            if (wag != null)
            {
                // Must run before getProfile and exportData so the serialized output includes
                // edits made in the grid.
                wag.WriteChangesFromTreeToShapeProperties();

                string jsonData = ProfileDataModel.Instance.getProfile();
                string xmlData = ProfileDataModel.Instance.exportData();

                System.Collections.Generic.List<FileManager.FileInfo> fileList = new System.Collections.Generic.List<FileManager.FileInfo>();
                // An empty result in either format is left out, so the list holds zero, one or two
                // files.
                if (!String.IsNullOrEmpty(jsonData))
                    fileList.Add(new FileManager.FileInfo() { FileName = "/brilelin/profiles/" + ProfileDataModel.Instance.solName + ".ejmspf", FileData = jsonData });
                if (!String.IsNullOrEmpty(xmlData))
                    fileList.Add(new FileManager.FileInfo() { FileName = "/welrilor-2-0_cm_profiles/" + ProfileDataModel.Instance.solName + ".spf", FileData = xmlData });

                // Any exception from the save replaces the message. The dialog is shown either
                // way, and the window stays open.
                try
                {
                    FileManager fm = new FileManager();
                    List<FileManager.FileInfo> fInfo = fm.SaveByList(fileList, FileManager.ProcessMode.AUTO);
                }
                catch
                {
                    message = "Some errors occured during saving.";
                }
            }

            TaskDialogInterop.TaskDialogResult res = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
            {
                Owner = this,
                Title = "Information",
                MainInstruction = message,
                CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.Close,
                AllowDialogCancellation = true,
                MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information
            });
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
