/*
 * Contract for a shape with several input and output slots, each addressed by number plus
 * direction, which can be added, removed, renamed and given an expression, with the slot being
 * edited tracked by number and info.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.Xml.Serialization;

namespace CanvasLib
{
    public interface IShapeMultiExpression
    {
        int GetSlotNumberByName(string slotName, DrawSlotArea.slot_direction_e slotDirection);
        bool SetExpressionToSlot(string expression, int slotNumber, DrawSlotArea.slot_direction_e slotDirection);
        bool AddSlot(int slotNumber, DrawSlotArea.slot_direction_e slotDirection);
        bool RemoveSlot(int slotNumber, DrawSlotArea.slot_direction_e slotDirection);
        void CloseEditSlotArea();
        bool SetNewSlotName(string slotNewName, int slotNumber, DrawSlotArea.slot_direction_e slotDirection);

        /// <summary>
        /// Slot info is keyed by slot number, and a SortedDictionary enumerates it in ascending
        /// number order, e.g. slots 0, 1, 2.
        /// </summary>
        SortedDictionary<int, SlotAreaInfo> OutSlotAreasInfo { get; }
        SortedDictionary<int, SlotAreaInfo> InSlotAreasInfo { get; }
        string title { get; set; }

        int CurrentScriptBarEditProcessingSlotNum { get; set; }
        SlotAreaInfo CurrentEditSlot { get; set; }
    }


}
