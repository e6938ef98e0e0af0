/*
 * Pairs a WPF KeyEventArgs with the row and column indexes of the grid cell it targets, plus its
 * own Handled flag.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace XSpreadSheet.Grid
{
    /// <summary>
    /// Контейнер для событий, формирующихся в компонентах взаимодействия с сеткой
    /// </summary>
    
    public class CellKeyEventArgs : EventArgs
    {
        public KeyEventArgs OriginEvent { get; set; }
        public int RowInd { get; set; }
        public int ColInd { get; set; }
        /// <summary>
        /// Separate from OriginEvent.Handled: the constructor sets it false, and nothing here links
        /// the two.
        /// </summary>
        public bool Handled { get; set; }
        public CellKeyEventArgs(KeyEventArgs originEvent, int rowInd, int colInd)
        {
            RowInd = rowInd;
            ColInd = colInd;
            OriginEvent = originEvent;
            Handled = false;
        }
    }
}
