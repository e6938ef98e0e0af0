/*
 * Holds one extract's editable state for data binding. Most properties raise change notifications
 * through Set. The plain auto-properties (ramp-up, request indexes, timeouts, save-response,
 * parameters and baseline parameters) change without notifying. FeedType is derived from
 * ObjectName, so setting ObjectName notifies both. BaselineFilePath keeps the path, and
 * BaselineFileName exposes only its file name.
 */
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>One extract of an extract step: the object extracted, its parameters, and how it is requested and measured.</summary>
    public class SimpleExtract : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Description and BaselineFilePath start as null, while Name and ObjectName start empty.
        /// </summary>
        private string _Name = string.Empty, _ObjectName = string.Empty, _Description, _BaselineFilePath;
        private int _RunsCount, _UsersCount, _ExtractWaitTimeout;
        private bool _IsSync, _HasBaseline, _OutputFormat_IsEnabled = true;
        private ServiceType _ServiceType;
        private OutputFormat _OutputFormat;

        /// <summary>
        /// Set assigns and notifies even when the value is unchanged. CallerMemberName supplies the
        /// calling property's name, so Set inside Name raises "Name".
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            NotifyPropertyChanged(name);
        }

        public string Name { get => _Name; set => Set(ref _Name, value); }
        /// <summary>
        /// FeedType has no setter of its own, so its notification is raised here whenever the
        /// object name changes.
        /// </summary>
        public string ObjectName { get => _ObjectName; set { Set(ref _ObjectName, value); NotifyPropertyChanged(nameof(FeedType)); } }
        public string Description { get => _Description; set => Set(ref _Description, value); }
        public int RunsCount { get => _RunsCount; set => Set(ref _RunsCount, value); }
        public int UsersCount { get => _UsersCount; set => Set(ref _UsersCount, value); }
        public bool IsSync { get => _IsSync; set => Set(ref _IsSync, value); }
        public int ExtractWaitTimeout { get => _ExtractWaitTimeout; set => Set(ref _ExtractWaitTimeout, value); }
        public ServiceType ServiceType { get => _ServiceType; set => Set(ref _ServiceType, value); }
        public OutputFormat OutputFormat { get => _OutputFormat; set => Set(ref _OutputFormat, value); }
        public bool OutputFormat_IsEnabled { get => _OutputFormat_IsEnabled; set => Set(ref _OutputFormat_IsEnabled, value); }
        public bool HasBaseline { get => _HasBaseline; set => Set(ref _HasBaseline, value); }

        /// <summary>
        /// RampUpPeriod starts at 1, and a change to it does not notify, so bound views show a new
        /// value only when they reread it.
        /// </summary>
        public int RampUpPeriod { get; set; } = 1;
        public int RequestModeIndex { get; set; }
        public int RequestTypeIndex { get; set; }
        public int ConnectTimeout { get; set; }
        public int ReadTimeout { get; set; }
        public bool IsSaveResponse { get; set; }
        /// <summary>
        /// The parameter forms replace this dictionary as a whole on apply.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
        public List<BaselineParameter> BaselineParameters { get; set; } = new List<BaselineParameter>();

        /// <summary>For an extract the feed type is the object name.</summary>
        public string FeedType => FeedTypeConverter.ObjectNameToFeedType(ObjectName, ActionType.Extract);

        /// <summary>
        /// The BaselineFileName setter stores its value as the whole path. After loading a name,
        /// BaselineFilePath holds just that name; for example "C:\b\x.csv" reads back as "x.csv".
        /// </summary>
        public string BaselineFilePath { get => _BaselineFilePath; set => Set(ref _BaselineFilePath, value); }

        /// <summary>The baseline as the definition stores it: the file name of BaselineFilePath.</summary>
        public string BaselineFileName { get => Path.GetFileName(BaselineFilePath); set => BaselineFilePath = value; }
    }
}
