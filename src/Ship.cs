/*
 * Represents a ship placed on a grid: its anchor cell, heading, hit count and sinking animation.
 * PlaceOnGrid positions and rotates it and registers it with the grid, and RemoveFromGrid releases
 * those cells. OnHit or InstaKill count hits until IsSunk. Enabling resets hits, stops this ship's
 * tweens and snaps it back to its placed pose, while SinkSequence animates the sinking and
 * explosions.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Ship : MonoBehaviour {

	public GameObject m_VisibleObject;
    public Transform m_MissileFiringPoint;
    public string m_ShipName;
    public int m_GridLength = 1;
    public float m_SinkDepth = 10f;

	public GridCell Cell { get; private set; }
    public GridVector Direction { get; private set; }
    public bool IsSunk { get; private set; }
    private int m_NbHits;

    /// <summary>
    /// Static, so every Ship shares it; SinkSequence refills it with the ship's cells.
    /// </summary>
    private static List<GridCell> m_CellCache = new List<GridCell>(10);

	/* MonoBehaviour Methods */
	void Awake() {
		
	}

    void OnEnable() {
        ResetHits();
    }


	/* Instance Methods */
    public void PlaceOnGrid(GridCell aCell, GridVector aDirection) {
        Cell = aCell;
        Direction = aDirection;

        Vector3 cellPosition = aCell.m_Grid.CellPosition(aCell.m_Coords.m_Col, aCell.m_Coords.m_Row);
        transform.position = cellPosition;
        // Faces opposite the direction in the grid's frame: a direction of one column and zero
        // rows looks down negative x.
        transform.rotation = aCell.m_Grid.transform.rotation * Quaternion.LookRotation(new Vector3(- aDirection.m_Col, 0f, -aDirection.m_Row), Vector3.up);

        aCell.m_Grid.Occupy(aCell, aDirection, this);
    }

    public void RemoveFromGrid() {
        Cell.m_Grid.FreeCells(this);
        Cell = null;
    }

    public void ResetHits() {
        m_NbHits = 0;
        IsSunk = false;
        // Stops the sinking tweens, which SinkSequence tags with this ship as their id, before the
        // pose is restored.
        DOTween.Kill(this);
        if (Cell != null) {
            Vector3 cellPosition = Cell.m_Grid.CellPosition(Cell.m_Coords.m_Col, Cell.m_Coords.m_Row);
            transform.position = cellPosition;
            transform.rotation = Cell.m_Grid.transform.rotation * Quaternion.LookRotation(new Vector3(- Direction.m_Col, 0f, -Direction.m_Row), Vector3.up);
        }
    }

    public void Visibility(bool onOff) {
        m_VisibleObject.SetActive(onOff);
    }

    public bool IsVisible() {
        return m_VisibleObject.activeSelf;
    }

    public void OnHit() {
        m_NbHits ++;
        // Sunk once hits equal the grid length, so a length-3 ship sinks on its third hit.
        IsSunk = m_NbHits == m_GridLength;
    }

    public void InstaKill() {
        m_NbHits = m_GridLength;
        IsSunk = true;
    }

    public void HitShake() {
        transform.DOShakePosition(0.5f, 15f, 50);
    }

    /* Coroutines */
    public IEnumerator SinkSequence() {
        yield return Yielders.Seconds(Randomize.Duration(1f, 2f));

        GameGrid grid = Cell.m_Grid;
        // Length 1 gives 2 explosions; length 3 or more gives 3.
        int nbExplosions = Mathf.Min(m_GridLength + 1, 3);

        // start sinking
        transform.DOMoveY(transform.position.y - m_SinkDepth, 20f).SetId(this);
        Quaternion targetRotation = transform.rotation * Quaternion.AngleAxis(Randomize.Range(30, 60) * Randomize.Sign(), Vector3.forward);
        transform.DORotate(targetRotation.eulerAngles, 20f).SetId(this);

        // explode!
        m_CellCache.Clear();
        m_CellCache.Add(Cell);
        // Walks from the anchor cell along Direction, adding one cell per step until the list
        // holds the ship's length.
        for (int i = 1; i < m_GridLength; i++) {
            m_CellCache.Add(grid.AdjacentCell(m_CellCache[m_CellCache.Count - 1], Direction));
        }
        for (int i = 0; i < nbExplosions; i++) {
            GridCell randomCell = Randomize.ElementInList(m_CellCache);
            GameManager.Instance.SpawnSinkingExplosion(randomCell);
            HitShake();
            yield return Yielders.Seconds(Randomize.Duration(0.3f, 0.7f));
        }
    }
}
