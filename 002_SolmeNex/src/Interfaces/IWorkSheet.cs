/*
 * Declares the contract that worksheet implementations share, and the enums that classify them. A
 * worksheet carries its kind, restriction and pattern, string-keyed property and data stores, and
 * links to a parent worksheet, a parent task worksheet and a parent shape. Callers read capability
 * flags and validate either the whole worksheet or a chosen list of shapes. They can highlight an
 * error by shape UID and slot, and record or remove process information per shape. Several members
 * take or return plain object instead of concrete canvas or shape types.
 */
using static SolmeNex.Core.ErrorsManager;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolmeNex.Interfaces
{
    public interface IWorkSheet
    {
        WorkSheetType xtype { get; set; }
        WorkSheetRestriction xRestriction { get; set; }
        string[] xNamesOverlay { get; set; }
        string fileName { get; set; }
        string UID { get; set; }
        Dictionary<string, string> WorkSheetProperties { get; set; }

        Dictionary<string, string> mainDataStore { get; set; }

        /// <summary>
        /// Typed as IWorkSheet, so parent links can form a chain of worksheets of any kind.
        /// </summary>
        IWorkSheet ParentWorksheet { get; set; }
        IWorkSheet ParentTaskWorksheet { get; set; }
        IShape ParentShape { get; set; }
        WorksheetPatterns WorkSheetPattern { get; set; }
        
        
        object GetDrawingCanvasAsObject();
        bool IsValidatingOnFlyEnableForThisWS();

        /// <summary>
        /// These flags are get-only, so callers can read them through the interface but never
        /// assign them.
        /// </summary>
        bool IsXSLT { get; }
        bool IsDataQuery { get; }
        bool IsPython { get; }
        bool IsStreaming { get; }
        IDataQueryForm DataQueryForm { get; set; }
        SolmeNex.Core.ErrorsManager.ValidationTypes GetValidationType();
        void showSubFunction(object shape);
        void callMethod(string name, params object[] args);
        void updateWorkSheetInfo(string infoType);
        void updateWorkSheetInfo(string infoType,object additionInfo);

        bool IsShapeAllowed(object fx_item);
        /// <summary>
        /// Items come back as object, so callers must cast them to the concrete variable type;
        /// isAddThisWorksheetGlobalVars defaults to false when omitted.
        /// </summary>
        List<object> GetGlobalVarsAsObject(bool isSkipSameNamesVars, bool isAddThisWorksheetGlobalVars = false);
        bool StartShapeEdit(object shape, MouseButtonEventArgs e);
        void Validate();
        /// <summary>
        /// Unlike the parameterless overload, this one takes the shapes to check; forceCheck
        /// defaults to false.
        /// </summary>
        void Validate(List<IShape> objectsToValidate, bool forceCheck = false);
        bool HighlightValidatedExpression(string UID, string slotIdx, string error);
        string GetValidationId();
        UserControl ScriptBar { get; }

        

        List<string> Warnings { get; set; }

        /// <summary>
        /// When main is omitted, the call passes false for it.
        /// </summary>
        ActivityGridItemWrkf.WrkfItemTypes getProcessType(IShape sh, bool main = false);
        WorksheetPatterns getWorkflowPattern();
        ActivityGridItemWrkf.WrkfItemTypes getArtifactProcessType(IShape sh);
        void updateProfileIteminfo(IShape sh, ActivityGridItemWrkf.WrkfItemTypes processType);
        void RemoveProfileIteminfo(IShape sh);

    }   
    /// <summary>
    /// Values are implicit and start at zero in declaration order, so inserting a member anywhere
    /// but the end renumbers every later one and changes any stored integer value.
    /// </summary>
    public enum WorkSheetRestriction
    {
        NONE,
        EXTENSION,
        OVERLAY,
        STREAM,
        PXSLT,
        XPath,
        Link
    }
    /// <summary>
    /// Values are explicit and do not follow declaration order: MCFILE to TRANSLATORGROUP (15 to
    /// 18) come after TASKUNDUP (19) and DATAMASHUPS (20), and 9 is unassigned. A new member's
    /// value must therefore be checked against the whole list.
    /// </summary>
    public enum WorkSheetType
    {
        UNDEFINED = -1,
        WORKFLOW = 0,
        TRANSLATOR = 1,
        TASK = 2,
        MESSAGEROUTER = 3,
        QUERYRULE = 4,
        INCLUDE = 5,
        SUBFUNCTION = 6,
        SOLUTION = 7,
        LOOKUP = 8,
        PREPROCESSOR =10,
        EVENT = 11,
        TASKXSLT = 12,
        TASKCMD = 13,
        TASKUNZIP = 14,
        TASKUNDUP = 19,
        DATAMASHUPS = 20,
        MCFILE=15,
        MESSAGEPROCESSING=16,
        XSLTTRANSLATOR =17,
        TRANSLATORGROUP = 18,
        //Custom data processing types
        TRANSLATORJOIN = 100,
        LEGACYRULE = 101,
        XPANEL=102,
        XSLTLOOKUP = 103,
        XSLTFOREACH=104,
        DATAQUERY = 105,
        XSLTDATAQUERY = 106,
        PRFINCLUDE = 107,
        WORKFLOWINCLUDE=108,
        TASKSTREAMING=109,
        PYDATAQUERY=110,
        RSWORKFLOW=111,
        //Types the canvas library names
        ApplicationProject = 200,
        /// <summary>
        /// This block runs without gaps from ApplicationProject at 200 to xDataQueryService at 232.
        /// The names keep their mixed casing, which Enum.ToString and a default Enum.Parse use
        /// exactly.
        /// </summary>
        ConditionProcessorActions = 201,
        CrossMapper = 202,
        CrossMapperTable = 203,
        DCGrid_Horiz = 204,
        Extension = 205,
        GridLib = 206,
        IBOBuilder = 207,
        IOTReceiver = 208,
        JSON_TransformsLayer = 209,
        MediatorControlMessaging = 210,
        MediatorOrchestratorICPLayer = 211,
        MediatorOrchestratorLayer = 212,
        MediatorSchemaLayer = 213,
        MediatorServicesWrappedHandler = 214,
        NormalizationDefinition = 215,
        NotificationLayer = 216,
        Object_CoreTranslator = 217,
        Object_CoreTranslator_DataFilter = 218,
        Object_XML_Mapping = 219,
        PluginResource = 220,
        Python = 221,
        QueryLayer = 222,
        AlertLayer = 223,
        REST_Client_Callback_Rules = 224,
        RuleProcessorActions = 225,
        SCHEDULE_BASED = 226,
        WOParallelProccess = 227,
        XML = 228,
        Xs = 229,
        datadictionary = 230,
        rest_gw_rules = 231,
        xDataQueryService = 232
    }

    /// <summary>
    /// Implicit values run from MC = 0 to Canvas = 7; add new members at the end to keep existing
    /// values.
    /// </summary>
    public enum WorksheetPatterns
    {
        MC,
        EJM,
        SOLUTION,
        PRF,
        WRF,
        PRF_WRF,
        ScaleDaq,
        Canvas
    }

    /// <summary>
    /// Implicit values are xStraight = 0, xStagger = 1 and Higher = 2.
    /// </summary>
    public enum eLineType
    {
        xStraight, xStagger, Higher
    }
   
}
