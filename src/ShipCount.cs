using System;

/// <summary>
/// How many ships of one prototype the current fleet holds.
/// </summary>
[Serializable]
public class ShipCount
{
    public Ship m_ShipProto;
    public int m_Count;
}
