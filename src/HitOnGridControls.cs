using UnityEngine;

public class HitOnGridControls : MonoBehaviour
{
	// This component references an input/hit controller that works only if the player table has a collider
	public KeyCode m_HitKey				= KeyCode.Mouse0;
	/// <summary>
	/// A default LayerMask has no layers, so the raycast hits nothing until one is chosen.
	/// </summary>
	public LayerMask m_LayerMask		= new LayerMask();

	private GridCell m_HoveredGridCell	= null; //there's only one interactive Gridcell 

	private void Awake()
	{}

	private void OnDisable()
	{
		// Clearing on disable removes the highlight so no cell stays lit.
		SetHoveredCell(null);
	}

	private void Update()
	{
		//a raycast only based on the current view Camera
		Ray rayNow = Camera.main.ScreenPointToRay(Input.mousePosition);

		int nHitsRead;

		//a shared cached hit buffer avoids allocations every frame
		RaycastHit[] hitBuffer = GenericCache.GrabRaycastHitArray();

		//actual raycast call, using the cached array
		nHitsRead = Physics.RaycastNonAlloc(rayNow, hitBuffer, Camera.main.farClipPlane, m_LayerMask);

		//if we don't have any hits, there's nothing relevant to be done
		if (nHitsRead == 0)
		{
			SetHoveredCell(null);
		}
		else {
			//inspect the very first hit, most likely the closer one (the gridcells)
			Collider first = hitBuffer[0].collider;

			//see if this hit is a grid cell (it may be another collider, such as the table)
			GridCell gridCell = first.GetComponent<GridCell>();

			//but if it is only the opposing player's grid cell, then it's not usable
			if (gridCell != null && gridCell.m_Grid == GameManager.Instance.m_Player1.m_GameGrid)
				return;
			
			//we can cache this reference
			if (gridCell != null)
			{
				// Only cells from other grids get here. A hit on the first player's grid has
				// already returned, which also skips the click check below. A first hit on a
				// non-cell collider leaves the previous hover untouched.
				SetHoveredCell(gridCell);
			}
		}

		//we check for player input (on the correct table) and we fire at the currently hovered cell, if any
		if (Input.GetKeyUp(m_HitKey) && m_HoveredGridCell != null)
		{
			// The shot fires on key release at the last hovered cell, which can stay set while the
			// pointer is over a non-cell collider.
			StartCoroutine(GameManager.Instance.ProcessShot(GameManager.Instance.m_Player1, m_HoveredGridCell));
		}
	}

	//we are hovering over a cell that must be grabbed
	private void SetHoveredCell(GridCell c)
	{
		//we must exit the hovering of any previous cells (we forget about them when a new one is set)
		if(m_HoveredGridCell != null && m_HoveredGridCell != c)
		{
			//don't highlight the others anymore
			m_HoveredGridCell.Highlight(false);
		}

		//cache this selection
		m_HoveredGridCell = c;

		// Passing null only clears, so nothing is highlighted.
		if (c != null)
		{
			//highlight this new selection
			c.Highlight(true);
		}
	}
}
