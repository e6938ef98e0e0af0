/*
 * Describes workflow and artifact properties so that each one can be shown and stored the right
 * way. Each descriptor is a WorkflowProp holding a caption, an editor kind (PropertyTypes), a
 * storage location (StorageTypes), a choice list, a default value and a numeric range. Artifact
 * properties attach their descriptors to ArtifactProps members through a private attribute, and
 * GetEnumProperties reads them back. Other properties are looked up by name in the static Items
 * dictionary, whose keys are the string fields declared above it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

// =======================================================================================================================================
// Workflow Properties
// =======================================================================================================================================

namespace SolmeNex.Interfaces
{
    public static class WorkflowPropsEnum
    {
        /// <summary>
        /// The constructor packs the attribute arguments into a WorkflowProp, and readers take the
        /// whole descriptor from the properties member. Because the attribute is private, outside
        /// code reaches it only through GetEnumProperties.
        /// </summary>
        private class PropertySettingAttribute : Attribute
        {
            /// <summary>
            /// Only the constructor sets this. MinValue and MaxValue are never passed through the
            /// attribute, so artifact descriptors keep 0 and 999.
            /// </summary>
            public WorkflowProp properties { get; private set; }

            /// <summary>
            /// Optional parameters let each ArtifactProps usage give only name, caption, kind and
            /// storage. Omitted arguments give a value that is not expression-accessible, with
            /// empty List and DefaultValue.
            /// </summary>
            public PropertySettingAttribute(string name, string Caption, PropertyTypes Type = PropertyTypes.xSimpleString, StorageTypes storage = StorageTypes.WSDATASTORE, bool IsExpressionAccesable = false, string List = "", string DefaultValue = "")
            {
                properties = new WorkflowProp { FieldName = name, Caption = Caption, Type = Type, IsExpressionAccesable = IsExpressionAccesable, List = List, DefaultValue = DefaultValue, storage = storage };
            }
        }

        /// <summary>
        /// Descriptor for one property. Its fields are public and mutable, and Items holds these
        /// class instances by reference, so a field changed on an entry is seen by every later
        /// reader of that entry.
        /// </summary>
        public class WorkflowProp
        {
            /// <summary>
            /// Empty unless set; most Items entries set no caption, and only their dictionary key
            /// names them.
            /// </summary>
            public string Caption = "";
            /// <summary>
            /// Only PropertySettingAttribute sets this, e.g. "DataMask" for DATA_MASK; every Items
            /// entry keeps the empty string.
            /// </summary>
            public string FieldName = "";
            /// <summary>
            /// Comma-separated choices for xCombobox entries, e.g. "AUTO,ZIP,TARGZIP,TAR,GZIP".
            /// SEND_NOTIF's list begins with a comma, so the first of its four entries is empty.
            /// </summary>
            public string List = "";
            /// <summary>
            /// Kept as text whatever the kind: the checkbox AUTOPROCESS_EXTERNAL_DATA and the
            /// number SCHEDULE_INTERVAL both default to "1".
            /// </summary>
            public string DefaultValue = "";
            /// <summary>
            /// This has no initializer, so it is xSimpleString (value 0) wherever an entry omits
            /// Type, as CM_COUNT and CONDITION do.
            /// </summary>
            public PropertyTypes Type;
            /// <summary>
            /// This matches the attribute constructor's default, and Items entries never set
            /// storage, so every one of them reports WSDATASTORE.
            /// </summary>
            public StorageTypes storage = StorageTypes.WSDATASTORE;
            public bool IsExpressionAccesable;
            /// <summary>
            /// Range for xNumber fields, 0 to 999 unless an entry sets it; only SCHEDULE_INTERVAL
            /// does, to 1 through int.MaxValue.
            /// </summary>
            public int MinValue;
            public int MaxValue = 999;

            /// <summary>
            /// Reads the PropertySettingAttribute on the given enum member through the GetAttribute
            /// extension and returns the descriptor that attribute built. For example,
            /// ArtifactProps.WARNING_TIME gives FieldName "warningtime", kind xTime and storage
            /// PROFILE. The ?. operator yields null when GetAttribute returns null.
            /// </summary>
            public static WorkflowProp GetEnumProperties(Enum enumValue)
            {
                PropertySettingAttribute attributeInfo = enumValue.GetAttribute<PropertySettingAttribute>();
                return attributeInfo?.properties;
            }
        }

        /// <summary>
        /// Editor kind of a property. xSimpleString is 0, so it is what an unset Type holds, and
        /// the later members count on from 1 to 10.
        /// </summary>
        public enum PropertyTypes
        {
            xSimpleString = 0,
            xMultilineString,
            xCheckbox,
            xTagValue,
            xAlrmValue,
            xPCELookup,
            xCombobox,
            xTime,
            xNumber,
            xComplex,
            xEjmExpr
        }

        /// <summary>
        /// Carries no PropertySetting attributes. Its values 0 to 8 line up by number with
        /// ArtifactProps. By name they differ: ArtifactProps spells WARNINGTIMEOUT and ERRORTIMEOUT
        /// without the underscore and adds ErrorshandlingProps as 9, so converting by name fails
        /// for those members while converting by number does not.
        /// </summary>
        public enum WorkflowProps
        {
            DATAMASK = 0,
            EXACT_NAME,
            MISSING_FILES_ALERTS,
            WARNING_TIME,
            ERROR_TIME,
            WARNING_TIMEOUT,
            ERROR_TIMEOUT,
            DONT_WAIT_FILE,
            BUNDLE_TRIGGER
        }

        /// <summary>
        /// Where a value is kept, numbered THIS = 0 up to PROFILE = 3; default(StorageTypes) is
        /// therefore THIS, even though descriptors default to WSDATASTORE.
        /// </summary>
        public enum StorageTypes
        {
            THIS,
            DATASTORE,
            WSDATASTORE,
            PROFILE
        }

        /// <summary>
        /// Each member carries its full descriptor in a PropertySetting attribute, which is the
        /// only place GetEnumProperties looks.
        /// </summary>
        public enum ArtifactProps
        {
            /// <summary>
            /// Mask, exact name, don't-wait and bundle trigger are stored in THIS. Alerts, warning
            /// and error times, timeouts and error handling are stored in PROFILE.
            /// </summary>
            [PropertySetting("DataMask", "File Mask", PropertyTypes.xSimpleString, StorageTypes.THIS)] DATA_MASK = 0,
            [PropertySetting("ExactFileName", "Exact Name", PropertyTypes.xCheckbox,StorageTypes.THIS)] EXACT_NAME,
            [PropertySetting("filealert", "File Alert", PropertyTypes.xCheckbox, StorageTypes.PROFILE)]  MISSING_FILES_ALERTS, 
            [PropertySetting("warningtime", "Warning Time", PropertyTypes.xTime, StorageTypes.PROFILE)]  WARNING_TIME,
            [PropertySetting("errortime", "Error time ", PropertyTypes.xTime, StorageTypes.PROFILE)]       ERROR_TIME, 
            /// <summary>
            /// This caption and those on ERROR_TIME and ERRORTIMEOUT end with a space, which is
            /// part of the stored text.
            /// </summary>
            [PropertySetting("warningtimeout", "Warning timeout ", PropertyTypes.xNumber, StorageTypes.PROFILE)] WARNINGTIMEOUT,
            [PropertySetting("errortimeout", "Error timeout ", PropertyTypes.xNumber, StorageTypes.PROFILE)]     ERRORTIMEOUT,
            [PropertySetting("DontWaitFile", "Don't wait file", PropertyTypes.xCheckbox,StorageTypes.THIS)]      DONT_WAIT_FILE,
            [PropertySetting("BundleTrigger", "Bundle-Trigger", PropertyTypes.xCheckbox,StorageTypes.THIS)]       BUNDLE_TRIGGER,
            [PropertySetting("errorshandling", "Errors handling", PropertyTypes.xSimpleString, StorageTypes.PROFILE)] ErrorshandlingProps,
        }

        /// <summary>
        /// The SCHEDULE_* names are const, so they are fixed at compile time and can be used in
        /// attribute arguments and switch cases. Each is also its own Items key; only
        /// SCHEDULE_TYPE's Caption repeats the key text.
        /// </summary>
        public const string SCHEDULE_TYPE = "Schedule Type";
        public const string SCHEDULE_INTERVAL = "Schedule Interval";
        public const string SCHEDULE_TIMES = "Schedule Times";
        public const string SCHEDULE_DAYS = "Schedule Days";
        public const string SCHEDULE_EXPRESSION = "Schedule Expression";

        /// <summary>
        /// These names are static but not readonly, so code can reassign them. Items copies their
        /// values as keys when the class initializes, so a later reassignment leaves the entry
        /// under the old key.
        /// </summary>
        public static string MANUAL_INCLUDED_TAGS = "ManualIncludedTags";
        public static string CUSTOM_XSLT_PATH = "CustomXSLTPath";
        public static string PACE_TYPE = "PACEEventType";
        public static string PACE_NAME = "PACEEventName";
        public static string DATATASK_NOTIF = "DataTaskEmailDistribution";
        public static string RESPONSE_NOTIF = "ResponseNotificationEmail";
        public static string ASK_NOTIF = "ASKNotificationEmail";
        public static string EVENT_EXEC_TIMEOUT = "EventExecTimeout";
        public static string ALERT_TIMEOUT = "AlertTimeout";
        public static string STAR_NAME = "STAREventName";

        public static string CM_STREAM_NAME = "CM StreamName";
        public static string DATA_STREAM_NAME = "DataStream";
        public static string IS_NEW_PROC = "IsNewProcess";
        public static string CM_CORR_ID = "CM CorrId";
        public static string CUSTOM_CM_PARS = "CustomCMParams";
        public static string CM_COUNT = "cmCount";
        public static string OUT_PARAMS = "OutParams";
        public static string NEED_WAIT = "WaitForCompletion";
        public static string CM_DELIVERY_STREAM = "CM DeliveryStream";
        public static string CM_SYNC_EXECUTION = "SynchronousExecution";

        public static string SET_PARAM = "SetParam";

        public static string USING_OVERLAY = "Using Overlay";
        public static string OVERLAY_LIST = "Overlay list";
        public static string HIDE_OVERLAY_LIST = "Full list for overlay";

        public static string SEND_NOTIF = "Send Notifications";
        public static string COND_TO_EXEC = "Condition To Execute";
        public static string SERVICENOW_ALERTS_PARS = "Alert Params";
        public static string OVERDETERMINED_PARAMS = "Parameters Overrides";
        public static string SKIP_CANCEL = "Skip Cancel Step";
        public static string EXTERNAL_SCHEDULED_STREAM = "Generate non-waiting restart stream";
        public static string RESULT_FILE_NAME_PATTERN = "Result File Pattern";
        public static string SINGLE_INCOMING_FILE = "Single Incoming File Only";
        public static string TSR_NAME_PREFIX = "TSR Name Prefix";
        public static string ACK_NAME_PREFIX = "ACK Name Prefix";
        public static string CUSTOM_TSR_LOCATION = "Custom TSR Location";
        public static string CUSTOM_ACK_LOCATION = "Custom ACK Location";

        public static string MAILS_LIST = "EMails for Notifications";
        public static string ALLOW_MULTI_LOAD = "Allow multiple file loads";
        public static string CANCEL_JOBS = "Cancel pending Jobs on Start";
        public static string RESTART_ON_COMPLETE = "Restart workflow after complete";
        public static string AUTOPROCESS_EXTERNAL_DATA = "Allow extra files per load sub-processes";

        public static string WRF_PREFIX = "CorrId Prefix";

        public static string TW_TIMEOUT = "Waiting time (ms)";

        public static string CONDITION = "Condition";
        public static string DELETE_SOURCE = "DeleteSource";
        public static string DESTINATION_DIRECTORY = "DestinationDirectory";
        public static string DESTINATION_DIRECTORY_PATH = "DestinationDirectoryPath";
        public static string ARCHIVE_FORMAT = "ArchiveFormat";
        public static string EXEC_WORKFLOW_NAME = "Workflow name to execute";
        public static string BUNDLE_BASED = "Bundle-based";
        public static string CREATE_CONSOLIDATED_TSR = "Create Consolidated TSR";
        public static string SEND_TSR_IF_STATUS_IS_FAILED = "Send TSR if status is failed";
        public static string TSR_TRANSFORM_STREAM = "TSR Transform Stream";
        public static string TSR_NAME_PATTERN = "TSRNamePattern";
        public static string TSR_NAME = "TSR Name";
        public static string DELETE_AFTER_PROCESSING = "DELETEAFTERPROCESSING";
        public static string INCLUDEPATH = "Path";
        public static string RELATIVEPATHTYPE = "Relative Path Type";

        /// <summary>
        /// Static field initializers run in textual order, so every non-const key field must stay
        /// declared above this dictionary. If the dictionary moved above them, their keys would
        /// still be null and Add would throw ArgumentNullException during class initialization; a
        /// duplicate key would likewise throw ArgumentException. The default comparer is
        /// case-sensitive, so "Path" and "path" are different keys. Indexing with a name that has
        /// no entry, such as DATA_STREAM_NAME or TW_TIMEOUT, throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, WorkflowProp> Items = new Dictionary<string, WorkflowProp>()
        {
            { MANUAL_INCLUDED_TAGS,  new WorkflowProp { Type = PropertyTypes.xMultilineString } },
            { CUSTOM_XSLT_PATH,  new WorkflowProp { Type = PropertyTypes.xMultilineString } },

            { DATATASK_NOTIF,        new WorkflowProp { Type = PropertyTypes.xCheckbox } },
            { RESPONSE_NOTIF,        new WorkflowProp { Type = PropertyTypes.xCheckbox } },
            { ASK_NOTIF,             new WorkflowProp { Type = PropertyTypes.xCheckbox, Caption = "ACKNotificationEmail"} },
            { IS_NEW_PROC,           new WorkflowProp { Type = PropertyTypes.xCheckbox } },
            { NEED_WAIT,             new WorkflowProp { Type = PropertyTypes.xCheckbox } },

            { CM_STREAM_NAME,        new WorkflowProp { Type = PropertyTypes.xEjmExpr } },
            { CM_DELIVERY_STREAM,    new WorkflowProp { Type = PropertyTypes.xEjmExpr } },
            { CM_SYNC_EXECUTION,     new WorkflowProp { Type = PropertyTypes.xCheckbox} },
            { CM_COUNT,              new WorkflowProp { Caption = "File/Execution Count"} },

            { TSR_NAME_PREFIX,       new WorkflowProp { Type = PropertyTypes.xSimpleString } },
            { ACK_NAME_PREFIX,       new WorkflowProp { Type = PropertyTypes.xSimpleString } },
            { CUSTOM_TSR_LOCATION,   new WorkflowProp { Type = PropertyTypes.xSimpleString } },
            { CUSTOM_ACK_LOCATION,   new WorkflowProp { Type = PropertyTypes.xSimpleString } },
            { USING_OVERLAY,         new WorkflowProp { Type = PropertyTypes.xCheckbox } },
            { OVERLAY_LIST,          new WorkflowProp { Type = PropertyTypes.xCombobox } },
            { HIDE_OVERLAY_LIST,     new WorkflowProp { Type = PropertyTypes.xSimpleString } },

            { PACE_TYPE,             new WorkflowProp { Type = PropertyTypes.xPCELookup, Caption = "EagleWarehouseEventType" } },
            { PACE_NAME,             new WorkflowProp { Type = PropertyTypes.xPCELookup, Caption = "EagleWarehouseEventName" } },
            { STAR_NAME,             new WorkflowProp { Type = PropertyTypes.xPCELookup, Caption = "EagleAccountingEventName" } },
            { CUSTOM_CM_PARS,        new WorkflowProp { Type = PropertyTypes.xTagValue } },
            { SET_PARAM,             new WorkflowProp { Type = PropertyTypes.xTagValue, Caption = "Parameters"} },
            { OVERDETERMINED_PARAMS, new WorkflowProp { Type = PropertyTypes.xTagValue, Caption = "Parameter Overrides" } },

            { SKIP_CANCEL,              new WorkflowProp { Type = PropertyTypes.xCheckbox} },
            { EXTERNAL_SCHEDULED_STREAM,new WorkflowProp { Type = PropertyTypes.xCheckbox} },

            { SERVICENOW_ALERTS_PARS,   new WorkflowProp { Type = PropertyTypes.xAlrmValue} },
            { SEND_NOTIF,               new WorkflowProp { Type = PropertyTypes.xCombobox, List = ",ALWAYS,NEVER,ONFAILURE"} },
            { ALLOW_MULTI_LOAD,         new WorkflowProp { Type = PropertyTypes.xCheckbox} },
            { CANCEL_JOBS,              new WorkflowProp { Type = PropertyTypes.xCheckbox} },
            { RESTART_ON_COMPLETE,      new WorkflowProp { Type = PropertyTypes.xCheckbox, Caption = "Auto-Restart On End"} },
            { AUTOPROCESS_EXTERNAL_DATA, new WorkflowProp { Type = PropertyTypes.xCheckbox, Caption = "Allow extra files per load sub-processes", DefaultValue = "1" } },

            { SINGLE_INCOMING_FILE, new WorkflowProp { Type = PropertyTypes.xCheckbox } },

            { DESTINATION_DIRECTORY,    new WorkflowProp { Type = PropertyTypes.xCombobox, List = "CUSTOM,PACE_UPLOADER,SELF_OUTGOING" } },
            { DELETE_SOURCE,            new WorkflowProp { Type = PropertyTypes.xCheckbox } },
            { DESTINATION_DIRECTORY_PATH, new WorkflowProp { Type = PropertyTypes.xEjmExpr, DefaultValue = "/data/msgcenter/cmw/in/" } },

            { CONDITION,                new WorkflowProp { IsExpressionAccesable = true } },
            { ARCHIVE_FORMAT,           new WorkflowProp { Type = PropertyTypes.xCombobox, List = "AUTO,ZIP,TARGZIP,TAR,GZIP" } },
            { BUNDLE_BASED,             new WorkflowProp { Type = PropertyTypes.xCheckbox } },

            { TSR_NAME,                 new WorkflowProp { Type = PropertyTypes.xCombobox, List = "Reflect incoming file name,Define custom file pattern,Define custom exact file name" } },
            { CREATE_CONSOLIDATED_TSR,  new WorkflowProp { Type = PropertyTypes.xCheckbox } },
            { SEND_TSR_IF_STATUS_IS_FAILED, new WorkflowProp { Type = PropertyTypes.xCheckbox } },

            { DELETE_AFTER_PROCESSING,  new WorkflowProp { Caption = "Delete After Processing", Type = PropertyTypes.xCheckbox } },

            { INCLUDEPATH,              new WorkflowProp { Type = PropertyTypes.xSimpleString, Caption = "File"} },
            { RELATIVEPATHTYPE,         new WorkflowProp { Type = PropertyTypes.xCombobox, List = "Current Folder,Rules Root", DefaultValue = "Current Folder" } },

            { COND_TO_EXEC,             new WorkflowProp { Type = PropertyTypes.xEjmExpr } },

            { SCHEDULE_TYPE,            new WorkflowProp { Caption = "Schedule Type", Type = PropertyTypes.xCombobox, List = "OnDemand,Periodically,Daily,Weekly,Monthly", DefaultValue = "OnDemand" } },
            { SCHEDULE_INTERVAL,        new WorkflowProp { Caption = "Interval (sec)", Type = PropertyTypes.xNumber, DefaultValue = "1", MinValue = 1, MaxValue = int.MaxValue } },
            { SCHEDULE_TIMES,           new WorkflowProp { Caption = "Times", Type = PropertyTypes.xSimpleString } },
            { SCHEDULE_DAYS,            new WorkflowProp { Caption = "Days", Type = PropertyTypes.xSimpleString } },
            { SCHEDULE_EXPRESSION,      new WorkflowProp { Caption = "Custom Expression", Type = PropertyTypes.xSimpleString, IsExpressionAccesable = true } },
        };
    }
}
