/*
 * Ribbon handlers for the main window's tools. Most read the active editor, run, results or region
 * dialog from GlobalConfigs.toolbarInfo and then either hand the work to that dialog or open a
 * modal form through DialogService. Import is the longest path. It scans a chosen .rt zip for .cfg
 * entries that clash with existing test cases or plans and asks whether to overwrite. It then
 * renames, on the server, existing test cases whose id matches but whose name differs, uploads the
 * archive and starts the deploy workflow in the background. Save As builds a small name form whose
 * Apply handler validates the name, checks that it is free and then saves.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using Newtonsoft.Json.Linq;
using System.Windows.Controls.Ribbon;
using Ookii.Dialogs.Wpf;
using RegressionTool.Components.Controls.CustomWindowControl;
using RegressionTool.Components.EditorsOfConfigFiles;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.CompareReleases;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Editors;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using TaskDialogInterop;

namespace RegressionTool
{
	/// <summary>
	/// Логика взаимодействия для EMLRegressionMainWindow.xaml
	/// </summary>
	public partial class EMLRegressionMainWindow : Window, IWindowCanPopupGlobalChildWindow, System.Windows.Forms.IWin32Window
	{
		private void rBtnCommentsLibraryEditor_Click(object sender, RoutedEventArgs e)
		{
			// The comparison view comes from the selected tab of the results viewer if one is
			// open, otherwise from the run dialog. It is null when neither dialog exists or the
			// selected tab does not implement IMultiComparisonResultsDialog.
			var comparisonResultsDialog = (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ?
				(GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent as IMultiComparisonResultsDialog) :
				((GlobalConfigs.toolbarInfo.CurrentRunDialog != null) ?
					(GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent as IMultiComparisonResultsDialog) :
					null );

			if (comparisonResultsDialog == null)
				return;

			var currentComparisisonResult = comparisonResultsDialog.GetCurrentCommentsLibraryEntry();

			// Mappings are refreshed before GetCommentsMapping is read, so the editor receives the
			// current mapping rather than a stale one.
			comparisonResultsDialog.UpdateMappings();
			var commentsLibraryEditor = new Components.Forms.CommentsLibraryEditor(currentComparisisonResult, comparisonResultsDialog.GetCommentsMapping());
			var dataGridView = comparisonResultsDialog.FindDataGridView();
			// Any fill-handle adorner left on the parameters grid is cleared before the modal
			// editor opens.
			Components.Helpers.FillHandleAdorner.ClearAdorner(dataGridView.parametersDataGrid);
			// Apply first pushes the mismatches profile to every record, then runs the view's own
			// apply with throwException: true.
			commentsLibraryEditor.applyRequested += () =>
			{
				comparisonResultsDialog.ApplyMismatchesProfileToAllRecords();
				comparisonResultsDialog.onApplyClicked(throwException: true);
			};
			// Hyperlink clicks in the editor are forwarded to the comparison view with the chosen
			// row number and header item.
			commentsLibraryEditor.HyperlinkClick += (s, arg) =>
			{
				comparisonResultsDialog.HyperlinkClick(arg.ChooseNumberOfRow, arg.HeaderItem);
			};

			// With OwnerRelative sizing, Width 0.7 and Height 0.8 are fractions of the owner
			// window's size.
			var windowOptions = new Components.Helpers.WindowOptions()
			{
				Title = "Comments Library",
				StartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
				SizeType = Components.Helpers.WindowOptions.SizeTypeEnum.OwnerRelative,
				Width = 0.7,
				Height = 0.8,
			};

			Components.Helpers.DialogService.ShowDialog(commentsLibraryEditor, windowOptions);
		}

		private void ExportBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Legacy test case editors are refused before any validation, and nothing is exported.
			if (GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow testCaseEditor && testCaseEditor.IsLegacy)
			{
				Components.Helpers.DialogService.ReportWarning($"Failed to export {(GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow ? "case" : "plan")}", $"This functionality is not supported for legacy test {(GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow ? "cases" : "plans")}");
				return;
			}

			// Export runs only when an editor is open and IsValid(true) passes;
			// Utils.ExportBtn_Click does the rest.
			if (GlobalConfigs.toolbarInfo.CurrentEditorDialog != null && GlobalConfigs.toolbarInfo.CurrentEditorDialog.IsValid(true))
			{ 
				Utils.ExportBtn_Click(GlobalConfigs.toolbarInfo.CurrentEditorDialog);
			}
		}

		private void ImportBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            try
			{
				var openFileDialog = new System.Windows.Forms.OpenFileDialog()
				{
					Title = "Import",
					CheckPathExists = true,
					Filter = "|*.rt",
					SupportMultiDottedExtensions = false,
				};

				System.Exception taskException;

				if (openFileDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow as System.Windows.Forms.IWin32Window) == System.Windows.Forms.DialogResult.OK)
				{
					// The archive name is the picked file name, a 4-character random id and
					// "_Y.zip". For example, "suite.rt" becomes "suite.rt_<id>_Y.zip". The same
					// name is used for the upload path and the workflow's ArtifactName.
					string archiveName = System.IO.Path.GetFileName(openFileDialog.FileName).Replace(@"\", "/") + "_" + Utils.GetRandomId(4, null) + "_Y.zip";

					var renamedNodes = new Dictionary<string, string>();
					var testCasesIdsList = Utils.GetTestCasesIdsList();
					var existingTestPlans = Utils.GetExistingNames(isTestSuite: true);
					var existingTestSuites = Utils.GetExistingNames(isTestSuite: false);

					string warningMessage = string.Empty;

					// The zip is only read here to collect clashes. Nothing is written until the
					// user confirms.
					using (var file = new System.IO.FileStream(openFileDialog.FileName, System.IO.FileMode.Open))
					using (var archive = new System.IO.Compression.ZipArchive(file, System.IO.Compression.ZipArchiveMode.Read, leaveOpen: true))
					{
						foreach (var entry in archive.Entries)
						{
							if (entry.FullName.EndsWith(".cfg"))
							{
								using (var zipStream = entry.Open())
								{
									var reader = new StreamReader(zipStream);
									string text = reader.ReadToEnd();
									// The parent folder of the entry picks the branch. For
									// example, "x/testcaseinfo/a.cfg" gives "testcaseinfo".
									var directoryName = Directory.GetParent(entry.FullName).Name;
									if (directoryName == "testcaseinfo")
									{
										JObject json;
										// A malformed testcaseinfo file is skipped. Malformed
										// testsuitesinfo or definition files are parsed without a
										// guard, so they throw to the outer catch and end the
										// import.
										try
										{
											json = JObject.Parse(text);
										}
										catch
										{
											continue;
										}

										if ((string)json["id"] == null)
											continue;

										// An archive test case whose id already exists locally is
										// recorded as id to imported name. The same id appearing
										// twice in the archive makes Add throw.
										if (testCasesIdsList.Contains((string)json["id"]))
										{
											renamedNodes.Add((string)json["id"], (string)json["name"]);
										}
									}
									else if (directoryName == "testsuitesinfo")
									{
										JObject json = JObject.Parse(text);

										// Ids are upper-cased before lookup, so the comparison
										// against the stored names ignores case as long as those
										// names are stored upper-case.
										if (json["id"] != null &&
											existingTestPlans.Contains(((string)json["id"]).ToUpper()))
										{
											warningMessage += $"Test Plan '{(string)json["id"]}' with the same name already exists.";
										}
									}
									else if (directoryName == "definition")
									{
										JObject json = JObject.Parse(text);

										// Definition files are checked by name, and only when they
										// carry no id.
										if ((string)json["id"] == null && (string)json["name"] != null
											&& existingTestSuites.Contains(((string)json["name"]).ToUpper()))
										{
											warningMessage += $"Test Plan '{(string)json["name"]}' with the same name already exists.";
										}
									}
								}
							}
						}
					}
					// Appends the id clashes to the warning text, on a new line if earlier
					// warnings exist. Two clashes A and B give "Test Cases 'A' ,'B' with the same
					// id already exist."; one clash A gives "Test Case 'A' with the same id
					// already exists."
					warningMessage += (renamedNodes.Count > 0 ? ( (!string.IsNullOrEmpty(warningMessage) ? "\n" : "") + (renamedNodes.Count == 1 ? $"Test Case '{renamedNodes.First().Value}" : $"Test Cases '{string.Join("' ,'", renamedNodes.Values)}") + $"' with the same id already {(renamedNodes.Count > 1 ? "exist." : "exists.")}") : "");

					bool taskResult = true;

					// taskResult stays true when there are no warnings. Otherwise the Yes/No
					// dialog is shown through the UI dispatcher, and its answer decides whether
					// anything is imported.
					if (!string.IsNullOrEmpty(warningMessage))
						Application.Current.Dispatcher.Invoke(() => { taskResult = Components.Helpers.DialogService.YesNoDialogResult($"Do you want to overwrite it on the target region?", "Warning", VistaTaskDialogIcon.Warning, warningMessage); });

					if (taskResult)
					{
						if (renamedNodes.Count > 0)
						{
							// Runs before the local testcaseinfo folder under LocalApplicationData
							// is enumerated below.
							Utils.LoadTestCasesInfoFiles();

							var di = new DirectoryInfo(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool\tmp\testcaseinfo\");
							foreach (FileInfo file in di.EnumerateFiles())
							{
								if (file.Name.ToString().EndsWith(".cfg"))
								{
									string fileContent = File.ReadAllText(file.FullName);
									JObject json;

									try
									{
										json = JObject.Parse(fileContent);
									}
									catch
									{
										continue;
									}

									if ((string)json["id"] == null)
										continue;

									// A local test case whose id is in the archive but under
									// another name is renamed on the server. For example, local
									// "Old" with the same id as imported "New" moves
									// "/auto_tester/Old/" to "/auto_tester/New/" and
									// "testcaseinfo/Old.cfg" to "testcaseinfo/New.cfg".
									if (renamedNodes.ContainsKey((string)json["id"]) && (string)json["name"] != renamedNodes[(string)json["id"]])
									{
										// Both names must be a single path segment, so neither can
										// add "/", "\\", "." or ".." into the /auto_tester/ paths
										// built below.
										if (!IsSingleNameSegment((string)json["name"]) || !IsSingleNameSegment(renamedNodes[(string)json["id"]]))
											throw new Exception($"Test Case name '{renamedNodes[(string)json["id"]]}' is not a valid name.");
										var answer = WSWelriLor.WSRenameFile("/auto_tester/" + (string)json["name"] + "/", "/auto_tester/" + renamedNodes[(string)json["id"]] + "/", -1, "");
										// Each rename blocks until the server answers. A negative
										// answer becomes an exception that reaches the outer
										// catch, so the upload never starts.
										answer.Wait();
										if (answer.Result.isNegative)
											throw new Exception(answer.Result.message);

										answer = WSWelriLor.WSRenameFile("/auto_tester/testcaseinfo/" + (string)json["name"] + ".cfg", "/auto_tester/testcaseinfo/" + renamedNodes[(string)json["id"]] + ".cfg", -1, "");
										answer.Wait();
										if (answer.Result.isNegative)
											throw new Exception(answer.Result.message);
									}
								}
							}
						}

						// ExecuteActionInBackground returns false on failure and hands back the
						// exception, which is rethrown so the outer catch reports it.
						if(!Utils.ExecuteActionInBackground(() =>
							{
								// The raw .rt bytes are stored under "cmw/in/" with the archive
								// name, which is the name the workflow below is told to deploy.
								Tester.SaveFile("EXPR#GetDirRoot() + 'data/msgcenter/'", "cmw/in/" + archiveName, System.IO.File.ReadAllBytes(openFileDialog.FileName));

								var WSAnsw = new Dictionary<System.String, System.String>();
								WSAnsw.Add("StreamName", "welrilor-2-0_default_cm_execwkfl");
								WSAnsw.Add("ActionType", "EXECUTE");
								WSAnsw.Add("SkipInstallerInstallation", "Y");
								WSAnsw.Add("ArtifactName", archiveName);
								// Wait blocks this background action until the workflow call
								// completes. A negative result is thrown so the background helper
								// reports failure.
								var answT = SolmeNex.DataExchange.WSWelriLor.WSRunWorkflow("eagle_wrf_deploy", WSAnsw, null, null, true, string.Empty, string.Empty, 300000);
								answT.Wait();

								if (answT.Result.isNegative)
									throw new Exception(answT.Result.message);
							}, "Uploading data...", "Importing", null, out taskException))
							throw taskException;

                        Components.Helpers.DialogService.ReportSuccess("Test has been successfully imported.", "");
                    }
				}
			}
			catch (System.Exception ex)
			{
				// Every failure in the import, from reading the zip to the deploy workflow, ends
				// here as one error report.
				Components.Helpers.DialogService.ReportException($"Error occurred while importing test", ex);
			}
		}

		private void rBtnConfigEditor_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			BackEndConfigEditor.ShowDialog();
		}

		private void rBtnDesignerSaveAs_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var editorWindow = GlobalConfigs.toolbarInfo.CurrentEditorDialog;

				// Legacy test case editors cannot use Save As.
				if (GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow testCaseEditor && testCaseEditor.IsLegacy)
				{
					Components.Helpers.DialogService.ReportWarning("Failed to 'Save As'", $"This functionality is not supported for legacy test {(editorWindow is IEditorTestCaseWindow ? "cases" : "plans")}.");
					return;
				}

				if (GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow &&
					int.TryParse(GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.backEndVersion.Split('.').Last(), out int ver) &&
					ver < 161)
				{
					Components.Helpers.DialogService.ReportWarning("Ability to save as is not supported by the RT version of the back-end before 1.0.0.161", "");
					return;
				}

				if (editorWindow != null && editorWindow.IsValid(false))
				{
					// tstType only sets the label text of the name form.
					string tstType = editorWindow is IEditorTestCaseWindow ? "Test Case" : "Test Plan";

					var applyCancelForm = new Components.Forms.ApplyCancelForm();

					applyCancelForm.ContentPanel.Children.Add(new Label()
					{
						Content = tstType + " Name:",
						VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
						Margin = new Thickness(0, 0, 0, 5)
					});

					var textBox = new TextBox()
					{
						Height = 23,
						VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
						Margin = new Thickness(5),
					};
					// The box is prefilled with the current name and the caret is put at its end.
					// Children[1] is this text box because the label was added first.
					textBox.Text = editorWindow.CurrentName;
					applyCancelForm.ContentPanel.Children.Add(textBox);
					applyCancelForm.ContentPanel.Children[1].Focus();
					textBox.SelectionStart = textBox.Text.Length;

					var designerWindow = new CustomWindow
					{
						Title = "Save As",
						Content = applyCancelForm,
						Height = 120,
						Width = 330,
						WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
					};

					// The handler is declared before it is assigned so the lambda can refer to
					// itself and unsubscribe after a successful save.
					EventHandler ApplyButton_Click = null;
					ApplyButton_Click = (object obj, EventArgs args) =>
					{
						try
						{
							string errorMessage = string.Empty;
							var symbolsPattern = new Regex(@"^[A-Za-z0-9_-]+$");
							var name = textBox.Text;

							// All failed checks are collected into one message. A 101-character
							// name with a space gets both the length and the characters message;
							// an empty name gets only "Name can not be empty".
							if (string.IsNullOrEmpty(name))
							{
								errorMessage = "Name can not be empty";
							}
							else
							{
								if (name.Length > 100)
									errorMessage += "Name length can't be longer than 100 characters" + Environment.NewLine;
								if (!symbolsPattern.IsMatch(name))
									errorMessage += "Name contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _" + Environment.NewLine;
							}

							if (!string.IsNullOrEmpty(errorMessage))
								throw new Exception(errorMessage);

							// The name is checked as a test suite only when test suites are
							// supported and the editor is a TestSuiteEditor.
							bool isTestSuite = GlobalConfigs.toolbarInfo.IsSupportsTestSuites && editorWindow is TestSuiteEditor;

							// The flag starts true, so if the background check does not set it,
							// nothing is saved and the form stays open.
							bool isNameExist = true;
							Utils.ExecuteActionInBackground(() =>
							{
								isNameExist = Utils.IsNameExists(name, isTestSuite, true);
							}, "Check existing names...", "Loading");

							if (isNameExist)
							{
								return;
							}

							// The form is closed and the handler detached only when SaveAs returns
							// true. Otherwise the window stays open so the user can try another
							// name.
							if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.SaveAs(name, true))
							{
								applyCancelForm.ApplyRequest -= ApplyButton_Click;
								designerWindow.Close();
							}
						}
						catch (Exception ex)
						{
							Components.Helpers.DialogService.ReportException("Failed to save test", ex);
						}
					};

					applyCancelForm.ApplyRequest += ApplyButton_Click;

					Components.Helpers.DialogService.ShowDialog(designerWindow);
				}
			}
			catch (Exception ex)
			{
				Components.Helpers.DialogService.ReportException($"Failed to Save As '{GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName}'", ex);
			}
		}

		private void RunWithOverridesItm_Click(object sender, RoutedEventArgs e)
		{
			// Marking the routed event handled stops it from bubbling to parent menu items.
			e.Handled = true;

			// With no editor open, the run dialog's own override run is used when it enables it.
			// The editor checks below are then skipped.
			if (GlobalConfigs.toolbarInfo.CurrentEditorDialog == null
				&& GlobalConfigs.toolbarInfo.CurrentRunDialog != null
				&& GlobalConfigs.toolbarInfo.CurrentRunDialog.IsRunWithOverridesEnable)
			{
				try
				{
					GlobalConfigs.toolbarInfo.CurrentRunDialog.RunWithOverrides();
				}
				catch (Exception ex)
				{
					Components.Helpers.DialogService.ReportException("Failed to run with overrides", ex);
				}
				return;
			}

			// The current editor must implement IRunnableWithOverrides; the instance is reused for
			// the launch parameters and for the dialog.
			if (!(GlobalConfigs.toolbarInfo.CurrentEditorDialog is IRunnableWithOverrides runnableWithOverrides))
			{
				Components.Helpers.DialogService.ReportWarning("Failed to open 'Run with Overrides' dialog", "This functionality is not supported current editor.");
				return;
			}

			if (GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow testCaseEditor && testCaseEditor.IsLegacy)
			{
				Components.Helpers.DialogService.ReportWarning("Failed to open 'Run with Overrides' dialog", "This functionality is not supported for legacy test cases.");
				return;
			}

			// The dialog is not opened when there are no launch parameters to override.
			if (!runnableWithOverrides.GetLaunchParameters().Any())
			{
				Components.Helpers.DialogService.ReportWarning("Current test doesn't have any overridable parameters.", "");
				return;
			}

			// Validation comes first. The test is published to the region in the background only
			// if it is valid, and the overrides dialog opens only if publishing succeeds. The
			// chosen profile path is then passed to the region dialog's RunWithOverrides.
			if (GlobalConfigs.toolbarInfo.CurrentEditorDialog != null && GlobalConfigs.toolbarInfo.CurrentEditorDialog.IsValid(true) &&
				Utils.ExecuteActionInBackground(() =>
				{
					GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionSupportingTestSuites(skipNameCheck: true);
				}, "Publishing to region...", "Publish", "Cancel"))
			{
				RunWithOverridesDialog.Show(runnableWithOverrides, (string profileFilePath) =>
				{
					GlobalConfigs.toolbarInfo.CurrentRegionDialog.RunWithOverrides(profileFilePath);
				});
			}
		}

		private void CompareReleases_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			CompareReleasesView.ShowDialog();
		}

		/// <summary>The local git repositories "Commit to repository" can publish to.</summary>
		private void Repositories_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			var view = new Components.Forms.PublishConfigurationsForms.GitManipulation.RepositoryManagerView(
				new Components.Forms.PublishConfigurationsForms.GitManipulation.RepositoryManagerViewModel(GlobalConfigs.RepositoryManager));
			Components.Helpers.DialogService.ShowDialog(view, new Components.Helpers.WindowOptions() { Title = "Repositories" });
		}

		/// <summary>Adds a remote DB connection to the region's db_connections.cfg.</summary>
		private void AddDBConnection_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The add form starts from a new, empty connection model. The window sizes its height
			// to the content.
			var view = new AddNewRemoteDBConnection(new Components.Model.Responses.DBConnectionsModel.DbConnection());
			Components.Helpers.DialogService.ShowDialog(view, new Components.Helpers.WindowOptions() { Title = "Add New Remote DB Connection", SizeToContent = SizeToContent.Height });
		}



        private void rBtnJenkinsScheduler_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no region dialog is open.
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenJenkinsSchedulerTab();
            }
        }

        private void DistributionDefinitions_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no region dialog is open.
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenNotificationTab();
            }
        }

		/// <summary>
		/// Accepts one path segment only. "abc" is true; "", ".", "..", "a/b" and "a\\b" are false.
		/// </summary>
		private static bool IsSingleNameSegment(string name)
		{
			return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(new[] { '/', '\\' }) < 0;
		}

		private void MinMaxRibbonBtn_Click(object sender, RoutedEventArgs e)
		{
			// The drop-down state is taken from IsMinimized before it is toggled. A minimized
			// ribbon sets IsDropDownOpen to true and then becomes expanded.
			Ribbon.IsDropDownOpen = Ribbon.IsMinimized;
			Ribbon.IsMinimized = !Ribbon.IsMinimized;
		}
	}
}
