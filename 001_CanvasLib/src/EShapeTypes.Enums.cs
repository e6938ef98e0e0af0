/*
 * Defines two enumerations of numeric kind codes, SubType for individual shape kinds and Type for
 * broad categories, plus lookups over them. SubType numbers are set explicitly in scattered
 * blocks, and the members between those blocks take implicit runs. A member's number therefore
 * depends on its position after the last explicit value, and a few alias names share numbers with
 * earlier members. IsWorkFlowItem classifies a SubType by its number through a switch, and both
 * help-link lookups answer null for any input.
 */
using System;
using System.Collections.Generic;

namespace CanvasLib {

  public static partial class EShapeTypes {

    /// <summary>
    /// Maps a SubType to an inner string-to-string table. Being static, it is one instance shared
    /// by every part of this partial class, and readonly only fixes the reference, not its
    /// contents. It starts empty, so an indexer lookup on a kind never added throws
    /// KeyNotFoundException, while TryGetValue returns false.
    /// </summary>
    private static readonly Dictionary<SubType, Dictionary<string, string>> Links = new Dictionary<SubType, Dictionary<string, string>>();

    #region SubType
    /// <summary>
    /// Each member is either given a number or takes the previous member's number plus one. Moving
    /// or inserting a line therefore renumbers everything below it up to the next explicit value.
    /// </summary>
    public enum SubType {
      //EAGLE_ML2.0
      xFileTransfer = 31,
      xFTPTransfer,
      xMessagingMQ,
      xMessagingJMS,
      xSharedDatabase = 35,
      xSharedWebService,

      xFormatXML = 41,
      /// <summary>
      /// Implicit run: xFormatCSV = 42, xFormatFixed = 43, xFormatWelriLor20 = 44.
      /// </summary>
      xFormatCSV,
      xFormatFixed,
      xFormatWelriLor20,

      /// <summary>
      /// This run covers 3 to 22 and ends at xEagleCustomOut, just below xSource at 23. One more
      /// member here would take 23 and equal xSource.
      /// </summary>
      xCommandMessage = 3,
      xDocumentMessage,
      xEventMessage,
      xRequestReply,
      xReturnAddress,
      xCorrelationIdentifier,
      xMessageSequence,
      xMessageExpiration,
      xMessageChanel,
      xMessageRouter,
      xMessageTranslator,
      xSplitter,
      xWorkflowBegin,
      xWorkflowEnd,
      xWelriLorIn,
      xEagleVendorIn,
      xEagleCustomIn,
      xWelriLorOut,
      xEagleVendorOut,
      xEagleCustomOut,

      xLegacyRule = 1005,
      xStreamingOutput = 1100,

      xSubProcess = 76,
      xPRFSubproccess = 1011,

      xAggregator = 77,
      xTask = 78,
      xTaskXSLT = 135,
      xTaskCMD = 136,
      xTaskUNZIP = 137,
      xPreprocessor = 138,
      xStarEvent = 139,
      xPaceEvent = 140,

      xCustomCM = 1010, //custom command given by the user
      xCoreExtract = 1019,
      xCoreExtractWCustomTransform = 1020,
      xCustomHook = 1023,   //1023
      xWorkflowInclude = 1024,

      xTaskUnDup = 1025,
      xSetParam = 1026,
      xGatewayFork = 79,
      xGatewayJoin = 80,
      xGatewayMerge = 81,

      xGatewayDecisionExclusive = 82,
      xGatewayDecisionInclusive = 83,

      xGatewayParallelStart = 1000,
      xGatewayParallelEnd = 1001,

      /// <summary>
      /// xReceiver and xDataLookup continue the run as 24 and 25.
      /// </summary>
      xSource = 23,
      xReceiver,
      xDataLookup,
      xGlobalVarsSource = 240,

      xInParams = 175,
      xExtractReceiver = 176,
      xOutParams = 177,
      xContainerGeneric = 84,

      xFilterExpression = 181,

      /// <summary>
      /// Members from here through xTranslatorInclude take 86 to 107 in order, ending right below
      /// xFxExpression at 108. Inserting a member anywhere in the run makes its last member equal
      /// 108.
      /// </summary>
      xTranslatorTag = 86,
      xTranslatorEditcheck,

