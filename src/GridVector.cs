/*
 * Column/row offset on the game grid used as a direction; Opposite returns the reversed offset.
 */
using System;

[Serializable]
public struct GridVector{
    public int m_Col;
    public int m_Row;

    public GridVector(int i = 0, int j = 0){
        m_Col = i;
        m_Row = j;
    }

    public static GridVector Zero = new GridVector();
    public GridVector Opposite(){
        return new GridVector(-m_Col, -m_Row);
    }
}
