/*
 * Wraps a PlanAddedToJobPresenter model and exposes its plan-to-job records as a bindable list of
 * PlanAddedToJob_VM items, with menu commands to refresh, add, edit and remove them. Every
 * property change raised by the model is raised again here, and an AvailableRecords change first
 * rebuilds the wrapped list. Each wrapped record gets callbacks that reload jobs or test plans on
 * demand. Loads, adds and removes run through Utils.ExecuteActionInBackground. Add and edit open a
 * PlanAddedToJobRecordView dialog, and the record's Apply event does the actual write.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

using RegressionTool.Components.Helpers;
using RegressionTool.Components.Controls.CustomContextMenu;
using RegressionTool.Commands;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Components.Scheduler.Job
{
	public class PlanAddedToJobPresenter_VM : NotifyPropertyChangedHelper
	{
		public PlanAddedToJobPresenter_VM() : this(new PlanAddedToJobPresenter()) { }

		/// <summary>
		/// _recordsSource and _recordsHandler remember the current subscription so that
		/// UpdateRecords can detach it before attaching a new one.
		/// </summary>
		ObservableCollection<PlanAddedToJob_VM> _AvailableRecords = null;
		INotifyCollectionChanged _recordsSource = null;
		NotifyCollectionChangedEventHandler _recordsHandler = null;

		public PlanAddedToJobPresenter_VM(PlanAddedToJobPresenter model)
		{
			// The command getters create their commands lazily, so they can be used here before
			// Model is assigned.
			MenuItems = new ObservableCollection<ExtendedMenuItemModel>()
			{
				new ExtendedMenuItemModel() { Header = "Refresh", IconType = ExtendedMenuItemModel.IconTypeEnum.Refresh, Command = this.RefreshAvailableRecordsCmd },
				new ExtendedMenuItemModel() { Header = "Add New", IconType = ExtendedMenuItemModel.IconTypeEnum.Create, Command = this.AddNewRecordCmd }
			};

			this.Model = model;
			// For AvailableRecords the list is rebuilt first, so the name is raised twice: once by
			// the AvailableRecords setter and once by the forwarding call.
			this.Model.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "AvailableRecords") UpdateRecords();
				NotifyPropertyChanged(e.PropertyName);
			};

			UpdateRecords();
		}

		public void RefreshAvailableRecords()
		{
			// Only the model is asked to load here. The visible list follows when the model raises
			// AvailableRecords or changes its collection.
			Utils.ExecuteActionInBackground(() =>
			{
				Model.GetAvailablePlansAddedToPaceJob();
		},
			"Load available plans added to Pace jobs...", "Loading");
		}

		public void UpdateRecords()
		{
			AvailableRecords = new ObservableCollection<PlanAddedToJob_VM>(Model.AvailableRecords.Select(x => BuildRecord(x)));
			// Each call removes the previous handler before subscribing a new one to the model
			// collection. Only single-item adds and removes are mirrored; a Reset or a multi-item
			// change leaves this list out of step until the next rebuild.
			if (_recordsSource != null) _recordsSource.CollectionChanged -= _recordsHandler;
			_recordsSource = Model.AvailableRecords;
			_recordsHandler = (s, a) =>
			{
				if(a.NewItems?.Count == 1) { var r = BuildRecord(a.NewItems[0] as PlanAddedToJobRecord); AvailableRecords.Add(r); }
				// The removed item is matched to its wrapper by reference on Model. First throws
				// if no wrapper holds that item.
				if(a.OldItems?.Count == 1) AvailableRecords.Remove(AvailableRecords.First(x => x.Model == a.OldItems[0]));
			};
			_recordsSource.CollectionChanged += _recordsHandler;
		}

		/// <summary>
		/// Every wrapper shares the model's current jobs and the current test plans. Its callbacks
		/// reload that data on demand and return the fresh value.
		/// </summary>
		PlanAddedToJob_VM BuildRecord(PlanAddedToJobRecord record)
		{
			var returnVal = new PlanAddedToJob_VM(record, AvailableTestPlans);
			returnVal.AvailableJobs = Model.AvailableJobs;
			returnVal.GetAvailableJobs = ()=> {
				Model.LoadAvailableJobs();
				return Model.AvailableJobs;
			};

			returnVal.GetAvailableTestPlans = () => {
				RefreshAvailableTestPlans();
				return AvailableTestPlans;
			};
			return returnVal;
		}

		/// <summary>
		/// Reads every *.cfg file in the test-suite info directory. Files that fail to parse or
		/// have no "id" are skipped, and only those whose "class" is "TestPlan" are kept. Any other
		/// exception is swallowed and leaves AvailableTestPlans unchanged.
		/// </summary>
		public void RefreshAvailableTestPlans() {
			try {
				List<TestSuiteModel> testPlans = new List<TestSuiteModel>();
				var directory = Utils.LoadTestSuiteInfoFiles();

				foreach (var csFile in directory.EnumerateFiles("*.cfg")) {
					var jSonString = File.ReadAllText(csFile.FullName);
					JObject json;
					try { json = JObject.Parse(jSonString); }
					catch { continue;}
					if ((string)json["id"] == null) continue;
					var id = (string)json["id"];
					if ((string)json["class"] == "TestPlan") {
						testPlans.Add(new TestSuiteModel(json));
					}
				}
				// The new list replaces the old one only after the whole scan succeeds, and it is
				// written through to Model.AvailableTestPlans.
				AvailableTestPlans = testPlans;
			}
			catch {
			}
		}
		/// <summary>
		/// Unlike removal, this background add is started with useCancellation set.
		/// </summary>
		void AddRecord(PlanAddedToJobRecord record)
		{
			Utils.ExecuteActionInBackground(() =>
			{
				Model.AddRecord(record);
			},
		"Operation In Progress...", "Loading", useCancellation: true);
		}
		void AddNewRecord()
		{
			try {
				var newRecord = BuildRecord(new PlanAddedToJobRecord());
				newRecord.Apply += (PlanAddedToJobRecord record) => {
					// A record counts as a duplicate when both Job.Instance and TestPlanName match
					// an entry already listed. The WarningException goes back to whatever raised
					// Apply, and nothing is added.
					var sameRecord = AvailableRecords.FirstOrDefault(x => x.Job.Instance == record.Job.Instance && x.TestPlanName == record.TestPlanName);
					if (sameRecord == null) {
						AddRecord(record);
					}
					else { throw new WarningException("Current test plan '" + record.TestPlanName + "' is already added to job '" + record.Job.Name + "'"); }
				};

				var editor = new PlanAddedToJobRecordView(newRecord);
				var opts = new WindowOptions()
				{
					Title = "Add To Job",
					ResizeMode = System.Windows.ResizeMode.CanResize,
					StartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
					SizeType = WindowOptions.SizeTypeEnum.Absolute,
					Height = 250,
					Width = 400
				};
				DialogService.ShowDialog(editor, opts);			
			}
			catch (Exception ex) {
				DialogService.ReportException("Error occurred while opening 'Add To Job' Form", ex);
			}
		}

		/// <summary>
		/// Returns the result of ExecuteActionInBackground, and callers go on only when it is true.
		/// A model failure is rethrown with the plan and job names in its message.
		/// </summary>
		bool RemoveRecord(PlanAddedToJob_VM record)
		{
			return Utils.ExecuteActionInBackground(() =>
			{
				try { Model.DeleteRecord(record.Model); }
				catch (Exception ex) { throw new Exception("Failed to remove test plan '" + record.TestPlanName + "' from job '" + record.Job.Name + "'. Do you want to continue?", ex); }
			},
				"Operation In Progress...", "Loading");
		}

		void EditRecord(PlanAddedToJob_VM record)
		{
			try {
				// A clone is edited, so changes made in the dialog do not touch the listed record
				// unless Apply runs.
				var r = BuildRecord(record.Model.Clone());
				// The edited record takes the place of the listed one: the old step is removed
				// from the job and the edited one added.
				r.Apply += (PlanAddedToJobRecord editedRecord) =>
				{
					// If the removal does not succeed, the edited record is not added, and the
					// listed one stays as it was.
					if (RemoveRecord(record)) AddRecord(editedRecord);
				};


				var editor = new PlanAddedToJobRecordView(r);
				var opts = new WindowOptions()
				{
					Title = "Job & Plan",
					ResizeMode = System.Windows.ResizeMode.CanResize,
					StartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
					SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
					Height = 0.8,
					Width = 0.5
				};
				DialogService.ShowDialog(editor, opts);
			}
			catch (Exception ex) {
				DialogService.ReportException("Error occurred while opening 'Job & Plan' Form", ex);
			}
		}

		ObservableCollection<ExtendedMenuItemModel> _MenuItems;
		public ObservableCollection<ExtendedMenuItemModel> MenuItems
		{
			get { return _MenuItems; }
			set { _MenuItems = value; NotifyPropertyChanged("MenuItems"); }
		}

		RelayCommand _AddNewRecordCmd;
		public RelayCommand AddNewRecordCmd
		{
			get
			{
				// The command is created on first access and reused after that, so the menu item
				// and any binding share the same instance.
				return _AddNewRecordCmd ?? (_AddNewRecordCmd = new RelayCommand(obj =>
				{
					AddNewRecord();
				}));
			}
		}

		RelayCommand<PlanAddedToJob_VM> _EditRecordCmd;
		public RelayCommand<PlanAddedToJob_VM> EditRecordCmd
		{
			get
			{
				return _EditRecordCmd ?? (_EditRecordCmd = new RelayCommand<PlanAddedToJob_VM>(record =>
				{
					EditRecord(record);
				}));
			}
		}
		RelayCommand<PlanAddedToJob_VM> _RemoveRecordCmd;
		public RelayCommand<PlanAddedToJob_VM> RemoveRecordCmd
		{
			get
			{
				return _RemoveRecordCmd ?? (_RemoveRecordCmd = new RelayCommand<PlanAddedToJob_VM>(record =>
				{
					// Removal runs only after the user confirms. The success message is shown only
					// when RemoveRecord returns true.
					if (DialogService.YesNoDialogResult("Test Plan '" + record.TestPlanName + "' will be removed from job '" + record.Job.Name + "'. Do you want to continue?", "Warning")) {
						if (RemoveRecord(record)) 
							DialogService.ReportSuccess("Test Plan successfully removed from job");
					}
				}));
			}
		}

		RelayCommand _RefreshAvailableRecordsCmd;
		public RelayCommand RefreshAvailableRecordsCmd
		{
			get
			{
				return _RefreshAvailableRecordsCmd ?? (_RefreshAvailableRecordsCmd = new RelayCommand(obj =>
				{
					RefreshAvailableRecords();
				}));
			}
		}

		public PlanAddedToJobPresenter Model { get; }
		/// <summary>
		/// StreamId and AvailableTestPlans hold no state of their own; they read and write the
		/// model directly.
		/// </summary>
		public string StreamId { get { return Model.StreamId; } set { Model.StreamId = value; } }
		public IEnumerable<TestSuiteModel> AvailableTestPlans { get { return Model.AvailableTestPlans; } set { Model.AvailableTestPlans = value; } }
		/// <summary>
		/// Replacing the list raises a notification, but the list's own Add and Remove raise only
		/// collection events.
		/// </summary>
		public ObservableCollection<PlanAddedToJob_VM> AvailableRecords { get { return _AvailableRecords; } set { _AvailableRecords = value; NotifyPropertyChanged("AvailableRecords"); } }
	}
}