      xTranslatorLookup,
      xTranslatorBloombergLookup,      //append Bloomberg lookup
      xTranslatorSplitString,
      xTranslatorLoopFor,
      xTranslatorLoopWhile,
      xTranslatorBreak,
      xTranslatorContinue,
      xTranslatorWait,
      xTranslatorConvert,
      xTranslatorProcessInStream,
      xTranslatorCode,

      xTranslatorStatus,
      xTranslatorWarning,
      xTranslatorParameter,
      xTranslatorMsgExchange,
      xTranslatorComment,
      xTranslatorRunPanel,

      xTranslatorEvaluate,
      xTranslatorForEach,
      xTranslatorInclude,
      xTranslatorMessageProcessing = 141,
      xTranslatorPreprocessor = 142,

      xTranslatorXSDValidation = 201,

      xTranslatorXSLTransform = 178,
      xTranslatorShellCommand = 179,

      xFxExpression = 108,
      xFxConst = 109,

      xMessageRouterCase = 110,
      xMessageRouterDefCase = 111,


      xFxMsgExchangeDB = 112,
      xReciverFxMsgExchangeDB = 200,
      xFxMsgExchangeDB_SQL = 113,

      xFxMsgExchangeFILE_GET = 114,
      xFxMsgExchangeFILE_POST = 115,

      xFxMsgExchangeFTP_GET = 116,
      xFxMsgExchangeFTP_POST = 117,

      xFxMsgExchangeFTPS_GET = 118,
      xFxMsgExchangeFTPS_POST = 119,

      xFxMsgExchangeEMAIL_GET = 120,
      xFxMsgExchangeEMAIL_POST = 121,

      xFxMsgExchangeFILE_COPY = 1006,

      xDbCommit = 202,
      xDbRollback = 203,

      xFxSpecial = 1007,
      xDataQuery = 1021,   //data mashup
      xFxRaiseException = 1008,

      xQueryRule = 122,
      xQueryRuleResult = 123,

      xTaskSource = 124,
      xRunPanel = 125,
      xInclude = 127,
      xIncludeInterfaceIn = 128,
      xIncludeInterfaceOut = 129,

      xLoopFor = 130,
      xLoopWhile = 131,
      xLoopBreak = 132,
      xLoopContinue = 133,
      xLoopWait = 134,

      xWFA_EJM_RunTask = 143,
      xWFA_EJM_TaskResponse = 144,
      xWFA_EJM_TaskAck = 145,
      xWFA_BPM_External = 146,

      xXSLTExternalParams = 147,
      xXSLTArtifactFile = 148,
      xXSLTSource = 149,
      xXSLTReceiver = 150,
      xXSLTCallIncludeXSLT = 151,
      xXSLTGeneralParams = 152,
      xXSLTForeach = 153,
      xTranslatorJoin = 154,
      xChoice = 155,
      xDefaultChoice = 156,
      xTranslatorGroup = 157,

      xXSLTEditCheck = 158,
      xXSLTDBLookup = 159,
      xXSLTDBLookup_SQL = 170,

      xWFA_Data = 160,
      xTask_Wait = 1161,
      xTask_Loader = 161,
      xTask_Extractor = 162,
      xTask_Request = 174,

      xTaskXSLT_Loader = 163,
      xTaskXSLT_Extractor = 164,
      xTask_Unpacker = 1012,
      xTask_Move = 1101,
      xData_Mashups = 1066,
      xTask_Streaming = 180,
      xWorkflowBegin_Scheduler = 165,

      xTaskAdapter = 166,
      xTaskSQL = 171,
      xTaskExec = 173,

      xTaskFTPAdapter = 1013,
      xTaskSFTPAdapter = 1014,
      xTaskDBAdapter = 1015,
      xTaskJMSAdapter = 1016,
      xTaskMQAdapter = 1017,
      xTaskWSAdapter = 1018,


      xSOFP = 167,
      xEOFP = 168,

      xGatewayDecision = 169,

      xTranslatorJoinDataSet = 1002,
      xTranslatorJoinResult = 1003,
      xTranslatorJoinKeys = 1004,
      xSlotPanel = 1022,
      xDataPartition = 172,
      xPythonLookup = 182,
      xFileMashup = 183,
      xXSLTTarget = 184,

      /// <summary>
      /// Because notinit is 0, a SubType field that was never assigned reads as notinit.
      /// </summary>
      notinit = 0,
      Unknown = -1,
      no_type = -2,

