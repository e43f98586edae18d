/*
 * Lets the player move and rotate their ships on one allowed grid during placement, driven each
 * frame by a mouse raycast in Update. A quick click on a ship tries to rotate it through
 * FindRotatedPosition. Holding the key past m_LongHoldDuration lifts the ship off the grid, and
 * releasing drops it on the hovered cell if it fits there, otherwise on the last cell where it
 * fitted. EnablePlacementOnGrid must supply a grid before Update does anything. ConfirmPlacement
 * stops all further changes and first drops any ship still held at its last valid cell.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlacementControls : MonoBehaviour
{
    /// <summary>
    /// Only the first entry of the raycast result buffer is read, so colliders on other layers
    /// never count as hovered.
    /// </summary>
    public LayerMask   m_LayerMask;       // What layer accepts dropping objects

    public KeyCode     m_HoldKey = KeyCode.Mouse0;
    /// <summary>
    /// Seconds the key must stay down before a press becomes a grab; a release sooner counts as a
    /// quick click that rotates.
    /// </summary>
    public float       m_LongHoldDuration = 0.5f;
	/// <summary>
	/// Height added above the raycast point while a ship is held, so it floats over the grid rather
	/// than sitting in it.
	/// </summary>
	public float       m_GrabYOffset = 20f;
    private GridCell   m_HoveredCell;
    /// <summary>
    /// Starts as the grabbed ship's own anchor cell and moves only to hovered cells where the ship
    /// fits, so a drop on an illegal spot or a timeout returns the ship here.
    /// </summary>
    private GridCell   m_LastValidHoveredCell;
    private Ship       m_GrabbedShip;
    private GameGrid   m_AllowedGrid;
    private Participant m_AllowedParticipant;
    private float      m_KeyHeldStartTime = 0f;
    private bool m_PlacementConfirmed;
    /// <summary>
    /// Set only when the key goes down over a cell holding a ship; a long hold then grabs that
    /// cell's ship even if the pointer has since moved, and a quick click clears it.
    /// </summary>
    private GridCell m_HoveredCellWhenLongHoldStarted;

    /// <summary>
    /// Kept between frames so ClearGrabbedShipHighlights can unlight exactly the cells lit for the
    /// held ship.
    /// </summary>
    private List<GridCell> m_GrabbedShipHighlightedCells = new List<GridCell>(20); // x2 to be safe
    private List<GridCell> m_ShipCellsCache = new List<GridCell>(10);

    void Awake()
    {
    }

    void OnDisable()
    {
        // With m_AllowedGrid null, Update returns at once until EnablePlacementOnGrid is called
        // again.
        m_GrabbedShip = null;
        m_HoveredCell = null;
        m_AllowedGrid = null;
    }

    public void EnablePlacementOnGrid(GameGrid aGrid)
    {
        m_PlacementConfirmed = false;

        // Cache grid and present ships data
        m_AllowedGrid = aGrid;
        // Any grid other than player 1's, null included, makes player 2 the allowed participant.
        m_AllowedParticipant = (GameManager.Instance.m_Player1.m_GameGrid == m_AllowedGrid)
            ? GameManager.Instance.m_Player1
            : GameManager.Instance.m_Player2;

        if (aGrid == null)
        {
            // If grid was turned off for any reason, clear highlights and grabbed ship
            ClearGrabbedShipHighlights();
            m_GrabbedShip = null;
        }
    }

    public void ConfirmPlacement()
    {
        if (m_GrabbedShip != null)
        {
            // Place at the same place where user was bringing it before time ran out
            m_GrabbedShip.PlaceOnGrid(m_LastValidHoveredCell, m_GrabbedShip.Direction);
            m_GrabbedShip = null;
            ClearGrabbedShipHighlights();
        }

        // Notify placement has been confirmed so that no more changes can happen
        m_PlacementConfirmed = true;
    }

    public bool PlacementConfirmed()
    {
        return m_PlacementConfirmed;
    }

    void Update()
    {
        if (m_AllowedGrid == null || m_PlacementConfirmed)
            return;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit[] raycastHits = GenericCache.GrabRaycastHitArray();

        int hits = Physics.RaycastNonAlloc(ray, raycastHits, Camera.main.farClipPlane, m_LayerMask);
        if (hits > 0)
        {
            // raycastHits comes from GenericCache, and only its first entry is used.
            Collider collider = raycastHits[0].collider;
            m_HoveredCell = collider.GetComponent<GridCell>();

            // Hovering a non-cell collider or a cell of another grid ends the frame early, so a
            // held ship keeps its last position.
            if (m_HoveredCell == null || m_HoveredCell.m_Grid != m_AllowedGrid)
                return;

            m_HoveredCell.SpecialHighlight(false, true);
            bool adjacentShipsAllowed = GameManager.Instance.m_GameRules.m_AdjacentShips;

            // Handling time holding
            if (Input.GetKeyDown(m_HoldKey))
                m_KeyHeldStartTime = Time.time;
            // Example: key down at 3.0 s, still held at 3.6 s gives 0.6, which exceeds the default
            // 0.5 and counts as a long hold.
            float timeElapsed = Time.time - m_KeyHeldStartTime;
            bool isPerformingLongHold = Input.GetKey(m_HoldKey) && timeElapsed > m_LongHoldDuration;

            // Trigger operation is part of the drag!
            if (isPerformingLongHold && m_HoveredCellWhenLongHoldStarted != null)
            {
                // The grab runs once per press because the start cell is cleared; removing the
                // ship from the grid frees its cells so CanPlaceShip can test its own former spot.
                m_GrabbedShip = m_HoveredCellWhenLongHoldStarted.m_Ship;
                m_LastValidHoveredCell = m_HoveredCellWhenLongHoldStarted.m_Ship.Cell;
                m_GrabbedShip.transform.position += Vector3.up * m_GrabYOffset;
                m_GrabbedShip.RemoveFromGrid();
                m_HoveredCellWhenLongHoldStarted = null;    // Reset it
            }

            // EDITION MODE: HOLD
            if (m_GrabbedShip != null)
            {
                m_GrabbedShip.transform.position = raycastHits[0].point + Vector3.up * m_GrabYOffset;

                // Placement is tested at the hovered cell with the ship's current direction;
                // rotation is not possible while holding.
                bool canPlace = m_HoveredCell.m_Grid.CanPlaceShip(m_HoveredCell, m_GrabbedShip.Direction, 
                    m_GrabbedShip.m_GridLength, adjacentShipsAllowed);

                ClearGrabbedShipHighlights();
                // Highlights are rebuilt every frame; with adjacent ships disallowed the ring
                // around the ship is lit too, and occupied cells get a different highlight from
                // free ones.
                HighlightGrabbedShipCells(m_HoveredCell, m_GrabbedShip, !adjacentShipsAllowed);

                // LET GO
                // else required otherwise it may place it back inside the grid!
                if (Input.GetKeyUp(m_HoldKey))
                {
                    // Even if out, x + y ensure correct position
                    m_GrabbedShip.PlaceOnGrid(canPlace ? m_HoveredCell : m_LastValidHoveredCell, m_GrabbedShip.Direction);
                    m_GrabbedShip = null;
                    ClearGrabbedShipHighlights();
                }
                else if (canPlace)
                {
                    m_LastValidHoveredCell = m_HoveredCell;
                }
            }

            // HOVER MODE
            else if (m_HoveredCell.m_Ship != null)
            {
                // Example: press at 2.0 s and release at 2.3 s gives 0.3, below 0.5, so the
                // hovered ship is rotated.
                bool quickClick = timeElapsed < m_LongHoldDuration && Input.GetKeyUp(m_HoldKey);
                bool mousePressed = Input.GetKeyDown(m_HoldKey);

                if (mousePressed)
                {
                    m_HoveredCellWhenLongHoldStarted = m_HoveredCell;
                }

                if (quickClick)
                {
                    // ROTATE
                    Ship rotatedShip = m_HoveredCell.m_Ship;

                    // When no rotated spot is found the ship stays put and only shakes.
                    if (!FindRotatedPosition(rotatedShip))
                        rotatedShip.HitShake(); // Simply shake

                    m_HoveredCellWhenLongHoldStarted = null;    // Reset it
                }
            }
        }
    }

    private void ClearGrabbedShipHighlights()
    {
        for (int i = 0; i < m_GrabbedShipHighlightedCells.Count; i++)
        {
            m_GrabbedShipHighlightedCells[i].SpecialHighlight(false, true);
        }
        m_GrabbedShipHighlightedCells.Clear();
    }

    private void HighlightGrabbedShipCells(GridCell firstCell, Ship aShip, bool withAdjacentCells)
    {
        // Cells are appended, so the list must already be empty; Update clears it just before this
        // call.
        m_GrabbedShipHighlightedCells.AddRange(firstCell.m_Grid.GetSurroundingCells(aShip, true, withAdjacentCells, firstCell));

        for (int i = 0; i < m_GrabbedShipHighlightedCells.Count; i++)
        {
            GridCell cell = m_GrabbedShipHighlightedCells[i];
            bool isFreeSpace = (cell.m_Ship == null);
            cell.SpecialHighlight(true, isFreeSpace);
        }
    }

    private bool FindRotatedPosition(Ship aShip)
    {
        bool adjacentShipsAllowed = GameManager.Instance.m_GameRules.m_AdjacentShips;
        GridVector shipDirection = aShip.Direction;
        GridCell shipCell = aShip.Cell;
        GameGrid shipGrid = shipCell.m_Grid;

        // Not using aShip.Direction.rotateCW because it messes up 0 and 1
        GridVector targetDirection;
        // The new direction is (col, row) turned into (-row, col): a ship pointing along columns
        // (1, 0) becomes (0, 1), and (0, 1) becomes (-1, 0).
        targetDirection.m_Row = aShip.Direction.m_Col;
        targetDirection.m_Col = -aShip.Direction.m_Row;

        // For single cell ships, nobody else can interfere
        if (aShip.m_GridLength == 1)
        {
            // A one-cell ship occupies the same cell in any direction, so only its direction
            // changes.
            aShip.RemoveFromGrid();
            aShip.PlaceOnGrid(shipCell, targetDirection);
            return true;
        }

        // The cell we are expecting the ship to occupy
        if (shipGrid.CanPlaceShip(shipCell, targetDirection, aShip.m_GridLength, adjacentShipsAllowed))
        {
            aShip.RemoveFromGrid();
            aShip.PlaceOnGrid(shipCell, targetDirection);
            return true;
        }

        // change direction, check opposite cell position
        if (shipGrid.CanPlaceShip(shipCell, targetDirection.Opposite(), aShip.m_GridLength, adjacentShipsAllowed))
        {
            aShip.RemoveFromGrid();
            aShip.PlaceOnGrid(shipCell, targetDirection.Opposite());
            return true;
        }

        // Collect all cells in the leg
        m_ShipCellsCache.Clear();
        // Gathers every cell the ship covers, walking from its anchor along its current direction,
        // as pivots for the sliding search below.
        m_ShipCellsCache.Add(aShip.Cell);

        for (int i = 1; i < aShip.m_GridLength; i++)
        {
            GridCell lastShipCell = shipGrid.AdjacentCell(m_ShipCellsCache[m_ShipCellsCache.Count - 1], shipDirection);
            m_ShipCellsCache.Add(lastShipCell);
        }

        // Remove the ship from grid, to unlock cells
        aShip.RemoveFromGrid();

        // Now check all consecutive cells in the other direction, one by one
        for (int i = 0; i < m_ShipCellsCache.Count; i++)
        {
            GridCell cell = m_ShipCellsCache[i];
            List<GridCell> availableCells = shipGrid.GetConsecutiveAvailableCellsOnAxis(cell, targetDirection, aShip.m_GridLength);
            if (availableCells.Count < aShip.m_GridLength)
                continue;

            // Tries each start cell that leaves room for the full length: 5 free cells and a
            // length of 3 give starts at j = 0, 1 and 2.
            for (int j = 0; j <= availableCells.Count - aShip.m_GridLength; j++)
            {
                GridCell firstCell = availableCells[j];

                if (shipGrid.CanPlaceShip(firstCell, targetDirection, aShip.m_GridLength, adjacentShipsAllowed))
                {
                    aShip.PlaceOnGrid(firstCell, targetDirection);
                    return true;
                }
            }
        }

        // Default: put back in origin with its original direction. Nothing else could be done.
        aShip.PlaceOnGrid(shipCell, shipDirection);
        return false;
    }

    /// <summary>
    /// Lights the surrounding zone of every ship of the participant with the plain highlight.
    /// </summary>
    private void MarkUnusableTiles(Participant aParticipant)
    {
        // Mark as free zones
        for (int p = 0; p < aParticipant.m_Ships.Count; p++)
        {
            Ship pShip = aParticipant.m_Ships[p];
            List<GridCell> noShipZone = aParticipant.m_GameGrid.GetSurroundingCells(pShip, true, true, null);

            for (int n = 0; n < noShipZone.Count; n++)
            {
                GridCell nCell = noShipZone[n];
                nCell.Highlight(true);
            }
        }
    }

    private void Unmark()
    {
        UnmarkAllTiles(m_AllowedGrid);
    }

    private void UnmarkAllTiles(GameGrid aGrid)
    {
        // Clears both highlight kinds on every cell, columns by rows.
        for (int i = 0; i < aGrid.m_Columns; ++i)
        {
            for (int j = 0; j < aGrid.m_Rows; ++j)
            {
                GridCell cell = aGrid.Cell(i, j);
                cell.Highlight(false);
                cell.SpecialHighlight(false, true);
            }
        }
    }
}
