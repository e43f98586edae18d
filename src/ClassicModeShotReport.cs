/// <summary>
/// The outcome of one shot, as the mode managers work it out and the AI learns from it.
/// </summary>
public class ClassicModeShotReport
{
    public bool m_RejectedShot;
    public bool m_HitSomething;
    public bool m_SunkShip;
    public Ship m_Ship;              // the sunk ship, when m_SunkShip
    public GridCell m_TargettedCell;

    public void Reset()
    {
        m_RejectedShot = false;
        m_HitSomething = false;
        m_SunkShip = false;
        m_Ship = null;
        m_TargettedCell = null;
    }
}
