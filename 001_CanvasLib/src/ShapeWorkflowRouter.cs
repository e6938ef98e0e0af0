using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// A message router: one out slot per route (case of its Source), each leading to the message
    /// translator of that route. A free slot (no translator yet) is filled by a click on it.
    /// </summary>
    public class ShapeWorkflowRouter : ShapeWorkflow
    {
        public struct routerSlotInfo_t
        {
            public int idx;
            public bool isImpl;
            public double x, y;
        }

        /// <summary>
        /// Route (case) names by out slot.
        /// </summary>
        readonly List<string> routes = new List<string>();

        public ShapeWorkflowRouter(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            string r = info.GetString("routes");
            if (!string.IsNullOrEmpty(r)) routes.AddRange(r.Split('\n'));
            CreateRouteSlots();
        }

        public ShapeWorkflowRouter(Canvas ctx, double x, double y, EShapeTypes.SubType type, string shape_title = "")
            : base(ctx, x, y, type, shape_title)
        {
            CreateRouteSlots();
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("routes", string.Join("\n", routes));
        }

        void CreateRouteSlots()
        {
            outSlotAreas.Clear();
            foreach (string r in routes)
                outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, r));
            AlignHeightBySlots();
            if (height < 50) height = 50;
        }

        /// <summary>
        /// Adds an out slot for the new route case (a name, or a shape whose UID names it) and gives
        /// the slot's index and connection point.
        /// </summary>
        public routerSlotInfo_t AddTranslator(object routeCase)
        {
            string name = routeCase is IShape ? (routeCase as IShape).UID : System.Convert.ToString(routeCase);
            routes.Add(name);
            CreateRouteSlots();
            int idx = routes.Count - 1;
            Point p = GetOutPoint(idx);
            return new routerSlotInfo_t() { idx = idx, isImpl = false, x = p.X, y = p.Y };
        }

        /// <summary>
        /// Forgets the route of a removed out slot and gives its name.
        /// </summary>
        public string RemoveTranslator(int idx)
        {
            if (idx < 0 || idx >= routes.Count) return null;
            string name = routes[idx];
            routes.RemoveAt(idx);
            CreateRouteSlots();
            return name;
        }

        /// <summary>
        /// The out slot under the point (idx -1 if none), whether a translator is already connected to
        /// it, and where a new translator for it goes.
        /// </summary>
        public routerSlotInfo_t ContainsRoulterSlot(double mx, double my)
        {
            int idx = GetOutSlotIdx(mx, my);
            if (idx < 0) return new routerSlotInfo_t() { idx = -1 };
            Point p = GetOutPoint(idx);
            return new routerSlotInfo_t() { idx = idx, isImpl = outSlots.Any(l => l.fromIDX == idx), x = p.X + 60, y = p.Y - 20 };
        }

        /// <summary>
        /// The translator connected to the out slot under the point, or null.
        /// </summary>
        public ShapeWorkflow GetTranslatorInPosition(double mx, double my)
        {
            int idx = GetOutSlotIdx(mx, my);
            if (idx < 0 || !(ctx is IDrawingCanvas)) return null;
            DrawLine line = outSlots.FirstOrDefault(l => l.fromIDX == idx);
            return line == null ? null : (ctx as IDrawingCanvas).getConnection(line).toObj as ShapeWorkflow;
        }
    }
}
