namespace CanvasLib
{
    /// <summary>
    /// Name, expression and tooltip of one numbered slot of a multi-expression shape.
    /// </summary>
    public class SlotAreaInfo
    {
        public string Name;
        public string Expression;
        public int Number;
        public string ToolTip;
        public DrawSlotArea.slot_direction_e Direction;
    }
}
