using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// A step of a workflow (task, sub-process, event, translator ...). It runs the file or stream
    /// named by Source or Stream and carries the artifacts (attachments) dropped on it, drawn under
    /// its body.
    /// </summary>
    public class ShapeWorkflow : Shape, IShapeWorkflow
    {
        /// <summary>
        /// Saved as numbers: new values go at the end.
        /// </summary>
        public enum WorkflowShapeRestrictions { UNKNOWN, LOADER, SCHEDULE_BASED, Calls, NotSelectable }

        public WorkflowShapeRestrictions shapeRestriction = WorkflowShapeRestrictions.UNKNOWN;
        public string Source { get; set; }
        public string Stream { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        readonly List<Artifact> attachments = new List<Artifact>();

        public ShapeWorkflow(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            Source = info.GetString("source");
            Stream = info.GetString("stream");
            shapeRestriction = (WorkflowShapeRestrictions)info.GetInt32("shapeRestriction");
            string arts = info.GetString("artifacts");
            if (!string.IsNullOrEmpty(arts))
                foreach (string a in arts.Split(','))
                    AddArtifact((EShapeTypes.SubType)int.Parse(a));
            SetSize();
        }

        /// <summary>
        /// An empty shape_title takes a unique title from the kind's name base.
        /// </summary>
        public ShapeWorkflow(Canvas ctx, double x, double y, EShapeTypes.SubType type, string shape_title = "")
            : base(ctx, x, y, "")
        {
            this.type = type;
            title = !string.IsNullOrEmpty(shape_title) ? shape_title
                : (ctx as IDrawingCanvas) != null ? (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this)
                : EShapeTypes.GetTypeInfo(type).Title;
            SetSize();
        }

        void SetSize()
        {
            width = 90;
            // Begin and end of a workflow have no in or out slot of their own.
            if (type == EShapeTypes.SubType.xWorkflowBegin || type == EShapeTypes.SubType.xWorkflowBegin_Scheduler) inSlotAreas.Clear();
            if (type == EShapeTypes.SubType.xWorkflowEnd) outSlotAreas.Clear();
            AlignHeightBySlots();
            height = Math.Max(height, 50);
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("source", Source);
            info.Add("stream", Stream);
            info.Add("shapeRestriction", (int)shapeRestriction);
            info.Add("artifacts", string.Join(",", attachments.Select(a => ((int)a.xtype).ToString())));
        }

        /// <summary>
        /// Attaches an artifact of the kind; false when the shape already has one of that kind.
        /// </summary>
        public bool AddArtifact(EShapeTypes.SubType type)
        {
            if (attachments.Any(a => a.xtype == type)) return false;
            attachments.Add(new Artifact(type));
            return true;
        }

        public Artifact ContainAttachment(double mx, double my)
        {
            return attachments.FirstOrDefault(a => a.getRect().Contains(new Point(mx, my)));
        }

        /// <summary>
        /// The workflow properties (columns of the workflow property grid) that apply to a step of
        /// this kind: the schedule and run options of a workflow's begin, the own settings of each
        /// kind of task, and the notification and condition options every task has.
        /// </summary>
        public List<string> GetAvailableWorkflowPropertiesByShapeType()
        {
            var p = new List<string>();
            switch (type)
            {
                case EShapeTypes.SubType.xWorkflowBegin:
                case EShapeTypes.SubType.xWorkflowBegin_Scheduler:
                    p.AddRange(new[] { WorkflowPropsEnum.SCHEDULE_TYPE, WorkflowPropsEnum.SCHEDULE_INTERVAL, WorkflowPropsEnum.SCHEDULE_TIMES, WorkflowPropsEnum.SCHEDULE_DAYS,
                        WorkflowPropsEnum.SCHEDULE_EXPRESSION, WorkflowPropsEnum.MAILS_LIST, WorkflowPropsEnum.ALLOW_MULTI_LOAD, WorkflowPropsEnum.CANCEL_JOBS,
                        WorkflowPropsEnum.RESTART_ON_COMPLETE, WorkflowPropsEnum.AUTOPROCESS_EXTERNAL_DATA, WorkflowPropsEnum.WRF_PREFIX, WorkflowPropsEnum.SINGLE_INCOMING_FILE });
                    return p;
                case EShapeTypes.SubType.xPaceEvent:
                    p.AddRange(new[] { WorkflowPropsEnum.PACE_TYPE, WorkflowPropsEnum.PACE_NAME, WorkflowPropsEnum.EVENT_EXEC_TIMEOUT });
                    break;
                case EShapeTypes.SubType.xStarEvent:
                    p.AddRange(new[] { WorkflowPropsEnum.STAR_NAME, WorkflowPropsEnum.EVENT_EXEC_TIMEOUT });
                    break;
                case EShapeTypes.SubType.xCustomCM:
                    p.AddRange(new[] { WorkflowPropsEnum.CM_STREAM_NAME, WorkflowPropsEnum.CM_DELIVERY_STREAM, WorkflowPropsEnum.CM_SYNC_EXECUTION,
                        WorkflowPropsEnum.CM_COUNT, WorkflowPropsEnum.CM_CORR_ID, WorkflowPropsEnum.CUSTOM_CM_PARS });
                    break;
                case EShapeTypes.SubType.xTaskXSLT:
                    p.AddRange(new[] { WorkflowPropsEnum.CUSTOM_XSLT_PATH, WorkflowPropsEnum.MANUAL_INCLUDED_TAGS, WorkflowPropsEnum.USING_OVERLAY,
                        WorkflowPropsEnum.OVERLAY_LIST, WorkflowPropsEnum.HIDE_OVERLAY_LIST });
                    break;
                case EShapeTypes.SubType.xTask_Unpacker:
                case EShapeTypes.SubType.xTask_Move:
                    p.AddRange(new[] { WorkflowPropsEnum.DELETE_SOURCE, WorkflowPropsEnum.DESTINATION_DIRECTORY, WorkflowPropsEnum.DESTINATION_DIRECTORY_PATH, WorkflowPropsEnum.ARCHIVE_FORMAT });
                    break;
                case EShapeTypes.SubType.xSetParam:
                    p.Add(WorkflowPropsEnum.SET_PARAM);
                    break;
                case EShapeTypes.SubType.xWorkflowInclude:
                    p.AddRange(new[] { WorkflowPropsEnum.EXEC_WORKFLOW_NAME, WorkflowPropsEnum.INCLUDEPATH, WorkflowPropsEnum.RELATIVEPATHTYPE });
                    break;
                case EShapeTypes.SubType.xGatewayDecision:
                    p.Add(WorkflowPropsEnum.CONDITION);
                    return p;
            }
            if (EShapeTypes.IsWorkFlowItem(type) && type != EShapeTypes.SubType.xWorkflowEnd)
                p.AddRange(new[] { WorkflowPropsEnum.SEND_NOTIF, WorkflowPropsEnum.DATATASK_NOTIF, WorkflowPropsEnum.RESPONSE_NOTIF, WorkflowPropsEnum.ASK_NOTIF,
                    WorkflowPropsEnum.SERVICENOW_ALERTS_PARS, WorkflowPropsEnum.COND_TO_EXEC, WorkflowPropsEnum.OVERDETERMINED_PARAMS, WorkflowPropsEnum.SKIP_CANCEL });
            return p;
        }

        /// <summary>
        /// The artifacts hang side by side under the body, 30 units apart.
        /// </summary>
        public override void draw()
        {
            base.draw();
            for (int i = 0; i < attachments.Count; i++)
                attachments[i].draw(ctx, new Point(x + 15 + i * 30, y + height), Artifact.ConnectionDirection.UP);
        }
    }
}
