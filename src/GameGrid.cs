using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A board of m_Columns x m_Rows cells, made from the cell prefab when the grid wakes. Columns run
/// along the grid's local X axis and rows along its local Z axis, m_CellSize_m apart, centred on
/// the grid's position. A cell knows the ship that covers it; the grid holds the placement rules.
/// </summary>
public class GameGrid : MonoBehaviour
{
    public int m_Columns = 10;
    public int m_Rows = 10;
    public float m_CellSize_m = 100f;
    public GridCell m_CellPrefab;
    // Whether the ships placed on this grid are shown (the local player's) or hidden (the opponent's)
    public bool m_VisibleShips = true;

    private GridCell[] m_Cells;

    // The four axis directions a ship can point to
    private static GridVector[] m_Directions = new GridVector[]
    {
        new GridVector(1, 0),
        new GridVector(0, 1),
        new GridVector(-1, 0),
        new GridVector(0, -1)
    };

    void Awake()
    {
        m_Cells = new GridCell[m_Columns * m_Rows];
        for (int col = 0; col < m_Columns; col++)
        {
            for (int row = 0; row < m_Rows; row++)
            {
                GridCell cell = ObjectManager.Instantiate<GridCell>(m_CellPrefab, transform, CellPosition(col, row), transform.rotation);
                cell.gameObject.name = "Cell " + col + "," + row;
                // The cell forgets its grid when it is enabled, so it is placed after that.
                cell.gameObject.SetActive(true);
                cell.Place(this, col, row);
                m_Cells[col * m_Rows + row] = cell;
            }
        }
    }

    #region Cells
    // Null outside the grid.
    public GridCell Cell(int col, int row)
    {
        if (m_Cells == null || col < 0 || col >= m_Columns || row < 0 || row >= m_Rows)
        {
            return null;
        }
        return m_Cells[col * m_Rows + row];
    }

    public GridCell Cell(GridVector coords)
    {
        return Cell(coords.m_Col, coords.m_Row);
    }

    /// <summary>
    /// The world position of a cell's centre. Coordinates outside the grid are clamped to its edge
    /// unless clampToGrid is false.
    /// </summary>
    public Vector3 CellPosition(int col, int row, bool clampToGrid = true)
    {
        if (clampToGrid)
        {
            col = Mathf.Max(0, Mathf.Min(col, m_Columns - 1));
            row = Mathf.Max(0, Mathf.Min(row, m_Rows - 1));
        }
        Vector3 localPosition = new Vector3((col - (m_Columns - 1) * 0.5f) * m_CellSize_m, 0f, (row - (m_Rows - 1) * 0.5f) * m_CellSize_m);
        return transform.position + transform.rotation * localPosition;
    }

    // The cell next to aCell in a direction; null outside the grid.
    public GridCell AdjacentCell(GridCell aCell, GridVector aDirection)
    {
        if (aCell == null)
        {
            return null;
        }
        return Cell(aCell.m_Coords.m_Col + aDirection.m_Col, aCell.m_Coords.m_Row + aDirection.m_Row);
    }

    // Clears every cell's hits (and its ship too when shipsToo).
    public void ResetCells(bool shipsToo)
    {
        if (m_Cells == null)
        {
            return;
        }
        for (int i = 0; i < m_Cells.Length; i++)
        {
            m_Cells[i].ResetState(shipsToo);
        }
    }
    #endregion

    #region Directions
    public GridVector[] AvailableDirections()
    {
        return m_Directions;
    }

    public GridVector RandomDirection()
    {
        return Randomize.ElementInArray(m_Directions);
    }
    #endregion

