/*
 * Opens, reuses and rearranges the tabs of the region dialog's TabControl. These include the
 * test-case editors, the run tab, the scheduler tabs, the notifications tab and the legacy result
 * viewers. OpenTestCase picks an editor from the definition's "testCaseType", and each
 * Open…EditorTab method builds that editor and passes it to OpenNewTestCaseFormTab. That method
 * reuses a tab holding the same test-case ID, or adds a new tab. Most other openers first look for
 * an existing tab of their content type and select it instead of adding a second one. CheckRunTab
 * and openSelectedResultLegacy both enforce a single run tab by stopping and removing the old one
 * after the user agrees.
 */
using Newtonsoft.Json.Linq;
using SolmeNex.DataExchange;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.JenkinsScheduler;
using RegressionTool.Components.NotificationForms;
using RegressionTool.Components.Scheduler;
using RegressionTool.Editors;
using RegressionTool.Editors.PerformanceExtractEditor;
using RegressionTool.Editors.PerformanceTestCase;
using RegressionTool.Editors.TemplatedTestCase;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using RegressionTool.Editors.TestCaseTemplates.JMSTemplates;
using RegressionTool.Editors.TestCaseTemplates.PythonTransform;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegressionTool
{
	public partial class EMLRegressionRegionDialog : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Routes a loaded definition to the matching editor; savePathInRegion and tmp are passed
		/// through unchanged to the chosen opener.
		/// </summary>
		public void OpenTestCase(RegressionTool.Editors.TestSuites.TestCaseSummary summary, Newtonsoft.Json.Linq.JObject testCaseDefinitionObject, bool isLegacy, string testCaseFolderPath, bool tmp = false, string savePathInRegion = null)
		{
			// A null definition opens nothing, so callers whose load failed fall through silently.
			if (testCaseDefinitionObject != null)
			{
				string testCaseName = (string)testCaseDefinitionObject["name"];
				// Used only when no folder path is given: a per-user temp folder under
				// LocalApplicationData, named after the test case and given the extended-length
				// prefix so deep paths still resolve.
				string localPath = Utils.AddExtendedLengthPathPrefix(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "brilelin" + Path.DirectorySeparatorChar + "regression_tool" + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar + testCaseName);
				// An empty or null testCaseFolderPath selects the temp folder above; otherwise the
				// caller's folder is used as given.
				DirectoryInfo testCaseFolder = (string.IsNullOrEmpty(testCaseFolderPath) ? new DirectoryInfo(localPath) : new DirectoryInfo(testCaseFolderPath));
				// Definitions without a "testCaseType" key go to the advanced templated editor in
				// the else branch; a type value not listed in the switch leaves it without opening
				// a tab.
				if (testCaseDefinitionObject["testCaseType"] != null)
				{
					string key = (string)testCaseDefinitionObject["testCaseType"];
					switch (key)
					{
					case "templated":
					{
						// The "templated" type opens only when the region configuration reports no
						// test-suite support; with support it shows a warning and stops.
						if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites())
						{
							DialogService.ReportWarning("Opening of the selected test plan type is unsupported at the moment", "");
							return;
						}
						this.OpenDISTestCaseEditorTab(testCaseDefinitionObject, testCaseFolder, tmp, savePathInRegion);
						return;
					}
					case "performanceExtract":
					case "performance_extract":
					{
						// Both spellings of the performance-extract type are split again by
						// "testCaseTemplateType": exactly "EBS" opens the EBS holdings editor, and
						// any other value, including missing, opens the generic extract editor.
						string performanceExtractType = (string)testCaseDefinitionObject["testCaseTemplateType"];
						if (!string.IsNullOrEmpty(performanceExtractType) && (performanceExtractType == "EBS"))
						{
							this.OpenEBSHoldingFormTemplateEditorTab(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion);
						}
						else
						{
							this.OpenPerformanceExtractTestCaseEditorTab(summary, testCaseDefinitionObject, isLegacy, testCaseFolder, tmp, savePathInRegion);
						}
						return;
					}
					case "advancedTemplated":
					{
						this.OpenTemplatedTestCaseEditorTab(isLegacy, testCaseFolder, summary, testCaseDefinitionObject, tmp, savePathInRegion);
						return;
					}
					case "performance":
					{
						this.OpenPerformanceTestCaseEditorTab(testCaseDefinitionObject, isLegacy, testCaseFolder, tmp, savePathInRegion);
						return;
					}
					case "pythonTransform":
					{
						this.OpenPythonTransformTemplateEditorTab(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion);
						return;
					}
					case "JMS_OUTBOUND":
					{
						this.OpenJMSOutboundTemplateEditorTab(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion);
						return;
					}
					}
				}
				else
				{
					// A missing type is treated the same as "advancedTemplated".
					this.OpenTemplatedTestCaseEditorTab(isLegacy, testCaseFolder, summary, testCaseDefinitionObject, tmp, savePathInRegion);
				}
			}
		}

		/// <summary>
		/// Reloads a summary's info and definition from the region before opening it, so the editor
		/// shows the region's copy rather than the caller's summary.
		/// </summary>
		public void OpenTestCase(RegressionTool.Editors.TestSuites.TestCaseSummary testCaseSummary)
		{
			try
			{
				Newtonsoft.Json.Linq.JObject testCaseInfo = null;
				Newtonsoft.Json.Linq.JObject testCaseDefinition = null;
				RegressionTool.Editors.TestSuites.TestCaseSummary testCaseSummaryFromServer = null;
				// The loading work runs under a progress dialog; the editor tab is opened only
				// when this call returns true.
				if (Utils.ExecuteActionInBackground(() =>
				{
					testCaseInfo = Utils.LoadInfoFile(testCaseSummary.Name, TestEntityType.TestCase);
					testCaseSummaryFromServer = new TestCaseSummary(testCaseInfo);
					// The info file is looked up by name; if the ID it carries differs from the
					// requested one, the name now points to another test case.
					if (testCaseSummaryFromServer.ID == testCaseSummary.ID)
					{
						testCaseDefinition = Utils.LoadTestCaseDefinitionFromPath(testCaseSummaryFromServer.DefinitionFilePath);
					}
					else
					{
						// In that case the full catalogue is searched by ID instead; an ID absent
						// from it raises the exception below.
						Dictionary<string, TestCaseSummary> allTestCases = Utils.LoadAllAvailableTestCasesData();
						if (allTestCases.ContainsKey(testCaseSummary.ID))
						{
							testCaseSummaryFromServer = allTestCases[testCaseSummary.ID];
							testCaseDefinition = Utils.LoadTestCaseDefinitionFromPath(testCaseSummaryFromServer.DefinitionFilePath);
						}
						else
						{
							throw new Exception("Selected test case is not exist on region.");
						}
					}
				}, "Loading test case data...", "Loading", null, null, true))
				{
					// Always opened as non-legacy with no local folder, so the temp folder is
					// used, and the save path is the separator followed by this control's Name.
					this.OpenTestCase(testCaseSummaryFromServer, testCaseDefinition, false, null, false, Path.DirectorySeparatorChar + this.Name);
				}
			}
			catch (Exception e)
			{
				DialogService.ReportException("Failed open test case from region", e);
			}
		}

		public void OpenJMSOutboundTemplateEditorTab(RegressionTool.Editors.TestSuites.TestCaseSummary summary, Newtonsoft.Json.Linq.JObject testCaseDefinitionObject, System.IO.DirectoryInfo testCaseFolder = null, string savePathInRegion = null)
		{
			try
			{
				// A null folder produces an empty template for a new test case; otherwise the
				// template is built from the summary and definition.
				JMSOutboundTemplate template = ((testCaseFolder == null) ? new JMSOutboundTemplate() : new JMSOutboundTemplate(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion));
				JMSOutboundTemplateView templateView = new JMSOutboundTemplateView(template);
				this.OpenNewTestCaseFormTab(templateView);
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open performance test case editor tab", ex);
			}
		}

		public void OpenPythonTransformTemplateEditorTab(RegressionTool.Editors.TestSuites.TestCaseSummary summary, Newtonsoft.Json.Linq.JObject testCaseDefinitionObject, System.IO.DirectoryInfo testCaseFolder = null, string savePathInRegion = null)
		{
			try
			{
				// As above, the folder argument decides between a blank editor and one loaded from
				// the definition.
				PythonTransformTemplateView pythonTransformTemplate = ((testCaseFolder == null) ? new PythonTransformTemplateView() : new PythonTransformTemplateView(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion));
				this.OpenNewTestCaseFormTab(pythonTransformTemplate);
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open performance test case editor tab", ex);
			}
		}

		public void OpenEBSHoldingFormTemplateEditorTab(RegressionTool.Editors.TestSuites.TestCaseSummary summary, Newtonsoft.Json.Linq.JObject testCaseDefinitionObject = null, System.IO.DirectoryInfo testCaseFolder = null, string savePathInRegion = null)
		{
			try
			{
				// Unlike its sibling openers, this one chooses the blank editor when the
				// definition is null, not when the folder is null.
				EBSHoldingsTemplateView ebsHoldingsTemplate = ((testCaseDefinitionObject == null) ? new EBSHoldingsTemplateView() : new EBSHoldingsTemplateView(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion));
				this.OpenNewTestCaseFormTab(ebsHoldingsTemplate);
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open performance test case editor tab", ex);
			}
		}

		public void OpenPerformanceTestCaseEditorTab(Newtonsoft.Json.Linq.JObject testCaseDefinitionObject, bool isLegacy, System.IO.DirectoryInfo testCaseFolder = null, bool tmp = false, string savePathInRegion = null)
		{
			try
			{
				// This editor takes no summary; the folder alone decides blank versus loaded.
				PerformanceTestCaseEditor tabForm = ((testCaseFolder == null) ? new PerformanceTestCaseEditor() : new PerformanceTestCaseEditor(testCaseDefinitionObject, testCaseFolder, isLegacy, savePathInRegion));
				this.OpenNewTestCaseFormTab(tabForm);
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open performance test case editor tab", ex);
			}
		}

		public void OpenPerformanceExtractTestCaseEditorTab(RegressionTool.Editors.TestSuites.TestCaseSummary summary, Newtonsoft.Json.Linq.JObject testCaseDefinitionObject, bool isLegacy, System.IO.DirectoryInfo testCaseFolderPath = null, bool tmp = false, string savePathInRegion = null)
		{
			try
			{
				PerformanceExtractTestCaseEditor testCaseForm = ((testCaseFolderPath == null) ? new PerformanceExtractTestCaseEditor() : new PerformanceExtractTestCaseEditor(summary, testCaseDefinitionObject, testCaseFolderPath, isLegacy, savePathInRegion));
				this.OpenNewTestCaseFormTab(testCaseForm);
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open performance extract test case editor tab", ex);
			}
		}

		public void OpenTemplatedTestCaseEditorTab(bool isLegacy, System.IO.DirectoryInfo testCaseFolder, RegressionTool.Editors.TestSuites.TestCaseSummary summary = null, Newtonsoft.Json.Linq.JObject testCaseDefinitionObject = null, bool tmp = false, string savePathInRegion = null)
		{
			try
			{
				// The definition being null, not the folder, decides the blank editor here;
				// OpenTestCase always passes a folder.
				TemplatedTestCaseEditor tabForm = ((testCaseDefinitionObject == null) ? new TemplatedTestCaseEditor() : new TemplatedTestCaseEditor(summary, testCaseDefinitionObject, isLegacy, testCaseFolder, savePathInRegion));
				this.OpenNewTestCaseFormTab(tabForm);
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open templated test case editor tab", ex);
			}
		}

		/// <summary>
		/// Shared tail for every editor opener: picks a header, reuses or adds a tab, wires the
		/// header and run events, then selects the tab.
		/// </summary>
		public void OpenNewTestCaseFormTab(RegressionTool.Editors.IEditorTestCaseWindow newTestCaseForm)
		{
			// The header is chosen by the concrete editor type; for example a
			// PerformanceExtractTestCaseEditor gets "MC/MC2 Performance", and any editor type not
			// listed gets "Advanced".
			string tabHeader = ((newTestCaseForm is TemplatedTestCaseEditor) ? "Templated" : (((newTestCaseForm is EBSHoldingsTemplateView) ? "EBS" : ((newTestCaseForm is PythonTransformTemplateView) ? "Python Transform" : ((newTestCaseForm is PerformanceTestCaseEditor) ? "Generic Performance" : ((newTestCaseForm is PerformanceExtractTestCaseEditor) ? "MC/MC2 Performance" : ((!(newTestCaseForm is JMSOutboundTemplateView)) ? "Advanced" : "JMS Outbound")))))));
			TabItem testCaseDesignerTab = null;
			foreach (TabItem testCaseTab in TabControl.Items)
			{
				// A tab is reused only when both editors carry the same non-empty TestCaseID; its
				// content is replaced by the new editor, so new, unsaved test cases with empty IDs
				// always get a fresh tab.
				if (testCaseTab.Content is IEditorTestCaseWindow && !string.IsNullOrEmpty(newTestCaseForm.TestCaseID) && newTestCaseForm.TestCaseID == (testCaseTab.Content as IEditorTestCaseWindow).TestCaseID)
				{
					testCaseDesignerTab = testCaseTab;
					testCaseDesignerTab.Content = newTestCaseForm;
					break;
				}
			}
			// No match found, so a new tab is appended using the shared "TabHeader" template,
			// which supplies the close button handled by OnDeleteTabClick.
			if (testCaseDesignerTab == null)
			{
				testCaseDesignerTab = new TabItem
				{
					Header = tabHeader,
					Content = newTestCaseForm,
					HeaderTemplate = TabControl.FindResource("TabHeader") as System.Windows.DataTemplate
				};
				TabControl.Items.Add(testCaseDesignerTab);
			}
			// For example an EBS editor named "Daily" gets "EBS - Daily"; an empty name leaves
			// just "EBS".
			testCaseDesignerTab.Header = tabHeader + (string.IsNullOrEmpty(newTestCaseForm.CurrentName) ? "" : (" - " + newTestCaseForm.CurrentName));
			// Keeps the header in step with renames using the same "type - name" format; the
			// handler captures this tab and the header prefix chosen above.
			newTestCaseForm.TestNameChanged += delegate(string newTestCaseId)
			{
				testCaseDesignerTab.Header = tabHeader + (string.IsNullOrEmpty(newTestCaseId) ? "" : (" - " + newTestCaseId));
			};
			// Run is refused on region versions without test-suite support; otherwise an existing
			// run tab must be closed first through CheckRunTab.
			newTestCaseForm.RunRequested += delegate
			{
				if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites())
				{
					DialogService.ReportWarning("Run of test cases is unsupported in front-end versions lower than 1.0.0.166", "");
				}
				else if (this.CheckRunTab())
				{
					// The name run is the current editor dialog's name taken from the global
					// toolbar state, not a value read from this form.
					this.Run(GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName);
				}
			};
			TabControl.SelectedItem = testCaseDesignerTab;
		}

		/// <summary>
		/// Keeps at most one run tab: returns true when none is open or the user agrees to close
		/// it, and false when the user declines.
		/// </summary>
		public bool CheckRunTab()
		{
			TabItem runTab = null;
			foreach (TabItem tab in TabControl.Items)
			{
				if (tab.Content is EMLRegressionRunDialog)
				{
					runTab = tab;
					break;
				}
			}
			if (runTab != null)
			{
				// Declining leaves the existing run tab and its results untouched.
				if (!DialogService.YesNoDialogResult("Cannot open run tab as it is already opened. Would you like to close it?", "Cannot Open Run Tab", TaskDialogInterop.VistaTaskDialogIcon.Information, null))
				{
					return false;
				}
				(runTab.Content as EMLRegressionRunDialog).StopTesting();
				(runTab.Content as EMLRegressionRunDialog).DeleteResults();
				// Testing is stopped and results deleted before removal, so no run keeps going
				// without a tab.
				TabControl.Items.Remove(runTab);
			}
			return true;
		}

		/// <summary>
		/// Selects the existing scheduler tab if any; otherwise creates one.
		/// </summary>
		public void OpenAutomationCenterSchedulerTab()
		{
			try
			{
				foreach (TabItem tab in TabControl.Items)
				{
					if (tab.Content is SchedulesPresenter)
					{
						TabControl.SelectedItem = tab;
						return;
					}
				}
				// The destination and notification-profile refresh is started before the presenter
				// is built and runs in the background.
				GlobalConfigs.toolbarInfo.Details.RefreshDestinationsAndNotificationProfilesInBackground();
				string schedulerTab = "Automation Center Scheduler";
				SchedulesPresenter schedulesPresenter = new SchedulesPresenter(this.Configs);
				// A presenter that failed to initialise is dropped without adding a tab; any
				// report is left to the presenter itself.
				if (schedulesPresenter.IsInitializedSuccessfully)
				{
					TabItem tabItem = new TabItem
					{
						Header = schedulerTab,
						Content = schedulesPresenter,
						HeaderTemplate = TabControl.FindResource("TabHeader") as System.Windows.DataTemplate
					};
					TabItem schedulerTabItem = tabItem;
					TabControl.Items.Add(schedulerTabItem);
					TabControl.SelectedItem = schedulerTabItem;
				}
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open scheduled test plans tab", ex);
			}
		}

		/// <summary>
		/// Opens the Jenkins scheduler, first getting a user from stored credentials or from an
		/// interactive login.
		/// </summary>
		public void OpenJenkinsSchedulerTab()
		{
			try
			{
				foreach (TabItem tab in TabControl.Items)
				{
					if (tab.Content is JenkinsSchedulerView)
					{
						TabControl.SelectedItem = tab;
						return;
					}
				}
				bool success = false;
				JenkinsUser user = JenkinsApiHelper.GetJenkinsUserFromCredentialManager("http://jenkins.example:8080");
				if (user == null)
				{
					// Called by the login form with the entered values; returns true only if the
					// background authorization call reports success.
					Func<string, string, string, bool> authorizationRequest = delegate(string url, string username, string password)
					{
						bool result = Utils.ExecuteActionInBackground(delegate
						{
							string basicAuthorizationRequest = Components.Forms.PublishConfigurationsForms.User.GetBasicAuthorization(username, password);
							JenkinsApiHelper.Authorization(url, basicAuthorizationRequest, null);
						}, "Authorization...", "Loading...", null, null, false);
						return result;
					};
					SimpleLoginForm loginForm = new SimpleLoginForm(authorizationRequest, ServerType.Jenkins, null, null, null);
					// The login form reports success through this callback, which sets the
					// captured user and success flag read after the dialog closes.
					loginForm.SuccessfulLoginJenkins = delegate(JenkinsUser newUser)
					{
						user = newUser;
						success = true;
					};
					// ShowDialog blocks until the form closes, so success is final by the next
					// check; closing without logging in leaves it false and no tab is added.
					loginForm.ShowDialog();
				}
				else
				{
					success = true;
				}
				// Stored credentials count as success without checking them against the server.
				if (success)
				{
					if (GlobalConfigs.toolbarInfo.IsSupportReportDistribution)
					{
						GlobalConfigs.toolbarInfo.Details.RefreshDestinationsAndNotificationProfilesInBackground();
					}
					string schedulerTab = "Jenkins Scheduler";
					JenkinsSchedulerView presenter = new JenkinsSchedulerView(user);
					TabItem tabItem = new TabItem
					{
						Header = schedulerTab,
						Content = presenter,
						HeaderTemplate = TabControl.FindResource("TabHeader") as System.Windows.DataTemplate
					};
					TabItem schedulerTabItem = tabItem;
					TabControl.Items.Add(schedulerTabItem);
					TabControl.SelectedItem = schedulerTabItem;
				}
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open scheduled test plans tab", ex);
			}
		}

		/// <summary>
		/// Selects an existing notifications tab, or builds one from the shared notification model
		/// and destination manager.
		/// </summary>
		internal void OpenNotificationTab()
		{
			try
			{
				foreach (TabItem tab in TabControl.Items)
				{
					if (tab.Content is NotificationsView)
					{
						TabControl.SelectedItem = tab;
						return;
					}
				}
				string notificationTab = "Notifications";
				Details.RefreshDestinationsAndNotificationProfilesInBackground();
				// The refresh runs in the background, so the model may still be null here; then no
				// tab is opened.
				if (Details.NotificationModel != null)
				{
					Notification_VM notificationVM = new Notification_VM(Details.NotificationModel, Details.DestinationManager);
					NotificationsView notificationsView = new NotificationsView(notificationVM);
					TabItem tabItem = new TabItem
					{
						Header = notificationTab,
						Content = notificationsView,
						HeaderTemplate = TabControl.FindResource("TabHeader") as System.Windows.DataTemplate
					};
					TabItem notificationTabItem = tabItem;
					TabControl.Items.Add(notificationTabItem);
					TabControl.SelectedItem = notificationTabItem;
				}
			}
			catch (System.Exception ex)
			{
				DialogService.ReportException("Failed to open notifications tab", ex);
			}
		}

		private void OnDeleteTabClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// The close button passes its own TabItem as CommandParameter through the tab header
			// template.
			TabItem tab = ((sender as System.Windows.Controls.Button).CommandParameter as TabItem);
			// Run tabs stop testing before their results are deleted; result viewers only delete
			// their results.
			if (tab.Content is EMLRegressionRunDialog)
			{
				(tab.Content as EMLRegressionRunDialog).StopTesting();
				(tab.Content as EMLRegressionRunDialog).DeleteResults();
			}
			else if (tab.Content is EMLRegressionResultsViewer)
			{
				(tab.Content as EMLRegressionResultsViewer).DeleteResults();
			}
			// Comparison tabs opened from a result sit in the result's own tab control.
			((tab.Parent as TabControl) ?? TabControl).Items.Remove(tab);
		}

		/// <summary>
		/// Starts dragging a tab when its header panel is moved with the left button held.
		/// </summary>
		private void tabItemMouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
			{
				DockPanel panel = (sender as DockPanel);
				// Moves that start on the header's button are ignored, so the close button can
				// still be clicked without starting a drag.
				Button button = (e.OriginalSource as Button);
				if (panel != null && button == null)
				{
					DependencyObject dependency;
					// Walks up the visual tree to the enclosing TabItem; if none exists the walk
					// stops at the root, which the cast below turns into null.
					for (dependency = panel; dependency != null && System.Windows.Media.VisualTreeHelper.GetParent(dependency) != null; dependency = System.Windows.Media.VisualTreeHelper.GetParent(dependency))
					{
						if (dependency is TabItem)
						{
							break;
						}
					}
					TabItem item = (dependency as TabItem);
					if (item != null)
					{
						DragDrop.DoDragDrop(item, item, DragDropEffects.All);
					}
				}
			}
		}

		/// <summary>
		/// Reorders tabs by swapping the dragged tab with the tab it is dropped on.
		/// </summary>
		private void tabItemDrop(object sender, DragEventArgs e)
		{
			DockPanel panel = (sender as DockPanel);
			DependencyObject dependency;
			// Same upward walk as in tabItemMouseMove to find the target TabItem.
			for (dependency = panel; dependency != null && System.Windows.Media.VisualTreeHelper.GetParent(dependency) != null; dependency = System.Windows.Media.VisualTreeHelper.GetParent(dependency))
			{
				if (dependency is TabItem)
				{
					break;
				}
			}
			TabItem targetTabItem = (dependency as TabItem);
			if (targetTabItem == null)
			{
				return;
			}
			// GetData returns null when the drag payload is not a TabItem; such drops are
			// ignored.
			TabItem draggedTabItem = (e.Data.GetData(typeof(TabItem)) as TabItem);
			// Drops from a different TabControl, such as a result's nested comparison tabs, are
			// ignored.
			if (draggedTabItem == null || targetTabItem.Parent != draggedTabItem.Parent)
			{
				return;
			}
			// Swap example with tabs [A,B,C], dragging C onto A: old 2, new 0; remove C gives
			// [A,B], insert at 0 gives [C,A,B], remove A gives [C,B], insert at 2 gives [C,B,A].
			if (!targetTabItem.Equals(draggedTabItem))
			{
				TabControl parent = (targetTabItem.Parent as TabControl);
				// Both indices are read before any removal, and the reverse drag of A onto C also
				// ends as [C,B,A], so the swap holds in either direction.
				int oldIndex = parent.Items.IndexOf(draggedTabItem);
				int newIndex = parent.Items.IndexOf(targetTabItem);
				parent.Items.Remove(draggedTabItem);
				parent.Items.Insert(newIndex, draggedTabItem);
				parent.Items.Remove(targetTabItem);
				parent.Items.Insert(oldIndex, targetTabItem);
				draggedTabItem.IsSelected = true;
			}
		}

		/// <summary>
		/// Opens one legacy result row in one of four ways depending on the archive and
		/// trigger-file flags: monitoring, resuming a run, or viewing downloaded or unpacked
		/// results.
		/// </summary>
		private void openSelectedResultLegacy(TableWriter.ResultTreeRow clickedNodeTag)
		{
			// A tab whose header text equals the result name is reused; headers are cast to string
			// here.
			foreach (TabItem tab in TabControl.Items)
			{
				if (((string)tab.Header).Equals(clickedNodeTag.ResultsName))
				{
					TabControl.SelectedItem = tab;
					return;
				}
			}
			string testPlanName = clickedNodeTag.CorrId;
			string resultName = clickedNodeTag.ResultsName;
			// Archived results with the "ext" extension open the monitoring view instead of a tab;
			// the name is split on underscores, with the id in the second part and the timestamp
			// in the fourth.
			if (clickedNodeTag.IsArchivePresents && clickedNodeTag.Extension == "ext")
			{
				string[] parts = resultName.Split(new char[]
				{
					 '_'
				});
				// The window is four hours centred on the parsed timestamp: a timestamp of 12:00
				// gives 10:00 to 14:00.
				DateTime startTime = DateTime.ParseExact(parts[3], "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture).AddHours(-2.0);
				DateTime endTime = startTime.AddHours(4.0);
				(GlobalConfigs.mainWindow as EMLRegressionMainWindow).openMonitoring(parts[1], startTime, endTime, 1);
				return;
			}
			// No archive but a trigger file present means an unfinished run, which is resumed in a
			// new run tab.
			if (!clickedNodeTag.IsArchivePresents && clickedNodeTag.IsTriggerFilePresents)
			{
				try
				{
					// If a zip named after the result already exists in storage, nothing is opened
					// in this branch.
					if (Tester.GetFilesList(this.Configs.resultsStorageLocation, "EXPR#GetDirRoot()").Count((string fileName) => fileName.Equals(resultName + ".zip")) == 0)
					{
						HashSet<string> files = new HashSet<string>();
						try
						{
							Tester.GetFilesList(this.Configs.resultsStorageLocation + resultName + "/", "EXPR#GetDirRoot()").ForEach((string fileName) => files.Add(fileName));
						}
						catch (Exception listingError)
						{
							DialogService.ReportException("Failed to get listing of folder with results", listingError.InnerException ?? listingError);
						}
						// Without progress_statuses.xml in the result folder the run cannot be
						// resumed; a failed listing also leaves the set empty and lands here.
						if (!files.Contains("progress_statuses.xml"))
						{
							TaskDialogInterop.TaskDialogOptions options = default(TaskDialogInterop.TaskDialogOptions);
							options.Content = "Run results were deleted";
							options.Owner = SolmeNex.Core.Utils.ActiveWindow;
							options.Title = "Deleted";
							options.MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error;
							try
							{
								// Dialogs are marshalled to the UI dispatcher, and failures while
								// showing them are swallowed.
								Application.Current.Dispatcher.Invoke(new Action(() =>
								{
									TaskDialogInterop.TaskDialog.Show(options);
								}));
							}
							catch (Exception)
							{
							}
							return;
						}
						TabItem runTab = null;
						foreach (TabItem tab in TabControl.Items)
						{
							if (tab.Content is EMLRegressionRunDialog)
							{
								runTab = tab;
								break;
							}
						}
						// Same single-run-tab rule as CheckRunTab; if the confirmation itself
						// throws, the old tab is still stopped and removed.
						if (runTab != null)
						{
							bool dialogResult = false;
							try
							{
								Application.Current.Dispatcher.Invoke(new Action(() =>
								{
									dialogResult = DialogService.YesNoDialogResult("Cannot open run tab as it is already opened. Would you like to close it?", "Cannot Open Run Tab", TaskDialogInterop.VistaTaskDialogIcon.Information, null);
								}));
								if (!dialogResult)
								{
									return;
								}
							}
							catch (Exception)
							{
							}
							(runTab.Content as EMLRegressionRunDialog).StopTesting();
							(runTab.Content as EMLRegressionRunDialog).DeleteResults();
							TabControl.Items.Remove(runTab);
						}
						// Resumes the run identified by the correlation id, with an empty test set
						// and the result name passed as the last argument.
						EMLRegressionRunDialog runDialog = new EMLRegressionRunDialog(this.Configs, testPlanName, new TestSet(), EMLRegressionRunDialog.RunType.RESUME, new TestNameWithType(clickedNodeTag.TestPlanName, TestType.NONE), null, resultName);
						TabItem runTabItem = new TabItem
						{
							Header = "Run",
							Content = runDialog,
							HeaderTemplate = TabControl.FindResource("TabHeader") as System.Windows.DataTemplate
						};
						TabControl.Items.Add(runTabItem);
						TabControl.SelectedItem = runTabItem;
					}
				}
				catch (WarningException warning)
				{
					DialogService.ReportWarning("Failed to load test results", warning);
				}
				catch (Exception ex)
				{
					DialogService.ReportException("Failed to load test results", ex.InnerException ?? ex);
				}
			}
			else if (clickedNodeTag.IsArchivePresents)
			{
				try
				{
					// Shows the tree panel's progress message while the archive downloads; the
					// table is restored whether the download succeeds or fails.
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						InitialTreePanel.Visibility = Visibility.Visible;
						resultsTable.Visibility = Visibility.Hidden;
						TreeMessageBox.Text = "Opening run results...";
					}));
				}
				catch (Exception)
				{
				}
				string pathToResultsFolder = null;
				try
				{
					// Returns the local folder holding the unpacked results, which the viewer
					// below reads.
					pathToResultsFolder = Utils.DownloadAndUnpackResultLegacy(resultName);
					try
					{
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							resultsTable.Visibility = Visibility.Visible;
							InitialTreePanel.Visibility = Visibility.Hidden;
						}));
					}
					catch (Exception)
					{
					}
				}
				catch (Exception ex)
				{
					// Restores the table before reporting, so the view is not left on the progress
					// message after a failure.
					try
					{
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							resultsTable.Visibility = Visibility.Visible;
							InitialTreePanel.Visibility = Visibility.Hidden;
						}));
					}
					catch (Exception)
					{
					}
					DialogService.ReportException("Failed to download and unpack results", ex);
					return;
				}
				EMLRegressionResultsViewer runResultsViewer = null;
				try
				{
					// This viewer reads the downloaded folder; the last branch uses the overload
					// without a folder.
					runResultsViewer = new EMLRegressionResultsViewer(this.Configs, pathToResultsFolder, resultName, clickedNodeTag.CorrId);
				}
				catch (Exception ex)
				{
					DialogService.ReportException("Failed to open downloaded results", ex);
					return;
				}
				TabItem tabItem = new TabItem
				{
					Header = resultName,
					Content = runResultsViewer,
					HeaderTemplate = TabControl.FindResource("TabHeader") as System.Windows.DataTemplate
				};
				TabControl.Items.Add(tabItem);
				TabControl.SelectedItem = tabItem;
			}
			else if (!clickedNodeTag.IsTriggerFilePresents)
			{
				// Reached only when neither the archive nor the trigger file is present; the
				// viewer is built from the result name and correlation id alone.
				EMLRegressionResultsViewer runResultsViewer = null;
				try
				{
					runResultsViewer = new EMLRegressionResultsViewer(this.Configs, clickedNodeTag.ResultsName, clickedNodeTag.CorrId);
				}
				catch (Exception ex)
				{
					DialogService.ReportException("Failed to open downloaded results", ex);
					return;
				}
				TabItem tabItem = new TabItem
				{
					Header = resultName,
					Content = runResultsViewer,
					HeaderTemplate = TabControl.FindResource("TabHeader") as System.Windows.DataTemplate
				};
				TabControl.Items.Add(tabItem);
				TabControl.SelectedItem = tabItem;
			}
		}
	}
}
