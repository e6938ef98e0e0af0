/*
 * Holds one test case's metadata, either copied from an open editor or read from a test case info
 * JSON object, and writes it back out as JSON. Property setters raise change notifications for
 * bound views, and some setters do so only when the value actually changes. GetTcLaunchParameters
 * merges per-module hardcoded parameters with the external interface's parameters. UpdateInfoFile
 * adds a run profile, serializes the whole summary through Serialize, and saves it as a .cfg file
 * named after the test case. If the save fails, it takes the profile back out. UpdateDateAndUser
 * stamps the user and the server-zone time in the same format that DateModifiedDateTime parses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using SolmeNex.Core;
using static SolmeNex.DataExchange.FileManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.AdvancedTestSetEditor;
using RegressionTool.Editors.PerformanceExtractEditor;
using RegressionTool.Editors.PerformanceTestCase;
using RegressionTool.Editors.TemplatedTestCase;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using RegressionTool.Editors.TestCaseTemplates.JMSTemplates;
using RegressionTool.Editors.TestCaseTemplates.PythonTransform;

namespace RegressionTool.Editors.TestSuites
{
	public class TestCaseSummary : NotifyPropertyChangedHelper, IRunnableWithOverridesTc
	{
		#region [  Members  ]

		#region [  Internal  ]
		private String _ID = String.Empty;
		private String _Name = String.Empty;
		private TestCaseModule _Module = TestCaseModule.NONE;
		private TestCaseCategory _Category;
		private String _Description = String.Empty;
		private String _UserID = String.Empty;
		private String _DateModified = String.Empty;
		private JiraLink _JiraLink;
		private ISourceControlLink _SourceControlLink;
		private IDataFilesStorageLink _DataFilesStorageLink;
		private Boolean _StopTestSuiteOnFailure = false;
		private IEnumerable<RunProfileRecord> _RunProfiles;
		private TcExternalInterface _ExternalInterface;
		private String _FolderPathInRegion = String.Empty;
		#endregion

		#region [  Public  ]
		public String CurrentName
		{
			get { return _Name; }
		}
		public String TestCaseID { get { return ID; } }

		#region [  Extensible Interfaces Accessors  ]
		public IEnumerable<RunProfileRecord> RunProfiles
		{
			get { return _RunProfiles; }
			set { _RunProfiles = value; NotifyPropertyChanged(nameof(RunProfiles)); }
		}

		/// <summary>
		/// Returns the same list as GetTcLaunchParameters, so each TcLaunchParameter is exposed as
		/// a LaunchParameter.
		/// </summary>
		public IEnumerable<LaunchParameter> GetLaunchParameters()
		{
			return GetTcLaunchParameters();
		}
		/// <summary>
		/// Builds a new list on every call, starting with the module's hardcoded parameters and
		/// then appending external interface parameters whose Name is not already in the list.
		/// Because the check runs against the growing list, the first occurrence of a name wins.
		/// For example, hardcoded {A, B} plus external {B, C, C} gives {A, B, C}. The templated,
		/// performance, JMS_OUTBOUND and pythonTransform modules contribute no hardcoded
		/// parameters.
		/// </summary>
		public IEnumerable<TcLaunchParameter> GetTcLaunchParameters()
		{
			var hardCodedParams = Enumerable.Empty<TcLaunchParameter>();
			switch (_Module)
			{
				case TestCaseModule.NONE:
					hardCodedParams = TemplatedTestCaseEditor.GetHardcodedParams();
					break;
				case TestCaseModule.templated:
					break;
				case TestCaseModule.performance_extract:
					hardCodedParams = PerformanceExtractTestCaseEditor.GetHardcodedParameters();
					break;
				case TestCaseModule.performance:
					break;
				case TestCaseModule.advancedTemplated:
					hardCodedParams = TemplatedTestCaseEditor.GetHardcodedParams();
					break;
				case TestCaseModule.EBS:
					hardCodedParams = EBSHoldingsTemplate.GetHardcodedParameters();
					break;
				case TestCaseModule.JMS_OUTBOUND:
					break;
				case TestCaseModule.pythonTransform:
					break;
			}

			var ready_for_use_params = new List<TcLaunchParameter>(hardCodedParams);

			if (ExternalInterface != null && ExternalInterface.HasParameters)
			{
				foreach (var param in ExternalInterface.Parameters)
				{
					if (ready_for_use_params.Any(x => x.Name == param.Name))
						continue;
					else
						ready_for_use_params.Add(param);
				}
			}
			return ready_for_use_params;
		}

		public TcExternalInterface ExternalInterface { get { return _ExternalInterface; } set { _ExternalInterface = value; NotifyPropertyChanged(nameof(ExternalInterface)); } }
		#endregion

		#region [  Testcase Identifiers  ]

		/// <summary>
		/// Does nothing if a record with the same path exists, so no file is written in that case.
		/// </summary>
		public void UpdateInfoFile(string newProfilePath)
		{
			if (RunProfiles.Any(x => x.Path == newProfilePath))
				return;

			// The record must be added before serializing, so that the saved info string includes
			// the new profile.
			RunProfiles = RunProfiles.Concat(new[] { new RunProfileRecord(newProfilePath, true) });

			var testCaseInfo = GetTestCaseInfoString();
			Exception exc = null;
			Utils.SaveByList(new List<FileInfo>
				{
					new FileInfo
					{
						FileFolder = @"EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testcaseinfo/'",
						FileName = CurrentName+".cfg",
						FileData = testCaseInfo
					}
				}, out exc, true);

			// On failure, the in-memory profile list is returned to match the file, and the save
			// error becomes the inner exception.
			if (exc != null)
			{
				RunProfiles = RunProfiles.Except(new[] { new RunProfileRecord(newProfilePath, true) });
				throw new Exception("Failed to update info file", exc);
			}
		}
		public String ID
		{
			get { return _ID; }
			set
			{
				if (value != _ID)
				{
					_ID = value;
					NotifyPropertyChanged(nameof(ID));
				}
			}
		}
		public String Name
		{
			get { return _Name; }
			set
			{
				if (value != _Name)
				{
					_Name = value;
					NotifyPropertyChanged(nameof(Name));
				}
			}
		}
		/// <summary>
		/// The setter raises the notification for Module rather than ActualModule, because the
		/// Module string is derived from _Module and bound views need it refreshed.
		/// </summary>
		public TestCaseModule ActualModule
		{
			get { return _Module; }
			set { _Module = value; NotifyPropertyChanged(nameof(Module)); }
		}

		public String Module
		{
			get { return _Module.GetDescription(); }
		}

		public String Category
		{
			get { return _Category.GetDescription(); }
			// Accepts a category name, ignoring case. If the text is not a category but parses as
			// a module name, the module decides: EBS, performance, performance_extract,
			// JMS_OUTBOUND and pythonTransform map to Performance, any other module to Functional. If
			// neither parses, new_category keeps the default value TryParse left in it. No change
			// notification is raised.
			private set
			{
				if (!Enum.TryParse<TestCaseCategory>(value, true, out TestCaseCategory new_category))
					if (Enum.TryParse<TestCaseModule>(value, true, out TestCaseModule tcModule))
						switch (tcModule)
						{
							case TestCaseModule.EBS:
							case TestCaseModule.performance:
							case TestCaseModule.performance_extract:
							case TestCaseModule.JMS_OUTBOUND:
							case TestCaseModule.pythonTransform:
								new_category = TestCaseCategory.Performance;
								break;
							default:
								new_category = TestCaseCategory.Functional;
								break;
						}

				_Category = new_category;
			}
		}

		public String Description
		{
			get { return _Description; }
			set
			{
				if (value != _Description)
				{
					_Description = value;
					NotifyPropertyChanged(nameof(Description));
				}
			}
		}
		#endregion

		public String DefinitionFilePath { get; set; }
		public JiraLink JiraLink
		{
			get { return _JiraLink; }
			set { _JiraLink = value; NotifyPropertyChanged(nameof(JiraLink)); }
		}
		public String UserID
		{
			get { return _UserID; }
			set
			{
				if (value != _UserID)
				{
					_UserID = value;
					NotifyPropertyChanged(nameof(UserID));
				}
			}
		}
		public String DateModified
		{
			get { return _DateModified; }
			set
			{
				if (value != _DateModified)
				{
					_DateModified = value;
					NotifyPropertyChanged(nameof(DateModified));
				}
			}
		}
		/// <summary>
		/// The escaped slashes make them literal instead of the culture's date separator, which
		/// matches the format written by UpdateDateAndUser. ParseExact throws FormatException for
		/// any other text, including the initial empty string.
		/// </summary>
		public DateTime DateModifiedDateTime
		{
			get
			{
				// MM/dd/yyyy HH:mm:ss
				return DateTime.ParseExact(DateModified, "MM\\/dd\\/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
			}
		}

		public ISourceControlLink SourceControlLink
		{
			get { return _SourceControlLink; }
			set { _SourceControlLink = value; NotifyPropertyChanged(nameof(SourceControlLink)); }
		}

		public IDataFilesStorageLink DataFilesStorageLink
		{
			get { return _DataFilesStorageLink; }
			set { _DataFilesStorageLink = value; NotifyPropertyChanged(nameof(DataFilesStorageLink)); }
		}

		public Boolean StopTestSuiteOnFailure
		{
			get { return _StopTestSuiteOnFailure; }
			set
			{
				if (value != _StopTestSuiteOnFailure)
				{
					_StopTestSuiteOnFailure = value;
					NotifyPropertyChanged(nameof(StopTestSuiteOnFailure));
				}
			}
		}

		public string FolderPathInRegion
		{
			get { return _FolderPathInRegion; }
			set { _FolderPathInRegion = value; NotifyPropertyChanged(nameof(FolderPathInRegion)); }
		}

		#endregion

		#endregion

		#region [  Constructors  ]
		public TestCaseSummary()
		{
		}
		/// <summary>
		/// Derives the region folder from the name. For example, the name Alpha gives the folder
		/// /Alpha/ and the definition path /Alpha/definition/testcase_definition.cfg. Category
		/// passes through the private parsing setter.
		/// </summary>
		public TestCaseSummary(IEditorTestCaseWindow editor)
		{
			ID = editor.TestCaseID;
			Name = editor.CurrentName;
			FolderPathInRegion = $"/{Name}/";
			DefinitionFilePath = $"{FolderPathInRegion}definition/testcase_definition.cfg";
			Description = editor.Description;
			UserID = editor.UserID;
			DateModified = editor.DateModified;
			Category = editor.Category;

			// The first matching editor type sets the module. If no type matches, _Module stays
			// NONE. These assignments bypass ActualModule, so no notification is raised.
			if (editor is TemplatedTestCaseEditor) { _Module = TestCaseModule.templated; }

			else if (editor is PerformanceExtractTestCaseEditor) { _Module = TestCaseModule.performance_extract; }

			else if (editor is EBSHoldingsTemplate) { _Module = TestCaseModule.EBS; }

			else if (editor is JMSOutboundTemplate) { _Module = TestCaseModule.JMS_OUTBOUND; }

			else if (editor is PythonTransformTemplate) { _Module = TestCaseModule.pythonTransform; }

			else if (editor is PerformanceTestCaseEditor) { _Module = TestCaseModule.performance; }

			JiraLink = editor.JiraLink;
			SourceControlLink = editor.SourceControlLink;
			DataFilesStorageLink = editor.DataFilesStorageLink;
			// Editors that do not support overrides leave RunProfiles and ExternalInterface unset.
			if (editor is IRunnableWithOverridesTc overridableEditor)
			{
				RunProfiles = overridableEditor.RunProfiles;
				ExternalInterface = overridableEditor.ExternalInterface;
			}
		}
		/// <summary>
		/// Module and category go straight into the fields, so the string parsing in the Category
		/// setter is skipped here.
		/// </summary>
		public TestCaseSummary(JObject testCaseInfoObject)
		{
			ID = TestCaseInfo.ReadTestCaseId(testCaseInfoObject);
			Name = TestCaseInfo.ReadTestCaseName(testCaseInfoObject);
			Description = TestCaseInfo.ReadTestCaseDescription(testCaseInfoObject);
			DefinitionFilePath = TestCaseInfo.ReadTestCaseDfinitionFilePath(testCaseInfoObject);
			UserID = TestCaseInfo.ReadLastModifiedUser(testCaseInfoObject);
			DateModified = TestCaseInfo.ReadLastModifiedDate(testCaseInfoObject);
			FolderPathInRegion = TestCaseInfo.ReadFolderPathInRegion(testCaseInfoObject);
			_Module = TestCaseInfo.ReadTestCaseModule(testCaseInfoObject);
			_Category = TestCaseInfo.ReadTestCaseCategory(testCaseInfoObject);

			TestCaseInfo.ReadExternalLinks(testCaseInfoObject, out JiraLink jira, out ISourceControlLink scLink,
				out IDataFilesStorageLink dfLink);
			JiraLink = jira;
			SourceControlLink = scLink;
			DataFilesStorageLink = dfLink;
			RunProfiles = TestCaseInfo.ReadRunProfilesPaths(testCaseInfoObject);
			ExternalInterface = TestCaseInfo.ReadParametersOverridesInterface(testCaseInfoObject);
		}
		#endregion

		#region [  Serialization  ]
		public JObject Serialize()
		{
			JObject testCaseMeta = new JObject();
			// The id is written only when test suites are supported.
			if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
			{
				testCaseMeta.Add("id", ID);
			}
			testCaseMeta.Add("name", Name);
			testCaseMeta.Add("testCaseType", TestCaseModule.advancedTemplated.ToString());
			testCaseMeta.Add("testCaseCategory", Category);
			testCaseMeta.Add("description", Description);
			// This value is rebuilt from FolderPathInRegion rather than read from
			// DefinitionFilePath, so it follows the current folder.
			testCaseMeta.Add("testCaseDefinitionFile",
				$"{FolderPathInRegion}definition/testcase_definition.cfg");
			testCaseMeta.Add("userID", UserID);
			testCaseMeta.Add("dateModified", DateModified);
			testCaseMeta.Add("testCaseFolder", FolderPathInRegion);
			JObject externalLinks = TestCaseDefinition.BuildExternalLinksObject(this);
			testCaseMeta.Add("externalLinks", externalLinks);
			var parameters = TestCaseDefinition.BuildExternalInterfaceArray(ExternalInterface);
			testCaseMeta.Add("overridableParameters", parameters);
			var profiles = TestCaseInfo.BuildRunProfilesArray(RunProfiles);
			testCaseMeta.Add("runProfiles", profiles);
			return testCaseMeta;
		}

		/// <summary>
		/// Writes compact, single-line JSON. This is the content UpdateInfoFile saves.
		/// </summary>
		public String GetTestCaseInfoString()
		{
			return Serialize().ToString(Formatting.None);
		}

		public void UpdateDateAndUser()
		{
			UserID = ZenraRel.GetUser();
			DateTime currentTime;
			try
			{
				// The server offset text is parsed as a TimeSpan, for example "-05:00", and used
				// to build a fixed-offset zone with no daylight rules. The local current time is
				// then converted into it.
				currentTime = TimeZoneInfo.ConvertTime(DateTime.Now,
					TimeZoneInfo.CreateCustomTimeZone("serverTimeZone", TimeSpan.Parse(ZenraRel.serverTimeZone), "serverTimeZone", "serverTimeZone"));
			}
			catch
			{
				currentTime = ZenraRel.serverTime;
			}
			DateModified = currentTime.ToString("MM\\/dd\\/yyyy HH:mm:ss");
		}

		#endregion
	}
}
