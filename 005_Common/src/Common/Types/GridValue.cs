using System.Collections.Generic;
using UnityEngine;
using Grid = Behaviour.Grid;

namespace Common.Types
{
    /// <summary>
    /// Occupancy of a grid's cells: each cell holds the value placed over it, or null. Positions
    /// are cells with y counted down from the top row; cells outside the grid are never free.
    /// </summary>
    public class GridValue<T> where T : class, IGridValue
    {
        private readonly T[,] cells;

        public int Columns => cells.GetLength(0);
        private int Rows => cells.GetLength(1);

        public GridValue(Grid grid)
        {
            cells = new T[Mathf.Max(0, grid.columns), Mathf.Max(0, grid.rows)];
        }

        /// <summary>
        /// Null outside the grid.
        /// </summary>
        public T Get(Vector2Int position)
        {
            return IsInside(position.x, position.y) ? cells[position.x, position.y] : null;
        }

        /// <summary>
        /// Takes the subGrid's cells from position, over whatever they held; cells outside the grid
        /// are skipped.
        /// </summary>
        public void Put(Vector2Int position, Grid subGrid, T value)
        {
            for (var x = position.x; x < position.x + subGrid.columns; x++)
            for (var y = position.y; y < position.y + subGrid.rows; y++)
                if (IsInside(x, y))
                    cells[x, y] = value;
        }

        /// <summary>
        /// Clears every cell holding value; false when it held none.
        /// </summary>
        public bool Remove(T value)
        {
            var removed = false;
            for (var x = 0; x < Columns; x++)
            for (var y = 0; y < Rows; y++)
                if (cells[x, y] == value)
                {
                    cells[x, y] = null;
                    removed = true;
                }

            return removed;
        }

        /// <summary>
        /// A cell counts as free when empty or when its value says it leaves the cell free.
        /// </summary>
        public bool IsFree(Vector2Int position, Grid subGrid)
        {
            for (var x = position.x; x < position.x + subGrid.columns; x++)
            for (var y = position.y; y < position.y + subGrid.rows; y++)
                if (!IsInside(x, y) || (cells[x, y] != null && !cells[x, y].IsGridValueFree()))
                    return false;

            return true;
        }

        /// <summary>
        /// First free position for subGrid fully inside placeGrid (its offset included). Rows are
        /// tried from the top for TOP and otherwise from the bottom, where objects rest by
        /// default; in each row columns go from the left, the right or the centre outwards. Null
        /// when nothing fits.
        /// </summary>
        public Vector2Int? FindFreePosition(Grid placeGrid, Grid subGrid, VerticalPositionKind vertical, HorizontalPositionKind horizontal)
        {
            var lastX = placeGrid.offset.x + placeGrid.columns - subGrid.columns;
            var lastY = placeGrid.offset.y + placeGrid.rows - subGrid.rows;
            foreach (var y in Order(placeGrid.offset.y, lastY, vertical == VerticalPositionKind.TOP ? -1 : 1))
            foreach (var x in Order(placeGrid.offset.x, lastX, (int) horizontal))
            {
                var position = new Vector2Int(x, y);
                if (IsFree(position, subGrid))
                    return position;
            }

            return null;
        }

        private bool IsInside(int x, int y) => x >= 0 && y >= 0 && x < Columns && y < Rows;

        /// <summary>
        /// first..last from first when side is negative, from last when positive, otherwise from
        /// the middle outwards.
        /// </summary>
        private static IEnumerable<int> Order(int first, int last, int side)
        {
            if (side < 0)
                for (var i = first; i <= last; i++) yield return i;
            else if (side > 0)
                for (var i = last; i >= first; i--) yield return i;
            else
            {
                var middle = (first + last) / 2;
                for (var d = 0; middle - d >= first || middle + d <= last; d++)
                {
                    if (middle - d >= first) yield return middle - d;
                    if (d > 0 && middle + d <= last) yield return middle + d;
                }
            }
        }
    }
}