      // Kinds of the workflow diagrams that the monitoring screen (003) tells apart.
      STask = 2001,
      WTask,
      WBlankTask,
      WScheduleTask,
      WRestartTask,
      WSubproc,
      WXSLTTask,
      WXSLTExtractTask,
      WPaceJob,
      WStarJob,
      WCustomTask,
      WExtractTask,
      WReformTask,
      W3A1_StartEvent,
      W3A1_EndEvent,
      W3A1_IntermediateCatchEventTimerEvent,
      W3A1_IntermediateThrowDataEvent,

      // Names the test workflow editor gives kinds above; GetTypeInfo names a kind by its first name.
      ShapeTask = xTask,
      ShapeWorkflowTask = xTask,
      Begin_Evaluation = xWorkflowBegin,
    }
    #endregion


    #region Type 
    /// <summary>
    /// Members number 0 to 9 with no gaps, so default(Type) is COMPOSITE_OBJECT. The explicit
    /// values from TRANSLATOR_OBJS on match what the implicit run would give anyway.
    /// </summary>
    public enum Type {
      COMPOSITE_OBJECT,   //0
      FORMULA,            //1

      WORKFLOW_ACTIVITY,  //2
      WORKFLOW_ARTIFACT_ATTACHMENT,   //3
      WORKFLOW_GATEWAY,   //4

      CONTAINERS,   //5
      TRANSLATOR_OBJS = 6,    //6
      MSG_EXCHANGES = 7,      //7
      LIBRARY_ITEM = 8,
      WORKFLOW_ARTIFACT = 9,
    }
    #endregion

    /// <summary>
    /// Compares the value against a fixed set of task, subprocess, event, boundary, include and
    /// parameter kinds; any other value falls out of the switch to false, including notinit,
    /// Unknown and every W-prefixed kind. For example, ShapeTask equals xTask (78) and returns
    /// true, while WTask (2002) returns false. Of the gateway kinds only xGatewayDecision (169)
    /// counts, not fork, join, merge, exclusive, inclusive or parallel.
    /// </summary>
    public static bool IsWorkFlowItem(EShapeTypes.SubType type) {

      switch (type) {
        case EShapeTypes.SubType.xSubProcess:
        case EShapeTypes.SubType.xPRFSubproccess:
        case EShapeTypes.SubType.xTask:
        case EShapeTypes.SubType.xTaskSQL:
        case EShapeTypes.SubType.xTaskUnDup:
        case EShapeTypes.SubType.xTask_Streaming:
        case EShapeTypes.SubType.xTask_Request:
        case EShapeTypes.SubType.xTaskExec:
        case EShapeTypes.SubType.xPreprocessor:
        case EShapeTypes.SubType.xPaceEvent:
        case EShapeTypes.SubType.xStarEvent:
        case EShapeTypes.SubType.xTaskXSLT:
        case EShapeTypes.SubType.xXSLTCallIncludeXSLT:
        case EShapeTypes.SubType.xTaskCMD:
        case EShapeTypes.SubType.xTaskUNZIP:
        case EShapeTypes.SubType.xWorkflowBegin:
        case EShapeTypes.SubType.xWorkflowEnd:
        case EShapeTypes.SubType.xCustomCM:
        case EShapeTypes.SubType.xCoreExtract:
        case EShapeTypes.SubType.xCoreExtractWCustomTransform:
        case EShapeTypes.SubType.xGatewayDecision:
        case EShapeTypes.SubType.xTask_Unpacker:
        case EShapeTypes.SubType.xTask_Move:
        case EShapeTypes.SubType.xData_Mashups:
        case EShapeTypes.SubType.xCustomHook:
        case EShapeTypes.SubType.xWorkflowInclude:
        case EShapeTypes.SubType.xSetParam:
          return true;
      }
      return false;
    }


    #region Help Link

    /// <summary>
    /// Returns null for every shape, including a null argument, since sh is never read, so callers
    /// must treat a null link as no link.
    /// </summary>
    public static string GetHelpLink(Shape sh) {
      return null;
    }
    /// <summary>
    /// Returns null whatever type and id are given; id defaults to an empty string and is not read.
    /// </summary>
    public static string GetHelpLink(SubType type, string id = "") {
      return null;
    }



    #endregion



  }
}
