/*
 * Links test plans to scheduled jobs and keeps that link in two places: a row in
 * RULES.DBO.WORKFLOW_DETAILS and a "jobs" entry in the plan's .cfg file, plus a generated .profile
 * file. Loading calls LoadAvailableJobs first, because ReadRecord looks up each cfg job in
 * AvailableJobs. The cfg files are then parsed in parallel, and only records whose
 * workflow-details instance still has a database row are kept. Adding inserts the database row,
 * reads back the newest row for that job, then writes both files; a failure after the read-back
 * deletes the row again. Changes to AvailableRecords go through the WPF dispatcher, so callers may
 * run on background threads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using SolmeNex.Core;
using static RegressionTool.Components.Scheduler.Scheduler;
using static SolmeNex.Core.SQLRequests;

namespace RegressionTool.Components.Scheduler.Job
{
    public class PlanAddedToJobPresenter : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Passed into the insert SQL to pick SD_INSTANCE from EGL_SCHED_PROCESS_DEF by
        /// REFERENCE_INSTANCE, so it must be set before AddRecord is called. The empty default
        /// becomes the quoted literal '' through ToSqlNumber.
        /// </summary>
        private string _StreamId = string.Empty;

        public string StreamId { get => _StreamId; set { _StreamId = value; } }
        /// <summary>
        /// Replaced as a whole on reload; AddRecord and DeleteRecord change it in place on the
        /// dispatcher thread.
        /// </summary>
        private ObservableCollection<PlanAddedToJobRecord> _AvailableRecords;
        /// <summary>
        /// Holds the deferred Select from LoadAvailableJobs, so each enumeration builds new PACEJob
        /// objects from the parsed cursor.
        /// </summary>
        private IEnumerable<PACEJob> _AvailableJobs;
        /// <summary>
        /// Filled from the parallel cfg scan, so the order of plans is not defined.
        /// </summary>
        private IEnumerable<TestSuiteModel> _AvailableTestPlans;
        public ObservableCollection<PlanAddedToJobRecord> AvailableRecords
        {
            get { return _AvailableRecords; }
            set
            {
                _AvailableRecords = value;
                NotifyPropertyChanged(nameof(AvailableRecords));
            }
        }
        public IEnumerable<PACEJob> AvailableJobs
        {
            get { return _AvailableJobs; }
            private set
            {
                _AvailableJobs = value;
                NotifyPropertyChanged(nameof(AvailableJobs));
            }
        }
        public IEnumerable<TestSuiteModel> AvailableTestPlans
        {
            get { return _AvailableTestPlans; }
            set
            {
                _AvailableTestPlans = value;
                NotifyPropertyChanged(nameof(AvailableTestPlans));
            }
        }

        public PlanAddedToJobPresenter()
        {
            _AvailableRecords = new ObservableCollection<PlanAddedToJobRecord>();
        }

        /// <summary>
        /// Steps run in order: database insert, read-back of the new instance, file save, list
        /// update. Only the read-back supplies the instance and audit fields that Save writes into
        /// the cfg. The rollback in the catch runs only once insertedRecordInstance is known, so it
        /// removes exactly the row that was read back. The original error is wrapped as the inner
        /// exception.
        /// </summary>
        public void AddRecord(PlanAddedToJobRecord record)
        {
            string insertedRecordInstance = string.Empty;
            try
            {
                GetInsertPaceEventToPaceJobMSSQLRequest(@record.JobInstance, @record.TestPlanName);
                WorkflowDetailsRecord insertedRecord = GetLastAddedWorkflowDetailsRecord(record.JobInstance);
                insertedRecordInstance = insertedRecord.Instance;
                record.WorkflowDetailsInstance = insertedRecord.Instance;

                record.LastModifiedBy = insertedRecord.UpdateSource;
                record.LastModifiedDate = insertedRecord.UpdateDate;
                Save(record);
                // Invoke blocks until the UI thread has added the record, so the list is updated
                // when AddRecord returns.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AvailableRecords.Add(record);
                }));
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(insertedRecordInstance))
                {
                    GetDeleteWorkflowDetailsRecordFromDBMSSQLRequest(insertedRecordInstance);
                }
                throw new Exception($"Failed to add a new record", ex);
            }
        }
        /// <summary>
        /// The list entry is removed in both branches; the database delete, which also relinks the
        /// group chain, runs only when a row with that instance still exists.
        /// </summary>
        public void DeleteRecord(PlanAddedToJobRecord record)
        {
            bool isExistingRecord = CheckRecordExistenceInDB(record.WorkflowDetailsInstance);
            if (isExistingRecord)
            {
                GetDeleteWorkflowDetailsRecordFromDBMSSQLRequest(record.WorkflowDetailsInstance);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AvailableRecords.Remove(record);
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AvailableRecords.Remove(record);
                }));
            }
        }

        /// <summary>
        /// COUNT(*) always yields one row, so the final throw is reached only when the answer
        /// cannot be parsed into a row. Any count other than "0" counts as existing, including
        /// counts above 1.
        /// </summary>
        private bool CheckRecordExistenceInDB(string instance)
        {
            string error = string.Empty;
            string query = "SELECT COUNT(*) AS COUNT from RULES.DBO.WORKFLOW_DETAILS where INSTANCE = " + ToSqlNumber(instance);
            string sqlAnswer = SendDBRequestBackground(SubMsgTypeEnum.CHECK_WORKFLOW_DETAILS_RECORD_EXISTANCE, query,
               out error, bindInputParameters: new[] { new SQLBindInputParameter("instance", SQLBindInputParameter.ParameterType.Int, instance) });

            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception($"Failed to get added workflow details record instance. Reasons {Environment.NewLine}{error}");
            }
            List<Dictionary<string, string>> parsedCursor = ParseDBAnswerAsCursor(sqlAnswer);
            if (parsedCursor.Count > 0)
            {
                Dictionary<string, string> record = parsedCursor.First();
                string isExistingRecord = record["COUNT"];
                return isExistingRecord == "0" ? false : true;
            }
            throw new Exception("Failed to check workflow details record existence");

        }

        /// <summary>
        /// Builds two files and saves them in one SaveByList call: the schedule profile, and the
        /// plan's cfg with the new job appended. Any failure, including an error reported through
        /// saveError, comes back wrapped as "Failed to save files".
        /// </summary>
        private void Save(PlanAddedToJobRecord record)
        {
            // save CFG file with updated jobs
            // save .profile (which is realized by this record)
            try
            {
                List<SolmeNex.DataExchange.FileManager.FileInfo> filesToSave = new List<SolmeNex.DataExchange.FileManager.FileInfo>();
                // read cfg
                string cfgPath = @"dynamic/msgcenter/auto_tester/testsuitesinfo/" + record.TestPlanName + ".cfg";
                // The cfg is read from the region under the dynamic/msgcenter prefix but written
                // back under /auto_tester/testsuitesinfo, so both paths name the same plan file.
                string cfgFileData = Utils.ReadFileFromRegion(cfgPath);
                JObject cfgObj = JObject.Parse(cfgFileData);


                string profile = GetScheduleProfile(record.TestPlanName, record.RunProfile?.Path, record.NotificationProfilePath);
                // Example: job instance 42 and plan Smoke give
                // /profile/workflows/42_Smoke.profile. The same path is stored as "profile" in the
                // cfg job entry.
                string profileFileName = @"/profile/workflows/" + record.JobInstance + "_" + record.TestPlanName + ".profile";
                SolmeNex.DataExchange.FileManager.FileInfo profileRecord = new SolmeNex.DataExchange.FileManager.FileInfo()
                {
                    FileData = profile,
                    FileName = profileFileName
                };
                filesToSave.Add(profileRecord);

                JArray cfgJobs;
                // A cfg without "jobs" gets a fresh array. A "jobs" value that is not an array
                // becomes null under the cast, and the Add below then throws, which ends up as the
                // wrapped save error.
                if (cfgObj["jobs"] == null)
                    cfgJobs = new JArray();
                else
                    cfgJobs = cfgObj["jobs"] as JArray;

                // These keys are the ones ReadRecord reads back, so renaming one here breaks
                // loading. A missing run profile is stored as an empty string, which ReadRecord
                // turns back into a null RunProfile.
                var addingJob = new JObject {
                                { "workflowDetailsInstance", record.WorkflowDetailsInstance },
                                { "jobInstance", record.JobInstance },
                                { "profile", profileFileName },
                                { "parameterOverridesProfilePath", record.RunProfile?.Path ?? string.Empty },
                                { "distributionDefinition", record.NotificationProfilePath },
                                { "notificationProfileId", record.NotificationProfileId }
                                }; ;
                cfgJobs.Add(addingJob);
                cfgObj["jobs"] = cfgJobs;

                SolmeNex.DataExchange.FileManager.FileInfo cfgInfo = new SolmeNex.DataExchange.FileManager.FileInfo
                {
                    FileData = cfgObj.ToString(Formatting.None),
                    FileName = "/auto_tester/testsuitesinfo/" + record.TestPlanName + ".cfg"
                };
                filesToSave.Add(cfgInfo);



                Exception saveError = null;
                Utils.SaveByList(filesToSave, out saveError);
                if (saveError != null)
                {
                    throw saveError;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to save files", ex);
            }
        }


        /// <summary>
        /// The refresh drops any cfg job whose workflow-details instance no longer has a database
        /// row, and adds the database audit fields to the rest. Example: the cfg files list
        /// instances 10, 11 and 12, and the database returns 10 and 12; AvailableRecords then holds
        /// two records. When no cfg jobs are found the list is replaced with an empty one, and no
        /// database query is sent.
        /// </summary>
        public void GetAvailablePlansAddedToPaceJob()
        {
            try
            {
                LoadAvailableJobs();

                IEnumerable<PlanAddedToJobRecord> availableRecords = ReadJobsFromTestSuiteInfoFiles();

                if (availableRecords != null && availableRecords.Any())
                {
                    List<PlanAddedToJobRecord> newAvailableRecords = new List<PlanAddedToJobRecord>();

                    IEnumerable<WorkflowDetailsRecord> dbRecords = GetExistingInstancesFromDB(availableRecords.Select(x => x.WorkflowDetailsInstance));

                    // The query asks for distinct instances, so each row matches once. First takes
                    // the first cfg record with that instance, so duplicate cfg entries collapse
                    // to one record.
                    foreach (WorkflowDetailsRecord item in dbRecords)
                    {
                        PlanAddedToJobRecord record = availableRecords.First(x => x.WorkflowDetailsInstance == item.Instance);
                        record.LastModifiedBy = item.UpdateSource;
                        record.LastModifiedDate = item.UpdateDate;
                        newAvailableRecords.Add(record);
                    }
                    AvailableRecords = new ObservableCollection<PlanAddedToJobRecord>(newAvailableRecords);

                }
                else
                {
                    AvailableRecords = new ObservableCollection<PlanAddedToJobRecord>();
                }


            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to get available plans added to pace jobs", ex);
            }
        }
        /// <summary>
        /// Scans every *.cfg file in the test-suite folder concurrently, hence the concurrent bags.
        /// Each parsed file adds a test plan, and each non-null entry in its "jobs" array adds a
        /// record. The order of both results is not defined.
        /// </summary>
        private IEnumerable<PlanAddedToJobRecord> ReadJobsFromTestSuiteInfoFiles()
        {
            DirectoryInfo testSuiteFolder = Utils.LoadTestSuiteInfoFiles();
            var instances = new ConcurrentBag<PlanAddedToJobRecord>();
            var testPlansBag = new ConcurrentBag<TestSuiteModel>();
            Parallel.ForEach(testSuiteFolder.EnumerateFiles("*.cfg"), @file =>
            {
                // Any exception in one file is swallowed: unreadable JSON, a missing "id", an
                // array element that is not an object, or a job whose instance is not in
                // AvailableJobs. Records read from that file before the error stay in the bag, and
                // its test plan stays too if it was built before the error.
                try
                {
                    string fileContent = File.ReadAllText(file.FullName);
                    JObject obj = JObject.Parse(fileContent);
                    TestSuiteModel testPlan = new TestSuiteModel(obj);
                    testPlansBag.Add(testPlan);
                    string testPlanName = obj["id"].ToString();
                    {
                        if (obj["jobs"] != null)
                        {
                            var jobs = obj["jobs"] as JArray;
                            foreach (JObject job in jobs)
                            {
                                if (job != null)
                                {
                                    PlanAddedToJobRecord jobInstance = ReadRecord(testPlanName, job);
                                    instances.Add(jobInstance);
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            });
            // Assigned once after the loop has finished, so the change notification is raised on
            // the calling thread.
            AvailableTestPlans = testPlansBag;
            return instances;
        }

        /// <summary>
        /// Converts one cfg job entry back into a record, reading the same keys that Save writes. A
        /// missing key throws on ToString. First throws when no loaded job has the stored
        /// jobInstance, and throws on null when LoadAvailableJobs has not run.
        /// </summary>
        private PlanAddedToJobRecord ReadRecord(string testPlanName, JObject jobObj)
        {
            if (jobObj == null)
                throw new NullReferenceException("jobObj is null");
            string jobInstance = jobObj["jobInstance"].ToString();
            PACEJob paceJob = AvailableJobs.First(x => x.Instance == jobInstance);
            return new PlanAddedToJobRecord()
            {
                TestPlanName = testPlanName,
                WorkflowDetailsInstance = jobObj["workflowDetailsInstance"].ToString(),
                Job = paceJob,
                ProfilePath = jobObj["profile"].ToString(),
                RunProfile = string.IsNullOrEmpty(jobObj["parameterOverridesProfilePath"].ToString()) ? null : new Components.Forms.ParametersOverrideForms.RunProfileRecord(jobObj["parameterOverridesProfilePath"].ToString(), false),
                NotificationProfilePath = jobObj["distributionDefinition"].ToString(),
                NotificationProfileId = jobObj["notificationProfileId"].ToString()

            };
        }

        /// <summary>
        /// Sends the LIST_PACE_JOBS request with an empty query and maps each row's INSTANCE and
        /// PROCESS_NAME to a PACEJob. An error reported by the request is thrown and then wrapped
        /// as "Failed to refresh available jobs".
        /// </summary>
        public void LoadAvailableJobs()
        {
            try
            {
                var error = string.Empty;
                string sqlAnswer = SendDBRequestBackground(SubMsgTypeEnum.LIST_PACE_JOBS,
                                                 string.Empty,
                                                 out error);
                if (string.IsNullOrEmpty(error))
                {
                    List<Dictionary<string, string>> parsedCursor = ParseDBAnswerAsCursor(sqlAnswer);
                    AvailableJobs = parsedCursor.Select(x => new PACEJob(x["INSTANCE"], x["PROCESS_NAME"]));
                }
                else
                {
                    throw new Exception(error);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to refresh available jobs", ex);
            }
        }

        /// <summary>
        /// Builds an IN list from the distinct instances, each passed through ToSqlNumber; for
        /// example, "5", "5", "7" gives IN (5,7). An empty sequence would give "IN ()", and the
        /// only caller avoids that by checking Any first. The result is a deferred Select over the
        /// parsed rows.
        /// </summary>
        public IEnumerable<WorkflowDetailsRecord> GetExistingInstancesFromDB(IEnumerable<string> instances)
        {
            string error = string.Empty;
            // Style 120 in CONVERT formats the date as yyyy-mm-dd hh:mi:ss, so UPDATE_DATE comes
            // back as text.
            string query = @"SELECT INSTANCE, UPDATE_SOURCE, CONVERT(char, UPDATE_DATE, 120) AS UPDATE_DATE FROM RULES.DBO.WORKFLOW_DETAILS WHERE INSTANCE IN " +
                "(" + string.Join(",", instances.Distinct().Select(ToSqlNumber)) + ")";
            string sqlAnswer = SendDBRequestBackground(SubMsgTypeEnum.GET_ALL_EXISTING_INSTANCES, query,
               out error, bindInputParameters: new[] { new SQLBindInputParameter("instances", SQLBindInputParameter.ParameterType.String, string.Join(",", instances.Distinct()))});
            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }
            else
            {
                List<Dictionary<string, string>> parsedCursor = ParseDBAnswerAsCursor(sqlAnswer);

                return parsedCursor.Select(x => new
                WorkflowDetailsRecord(x["INSTANCE"],
                    x["UPDATE_SOURCE"],
                    x["UPDATE_DATE"]));
            }
        }
        /// <summary>
        /// Joins the task parameters into one string, each starting with "!taskParameterName:" and
        /// separated from its value by ":taskParameterValue:". The plan name is wrapped in square
        /// brackets. A null override path is interpolated as nothing, giving an empty value after
        /// the last colon.
        /// </summary>
        private string GetScheduleProfile(string testPlanName, string parameterOverridesProfilePath, string distributionDefinition)
        {
            string welrilorCommandProfile = $"!taskParameterName:UserName:taskParameterValue:{ZenraRel.GetUser()}";
            welrilorCommandProfile += $"!taskParameterName:TestPlan:taskParameterValue:[{testPlanName}]";
            welrilorCommandProfile += $"!taskParameterName:ParameterOverridesProfilePath:taskParameterValue:{parameterOverridesProfilePath}";
            welrilorCommandProfile += "!taskParameterName:PROFILEDWORKFLOW:taskParameterValue:welrilor_autotest_workflow";
            welrilorCommandProfile += $"!taskParameterName:DistributionDefinition:taskParameterValue:{distributionDefinition}";

            return welrilorCommandProfile;
        }
        /// <summary>
        /// Appends a new run group to the job's workflow. Example: the workflow has groups 1 and 2,
        /// and the group 2 row with the highest instance has next values 0 and -1. The counter is
        /// then 2, the group 2 rows are pointed at group 3 for both success and failure, and the
        /// new row gets RUN_GROUP 3 with next values 0 and -1. With no groups the counter becomes
        /// 0, and the new row gets group 1 with next values 0 and -1.
        /// </summary>
        private void GetInsertPaceEventToPaceJobMSSQLRequest(string jobInstance, string testPlanName)
        {
            string error = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"DECLARE @wf_det_instance INT, @wf_instance INT, @runGroupCounter INT, @det_instance INT, @NEXT_GROUP_SUCCESS_VAL INT, @NEXT_GROUP_FAIL_VAL INT; begin ");
            sb.AppendLine(@"SELECT @runGroupCounter = MAX(RULES.DBO.WORKFLOW_DETAILS.RUN_GROUP) FROM RULES.DBO.WORKFLOW_DETAILS, RULES.DBO.WORKFLOW, PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF where PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULES.DBO.WORKFLOW.INSTANCE AND PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULES.DBO.WORKFLOW_DETAILS.WF_INSTANCE AND PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.INSTANCE = " + ToSqlNumber(jobInstance) + ";");
            sb.AppendLine(@"IF (@runGroupCounter IS NULL) BEGIN SET @runGroupCounter = 0;");
            sb.AppendLine(@"END;");
            // Gets the INSTANCE value for the new row from the stored procedure before any row is
            // changed.
            sb.AppendLine(@"EXEC pace_master.dbo.getupldnextinstance 'RULES.DBO.WORKFLOW_DETAILS', 'ZZZ', 1, @wf_det_instance output; ");
            sb.AppendLine(@"SELECT @wf_instance = wf.INSTANCE FROM RULES.DBO.WORKFLOW wf, PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF def where def.REFERENCE_INSTANCE = wf.INSTANCE and def.INSTANCE = " + ToSqlNumber(jobInstance) + ";");
            sb.AppendLine(@"IF (@runGroupCounter > 0) BEGIN");
            sb.AppendLine(@"SELECT @det_instance = MAX(RULES.DBO.WORKFLOW_DETAILS.INSTANCE) from RULES.DBO.WORKFLOW_DETAILS, PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF, RULES.DBO.WORKFLOW where PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULES.DBO.WORKFLOW.INSTANCE AND PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULES.DBO.WORKFLOW_DETAILS.WF_INSTANCE AND PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.INSTANCE = " + ToSqlNumber(jobInstance) + " AND RULES.DBO.WORKFLOW_DETAILS.RUN_GROUP = @runGroupCounter;");
            // The old last row's next values are read before the UPDATE below overwrites them, so
            // the new last group inherits where the chain used to lead.
            sb.AppendLine(@"SELECT @NEXT_GROUP_SUCCESS_VAL = RULES.DBO.WORKFLOW_DETAILS.NEXT_GROUP_SUCCESS from RULES.DBO.WORKFLOW_DETAILS where RULES.DBO.WORKFLOW_DETAILS.INSTANCE = @det_instance;");
            sb.AppendLine(@"SELECT @NEXT_GROUP_FAIL_VAL = RULES.DBO.WORKFLOW_DETAILS.NEXT_GROUP_FAIL from RULES.DBO.WORKFLOW_DETAILS where RULES.DBO.WORKFLOW_DETAILS.INSTANCE = @det_instance;");
            sb.AppendLine(@"UPDATE RULES.DBO.WORKFLOW_DETAILS SET RULES.DBO.WORKFLOW_DETAILS.NEXT_GROUP_SUCCESS = @runGroupCounter + 1, RULES.DBO.WORKFLOW_DETAILS.NEXT_GROUP_FAIL = @runGroupCounter + 1 where RULES.DBO.WORKFLOW_DETAILS.RUN_GROUP = @runGroupCounter AND RULES.DBO.WORKFLOW_DETAILS.WF_INSTANCE = @wf_instance;");
            sb.AppendLine(@"END");
            sb.AppendLine(@"ELSE BEGIN SET @NEXT_GROUP_SUCCESS_VAL = 0; SET @NEXT_GROUP_FAIL_VAL = -1;");
            sb.AppendLine(@"END;");
            sb.AppendLine(@"INSERT INTO RULES.DBO.WORKFLOW_DETAILS (INSTANCE, WF_INSTANCE, WF_EVENT_TYPE, SD_INSTANCE, RUN_GROUP, NEXT_GROUP_SUCCESS, NEXT_GROUP_FAIL, UPDATE_SOURCE, UPDATE_DATE, RUN_PARAMETERS, BATCH_SIZE, WFD_OPTIONS, SRC_INTFC_INST) ");
            sb.AppendLine(@"VALUES (@wf_det_instance , @wf_instance, 'R', (select INSTANCE from PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF where PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = " + ToSqlNumber(_StreamId) + "), @runGroupCounter + 1, @NEXT_GROUP_SUCCESS_VAL, @NEXT_GROUP_FAIL_VAL, '" + EscapeSqlString(ZenraRel.GetUser()) + "', sysdatetime(), '1176~welrilor_autotest_workflow~1166~" + EscapeSqlString(testPlanName) + ".profile~', 1, 0, -10); ");
            sb.AppendLine(@"end;");
            string insertEventAnswer = SendDBRequestBackground(SubMsgTypeEnum.INSERT_PACE_EVENT_TO_PACE_JOB, sb.ToString(), out error,
                bindInputParameters: new[] { new SQLBindInputParameter("jobInstance", SQLBindInputParameter.ParameterType.Int, jobInstance),
                                        new SQLBindInputParameter("setreamId", SQLBindInputParameter.ParameterType.Int, _StreamId),
                                        new SQLBindInputParameter("userName", SQLBindInputParameter.ParameterType.String, ZenraRel.GetUser()),
                                        new SQLBindInputParameter("runParameters", SQLBindInputParameter.ParameterType.String, "1176~welrilor_autotest_workflow~1166~" + testPlanName + ".profile~")});
            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }
        }
        /// <summary>
        /// Removes one row and bridges the chain around its group. Example: groups 1→2→3, and the
        /// group 2 row points to 3. Every row whose NEXT_GROUP_SUCCESS or NEXT_GROUP_FAIL is 2 is
        /// repointed to 3, and then the row is deleted. For group 1 no rows are relinked. Group
        /// numbers are not renumbered, so the next insert still uses MAX+1.
        /// </summary>
        private void GetDeleteWorkflowDetailsRecordFromDBMSSQLRequest(string recordInstance)
        {
            string error = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"DECLARE @wf_instance INT, @runGroup INT, @NEXT_GROUP_SUCCESS_VAL INT, @NEXT_GROUP_FAIL_VAL INT; begin ");
            sb.AppendLine(@"SET @NEXT_GROUP_SUCCESS_VAL = 0; SET @NEXT_GROUP_FAIL_VAL = -1;");
            sb.AppendLine(@"SELECT @runGroup = MAX(RUN_GROUP) FROM RULES.DBO.WORKFLOW_DETAILS where INSTANCE = " + ToSqlNumber(recordInstance) + ";");
            sb.AppendLine(@"SELECT @wf_instance = WF_INSTANCE from RULES.DBO.WORKFLOW_DETAILS where INSTANCE = " + ToSqlNumber(recordInstance) + ";");
            sb.AppendLine(@"IF (@runGroup > 1) BEGIN");
            sb.AppendLine(@"SELECT @NEXT_GROUP_SUCCESS_VAL = RULES.DBO.WORKFLOW_DETAILS.NEXT_GROUP_SUCCESS FROM RULES.DBO.WORKFLOW_DETAILS where RULES.DBO.WORKFLOW_DETAILS.INSTANCE = " + ToSqlNumber(recordInstance) + ";");
            sb.AppendLine(@"SELECT @NEXT_GROUP_FAIL_VAL = RULES.DBO.WORKFLOW_DETAILS.NEXT_GROUP_FAIL FROM RULES.DBO.WORKFLOW_DETAILS where RULES.DBO.WORKFLOW_DETAILS.INSTANCE = " + ToSqlNumber(recordInstance) + ";");
            sb.AppendLine(@"UPDATE RULES.DBO.WORKFLOW_DETAILS SET NEXT_GROUP_SUCCESS = @NEXT_GROUP_SUCCESS_VAL where NEXT_GROUP_SUCCESS = @runGroup AND WF_INSTANCE = @wf_instance;");
            sb.AppendLine(@"UPDATE RULES.DBO.WORKFLOW_DETAILS SET NEXT_GROUP_FAIL = @NEXT_GROUP_FAIL_VAL where NEXT_GROUP_FAIL = @runGroup AND WF_INSTANCE = @wf_instance;");
            sb.AppendLine(@"END;");
            sb.AppendLine(@"DELETE FROM RULES.DBO.WORKFLOW_DETAILS WHERE INSTANCE = " + ToSqlNumber(recordInstance) + ";");
            sb.AppendLine(@"END;");
            string deleteEventAnswer = SendDBRequestBackground(SubMsgTypeEnum.DELETE_WORKFLOW_DETAILS_RECORD, sb.ToString(), out error,
               bindInputParameters: new[] { new SQLBindInputParameter("recordInstance", SQLBindInputParameter.ParameterType.Int, recordInstance) });
            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Treats the row with the highest INSTANCE among the job's workflow details as the one
        /// just inserted, and returns its instance together with its update source and date. An
        /// empty result throws, which sends AddRecord to its catch with no instance to roll back.
        /// </summary>
        private WorkflowDetailsRecord GetLastAddedWorkflowDetailsRecord(string jobInstance)
        {
            string error = string.Empty;
            string query = "SELECT INSTANCE, UPDATE_SOURCE, CONVERT(char, UPDATE_DATE, 120) AS UPDATE_DATE " +
                             "FROM RULES.DBO.WORKFLOW_DETAILS WHERE INSTANCE = (SELECT MAX(INSTANCE) FROM RULES.DBO.WORKFLOW_DETAILS WHERE WF_INSTANCE = " +
                             "( SELECT wf.INSTANCE FROM RULES.DBO.WORKFLOW wf, PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF def where def.REFERENCE_INSTANCE = wf.INSTANCE " +
                             "and def.INSTANCE = " + ToSqlNumber(jobInstance) + " ) )";
            string sqlAnswer = SendDBRequestBackground(SubMsgTypeEnum.GET_LAST_ADDED_WORKFLOW_DETAILS_RECORD, query, out error,
               bindInputParameters: new[] { new SQLBindInputParameter("jobInstance", SQLBindInputParameter.ParameterType.Int, jobInstance) });

            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception($"Failed to get added workflow details record instance. Reasons {Environment.NewLine}{error}");
            }
            List<Dictionary<string, string>> parsedCursor = ParseDBAnswerAsCursor(sqlAnswer);
            if (parsedCursor.Count > 0)
            {
                Dictionary<string, string> record = parsedCursor.First();
                return new WorkflowDetailsRecord(record["INSTANCE"], record["UPDATE_SOURCE"], record["UPDATE_DATE"]);
            }
            throw new Exception("Failed to get added workflow details record instance");

        }

        /// <summary>
        /// Whole numbers are written unquoted, and anything else becomes an escaped string literal.
        /// Examples: "42" gives 42, "abc" gives 'abc', "O'Neil" gives 'O''Neil', and null gives ''.
        /// long.TryParse with default styles also accepts surrounding whitespace and a leading
        /// sign, so " -7" gives -7.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            long number;
            if (long.TryParse(value, out number))
                return number.ToString();
            return "'" + EscapeSqlString(value) + "'";
        }

        /// <summary>
        /// Doubles each single quote, the escape for a quote inside an SQL string literal; null is
        /// treated as an empty string.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

    }

    /// <summary>
    /// Carries the three WORKFLOW_DETAILS columns exactly as text from the parsed cursor, with no
    /// number or date conversion. It is read-only once built.
    /// </summary>
    public struct WorkflowDetailsRecord
    {
        public string Instance { get; }
        public string UpdateSource { get; }
        public string UpdateDate { get; }
        public WorkflowDetailsRecord(string instance, string updateSource, string updateDate)
        {
            Instance = instance;
            UpdateSource = updateSource;
            UpdateDate = updateDate;
        }
    }
}
