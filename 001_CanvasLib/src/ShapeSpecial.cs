/*
 * Builds function blocks whose in and out slots come from a ShapeSpecialDef, and keeps that
 * definition in step with the slot info that ShapeMultiExpression draws from. A new block takes
 * its slot names from DefaultDef, or from a def given by a subclass, and passes them to the base
 * in key order. A loaded block rebuilds Def from the serialized slot dictionaries, which
 * GetObjectData writes back. UpdateSlotAreasByDefs swaps in new definitions later and rebuilds
 * both slot info and drawn areas. SetScriptGasketToSlot links a clicked in slot to the canvas
 * script bar, whose edits flow back through SetExpressionToSlot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CanvasLib.Controls.ScriptBar;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// A function block whose in and out slots come from a definition (a library function, a data
    /// query, a shell command ...). Each in slot holds an expression or a switch value, edited in
    /// the script bar; hidden out slots cannot be referenced.
    /// </summary>
    public class ShapeSpecial : ShapeMultiExpression
    {
        /// <summary>
        /// Serialization keys under which the in and out slot dictionaries are stored; the
        /// deserializing constructor reads the same keys.
        /// </summary>
        public const string IN_SLOTS_INFO_DEF = "inSlotsInfoDef";
        public const string OUT_SLOTS_INFO_DEF = "outSlotsInfoDef";

        public class ShapeSpecialSlotDef
        {
            public enum SlotType { xExpression, xSwitch }

            public string name;
            /// <summary>
            /// Both fields start as an expression slot; nothing here keeps them in step with each
            /// other.
            /// </summary>
            public SlotType type = SlotType.xExpression;
            public bool IsExpression = true;
            public bool IsVisible = true;
            public string ToolTip = "";
        }

        /// <summary>
        /// The slot definitions of a kind of special block, by slot number.
        /// </summary>
        public class ShapeSpecialDef
        {
            /// <summary>
            /// Keys are slot numbers, and the sorted order is the order in which the slots are laid
            /// out.
            /// </summary>
            public SortedDictionary<int, ShapeSpecialSlotDef> InSlots = new SortedDictionary<int, ShapeSpecialSlotDef>();
            public SortedDictionary<int, ShapeSpecialSlotDef> OutSlots = new SortedDictionary<int, ShapeSpecialSlotDef>();

            public ShapeSpecialDef(IEnumerable<string> ins, IEnumerable<string> outs)
            {
                // Slots are numbered 0, 1, 2 in enumeration order, so repeated names still get
                // distinct keys; ins "A","B" become {0:A, 1:B}.
                foreach (string n in ins) InSlots.Add(InSlots.Count, new ShapeSpecialSlotDef() { name = n });
                foreach (string n in outs) OutSlots.Add(OutSlots.Count, new ShapeSpecialSlotDef() { name = n });
            }
        }

        /// <summary>
        /// Titles of the special functions that may stand only once on a canvas.
        /// </summary>
        public class ListOfFormatSpecificShapes
        {
            public static readonly ListOfFormatSpecificShapes Instance = new ListOfFormatSpecificShapes();
            readonly HashSet<string> singletons = new HashSet<string>();

            public bool IsSingletonShape(string title)
            {
                // A null title gives false instead of reaching Contains.
                return title != null && singletons.Contains(title);
            }
        }

        public ShapeSpecialDef Def;
        /// <summary>
        /// Reads through Def on every call, so after UpdateSlotAreasByDefs it returns the replaced
        /// dictionary.
        /// </summary>
        public SortedDictionary<int, ShapeSpecialSlotDef> OutSlotAreasDefs { get { return Def.OutSlots; } }
        public string Id;
        public string ContentScript;
        public bool IsRawSQLForm;
        public WorksheetObject SerializiedSubfunction;
        /// <summary>
        /// Only the data query, Python lookup and file mashup kinds report that they can minimize.
        /// </summary>
        public bool CanMinimize { get { return type == EShapeTypes.SubType.xDataQuery || type == EShapeTypes.SubType.xPythonLookup || type == EShapeTypes.SubType.xFileMashup; } }

        public ShapeSpecial(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            Id = info.GetString("id");
            ContentScript = info.GetString("contentScript");
            IsRawSQLForm = info.GetBool("_israwsql");
            string sub = info.GetString("subfunction");
            // A missing or empty entry leaves SerializiedSubfunction null, which matches
            // GetObjectData writing it only when it is set.
            if (!string.IsNullOrEmpty(sub)) SerializiedSubfunction = WorksheetSerializer.Deserialize(sub);
            // Def starts with two empty dictionaries so that a missing slot entry leaves it empty,
            // not null; OutSlotAreasDefs and UpdateSlotAreasByDefs read Def without a null check.
            Def = new ShapeSpecialDef(new string[0], new string[0]);
            string ins = info.GetString(IN_SLOTS_INFO_DEF), outs = info.GetString(OUT_SLOTS_INFO_DEF);
            if (!string.IsNullOrEmpty(ins)) Def.InSlots = WorksheetSerializer.DeserializeObject<SortedDictionary<int, ShapeSpecialSlotDef>>(ins, true);
            if (!string.IsNullOrEmpty(outs)) Def.OutSlots = WorksheetSerializer.DeserializeObject<SortedDictionary<int, ShapeSpecialSlotDef>>(outs, true);
        }

        public ShapeSpecial(Canvas ctx, double x, double y, string title, EShapeTypes.SubType type)
            : this(ctx, x, y, title, type, DefaultDef(type))
        {
        }

        /// <summary>
        /// SortedDictionary.Values runs in key order, so the base gets names by slot number; for
        /// xDataPartition it gets ins PARTITIONS, KEYS and out PARTITION.
        /// </summary>
        protected ShapeSpecial(Canvas ctx, double x, double y, string title, EShapeTypes.SubType type, ShapeSpecialDef def)
            : base(ctx, x, y, type, def.InSlots.Values.Select(s => s.name).ToList(), def.OutSlots.Values.Select(s => s.name).ToList())
        {
            Def = def;
            // The title stays unset when it is empty or when the canvas is not an IDrawingCanvas;
            // otherwise the canvas makes it unique.
            if (!string.IsNullOrEmpty(title) && ctx is IDrawingCanvas)
                this.title = (ctx as IDrawingCanvas).GetUniqueTitle(title, this);
        }

        /// <summary>
        /// The slots a new block of the kind starts with; a library item or data query brings its own
        /// through UpdateSlotAreasByDefs.
        /// </summary>
        static ShapeSpecialDef DefaultDef(EShapeTypes.SubType type)
        {
            switch (type)
            {
                case EShapeTypes.SubType.xDataPartition:
                    return new ShapeSpecialDef(new[] { "PARTITIONS", "KEYS" }, new[] { "PARTITION" });
                case EShapeTypes.SubType.xTranslatorShellCommand:
                    return new ShapeSpecialDef(new[] { "COMMAND" }, new[] { "STATUS", "OUTPUT" });
                // Any other kind starts with no in slots and a single out slot named "result".
                default:
                    return new ShapeSpecialDef(new string[0], new[] { "result" });
            }
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("id", Id);
            info.Add("contentScript", ContentScript);
            info.Add("_israwsql", IsRawSQLForm);
            if (SerializiedSubfunction != null) info.Add("subfunction", WorksheetSerializer.Serialize(SerializiedSubfunction));
            // Both sides are always written, empty or not, so loading restores the exact
            // definitions, including tooltips and visibility.
            info.Add(IN_SLOTS_INFO_DEF, WorksheetSerializer.SerializeObject(Def.InSlots));
            info.Add(OUT_SLOTS_INFO_DEF, WorksheetSerializer.SerializeObject(Def.OutSlots));
        }

        /// <summary>
        /// Replaces the slot definitions (a null side keeps its own); with keepExpressions the in slots
        /// of the same name keep their expressions.
        /// </summary>
        public void UpdateSlotAreasByDefs(SortedDictionary<int, ShapeSpecialSlotDef> inDefs, SortedDictionary<int, ShapeSpecialSlotDef> outDefs, bool keepExpressions)
        {
            if (inDefs != null)
            {
                // Old expressions are keyed by slot name, with null taken as "", and ToDictionary
                // throws if two old in slots share a name. For example, old A="x+1", B="y" with
                // new defs A, C and keepExpressions gives A="x+1", C=""; without keepExpressions
                // every in slot is "".
                var old = _inSlotAreasInfo.Values.ToDictionary(s => s.Name ?? "", s => s.Expression);
                // The caller's dictionary is stored by reference, not copied.
                Def.InSlots = inDefs;
                _inSlotAreasInfo = new SortedDictionary<int, SlotAreaInfo>();
                foreach (var d in inDefs)
                {
                    string expr;
                    _inSlotAreasInfo.Add(d.Key, new SlotAreaInfo
                    {
                        Direction = DrawSlotArea.slot_direction_e.IN,
                        Number = d.Key,
                        Name = d.Value.name,
                        ToolTip = d.Value.ToolTip,
                        Expression = keepExpressions && old.TryGetValue(d.Value.name ?? "", out expr) ? expr : ""
                    });
                }
            }
            // Out slots hold no expression, so nothing is carried over for them.
            if (outDefs != null)
            {
                Def.OutSlots = outDefs;
                _outSlotAreasInfo = new SortedDictionary<int, SlotAreaInfo>();
                foreach (var d in outDefs)
                    _outSlotAreasInfo.Add(d.Key, new SlotAreaInfo { Direction = DrawSlotArea.slot_direction_e.OUT, Number = d.Key, Name = d.Value.name, ToolTip = d.Value.ToolTip });
            }
            // Resizes the shape for the new slot counts first, then regenerates the drawn slot
            // areas from the rebuilt info.
            UpdateSize();
            GenerateSlotsAreasByInfo();
        }

        /// <summary>
        /// A click on an in slot opens its expression in the script bar and returns false, so the
        /// canvas does not open the generic editor; elsewhere it returns true.
        /// </summary>
        public bool SetScriptGasketToSlot(MouseButtonEventArgs e)
        {
            // The position is taken relative to the canvas, the same frame GetInSlotIdx tests
            // against.
            Point p = e.GetPosition(ctx);
            int idx = GetInSlotIdx(p.X, p.Y);
            SlotAreaInfo slot;
            // Returns true when the point is on no in slot or on an index with no info, which lets
            // the canvas handle the click itself.
            if (idx < 0 || !_inSlotAreasInfo.TryGetValue(idx, out slot)) return true;

            CurrentEditSlot = slot;
            CurrentScriptBarEditProcessingSlotNum = idx;
            ScriptEditorGasket sed = new ScriptEditorGasket() { ScriptValue = slot.Expression, owner = this, slotIdx = idx };
            // The handler captures idx, so every later change in this gasket goes to the same in
            // slot even if another slot is clicked first.
            sed.OnChange += (ScriptEditorGasket sender, RoutedEventArgs ev) => { SetExpressionToSlot(sender.ScriptValue, idx, DrawSlotArea.slot_direction_e.IN); };
            (ctx as IDrawingCanvas).SetScriptGasket(sed);
            // A read-only block still shows its expression in the bar, but editing is not started.
            if (!IsReadOnly) (ctx as CanvasObject.DrawingCanvas).script_bar.StartEdit();
            return false;
        }
    }
}
