/*
 * Keeps two numbered slot lists, in and out, as SlotAreaInfo records keyed by Number, and derives
 * the drawn slot areas and the size from them. Renaming, adding and removing rebuild the areas
 * through GenerateSlotsAreasByInfo; adding and removing also renumber from 0 and resize. The lists
 * are saved as JSON arrays and read back into the dictionaries on load, with each record's
 * direction set by the list it came from. CurrentEditSlot and
 * CurrentScriptBarEditProcessingSlotNum track a script-bar edit, and CloseEditSlotArea resets
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// A shape with a named, numbered list of in slots, each holding an expression, and a named list
    /// of out slots. The slot areas are generated from these lists.
    /// </summary>
    public class ShapeMultiExpression : Shape, IShapeMultiExpression
    {
        /// <summary>
        /// Keys equal each record's Number. They run from 0 to Count-1 after construction, AddSlot
        /// or RemoveSlot, but loading keys by the saved Number, so any gaps in saved data remain.
        /// </summary>
        protected SortedDictionary<int, SlotAreaInfo> _inSlotAreasInfo = new SortedDictionary<int, SlotAreaInfo>();
        protected SortedDictionary<int, SlotAreaInfo> _outSlotAreasInfo = new SortedDictionary<int, SlotAreaInfo>();
        protected double _SlotNameLabelWidth = double.NaN;

        public SortedDictionary<int, SlotAreaInfo> InSlotAreasInfo { get { return _inSlotAreasInfo; } }
        public SortedDictionary<int, SlotAreaInfo> OutSlotAreasInfo { get { return _outSlotAreasInfo; } }
        /// <summary>
        /// -1 means no slot is being edited in the script bar.
        /// </summary>
        public int CurrentScriptBarEditProcessingSlotNum { get; set; } = -1;
        public SlotAreaInfo CurrentEditSlot { get; set; }

        public ShapeMultiExpression(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            // Both lists are read before UpdateSize and GenerateSlotsAreasByInfo, which size and
            // label the shape from them.
            _inSlotAreasInfo = ReadSlots(info.GetString("in_slots_info"), DrawSlotArea.slot_direction_e.IN);
            _outSlotAreasInfo = ReadSlots(info.GetString("out_slots_info"), DrawSlotArea.slot_direction_e.OUT);
            UpdateSize();
            GenerateSlotsAreasByInfo();
        }

        public ShapeMultiExpression(Canvas ctx, double x, double y, EShapeTypes.SubType type, List<string> ins, List<string> outs)
            : base(ctx, x, y)
        {
            this.type = type;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
            for (int i = 0; i < ins.Count; i++)
                _inSlotAreasInfo.Add(i, new SlotAreaInfo { Direction = DrawSlotArea.slot_direction_e.IN, Number = i, Name = ins[i], Expression = "" });
            for (int i = 0; i < outs.Count; i++)
                _outSlotAreasInfo.Add(i, new SlotAreaInfo { Direction = DrawSlotArea.slot_direction_e.OUT, Number = i, Name = outs[i] });
            UpdateSize();
            GenerateSlotsAreasByInfo();
        }

        static SortedDictionary<int, SlotAreaInfo> ReadSlots(string json, DrawSlotArea.slot_direction_e dir)
        {
            var res = new SortedDictionary<int, SlotAreaInfo>();
            if (string.IsNullOrEmpty(json)) return res;
            // Direction is not taken from the JSON but set by the list the records come from. A
            // repeated Number keeps the last record.
            foreach (SlotAreaInfo s in JsonConvert.DeserializeObject<List<SlotAreaInfo>>(json))
            {
                s.Direction = dir;
                res[s.Number] = s;
            }
            return res;
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("in_slots_info", JsonConvert.SerializeObject(_inSlotAreasInfo.Values.ToList()));
            info.Add("out_slots_info", JsonConvert.SerializeObject(_outSlotAreasInfo.Values.ToList()));
        }

        /// <summary>
        /// Width 200, height from the header and the longer slot list.
        /// </summary>
        public virtual void UpdateSize()
        {
            width = 200;
            // The slot count is at least 1, so an empty shape still has room for one row. For
            // example, 3 in and 5 out slots give _head_height + _toolbar_height + 4 + 5 slot
            // heights + 2.
            height = _head_height + _toolbar_height + 4 + _slot_height * Math.Max(Math.Max(_inSlotAreasInfo.Count, _outSlotAreasInfo.Count), 1) + 2;
        }

        public override void AlignHeightBySlots()
        {
            if (_inSlotAreasInfo != null) UpdateSize();
            else base.AlignHeightBySlots();
        }

        public void GenerateSlotsAreasByInfo()
        {
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            foreach (SlotAreaInfo s in _inSlotAreasInfo.Values)
                inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, s.Name));
            foreach (SlotAreaInfo s in _outSlotAreasInfo.Values)
                outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, s.Name));
        }

        SortedDictionary<int, SlotAreaInfo> Slots(DrawSlotArea.slot_direction_e dir)
        {
            return dir == DrawSlotArea.slot_direction_e.OUT ? _outSlotAreasInfo : _inSlotAreasInfo;
        }

        public int GetSlotNumberByName(string slotName, DrawSlotArea.slot_direction_e slotDirection)
        {
            foreach (SlotAreaInfo s in Slots(slotDirection).Values)
                if (s.Name == slotName) return s.Number;
            return -1;
        }

        public bool SetExpressionToSlot(string expression, int slotNumber, DrawSlotArea.slot_direction_e slotDirection)
        {
            SlotAreaInfo s;
            if (!Slots(slotDirection).TryGetValue(slotNumber, out s)) return false;
            // The drawn areas are not rebuilt here, because they are labelled only with names.
            s.Expression = expression;
            return true;
        }

        public bool SetNewSlotName(string slotNewName, int slotNumber, DrawSlotArea.slot_direction_e slotDirection)
        {
            SlotAreaInfo s;
            // An empty name is refused, so every slot keeps a label.
            if (string.IsNullOrEmpty(slotNewName) || !Slots(slotDirection).TryGetValue(slotNumber, out s)) return false;
            s.Name = slotNewName;
            GenerateSlotsAreasByInfo();
            return true;
        }

        /// <summary>
        /// Inserts an empty slot at slotNumber; the slots from there on move one number up.
        /// </summary>
        public bool AddSlot(int slotNumber, DrawSlotArea.slot_direction_e slotDirection)
        {
            var list = Slots(slotDirection).Values.ToList();
            // slotNumber may equal the count, which appends the new slot at the end.
            if (slotNumber < 0 || slotNumber > list.Count) return false;
            string prefix = slotDirection == DrawSlotArea.slot_direction_e.OUT ? "OUT_" : "IN_";
            // The new name starts from the count and counts up past names already taken. With
            // IN_0, IN_1 and IN_2 it gives IN_3, but if one of those three slots is already named
            // IN_3, it gives IN_4.
            int n = list.Count;
            while (list.Any(s => s.Name == prefix + n)) n++;
            // Number is left unset here, and Renumber assigns it.
            list.Insert(slotNumber, new SlotAreaInfo { Direction = slotDirection, Name = prefix + n, Expression = "" });
            Renumber(list, slotDirection);
            return true;
        }

        public bool RemoveSlot(int slotNumber, DrawSlotArea.slot_direction_e slotDirection)
        {
            var list = Slots(slotDirection).Values.ToList();
            if (slotNumber < 0 || slotNumber >= list.Count) return false;
            list.RemoveAt(slotNumber);
            Renumber(list, slotDirection);
            return true;
        }

        void Renumber(List<SlotAreaInfo> list, DrawSlotArea.slot_direction_e dir)
        {
            var d = Slots(dir);
            // Clearing and refilling in list order gives the numbers 0 to Count-1 again; removing
            // slot 1 of 0, 1 and 2 turns the old 2 into 1.
            d.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Number = i;
                d.Add(i, list[i]);
            }
            UpdateSize();
            GenerateSlotsAreasByInfo();
        }

        public void CloseEditSlotArea()
        {
            CurrentEditSlot = null;
            CurrentScriptBarEditProcessingSlotNum = -1;
        }
    }
}
