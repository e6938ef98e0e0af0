using System;
using System.Collections.Generic;
using System.Linq;

namespace XSpreadSheet.Grid
{
    /// <summary>
    ///     Desctiption: Sparse two-dimensional metrics. Initially created for caching purposes.
    ///                  Used in grid for caching Column and Row sizess and positions.
    /// </summary>
    /// <typeparam name="TValue">Template of  values stored into matrix</typeparam>
    internal class CellsMatrix<TValue>
    {
        //collection of rows indexed by row number. 
        //Every row is a collection indexed by item number which keeps sorted its values
        //_rows[row][column]
        private Dictionary<int/*row*/, Dictionary<int/*column*/, TValue>> _rowsCash = new Dictionary<int, Dictionary<int, TValue>>();

        //collection of columns indexed by column number. 
        //Every column is a collection indexed by item number which keeps sorted its values
        //_columns[column][row]
        private Dictionary<int/*column*/, Dictionary<int/*row*/, TValue>> _columnsCash = new Dictionary<int, Dictionary<int, TValue>>();

        /// <summary>
        /// Each column index maps to its current sort state; SortColumn keeps at most one column in
        /// ASC or DESC at a time, because any other sorted column is reset to Initial before a new
        /// sort is applied.
        /// </summary>
        protected Dictionary<int /*column number*/, SortColumnState /*sort state*/> _sortColumnsInfo = new Dictionary<int, SortColumnState>();
        /// <summary>
        /// Column indices for which IsSortingEnabled returns false. DisableSort and EnableSort only
        /// add or remove entries here and never change the data or the sort state.
        /// </summary>
        private List<int> sortingLock = new List<int>();

        /// <summary>
        /// Здесь храним таблицу значений до начала применения сортировки, если у нас была хотя бы одна сортировка
        /// </summary>
        protected Dictionary<int/*column*/, Dictionary<int/*row*/, TValue>> _colsCachBeforeSort = null;

        /// <summary>
        /// Здесь храним таблицу значений до начала применения сортировки, если у нас была хотя бы одна сортировка
        /// </summary>
        protected Dictionary<int/*row*/, Dictionary<int/*column*/, TValue>> _rowsCachBeforeSort = null;

        /// <summary>
        /// Для оптимизации операций отрисовки невидимых блоков при сортировке
        /// </summary>
        protected Dictionary<int/*row idx After sorting*/,
                             int/*row idx before sorting*/> _sortMovementsInfoASC =
                    new Dictionary<int, int>();
        /// <summary>
        /// Each row index before the DESC sort maps to its position after it (index 7 landing at
        /// position 0 stores 7 -&gt; 0), despite the field comment. The map is rebuilt on every
        /// DESC sort.
        /// </summary>
        protected Dictionary<int/*row idx After sorting*/,
                             int/*row idx before sorting*/> _sortMovementsInfoDESC =
                    new Dictionary<int, int>();

        public CellsMatrix()
        { }

        /// <summary>
        /// Empty inner dictionaries are created up front for row indices 0..reservedRows-1 and
        /// column indices 0..reservedColumns-1. This makes GetMax report those sizes even before
        /// any value is stored.
        /// </summary>
        public CellsMatrix(int reservedColumns, int reservedRows)
        {
            for (int i = 0; i < reservedRows; i++)
                _rowsCash.Add(i, new Dictionary<int, TValue>(reservedColumns));

            for (int i = 0; i < reservedColumns; i++)
                _columnsCash.Add(i, new Dictionary<int, TValue>(reservedRows));
        }

        /// <summary>
        /// The finalizer only clears and drops references to the caches. It runs on the finalizer
        /// thread, so it must not touch anything outside this object.
        /// </summary>
        ~CellsMatrix()
        {
            //clear rows
            foreach (var kv in _rowsCash)
                kv.Value.Clear();
            _rowsCash.Clear();
            _rowsCash = null;

            if (_rowsCachBeforeSort != null)
            {
                //clear rows
                foreach (var kv in _rowsCachBeforeSort)
                    kv.Value.Clear();
                _rowsCachBeforeSort.Clear();
                _rowsCachBeforeSort = null;
            }

            //clear columns
            foreach (var kv in _columnsCash)
                kv.Value.Clear();
            _columnsCash.Clear();
            _columnsCash = null;

            if (_colsCachBeforeSort != null)
            {
                //clear columns
                foreach (var kv in _colsCachBeforeSort)
                    kv.Value.Clear();
                _colsCachBeforeSort.Clear();
                _colsCachBeforeSort = null;
            }
        }

