using System.Collections.Generic;
using System.Windows.Controls;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// One side panel of a data query sheet on the canvas. The left panel gives the query's
    /// parameters out as "@name@" variables; the right panel takes the expressions of the query's
    /// results. The slots themselves live in the sheet's data query form.
    /// </summary>
    public class ShapeSlotPanel : Shape
    {
        public enum SlotPanelOrientation { Left, Right }

        public SlotPanelOrientation Orientation;

        public ShapeSlotPanel(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            Orientation = (SlotPanelOrientation)info.GetInt32("orientation");
        }

        public ShapeSlotPanel(Canvas ctx, double x, double y, SlotPanelOrientation orientation)
            : base(ctx, x, y)
        {
            type = EShapeTypes.SubType.xSlotPanel;
            Orientation = orientation;
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("orientation", (int)Orientation);
        }

        IDataQueryForm Form
        {
            get
            {
                IWorkSheet ws = ctx is IDrawingCanvas ? (ctx as IDrawingCanvas).GetWorksheet() : null;
                return ws == null ? null : ws.DataQueryForm;
            }
        }

        List<KeyValuePair<string, string>> Slots(SlotPanelOrientation side)
        {
            IDataQueryForm f = Form;
            if (f == null || side != Orientation) return new List<KeyValuePair<string, string>>();
            return side == SlotPanelOrientation.Left ? f.GetLeftPanelSlots() : f.GetRightPanelSlots();
        }

        /// <summary>
        /// Name and value of each parameter of the left panel.
        /// </summary>
        public List<KeyValuePair<string, string>> GetOutVars()
        {
            return Slots(SlotPanelOrientation.Left);
        }

        /// <summary>
        /// Name and expression of each result of the right panel.
        /// </summary>
        public List<KeyValuePair<string, string>> GetInVars()
        {
            return Slots(SlotPanelOrientation.Right);
        }

        /// <summary>
        /// Number of the slot named by name or by its "@name@" token, or -1.
        /// </summary>
        public int GetSlotNumberByName(string name)
        {
            string key = name == null ? null : name.Trim('@');
            return Slots(Orientation).FindIndex(s => s.Key == key);
        }

        public bool SetExpressionToSlot(string expression, int idx)
        {
            IDataQueryForm f = Form;
            if (f == null) return false;
            return Orientation == SlotPanelOrientation.Right ? f.SetRightPanelSlotExpression(idx, expression) : f.SetLeftPanelSlotExpression(idx, expression);
        }
    }
}