    #region Ship placement
    /// <summary>
    /// A ship of this length fits from aCell along aDirection when every cell it covers is inside
    /// the grid and holds no ship; when adjacent ships are not allowed, none of the cells around
    /// them (diagonals included) may hold a ship either.
    /// </summary>
    public bool CanPlaceShip(GridCell aCell, GridVector aDirection, int length, bool adjacentAllowed)
    {
        if (aCell == null)
        {
            return false;
        }

        int col = aCell.m_Coords.m_Col;
        int row = aCell.m_Coords.m_Row;
        for (int i = 0; i < length; i++)
        {
            int c = col + aDirection.m_Col * i;
            int r = row + aDirection.m_Row * i;
            GridCell cell = Cell(c, r);
            if (cell == null || cell.m_Ship != null)
            {
                return false;
            }

            if (!adjacentAllowed)
            {
                for (int dc = -1; dc <= 1; dc++)
                {
                    for (int dr = -1; dr <= 1; dr++)
                    {
                        GridCell neighbour = Cell(c + dc, r + dr);
                        if (neighbour != null && neighbour.m_Ship != null)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    // Marks the cells the ship covers, from aCell along aDirection, as holding it.
    public void Occupy(GridCell aCell, GridVector aDirection, Ship aShip)
    {
        for (int i = 0; i < aShip.m_GridLength; i++)
        {
            GridCell cell = Cell(aCell.m_Coords.m_Col + aDirection.m_Col * i, aCell.m_Coords.m_Row + aDirection.m_Row * i);
            if (cell != null)
            {
                cell.m_Ship = aShip;
            }
        }
    }

    // Clears the ship from every cell that holds it.
    public void FreeCells(Ship aShip)
    {
        if (m_Cells == null)
        {
            return;
        }
        for (int i = 0; i < m_Cells.Length; i++)
        {
            if (m_Cells[i].m_Ship == aShip)
            {
                m_Cells[i].m_Ship = null;
            }
        }
    }

    /// <summary>
    /// The cells of the ship laid from firstCell (its own cell when null) along its direction, when
    /// withShipCells, and/or the ring of cells around them (diagonals included), when withRing. Only
    /// cells inside the grid are returned: the ship's cells first, then the ring.
    /// </summary>
    public List<GridCell> GetSurroundingCells(Ship aShip, bool withShipCells, bool withRing, GridCell firstCell)
    {
        List<GridCell> cells = new List<GridCell>(32);
        GridCell startCell = (firstCell != null) ? firstCell : aShip.Cell;
        if (startCell == null)
        {
            return cells;
        }

        GridVector direction = aShip.Direction;
        int length = Mathf.Max(aShip.m_GridLength, 1);
        int startCol = startCell.m_Coords.m_Col;
        int startRow = startCell.m_Coords.m_Row;
        int endCol = startCol + direction.m_Col * (length - 1);
        int endRow = startRow + direction.m_Row * (length - 1);

        if (withShipCells)
        {
            for (int i = 0; i < length; i++)
            {
                GridCell cell = Cell(startCol + direction.m_Col * i, startRow + direction.m_Row * i);
                if (cell != null)
                {
                    cells.Add(cell);
                }
            }
        }

        if (withRing)
        {
            // The ship is a straight line, so its ring is its bounding box grown by one cell, less
            // the line itself.
            int minCol = Mathf.Min(startCol, endCol);
            int maxCol = Mathf.Max(startCol, endCol);
            int minRow = Mathf.Min(startRow, endRow);
            int maxRow = Mathf.Max(startRow, endRow);
            for (int c = minCol - 1; c <= maxCol + 1; c++)
            {
                for (int r = minRow - 1; r <= maxRow + 1; r++)
                {
                    bool onShip = c >= minCol && c <= maxCol && r >= minRow && r <= maxRow;
                    if (onShip)
                    {
                        continue;
                    }
                    GridCell cell = Cell(c, r);
                    if (cell != null)
                    {
                        cells.Add(cell);
                    }
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// The run of cells holding no ship that passes through aCell along the axis of aDirection,
    /// reaching at most length-1 cells each way, ordered along aDirection. Empty when aCell itself
    /// holds a ship.
    /// </summary>
    public List<GridCell> GetConsecutiveAvailableCellsOnAxis(GridCell aCell, GridVector aDirection, int length)
    {
        List<GridCell> cells = new List<GridCell>(2 * length);
        if (aCell == null || aCell.m_Ship != null)
        {
            return cells;
        }

        // Backward first, then reversed so the list runs along aDirection
        GridCell cell = aCell;
        for (int i = 1; i < length; i++)
        {
            cell = AdjacentCell(cell, aDirection.Opposite());
            if (cell == null || cell.m_Ship != null)
            {
                break;
            }
            cells.Add(cell);
        }
        cells.Reverse();

        cells.Add(aCell);

        cell = aCell;
        for (int i = 1; i < length; i++)
        {
            cell = AdjacentCell(cell, aDirection);
            if (cell == null || cell.m_Ship != null)
            {
                break;
            }
            cells.Add(cell);
        }
        return cells;
    }
    #endregion
}
