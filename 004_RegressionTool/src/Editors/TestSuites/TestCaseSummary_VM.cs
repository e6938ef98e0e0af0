/*
 * Wraps a TestCaseSummary for binding in a test suite view and forwards most properties directly
 * to the model. It re-raises every model PropertyChanged under the same name, so wrapper
 * properties with matching names refresh without setters of their own. EditCmd reloads the test
 * case from storage in the background before opening it, rather than using the model already held.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Controls.CustomContextMenu;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.TestSuites
{
	public class TestCaseSummary_VM : NotifyPropertyChangedHelper
	{

		#region [  MODEL  ]
		public TestCaseSummary Model { get; }

		#endregion

		#region [  Model Wrappers  ]

		public String ID
		{
			get { return Model.ID; }
		}
		public String Name
		{
			get { return Model.Name; }
			set { Model.Name = value; }
		}
		public String Description
		{
			get { return Model.Description; }
			set { Model.Description = value; }
		}
		public String Category
		{
			get { return Model.Category; }
		}
		public String Module
		{
			get { return Model.Module; }
		}
		public String DateModified
		{
			get { return Model.DateModified; }
			set { Model.DateModified = value; }
		}
		public String UserID
		{
			get { return Model.UserID; }
			set { Model.UserID = value; }
		}
		public JiraLink JiraLink
		{
			get { return Model.JiraLink; }
			set { Model.JiraLink = value; }
		}
		public Boolean StopTestSuiteOnFailure
		{
			get { return Model.StopTestSuiteOnFailure; }
			set { Model.StopTestSuiteOnFailure = value; }
		}
		#endregion


		#region [  Members  ]

		private ObservableCollection<ExtendedMenuItemModel> _MenuItems;
		private RelayCommand _EditCmd;

		#endregion

		#region [  Properties  ]

		public RelayCommand EditCmd
		{
			get
			{
				// The command is created on first access and then reused.
				return _EditCmd ?? (_EditCmd = new RelayCommand(obj =>
				{
					JObject testCaseInfo = null;
					JObject testCaseDefinition = null;
					TestCaseSummary summary = null;

					// The variables are assigned inside the background action and read only after
					// it reports success. The summary built from the reloaded info file supplies
					// the definition path, so edits made elsewhere are picked up.
					var executionState = Utils.ExecuteActionInBackground(() =>
					{
						testCaseInfo = Utils.LoadInfoFile(this.Name, TestEntityType.TestCase);
						summary = new TestCaseSummary(testCaseInfo);
						testCaseDefinition = Utils.LoadTestCaseDefinitionFromPath(summary.DefinitionFilePath);
					}, "Loading test case data...", "Loading", null, null, false);
					// When loading fails, the editor is not opened. The folder argument is the
					// platform directory separator followed by the name.
					if (executionState)
						 GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenTestCase(summary,
							testCaseDefinition, false, null, false, $@"{Path.DirectorySeparatorChar}{this.Name}");
				}));
			}
		}
		public ObservableCollection<ExtendedMenuItemModel> MenuItems
		{
			get { return _MenuItems; }
			set { _MenuItems = value; NotifyPropertyChanged(nameof(MenuItems)); }
		}
		#endregion

		#region [  Constructors  ]
		/// <summary>
		/// Wraps an empty summary, so every string wrapper starts as String.Empty.
		/// </summary>
		public TestCaseSummary_VM() : this(new TestCaseSummary())
		{
		}

		public TestCaseSummary_VM(TestCaseSummary model)
		{
			this.Model = model;
			// Passes the model's property name through unchanged, so only wrapper properties with
			// identical names are refreshed by it.
			this.Model.PropertyChanged += (s, e) => this.NotifyPropertyChanged(e.PropertyName);
		}

		#endregion

		
	}
}
