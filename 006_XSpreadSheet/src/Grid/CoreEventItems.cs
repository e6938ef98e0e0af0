/*
 * Event-argument classes for grid notifications about viewport moves, focus changes, cell value
 * edits and double clicks. Each holds only public fields. Cell positions default to SPoint(-1,
 * -1), and viewport values default to zero.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace XSpreadSheet.Grid
{
    public class ViewportChangeEventArgs : EventArgs
    {
        public SPoint ViewportPoint = new SPoint(0, 0);
        public SPoint ViewportSize = new SPoint(0, 0);
        /// <summary>
        /// Keyed by column index. It starts empty, so handlers get an empty map rather than null.
        /// </summary>
        public Dictionary<int, double> ColumnOffsets = new Dictionary<int, double>();
        public Dictionary<int, double> RowsOffsets = new Dictionary<int, double>();
        public double VerticalOffsetPx = 0;
    }

    public class FocusPointChangeEventArgs : EventArgs
    {
        public SPoint OldPoint = new SPoint(-1, -1);
        public SPoint NewPoint = new SPoint(-1, -1);
    }

    public class CellValueChangeEventArgs : EventArgs
    {
        public SPoint Cell = new SPoint(-1, -1);
        public string oldValue;
        public string newValue;
    }

    public class DblClickEventArgs : EventArgs
    {
        public SPoint Point = new SPoint(-1, -1);
        public Point MousePoint = new Point(-1, -1);
    }
}
