/*
 * Computes which shape kinds may be linked to a given canvas shape, separately for the sending and
 * the receiving side, as lists of (Type, SubType) pairs held in RelationsInfo. Both public methods
 * first resolve the shape's subtype through GetObjectType and then switch on it. Some subtypes get
 * a fixed list, xWorkflowBegin and xWorkflowEnd depend on the worksheet type, and the rest fall
 * back to a per-worksheet default table built by GetDefObjectsForSend or GetDefObjectsForReceive.
 * The fixed lists form a chain whose send and receive sides mirror each other, so adding a link on
 * one side without its counterpart breaks that symmetry. No state is kept, and every call builds
 * fresh lists.
 */
using SolmeNex.Interfaces;
using System;
using System.Collections.Generic;

namespace CanvasLib.CanvasObject
{
   /// <summary>
   /// Holds no fields, so its methods share no state and can be called in any order.
   /// </summary>
   public static class ShapeRelations
    {
        /// <summary>
        /// Resolves the subtype that drives both relation lookups. An explicitly set type wins.
        /// Only shapes still at notinit are inspected further, and only ShapeGrid instances can be
        /// resolved, from their direction. obj must not be null, because obj.type is read before
        /// anything else.
        /// </summary>
        private static EShapeTypes.SubType GetObjectType(Shape obj)
        {
            if (obj.type != EShapeTypes.SubType.notinit) 
            {
                return obj.type;
            }
            else
            {
                // A grid with OUT direction is treated as a source and one with IN as a receiver.
                // Any other direction, or any shape that is not a grid, stays notinit.
                if (obj is ShapeGrid)
                {
                    if((obj as ShapeGrid).direction == ShapeGrid.x_content_direction.OUT)
                    {
                        return EShapeTypes.SubType.xSource;
                    }

                    if ((obj as ShapeGrid).direction == ShapeGrid.x_content_direction.IN)
                    {
                        // Neither public method has an xReceiver case, so an IN grid is served by
                        // the default branch, the same as an unresolved shape.
                        return EShapeTypes.SubType.xReceiver;
                    }
                }

                // The callers have no notinit case, so an unresolved shape lands in their default
                // branch and gets the worksheet's default table.
                return EShapeTypes.SubType.notinit;
            }
        }