        /// <summary>
        /// The indexer takes column first and row second. A read never fails: a missing cell, or
        /// one holding null, returns a new TValue built by Activator.CreateInstance, so TValue
        /// needs a public parameterless constructor. A string TValue has none, so such a read would
        /// throw.
        /// </summary>
        public TValue this[int column, int row]
        {
            get
            {
                if (_columnsCash.ContainsKey(column))
                {
                    Dictionary<int, TValue> c = _columnsCash[column];
                    if (c.ContainsKey(row) && c[row] != null)
                    {
                        return c[row];
                    }
                    else
                    {
                        return (TValue)Activator.CreateInstance(typeof(TValue));
                    }
                }
                else
                {
                    return (TValue)Activator.CreateInstance(typeof(TValue));
                }
            }
            // A write goes into both the row cache and the column cache. The two must always hold
            // the same cells, because reads use columns while GetRow, LastColumn and the row edits
            // use rows.
            set
            {
                if (_rowsCash.ContainsKey(row))
                {
                    Dictionary<int, TValue> r = _rowsCash[row];
                    r[column] = value;
                }
                else
                {
                    var newCol = new Dictionary<int, TValue>();
                    _rowsCash.Add(row, newCol);
                    newCol.Add(column, value);
                }

                if (_columnsCash.ContainsKey(column))
                {
                    Dictionary<int, TValue> c = _columnsCash[column];
                    c[row] = value;
                }
                else
                {
                    var newRow = new Dictionary<int, TValue>();
                    newRow.Add(row, value);
                    _columnsCash.Add(column, newRow);
                }
            }
        }

        /// <summary>
        /// This checks only the column cache, so it reports true for a stored cell even when its
        /// value is null.
        /// </summary>
        public bool Contains(int column, int row)
        {
            if (_columnsCash.ContainsKey(column))
                return _columnsCash[column].ContainsKey(row);
            else
                return false;
        }

        /// <summary>
        /// The cell is removed from both caches. The row and column entries are kept even when they
        /// become empty, so GetMax still counts them.
        /// </summary>
        public void RemoveAt(int column, int row)
        {
            if (_rowsCash.ContainsKey(row))
            {
                Dictionary<int, TValue> r = _rowsCash[row];
                r.Remove(column);
            }
            

            if (_columnsCash.ContainsKey(column))
            {
                Dictionary<int, TValue> c = _columnsCash[column];
                c.Remove(row);
            }
        }

        public bool IsRowNotEmpty(int row)
        {
            if (_rowsCash.ContainsKey(row))
                return _rowsCash[row].Count != 0;
            else
                return false;
        }

        /// <summary>
        /// Unlike IsRowNotEmpty, this counts only CellInfo values whose Text is not "" or whose
        /// Settings.Lookup_show is set. For any other TValue the method always returns false.
        /// </summary>
        public bool IsColumnNotEmpty(int column)
        {
            if (_columnsCash.ContainsKey(column))
                return _columnsCash[column].Any(x=>x.Value is CellInfo && ((x.Value as CellInfo).Text != ""||(x.Value as CellInfo).Settings.Lookup_show));
            else
                return false;
        }

        /// <summary>
        /// This returns 0 both for an absent or empty column and for a column whose only cell is in
        /// row 0, so callers cannot tell these cases apart.
        /// </summary>
        public int LastRow(int column)
        {
            if (!_columnsCash.ContainsKey(column)) return 0;
            else
            if (_columnsCash[column].Count == 0) return 0;
            else
                return _columnsCash[column].Keys.Max();
        }

        public int LastColumn(int row)
        {
            if (!_rowsCash.ContainsKey(row)) return 0;
            else
                if (_rowsCash[row].Count == 0) return 0;
            else
                return _rowsCash[row].Keys.Max();
        }

        /// <summary>
        /// GetMax reports the highest column and row keys in the caches. Empty inner dictionaries
        /// still count, so these are the maximum indices ever touched, not a count of cells.
        /// </summary>
        public SPoint GetMax()
        {
            return new SPoint(0, 0) { column = _columnsCash.Any() ? _columnsCash.Keys.Max() : 0, row = _rowsCash.Any() ? _rowsCash.Keys.Max() : 0 };
        }

