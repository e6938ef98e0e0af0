/*
 * Code-behind of the publish dialog. Publish_Click runs the repository step and then the region
 * step, each only when its check box is ticked, and closes the window only when every chosen step
 * succeeded. The repository step sets the editor's SourceControlLink, saves the test into the
 * working directory, copies its info file when one exists in the temporary info folder, and
 * commits. Any exception from either step is reported in a message and the dialog stays open.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>
    /// Publishes the editor's test to the region, to a local git repository, or to both. In the
    /// repository the test is saved under the path chosen, in the region's own layout
    /// (estar/tpe/dynamic/msgcenter/auto_tester/NAME and its info file under testcaseinfo or
    /// testsuitesinfo), and committed; the editor's source control link then points at it, so the
    /// region publish, which comes after, records the link.
    /// </summary>
    public partial class PublishConfigurationsDialog : UserControl
    {
        /// <summary>
        /// Joined under the working directory and the chosen path in the repository.
        /// </summary>
        private const string REPOSITORY_AUTO_TESTER_FOLDER = @"estar\tpe\dynamic\msgcenter\auto_tester";

        private readonly IEditorWindow _Editor;

        public PublishConfigurationsDialog(IEditorWindow editor)
        {
            InitializeComponent();
            _Editor = editor;
            // Without a RepositoryManager the combo box has no items, and CommitToRepository then
            // shows its warning.
            RepositoriesComboBox.ItemsSource = GlobalConfigs.RepositoryManager?.LocalRepositories;
            // Preselects the first repository.
            RepositoriesComboBox.SelectedIndex = 0;
        }

        public static void ShowDialog(IEditorWindow editor)
        {
            DialogService.ShowDialog(new PublishConfigurationsDialog(editor),
                new WindowOptions { Title = "Publish", SizeToContent = SizeToContent.Height });
        }

        private void Publish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failed or refused repository step stops here, before the region step, and
                // leaves the dialog open.
                if (ToRepositoryCheckBox.IsChecked == true && !CommitToRepository())
                {
                    return;
                }
                // Starts true so that publishing only to the repository, or with neither box
                // ticked, still counts as success.
                bool published = true;
                // Published takes the region call's own result; a false result from
                // ExecuteActionInBackground also counts as failure.
                if (ToRegionCheckBox.IsChecked == true && !Utils.ExecuteActionInBackground(() => published =
                        GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionSupportingTestSuites(null, false, false, false), "Publishing...", "Publish", null, null, false))
                {
                    published = false;
                }
                if (published)
                {
                    // Editors that are IEditorTestCaseWindow are reported as a test case, every
                    // other editor as a test plan.
                    DialogService.ReportSuccess("Test " + (_Editor is IEditorTestCaseWindow ? "case" : "plan") + " has been successfully published");
                    Window.GetWindow(this).Close();
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to publish", ex);
            }
        }

        private bool CommitToRepository()
        {
            // Only a LibGit2SharpRepository is accepted; any other selection, or none, gives the
            // warning below.
            var repository = RepositoriesComboBox.SelectedItem as LibGit2SharpRepository;
            if (repository == null || string.IsNullOrWhiteSpace(CommitMessageTextBox.Text))
            {
                DialogService.ReportWarning("Choose a repository and enter a commit message");
                return false;
            }
            string pathInRepository = PathInRepositoryTextBox.Text.Trim();
            // The link is set before Save runs, pointing at the main branch and the trimmed path.
            _Editor.SourceControlLink = new SourceControlLink(repository.Url, repository.MainBranch, pathInRepository, "", "", "");
            // Slashes are trimmed so Path.Combine does not take the path as rooted and drop the
            // working directory, so "/tests/" becomes "tests".
            string autoTesterFolder = Path.Combine(repository.WorkingDirectory, pathInRepository.Trim('/', '\\'), REPOSITORY_AUTO_TESTER_FOLDER);
            // A simple test plan uploads itself when given a region path, so it gets none here.
            if (!_Editor.Save(Path.Combine(autoTesterFolder, _Editor.CurrentName), false, _Editor is SimpleTestSetEditor ? "" : "/" + _Editor.CurrentName + "/"))
            {
                // When saving fails, nothing is committed and the region step does not run.
                return false;
            }
            bool isTestCase = _Editor is IEditorTestCaseWindow;
            // The info file is looked up as CurrentName plus ".cfg" in the temporary test case or
            // test suite info folder.
            string infoFile = Path.Combine(isTestCase ? GlobalConfigs.TempTestCaseInfoFolder : GlobalConfigs.TempTestSuitesInfoFolder, _Editor.CurrentName + ".cfg");
            // With no info file, only the saved test is committed.
            if (File.Exists(infoFile))
            {
                string infoFolder = Path.Combine(autoTesterFolder, isTestCase ? "testcaseinfo" : "testsuitesinfo");
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(infoFolder);
                // Overwrites an info file left from an earlier publish.
                File.Copy(infoFile, Path.Combine(infoFolder, _Editor.CurrentName + ".cfg"), true);
            }
            // The "*" path spec stages every change in the working directory, not only the files
            // written here.
            repository.Commit(new[] { "*" }, CommitMessageTextBox.Text);
            return true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without publishing anything.
            Window.GetWindow(this).Close();
        }
    }
}