        /// <summary>
        /// Builds the send-side default list for one worksheet type. A new list is created on each
        /// call, and entries come out in the order of the Add calls.
        /// </summary>
        private static List<RelationsInfo> GetDefObjectsForSend(WorkSheetType workSheetType)
        {
            var res = new List<RelationsInfo>();

            // Worksheet types that share a case share one list. For example,
            // MediatorOrchestratorLayer and MediatorOrchestratorICPLayer both get the same 20
            // entries.
            switch (workSheetType)
            {
                // Orchestrator sheets offer the workflow tasks, the two events, the fork, join and
                // decision gateways, and xWorkflowEnd, 20 pairs in all. xGatewayMerge and the
                // exclusive and inclusive decision gateways are not in this list.
                case WorkSheetType.MediatorOrchestratorLayer:
                case WorkSheetType.MediatorOrchestratorICPLayer:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTask });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTask_Loader });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTask_Streaming });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTask_Move });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTask_Request });                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskSQL });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskUnDup });                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSubProcess });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskXSLT });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskXSLT_Loader });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskXSLT_Extractor });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xCustomCM });                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xCoreExtract });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xCoreExtractWCustomTransform });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xStarEvent });                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xPaceEvent });
                    // The three gateways are the only entries here whose type is WORKFLOW_GATEWAY.
                    // Every other entry is a WORKFLOW_ACTIVITY.
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_GATEWAY, subtype = EShapeTypes.SubType.xGatewayFork });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_GATEWAY, subtype = EShapeTypes.SubType.xGatewayJoin });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_GATEWAY, subtype = EShapeTypes.SubType.xGatewayDecision });
                    // xWorkflowEnd appears on the send side only. The orchestrator list in
                    // GetDefObjectsForReceive has no end shape.
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xWorkflowEnd });
                    break;

                // The wrapped-handler list mixes translator, composite and message-exchange kinds,
                // 12 pairs, and ends with xQueryRuleResult typed as a WORKFLOW_ACTIVITY.
                case WorkSheetType.MediatorServicesWrappedHandler:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDataLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xInclude });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xRunPanel });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xTranslatorXSDValidation });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB_SQL });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeEMAIL_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFILE_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTP_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTPS_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xQueryRuleResult });
                    break;

                // Control messaging gets the shortest list, four pairs, starting with
                // xMessageRouterCase.
                case WorkSheetType.MediatorControlMessaging:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessageRouterCase });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDataLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xInclude });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    break;

                // Query, alert, notification and JSON transform sheets share one 21-pair list. It
                // ends with the loop-control kinds xLoopWait, xLoopContinue and xLoopBreak, which
                // are typed TRANSLATOR_OBJS, while xLoopFor and xLoopWhile are COMPOSITE_OBJECT.
                case WorkSheetType.QueryLayer:
                case WorkSheetType.AlertLayer:
                case WorkSheetType.NotificationLayer:
                case WorkSheetType.JSON_TransformsLayer:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xTranslatorEditcheck });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xTranslatorStatus });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xTranslatorWarning });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xTranslatorForEach });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxRaiseException });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDataLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xRunPanel });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xTranslatorXSDValidation });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xInclude });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xLoopFor });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xLoopWhile });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB_SQL });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeEMAIL_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFILE_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTP_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTPS_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xLoopWait });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xLoopContinue });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xLoopBreak });
                    break;

                // XSLT translator sheets get eight XSLT pairs. xXSLTEditCheck, xXSLTDBLookup_SQL
                // and xXSLTCallIncludeXSLT appear here but not in the receive-side XSLT list.
                case WorkSheetType.XSLTTRANSLATOR:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xChoice });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDefaultChoice });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xXSLTForeach });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xXSLTEditCheck });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xXSLTDBLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xXSLTDBLookup_SQL });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xXSLTCallIncludeXSLT });
                    break;

                // Any worksheet type without its own case, not only the one named, yields an empty
                // list. A shape that falls back to the default table on such a sheet is therefore
                // offered nothing.
                default:  // MediatorSchemaLayer
                    break;
            }

            return res;
        }

        /// <summary>
        /// Returns the shape kinds listed for obj on the sending side within the given worksheet,
        /// with the subtype from GetObjectType choosing the branch. For example, a shape whose type
        /// is xQueryRule gets the single pair (WORKFLOW_ACTIVITY, xTaskSource) on any worksheet. An
        /// xTask on a QueryLayer sheet gets the 21-pair query default list.
        /// </summary>
        public static List<RelationsInfo> GetObjectsForSend(Shape obj, WorkSheetType workSheetType)
        {
            var res = new List<RelationsInfo>();
            var objType = GetObjectType(obj);

            switch (objType )
            {
                // The begin shape depends on the sheet. Orchestrator sheets get their default list
                // and the schema sheet gets the six transport kinds. Every other worksheet type
                // gets an empty list, because neither branch runs and the default table is not
                // consulted.
                case EShapeTypes.SubType.xWorkflowBegin:
                    if ((workSheetType == WorkSheetType.MediatorOrchestratorLayer) || (workSheetType == WorkSheetType.MediatorOrchestratorICPLayer))
                    {
                        res.AddRange(GetDefObjectsForSend(workSheetType));
                    }
                    else if (workSheetType == WorkSheetType.MediatorSchemaLayer)
                    {
                        // These six transports are exactly the subtypes that GetObjectsForReceive
                        // maps back to xWorkflowBegin, so the two methods agree on this link.
                        res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xFileTransfer });
                        res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xFTPTransfer });
                        res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessagingMQ });
                        res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessagingJMS });
                        res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSharedDatabase });
                        res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSharedWebService });
                    }
                    break;

                // These subtypes get the same list the default branch would give. The grouping
                // only changes the result once one of them is given its own list.
                case EShapeTypes.SubType.xSubProcess:
                case EShapeTypes.SubType.xTask:
                case EShapeTypes.SubType.xTaskSQL:
                case EShapeTypes.SubType.xTaskUnDup:                
                case EShapeTypes.SubType.xTask_Loader:
		        case EShapeTypes.SubType.xTask_Streaming:
                case EShapeTypes.SubType.xTask_Move:
                case EShapeTypes.SubType.xTask_Request:
                case EShapeTypes.SubType.xTaskXSLT:
                case EShapeTypes.SubType.xTaskXSLT_Loader:
                case EShapeTypes.SubType.xTaskXSLT_Extractor:
                case EShapeTypes.SubType.xCustomCM:
                case EShapeTypes.SubType.xCoreExtract:
                case EShapeTypes.SubType.xCoreExtractWCustomTransform:
                case EShapeTypes.SubType.xPaceEvent:
                case EShapeTypes.SubType.xStarEvent:
                case EShapeTypes.SubType.xGatewayFork:
                case EShapeTypes.SubType.xGatewayJoin:
                case EShapeTypes.SubType.xGatewayMerge:
                case EShapeTypes.SubType.xGatewayDecision:
                case EShapeTypes.SubType.xGatewayDecisionExclusive:
                case EShapeTypes.SubType.xGatewayDecisionInclusive:
			        res.AddRange(GetDefObjectsForSend(workSheetType));
                    break;

                // The fixed chain links start here and return the same pairs on any worksheet. A
                // transport leads to xTaskSource or xQueryRule, xQueryRule leads to xTaskSource,
                // xTaskSource leads to the router and the translator, the router leads to the
                // translator, and the translator leads to xWorkflowEnd.
                case EShapeTypes.SubType.xMessageRouter:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessageTranslator });
                    break;
                case EShapeTypes.SubType.xMessageTranslator:
                    // The translator ends the chain. On the receive side, xWorkflowEnd lists
                    // xMessageTranslator on the schema sheet, which closes the mirror.
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xWorkflowEnd });
                    break;

                // Grid sources, including an OUT ShapeGrid resolved by GetObjectType, take the
                // default list. So do the splitters and aggregators below, and each of these
                // matches what the default branch returns.
                case EShapeTypes.SubType.xSource:
                case EShapeTypes.SubType.xXSLTSource:
                    res.AddRange(GetDefObjectsForSend( workSheetType));
                    break;

                case EShapeTypes.SubType.xSplitter:
                case EShapeTypes.SubType.xAggregator:
                    res.AddRange(GetDefObjectsForSend(workSheetType));
                    break;

                // Every entry in this chain has type WORKFLOW_ACTIVITY, and only the subtype
                // differs.
                case EShapeTypes.SubType.xQueryRule:                
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskSource});
                    break;

                case EShapeTypes.SubType.xTaskSource:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessageRouter});
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessageTranslator});
                    break;

                    // Each transport can reach xTaskSource directly or go through xQueryRule
                    // first. GetObjectsForReceive mirrors both routes.
                    case EShapeTypes.SubType.xFileTransfer:
                case EShapeTypes.SubType.xFTPTransfer:
                case EShapeTypes.SubType.xMessagingJMS:
                case EShapeTypes.SubType.xMessagingMQ:
                case EShapeTypes.SubType.xSharedDatabase:
                case EShapeTypes.SubType.xSharedWebService:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskSource });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xQueryRule });
                    break;

                // Anything not matched, including notinit and xReceiver, gets the worksheet
                // default list. That list is empty on sheets that have no default table.
                default:
                    res.AddRange(GetDefObjectsForSend(workSheetType));
                    break;
            }

            return res;
        }

        /// <summary>
        /// Receive-side counterpart of GetDefObjectsForSend. Its tables differ from the send tables
        /// entry by entry, so each side must be edited on its own.
        /// </summary>
        private static List<RelationsInfo> GetDefObjectsForReceive(WorkSheetType workSheetType)
        {
            var res = new List<RelationsInfo>();

            switch (workSheetType)
            {
                // The orchestrator receive list has 12 pairs. It omits the loader, streaming,
                // move, SQL, UnDup, XSLT loader and XSLT extractor tasks and xWorkflowEnd, all of
                // which the send list carries.
                case WorkSheetType.MediatorOrchestratorLayer:
                case WorkSheetType.MediatorOrchestratorICPLayer:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTask });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSubProcess });                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskXSLT });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xCustomCM });                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xCoreExtract });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xCoreExtractWCustomTransform });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTask_Request });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xStarEvent });                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xPaceEvent });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_GATEWAY, subtype = EShapeTypes.SubType.xGatewayFork });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_GATEWAY, subtype = EShapeTypes.SubType.xGatewayJoin });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_GATEWAY, subtype = EShapeTypes.SubType.xGatewayDecision });
                    break;

                case WorkSheetType.MediatorServicesWrappedHandler:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    // xFxConst appears only in receive lists and never in any send table.
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxConst });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDataLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xInclude });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xRunPanel });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xTranslatorXSDValidation });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB_SQL });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeEMAIL_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFILE_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTP_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTPS_GET });
                    break;

                // The same four kinds as the send side, except that xMessageRouterCase is replaced
                // by xFxConst.
                case WorkSheetType.MediatorControlMessaging:                    
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDataLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xInclude });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxConst });
                    break;

                // This 14-pair list leaves out the edit-check, status, warning, for-each,
                // raise-exception and loop-control kinds that the send list for these sheets
                // carries, and adds xFxConst.
                case WorkSheetType.QueryLayer:
                case WorkSheetType.AlertLayer:
                case WorkSheetType.NotificationLayer:
                case WorkSheetType.JSON_TransformsLayer:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxConst });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xTranslatorXSDValidation });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDataLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xRunPanel });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xInclude });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xLoopFor });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xLoopWhile });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeDB_SQL });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeEMAIL_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFILE_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTP_GET });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.MSG_EXCHANGES, subtype = EShapeTypes.SubType.xFxMsgExchangeFTPS_GET });
                    break;

                // Five pairs. Compared with the send list, it lacks xXSLTEditCheck,
                // xXSLTDBLookup_SQL and xXSLTCallIncludeXSLT.
                case WorkSheetType.XSLTTRANSLATOR:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xChoice });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.COMPOSITE_OBJECT, subtype = EShapeTypes.SubType.xDefaultChoice });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xFxExpression });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xXSLTDBLookup });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.TRANSLATOR_OBJS, subtype = EShapeTypes.SubType.xXSLTForeach });
                    break;

                // As on the send side, any worksheet type without its own case yields an empty
                // list.
                default:  // MediatorSchemaLayer
                    break;
            }

            return res;
        }

        /// <summary>
        /// Returns the shape kinds listed for obj on the receiving side, resolving the subtype and
        /// switching on it in the same way as GetObjectsForSend. Worked case on a
        /// MediatorSchemaLayer sheet: xWorkflowEnd gets xMessageTranslator, and xMessageTranslator
        /// gets xMessageRouter and xTaskSource. The chain continues back to the transports, which
        /// get xWorkflowBegin, and each step reverses a send-side link.
        /// </summary>
        public static List<RelationsInfo> GetObjectsForReceive(Shape obj, WorkSheetType workSheetType)
        {
            var res = new List<RelationsInfo>();
            var objType = GetObjectType(obj);

            switch (objType)
            {
                // The end shape mirrors xWorkflowBegin on the send side. Orchestrator sheets get
                // the receive default list, the schema sheet gets xMessageTranslator, and any
                // other sheet gets an empty list.
                case EShapeTypes.SubType.xWorkflowEnd:
                    if ((workSheetType == WorkSheetType.MediatorOrchestratorLayer) || (workSheetType == WorkSheetType.MediatorOrchestratorICPLayer))
                    {
                        res.AddRange(GetDefObjectsForReceive(workSheetType));
                    }
                    else if (workSheetType == WorkSheetType.MediatorSchemaLayer)
                    {
                        res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessageTranslator });
                    }
                    break;

                // This group is shorter than its send-side twin. xTaskSQL, xTaskUnDup, the loader,
                // streaming, move, XSLT loader and XSLT extractor tasks, and xCoreExtract fall
                // through to the default branch instead, which returns the same list.
                case EShapeTypes.SubType.xSubProcess:
                case EShapeTypes.SubType.xTask:
                case EShapeTypes.SubType.xTaskXSLT:
                case EShapeTypes.SubType.xCustomCM:
                case EShapeTypes.SubType.xTask_Request:                
                case EShapeTypes.SubType.xCoreExtractWCustomTransform:
                case EShapeTypes.SubType.xPaceEvent:
                case EShapeTypes.SubType.xStarEvent:
                case EShapeTypes.SubType.xGatewayFork:
                case EShapeTypes.SubType.xGatewayJoin:
                case EShapeTypes.SubType.xGatewayMerge:
                case EShapeTypes.SubType.xGatewayDecision:
                case EShapeTypes.SubType.xGatewayDecisionExclusive:
                case EShapeTypes.SubType.xGatewayDecisionInclusive:
			        res.AddRange(GetDefObjectsForReceive(workSheetType));
                    break;

                // The receive-side chain links from here through the transports return fixed pairs
                // on any worksheet.
                case EShapeTypes.SubType.xMessageRouter:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskSource });
                    break;

                case EShapeTypes.SubType.xMessageTranslator:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessageRouter });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xTaskSource });
                    break;

                // xTaskSource accepts xQueryRule and all six transports, matching the send side,
                // where each of them lists xTaskSource.
                case EShapeTypes.SubType.xTaskSource:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xQueryRule });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xFileTransfer });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xFTPTransfer });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessagingMQ });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessagingJMS });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSharedDatabase });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSharedWebService });
                    break;

                // xQueryRule accepts only the transports, the mirror of each transport sending to
                // xQueryRule.
                case EShapeTypes.SubType.xQueryRule:
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xFileTransfer });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xFTPTransfer });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessagingMQ });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xMessagingJMS });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSharedDatabase });
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xSharedWebService });
                    break;

                case EShapeTypes.SubType.xFileTransfer:
                case EShapeTypes.SubType.xFTPTransfer:
                case EShapeTypes.SubType.xMessagingJMS:
                case EShapeTypes.SubType.xMessagingMQ:
                case EShapeTypes.SubType.xSharedDatabase:
                case EShapeTypes.SubType.xSharedWebService:                    
                    // Transports have a single feeder, xWorkflowBegin, matching its schema-sheet
                    // send list.
                    res.Add(new RelationsInfo { type = EShapeTypes.Type.WORKFLOW_ACTIVITY, subtype = EShapeTypes.SubType.xWorkflowBegin });
                    break;


                // Sources, splitters and aggregators take the receive default list, the same
                // result as the default branch.
                case EShapeTypes.SubType.xXSLTSource:
                case EShapeTypes.SubType.xSource:
                    res.AddRange(GetDefObjectsForReceive(workSheetType));
                    break;

                case EShapeTypes.SubType.xSplitter:
                case EShapeTypes.SubType.xAggregator:
                    res.AddRange(GetDefObjectsForReceive(workSheetType));
                    break;

                // Unmatched subtypes, including notinit and the xReceiver of an IN grid, get the
                // worksheet's receive default list, which may be empty.
                default:
                    res.AddRange(GetDefObjectsForReceive(workSheetType));
                    break;
            }

            return res;
        }

        /// <summary>
        /// A value type that pairs a shape category with its exact subtype. Reading an entry from a
        /// returned list yields a copy, and equality between two entries compares both fields.
        /// </summary>
        public struct RelationsInfo
        {
            public EShapeTypes.Type type;
            public EShapeTypes.SubType subtype;
        }
    }
}