        /// <summary>
        /// This returns the live row dictionary, not a copy. Editing it directly would put it out
        /// of step with the column cache, so writes should go through the indexer or SetRow.
        /// </summary>
        public Dictionary<int, TValue> GetRow(int row)
        {
            if (_rowsCash.ContainsKey(row))
                return _rowsCash[row];
            else
                return new Dictionary<int, TValue>();
        }

        /// <summary>
        /// The keys are copied to a list first because RemoveAt changes the very dictionary GetRow
        /// returned; enumerating it while removing would throw.
        /// </summary>
        public void SetRow(int row, Dictionary<int,TValue> newVal)
        {
            List<int> keys = GetRow(row).Select(x=>x.Key).ToList();
            foreach (var el in keys)
                RemoveAt(el, row);
            foreach (var el in newVal)
                this[el.Key, row] = el.Value;
        }

        public Dictionary<int, TValue> GetColumn(int column)
        {
            if (_columnsCash.ContainsKey(column))
                return _columnsCash[column];
            else
                return new Dictionary<int, TValue>();
        }

        internal bool IsSortingEnabled(int colIdx)
        {
            return !sortingLock.Contains(colIdx);
        }
        internal void DisableSort(int colIdx)
        {
            if (!sortingLock.Contains(colIdx))
                sortingLock.Add(colIdx);
        }

        internal void EnableSort(int colIdx)
        {
            if (sortingLock.Contains(colIdx))
                sortingLock.Remove(colIdx);   
        }



        public SortColumnState GetSortStateOfColumn(int colIdx)
        {
            if (_sortColumnsInfo.ContainsKey(colIdx))
            {
                return _sortColumnsInfo[colIdx];
            }
            else
            {
                return SortColumnState.Initial;
            }
        }

        /// <summary>
        /// This returns the first column found in the given state, or -1 if none is. Dictionary
        /// enumeration order decides which one wins when several match.
        /// </summary>
        public int GetSortedColumnByState(SortColumnState scs)
        {
            int res = -1;
            if (_sortColumnsInfo != null)
                foreach (var p in _sortColumnsInfo)
                    if (p.Value == scs)
                    {
                        res = p.Key;
                        break;
                    }
            return res;
        }

        public int GetSortedColumn()
        {
            int res = -1;
            if (_sortColumnsInfo != null)
                foreach (var p in _sortColumnsInfo)
                    if (p.Value == SortColumnState.ASC || p.Value == SortColumnState.DESC)
                    {
                        res = p.Key;
                        break;
                    }
            return res;
        }

        /// <summary>
        /// Only the single ASC or DESC column is restored. Other columns already in Initial stay as
        /// they are.
        /// </summary>
        public void ResetSort()
        {
            int sortedColumn = GetSortedColumn();
            if (sortedColumn != -1)
            {
                MakeInitialSortColumn(sortedColumn);
                _sortColumnsInfo[sortedColumn] = SortColumnState.Initial;
            }
        }
        
