using UnityEngine;

/// <summary>
/// A single square of a GameGrid, tracking its hit state, the ship in it, and its highlight and peg
/// visuals.
/// </summary>
public class GridCell : MonoBehaviour
{
	// This sets this cell to be a place found on a grid. All the details of the initialization are handled outside.
	public void Place(GameGrid aGrid, int col, int row)
	{
		m_Grid = aGrid;
		m_Coords.m_Col = col;
		m_Coords.m_Row = row;
	}

	// Cells with these materials are only present on a grid once it has been initialized:
	public Material m_HighlightedCellMaterial		= null;
	public Material m_ValidCellHighlightMaterial	= null;
	public Material m_InvalidCellHighlightMaterial	= null;
	public Material m_MissPegMaterial				= null;
	public Material m_HitPegMaterial				= null;
	public Renderers m_Peg							= null;

	// Distinguish between screens where this cell has been hit, or not hit:
	[System.NonSerialized]
	public bool m_HitSomething 		= false;
	[System.NonSerialized]
	public bool m_HitNothing		= false;

	// This is a reference to the ship present in this cell on the player's screen.
	[System.NonSerialized]
	public Ship m_Ship				= null;

	// The grid this cell belongs to.
	[System.NonSerialized]
	public GameGrid m_Grid			= null;
	[System.NonSerialized]
	public GridVector m_Coords;

	// Cache a few things
    private MeshRenderer	m_Renderer;
	private Vector3			m_InitialPegLocalPos; //we offset the peg up if there's a ship in this cell
	private Vector3 		m_InitialPegLocalScale; //we enlarge the peg if there's a ship in this cell

	private void Awake()
	{
		m_Renderer = GetComponent<MeshRenderer>();
		// The peg's starting transform is captured before anything moves it, so OnEnable and
		// RefreshPeg can always return to it.
		m_InitialPegLocalPos = m_Peg.transform.localPosition;
		m_InitialPegLocalScale = m_Peg.transform.localScale;
	}

	private void OnEnable()
	{
		// Enabling clears the grid link, so Place has to run after the cell is enabled or the link
		// is lost.
		m_Grid = null;
		m_Peg.transform.localPosition = m_InitialPegLocalPos;
		m_Peg.transform.localScale = m_InitialPegLocalScale;
		ResetState();
	}

	/// <summary>
	/// Passing false clears the hit flags but keeps the ship reference.
	/// </summary>
	public void ResetState(bool shipsToo = true)
	{
		m_HitSomething	= false;
		m_HitNothing	= false;
		if (shipsToo) m_Ship = null;
		RefreshMaterial(false);
		RefreshPeg();
	}
		
	public void Highlight(bool onOff)
    {
		RefreshMaterial(onOff);
    }

	// Valid and invalid shots are diplayed differently:
	public void SpecialHighlight(bool onOff, bool validCell = true)
	{
		m_Renderer.enabled = onOff;

		if (onOff)
		{
			m_Renderer.material = validCell ? m_ValidCellHighlightMaterial : m_InvalidCellHighlightMaterial;
		}
	}

	// A method that toggles correctly between Highlighted and non-highlighted cells:
	public void RefreshMaterial(bool isHighlighted)
    {
        // The cell mesh is visible only while highlighted. Turning it off leaves the material as
        // it was.
        m_Renderer.enabled = isHighlighted;

		if (isHighlighted)
		{
			m_Renderer.material = m_HighlightedCellMaterial;
		}
    }

	// A method that toggles the appropriate Peg on the Ship's grid side:
	public void RefreshPeg()
	{
		// The peg appears only once the cell has been shot.
		m_Peg.gameObject.SetActive(m_HitNothing || m_HitSomething);

		if (m_HitNothing)
		{
			m_Peg.SetMaterial(m_MissPegMaterial, false);
		}
		else if (m_HitSomething)
		{
			m_Peg.SetMaterial(m_HitPegMaterial, false);
		}
			
		// Offset the peg, for visual clarity
		if (m_HitSomething && m_Ship != null && m_Ship.IsVisible())
		{
			// A hit on a visible ship scales the peg by 1.5 and raises it 50 units, e.g. scale 1
			// becomes 1.5. Every other case restores the cached values, so a reused cell loses the
			// offset.
			m_Peg.transform.localScale = m_InitialPegLocalScale * 1.5f;
			m_Peg.transform.localPosition = m_InitialPegLocalPos + Vector3.up * 50;
		}
		else
		{
			m_Peg.transform.localScale = m_InitialPegLocalScale;
			m_Peg.transform.localPosition = m_InitialPegLocalPos;
		}
	}

	// Make record of a shot from the opponent director or from the Player
	public void Hit(bool successful, bool showPeg = false)
	{
		// After any Hit exactly one flag is set, and a later Hit overwrites the earlier result.
		m_HitSomething = successful;
		m_HitNothing = !m_HitSomething;

		// Turned off by default:
		if (showPeg) RefreshPeg();
	}

	public bool AlreadyHit()
	{
		return m_HitNothing || m_HitSomething;
	}
}
