/*
 * Lets other code drive a form that has a left and a right panel of slots. Callers can map a mouse
 * position to a slot index, get a slot's point, and glow one slot or all of them. They can also
 * read the slots as string pairs and set a slot's expression by index. MapAllToOutput takes an
 * IShape.
 */
namespace SolmeNex.Interfaces
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    public interface IDataQueryForm
    {
        double LeftSlotPanelWidth { get; }

        double LeftSlotPanelHeight { get; }

        double RightSlotPanelWidth { get; }

        double RightSlotPanelHeight { get; }

        /// <summary>
        /// Each side offers the index either from a mouse event or from raw coordinates.
        /// </summary>
        int GetLeftSlotPanelSlotIdx(MouseEventArgs e);

        int GetLeftSlotPanelSlotIdx(double mx, double my);

        int GetRightSlotPanelSlotIdx(MouseEventArgs e);

        int GetRightSlotPanelSlotIdx(double mx, double my);

        Point GetLeftSlotPanelPoint(int idx);

        Point GetRightSlotPanelPoint(int idx);

        void GlowLeftSlotPanelSlot(int idx, bool isGlowed);

        void GlowRightSlotPanelSlot(int idx, bool isGlowed);

        void GlowAllLeftSlotPanelSlots(bool isGlowed);

        void GlowAllRightSlotPanelSlots(bool isGlowed);

        List<KeyValuePair<string, string>> GetLeftPanelSlots();

        List<KeyValuePair<string, string>> GetRightPanelSlots();

        bool SetLeftPanelSlotExpression(int idx, string expression);

        bool SetRightPanelSlotExpression(int idx, string expression);

        void MapAllToOutput(IShape shape);
    }
}