        /// <summary>
        /// Сортировка колонки с учетом уже отсортированных колонок (аналогична Excel):
        ///     - если сортируется колонка, отличная от уже отсортированной, то
        ///           сначала её вернуть в исходное состояние, потом провести новую сортировку
        ///     - колонки для сортировки можно выбирать любые, как в Excel
        /// </summary>
        /// <param name="colIdx">Индекс колонки для сортировки</param>
        /// <param name="state">Статус сортировки (если задан, то применить конкретную сортировку, если - undefined, то следующую)
        ///                     в соответствии с циклом
        /// </param>
        public void SortColumn(int colIdx, SortColumnState state = SortColumnState.Undefined)
        {            
            //если сортируем какую-то другую колонку, отличную от той, для которой уже был применен алгоритм сортировки,
            //то нужно вернуть ее в исходное состояние для того, чтобы могла быть проведена следующая сортировка
            int sortedColumn = GetSortedColumn();
            // Only one column can be sorted at a time. The previously sorted column is restored to
            // the original row order before this one is sorted, so the two sorts never stack.
            if (sortedColumn != -1 && sortedColumn != colIdx)
            {
                MakeInitialSortColumn(sortedColumn);
                _sortColumnsInfo[sortedColumn] = SortColumnState.Initial;
            }


            //если state определен, то сортированная колонка должна быть равна статусу state
            if (state == SortColumnState.Undefined) //статус не определен, то выбрать следующую сортировку в цикле: ASC DESC Initial
            {
                //1) Первая сортировка ASC
                if (!_sortColumnsInfo.ContainsKey(colIdx) ||
                     (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.Initial))
                {
                    // A column that is absent from the map or in Initial state starts the cycle.
                    // With no explicit state, repeated calls go ASC, then DESC, then Initial.
                    MakeASCSortColumn(colIdx);
                    if (!_sortColumnsInfo.ContainsKey(colIdx))
                        _sortColumnsInfo.Add(colIdx, SortColumnState.ASC);
                    else
                        _sortColumnsInfo[colIdx] = SortColumnState.ASC;
                }
                //2) Вторая сортировка DESC
                else
                if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.ASC)
                {
                    MakeDESCSortColumn(colIdx);
                    _sortColumnsInfo[colIdx] = SortColumnState.DESC;
                }
                else
                //3) Третья сортировка Initial
                {
                    // This branch catches every other stored state, including Undefined, and
                    // always ends in Initial.
                    MakeInitialSortColumn(colIdx);
                    if (!_sortColumnsInfo.ContainsKey(colIdx))
                        _sortColumnsInfo.Add(colIdx, SortColumnState.Initial);
                    else
                        _sortColumnsInfo[colIdx] = SortColumnState.Initial;                    
                }
            }
            else //статус определен, то отсортировать сразу так, как нужно для соответствия статусу
            {
                // An explicit state is reached by stepping through the cycle, using recursion
                // where a step is skipped. For example, a request for ASC on a DESC column goes
                // DESC -> Initial -> ASC.
                switch (state)
                {
                    case SortColumnState.ASC :
                        if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.ASC)
                        {
                            break;
                        }
                        if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.DESC)
                        {
                            // The later Initial check sees ASC after these two calls and does
                            // nothing. A column not yet in _sortColumnsInfo is treated as Initial.
                            SortColumn(colIdx, SortColumnState.Initial);
                            SortColumn(colIdx, SortColumnState.ASC);
                        }
                        if (!_sortColumnsInfo.ContainsKey(colIdx) || _sortColumnsInfo[colIdx] == SortColumnState.Initial)
                        {
                            MakeASCSortColumn(colIdx);
                            if (!_sortColumnsInfo.ContainsKey(colIdx))
                                _sortColumnsInfo.Add(colIdx, SortColumnState.ASC);
                            else
                                _sortColumnsInfo[colIdx] = SortColumnState.ASC;
                        }
                        break;
                    case SortColumnState.DESC: //1) если эта колонка уже отсортирована
                        if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.DESC)
                        {
                            break;
                        }
                        //2) если колонка по умолчанию, то отсоритировать сразу два раза (ASC в DESC), чтобы юзер сразу увидел отсортиованные данные
                        if (!_sortColumnsInfo.ContainsKey(colIdx) || _sortColumnsInfo[colIdx] == SortColumnState.Initial)
                        {
                            // A column missing from _sortColumnsInfo is treated as Initial.
                            SortColumn(colIdx, SortColumnState.ASC);
                            SortColumn(colIdx, SortColumnState.DESC);
                        }
                        //3) если отсортирована по возрастанию, то отсортировать уже по убыванию
                        if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.ASC)
                        {
                            MakeDESCSortColumn(colIdx);
                            _sortColumnsInfo[colIdx] = SortColumnState.DESC;
                        }
                        break;
                    case SortColumnState.Initial:   //1) если эта колонка уже по умолчанию
                        if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.Initial)
                        {
                            break;
                        }
                        //2) если отсортирована по возрастанию, то для того, чтобы юзер сразу увидел результат,
                        //   сначала сортируем по убыванию, а затем по умолчанию
                        if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.ASC)
                        {
                            // Going back to Initial passes through DESC, so the move always starts
                            // from a state the restore code expects.
                            SortColumn(colIdx, SortColumnState.DESC);
                            SortColumn(colIdx, SortColumnState.Initial);
                        }
                        //3) если отсортирована по убыванию, то отсортировать по умолчанию
                        if (_sortColumnsInfo.ContainsKey(colIdx) && _sortColumnsInfo[colIdx] == SortColumnState.DESC)
                        {
                            MakeInitialSortColumn(colIdx);
                            if (!_sortColumnsInfo.ContainsKey(colIdx))
                                _sortColumnsInfo.Add(colIdx, SortColumnState.Initial);
                            else
                                _sortColumnsInfo[colIdx] = SortColumnState.Initial;
                        }                        
                        break;
                }//switch
            }//else
        }
        /// <summary>
        ///     Отсортировать колонку в состояние по умолчанию (по номерам строк)
        /// </summary>
        /// <param name="colIdx">Индекс колонки</param>
        protected void MakeInitialSortColumn(int colIdx)
        {
            //отсортированная колонка (для этого создабться новый временный словарь в котором уже будет 
            //соблюдаться порядок ключей по порядку) и возвращать этот словарь
            Dictionary<int/*column id*/, Dictionary<int/*row id*/, TValue> /*cell value*/>
                _columnsCashTemp = new Dictionary<int, Dictionary<int, TValue>>();

            int newRowsBase = _columnsCash.Values.SelectMany(c => c.Values).OfType<CellInfo>()
                .Select(c => c.BeforeSortRowInd).DefaultIfEmpty(-1).Max() + 1;
            // A row takes the original row that one of its cells remembers. Rows where no cell
            // does (typed while sorted) go after all known rows, in their present order.
            Dictionary<int/*row id*/, int/*row id before sort*/> rowsBeforeSort = new Dictionary<int, int>();
            foreach (var row in _rowsCash.OrderBy(x => x.Key))
            {
                int known = row.Value.Values.OfType<CellInfo>().Select(c => c.BeforeSortRowInd).DefaultIfEmpty(-1).Max();
                if (known == -1 && row.Value.Values.OfType<CellInfo>().Any()) known = newRowsBase++;
                rowsBeforeSort.Add(row.Key, known);
            }

            foreach (var column in _columnsCash)
            {
                Dictionary<int/*row id*/, TValue /*cell value*/> 
                    columnTemp = new Dictionary<int, TValue>();

                foreach (var el in column.Value)
                {
                    //записываем значения, зная, где они были раньше до сортировки
                    if (el.Value is CellInfo)
                    {
                        // Each CellInfo remembers the row it came from. Cells that are still at
                        // -1 take the original row of their row, found above.
                        int ind = (el.Value as CellInfo).BeforeSortRowInd;
                        if (ind == -1)
                            ind = rowsBeforeSort.GetDefaultedValue<int, int>(el.Key, -1);
                        // Cells with a known original row are added to the restored matrix.
                        if (ind != -1)
                            columnTemp.Add(ind, _columnsCash[column.Key].GetDefaultedValue<int, TValue>(el.Key, default(TValue)));
                    }
                }

                _columnsCashTemp.Add(column.Key, columnTemp);
            }

            // The whole column matrix is replaced, and the row cache is rebuilt from it so the two
            // stay in step.
            _columnsCash = _columnsCashTemp;

            //соответственно надо сгенерировать Строки
            GenerateRowsCachByColumnsCach();

            //после сортировки, если это дефолтный метод сортировки, ставим значения до сортировки в nil
            //т.е. удаляем
            _colsCachBeforeSort = null;
            // Clearing the snapshots lets the next ASC or DESC sort take a fresh one.
            _rowsCachBeforeSort = null;
        }

        private void AddRowsWithoutValue(List<KeyValuePair<int, TValue>> colList, int colIdx)
        {
            Dictionary<int, TValue> col = GetColumn(colIdx);
            foreach (var r in _rowsCash.OrderBy(x => x.Key))
                if (r.Value.Count != 0 && !col.ContainsKey(r.Key))
                    colList.Add(new KeyValuePair<int, TValue>(r.Key, default(TValue)));
        }

        protected void MakeASCSortColumn(int colIdx)
        {
            _sortMovementsInfoASC = new Dictionary<int, int>();

            //если первый раз сортируем, то
            if (_colsCachBeforeSort == null && _rowsCachBeforeSort == null)
            {
                // Only the references are saved, not copies. Because the sort below builds new
                // dictionaries, these snapshots keep the pre-sort matrix unchanged.
                _colsCachBeforeSort = _columnsCash;
                _rowsCachBeforeSort = _rowsCash;
            }        

            //создается новый список из пар указанной колонки
            //создатеся новый список для того, чтобы использовать классный метод Sort
            List<KeyValuePair<int /*ID строки */, TValue /* Значение в этой ячейке */>> 
                colList = null;

            if (_columnsCash == null || !_columnsCash.ContainsKey(colIdx))
                colList = new List<KeyValuePair<int, TValue>>();
            else
                colList = _columnsCash[colIdx].ToList();

            //сортируем список колонки
            colList.Sort(delegate(KeyValuePair<int, TValue> firstPair, KeyValuePair<int, TValue> nextPair)
            {
                // Values are compared by their ToString text, ordinal by culture and not numeric.
                // For example, "10" sorts before "9".
                string first = firstPair.Value == null ? "" : firstPair.Value.ToString();
                string next = nextPair.Value == null ? "" : nextPair.Value.ToString();
                //для вычислений в конце ячейки
                if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(next))
                {
                    // Non-empty values starting with '/' always go to the end, after all other
                    // text, whatever the string order.
                    if (first[0] == '/' && next[0] != '/') //ушла в конец
                    {
                        return 1;
                    }
                    else if (first[0] != '/' && next[0] == '/')//ушла в конец
                    {
                        return -1;
                    }
                }
                return first.CompareTo(next);
            });
            AddRowsWithoutValue(colList, colIdx);

            //формируем для каждой колонки новый список, согласно порядку отсортированных значений в колонке колонка
            Dictionary<int /*ID колонки*/, Dictionary<int /*ID строки */, TValue /* Значение в этой ячейке */>> 
                _columnsCashTemp = new Dictionary<int, Dictionary<int, TValue>>();

            foreach (var column in _columnsCash)
            {
                //временная колонка с указанными позициями
                Dictionary<int /*ID строки */, TValue /* Значение в этой ячейке */> columnTemp = new Dictionary<int, TValue>();

                //позиция определенная сначала - начиная с 0
                int index = 0;

                // Every column is rebuilt in the sort column's order, and rows are packed to 0, 1,
                // 2 and so on. Rows that have no cell in the sort column come after the sorted
                // ones.
                foreach (var el in colList)
                {
                    //если для данного индекса не существует в этой строке значения, то его не устанавливаем
                    if (_columnsCash[column.Key].GetDefaultedValue<int, TValue>(el.Key, default(TValue)) != null)
                    {
                        //следующие операции нужны для того, чтобы в случае перезагрузки приложения закэши не восстанавливались некорректно, откуда следует
                        //что нужно залезать туда, откуда производилась загрузка данных
                        if (_columnsCash[column.Key][el.Key] is CellInfo)
                            (_columnsCash[column.Key][el.Key] as CellInfo).BeforeSortRowInd = el.Key;

                        //назначаем для колонки новый список
                        columnTemp.Add(index, _columnsCash[column.Key].GetDefaultedValue<int, TValue>(el.Key, default(TValue)));
                    }
                    // Each row index before the ASC sort maps to its position after it. For
                    // example, row 5 sorted first stores 5 -> 0.
                    if (!_sortMovementsInfoASC.ContainsKey(el.Key))
                        _sortMovementsInfoASC.Add(el.Key /*old sort index*/, index /*new sorted index*/);

                    index++;
                }

                //присваиваем позиции строк
                _columnsCashTemp.Add(column.Key, columnTemp);

            }//for columns
                        

            //присваиваем временную матрицу столбцов основной
            _columnsCash = _columnsCashTemp;

            //соответственно надо сгенерировать Строки
            GenerateRowsCachByColumnsCach();
        }

        protected void MakeDESCSortColumn(int colIdx)
        {
            _sortMovementsInfoDESC = new Dictionary<int, int>();

            //если первый раз сортируем, то
            if (_colsCachBeforeSort == null && _rowsCachBeforeSort == null)
            {
                _colsCachBeforeSort = _columnsCash;
                _rowsCachBeforeSort = _rowsCash;
            }

            //создается новый список из пар указанной колонки
            //создатеся новый список для того, чтобы использовать классный метод Sort
            List<KeyValuePair<int /*ID строки */, TValue /* Значение в этой ячейке */>>
                colList = null;

            if (_columnsCash == null || !_columnsCash.ContainsKey(colIdx))
                colList = new List<KeyValuePair<int, TValue>>();
            else
                colList = _columnsCash[colIdx].ToList();

            //сортируем список колонки
            colList.Sort(delegate(KeyValuePair<int, TValue> firstPair, KeyValuePair<int, TValue> nextPair)
            {
                // The text comparison is reversed compared with ASC, but values starting with '/'
                // still come first here, unlike ASC where they go last.
                string first = firstPair.Value == null ? "" : firstPair.Value.ToString();
                string next = nextPair.Value == null ? "" : nextPair.Value.ToString();
                //для вычислений в конце ячейки
                if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(next))
                {
                    if (first[0] == '/' && next[0] != '/') //ушла в конец
                    {
                        return -1;
                    }
                    else if (first[0] != '/' && next[0] == '/') //ушла в конец
                    {
                        return 1;
                    }
                }
                return next.CompareTo(first);
            });
            AddRowsWithoutValue(colList, colIdx);

            //формируем для каждой колонки новый список, согласно порядку отсортированных значений в колонке колонка
            Dictionary<int /*ID колонки*/, Dictionary<int /*ID строки */, TValue /* Значение в этой ячейке */>>
                _columnsCashTemp = new Dictionary<int, Dictionary<int, TValue>>();

            foreach (var column in _columnsCash)
            {
                //временная колонка с указанными позициями
                Dictionary<int /*ID строки */, TValue /* Значение в этой ячейке */> columnTemp = new Dictionary<int, TValue>();

                //позиция определенная сначала - начиная с 0
                int index = 0;

                // Unlike the ASC pass, BeforeSortRowInd is not set here. Restoring the original
                // order therefore depends on the values an earlier ASC pass left on the cells.
                foreach (var el in colList)
                {
                    //если для данного индекса не существует в этой строке значения, то его не устанавливаем
                    if (_columnsCash[column.Key].GetDefaultedValue<int, TValue>(el.Key, default(TValue)) != null)
                    {
                        //назначаем для колонки новый список
                        columnTemp.Add(index, _columnsCash[column.Key].GetDefaultedValue<int, TValue>(el.Key, default(TValue)));
                    }
                    if (!_sortMovementsInfoDESC.ContainsKey(el.Key))
                        _sortMovementsInfoDESC.Add(el.Key /*old sort index*/, index /*new sorted index*/);

                    index++;
                }

                //присваиваем позиции строк
                _columnsCashTemp.Add(column.Key, columnTemp);

            }//for columns

            //присваиваем временную матрицу столбцов основной
            _columnsCash = _columnsCashTemp;

            //соответственно надо сгенерировать Строки
            GenerateRowsCachByColumnsCach();
        }


        /// <summary>
        /// The row cache is rebuilt only from column data, so rows and columns that hold no cells
        /// disappear from it.
        /// </summary>
        public void GenerateRowsCachByColumnsCach()
        {
            Dictionary<int /*ID строки */, Dictionary<int /*ID колонки*/, TValue /* Значение в этой ячейке */>>
                _rowsCashTemp = new Dictionary<int, Dictionary<int, TValue>>();

            foreach (var column in _columnsCash)
            {
                foreach (var _row in column.Value)
                {
                    int rowInd = _row.Key;
                    if (!_rowsCashTemp.ContainsKey(rowInd))
                    {
                        Dictionary<int /*ID колонки*/, TValue /* Значение в этой ячейке */>
                            rowTemp = new Dictionary<int, TValue>();
                        _rowsCashTemp.Add(rowInd, rowTemp);
                    }

                    //присваиваем позиции колонок
                    _rowsCashTemp[rowInd].Add(column.Key, column.Value[rowInd]);
                }
            }

            _rowsCash = _rowsCashTemp;            
        }



        //-------------------------------------------------------DATA EDITING-------------------------------------------------------
        //добавление строки
        public void InsertRow(int newIdx, int howMany = 1)
        {
            var d = new Dictionary<int, Dictionary<int, TValue>>();

            //учитываем то, что сама строка в индексации будет перемещена
            foreach (var rr in _rowsCash)
            {
                if (rr.Key < newIdx)
                    d.Add(rr.Key, rr.Value);
                else
                    d.Add(rr.Key + howMany, rr.Value);
            }

            _rowsCash = d;

            //нужно перепроиндексировать ВСЕ столбцы, т.е. индексы их содержимого
            for (int i = 0; i < _columnsCash.Count; i++)
            {
                var colNew = new Dictionary<int, TValue>();

                // ElementAt(i) walks the dictionary for every column, so this loop costs time
                // proportional to the square of the column count. Assigning to an existing key
                // keeps the element order, so the index i stays valid.
                foreach (var cc in _columnsCash.ElementAt(i).Value)
                {
                    if (cc.Key < newIdx)
                        colNew.Add(cc.Key, cc.Value);
                    else
                        colNew.Add(cc.Key + howMany, cc.Value);
                }

                _columnsCash[_columnsCash.ElementAt(i).Key] = colNew;
            }
        }//insert row

        //добавление колонки
        public void InsertColumn(int newIdx, int howMany = 1)
        {
            var d = new Dictionary<int, Dictionary<int, TValue>>();

            //учитываем то, что сама колонка в индексации будет перемещена
            foreach (var cc in _columnsCash)
            {
                if (cc.Key < newIdx)
                    d.Add(cc.Key, cc.Value);
                else
                    d.Add(cc.Key + howMany, cc.Value);
            }

            _columnsCash = d;

            //нужно перепроиндексировать ВСЕ строки, т.е. индексы их содержимого
            for (int i = 0; i < _rowsCash.Count; i++)
            {
                var rowNew = new Dictionary<int, TValue>();

                foreach (var rr in _rowsCash.ElementAt(i).Value)
                {
                    if (rr.Key < newIdx)
                        rowNew.Add(rr.Key, rr.Value);
                    else
                        rowNew.Add(rr.Key + howMany, rr.Value);
                }

                _rowsCash[_rowsCash.ElementAt(i).Key] = rowNew;

            }
        }//insert column

        //удаление строки
        public void RemoveRow(int idx)
        {
            // Row idx is dropped from both caches, and every row after it moves up by one. For
            // example, removing row 2 turns row 5 into row 4.
            var d = new Dictionary<int, Dictionary<int, TValue>>();

            //учитываем то, что сама строка в индексации будет перемещена
            foreach (var rr in _rowsCash)
            {
                if (rr.Key < idx)
                    d.Add(rr.Key, rr.Value);
                else if (rr.Key != idx)
                    d.Add(rr.Key - 1, rr.Value);
            }

            _rowsCash = d;

            //нужно перепроиндексировать ВСЕ столбцы, т.е. индексы их содержимого
            for (int i = 0; i < _columnsCash.Count; i++)
            {
                var colNew = new Dictionary<int, TValue>();

                foreach (var cc in _columnsCash.ElementAt(i).Value)
                {
                    if (cc.Key < idx)
                        colNew.Add(cc.Key, cc.Value);
                    else if (cc.Key != idx)
                        colNew.Add(cc.Key - 1, cc.Value);
                }

                _columnsCash[_columnsCash.ElementAt(i).Key] = colNew;
            }
        }

        //удаление колонки
        public void RemoveColumn(int idx)
        {
            // Column idx is dropped from both caches, and every column after it moves left by one.
            var d = new Dictionary<int, Dictionary<int, TValue>>();

            //учитываем то, что сама колонка в индексации будет перемещена
            foreach (var cc in _columnsCash)
            {
                if (cc.Key < idx)
                    d.Add(cc.Key, cc.Value);
                else if (cc.Key != idx)
                    d.Add(cc.Key - 1, cc.Value);
            }

            _columnsCash = d;

            //нужно перепроиндексировать ВСЕ строки, т.е. индексы их содержимого
            for (int i = 0; i < _rowsCash.Count; i++)
            {
                var rowNew = new Dictionary<int, TValue>();

                foreach (var rr in _rowsCash.ElementAt(i).Value)
                {
                    if (rr.Key < idx)
                        rowNew.Add(rr.Key, rr.Value);
                    else if (rr.Key != idx)
                        rowNew.Add(rr.Key - 1, rr.Value);
                }

                _rowsCash[_rowsCash.ElementAt(i).Key] = rowNew;
            }
        }
      
    }//class CellMatrix
}//namespace
