using System.Windows.Controls;
using CanvasLib.Objects;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Groups the rows of a source grid: its in slots 0, 1 and 2 take the GROUP BY, ORDER BY and
    /// WHERE expressions; its one out slot feeds a receiver grid, whose row caption becomes the XML
    /// message tag of the groups.
    /// </summary>
    public class ShapeGROUP : Shape
    {
        public string GROUP_BY = "";
        public string ORDER_BY = "";
        public string WHERE = "";
        public string XMLMESSAGETAG = "";

        /// <summary>
        /// True when the worksheet holding the group streams its data.
        /// </summary>
        public bool ctxIsStreaming
        {
            get
            {
                var ws = ctx is IDrawingCanvas ? (ctx as IDrawingCanvas).GetWorksheet() : null;
                return ws != null && ws.IsStreaming;
            }
        }

        public ShapeGROUP(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            GROUP_BY = info.GetString("GROUP_BY");
            ORDER_BY = info.GetString("ORDER_BY");
            WHERE = info.GetString("WHERE");
            XMLMESSAGETAG = info.GetString("XMLMESSAGETAG");
            Update();
        }

        public ShapeGROUP(Canvas ctx, double x, double y)
            : base(ctx, x, y)
        {
            type = EShapeTypes.SubType.xTranslatorGroup;
            width = 160;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
            Update();
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("GROUP_BY", GROUP_BY);
            info.Add("ORDER_BY", ORDER_BY);
            info.Add("WHERE", WHERE);
            info.Add("XMLMESSAGETAG", XMLMESSAGETAG);
        }

        /// <summary>
        /// Rebuilds the slots so their labels show the current clauses and tag.
        /// </summary>
        public void Update()
        {
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "GROUP BY " + GROUP_BY));
            inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "ORDER BY " + ORDER_BY));
            inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "WHERE " + WHERE));
            outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, XMLMESSAGETAG));
            AlignHeightBySlots();
        }

        /// <summary>
        /// A group has one out link: a new link to a receiver grid takes that grid row's caption as
        /// the message tag when none is set.
        /// </summary>
        public void AfterSetOutConnector(DrawObject to, DrawLine line, connection_t conn)
        {
            if (string.IsNullOrEmpty(XMLMESSAGETAG) && to is ShapeGrid)
            {
                XMLMESSAGETAG = (to as ShapeGrid).content.GetRowCaption(line.toIDX);
                Update();
            }
        }
    }
}
