/*
 * Chooses the computer player's shots in classic mode. NewGame fills a pool with every cell of the
 * target grid. Each PlayThisTurn either keeps probing around a remembered hit or picks a random
 * cell, removes it from the pool and starts GameManager's shot coroutine. ProcessShotFeedback must
 * then be called with that shot's report. It queues hits, confirms or reverses the probing
 * direction, and drops a sunk ship's cells from the unresolved hits. The investigation state
 * (current cell, starting cell, orientation flags and untried directions) carries over between
 * these calls.
 */
using UnityEngine;
using System.Collections.Generic;


public class ClassicModeAI : MonoBehaviour{

    private Participant m_AIParticipant;
    private GameGrid m_TargetGrid;
    /// <summary>
    /// The cell the probe advances from. It moves along the confirmed line with each new hit, and
    /// ReverseInvestigation sets it back to m_InitialInvestigatedHitCell.
    /// </summary>
    private GridCell m_InvestigatedHitCell;
    private GridCell m_InitialInvestigatedHitCell;
    private bool m_HasConfirmedOrientation;
    private bool m_HasReversedOrientation;
    private GridVector m_ConfirmedOrientation;
    /// <summary>
    /// Direction of the last probing shot, copied into m_ConfirmedOrientation when that shot hits.
    /// </summary>
    private GridVector m_TestedOrientation;

    /// <summary>
    /// Hit cells not yet matched to a sunk ship; each new investigation starts from a random one of
    /// these.
    /// </summary>
    private List<GridCell> m_UnresolvedHits = new List<GridCell>(10);
    /// <summary>
    /// Directions still untried around the investigated hit, refilled from AvailableDirections
    /// whenever a new investigation starts.
    /// </summary>
    private List<GridVector> m_OrientationsToCheck = new List<GridVector>(6);
    /// <summary>
    /// Pool for random shots; cells that are already hit are removed lazily in RandomCellTarget.
    /// </summary>
    private List<GridCell> m_RemainingCellsList = new List<GridCell>(10*10);
    /// <summary>
    /// Reused scratch list that holds up to five random candidates per turn.
    /// </summary>
    private List<GridCell> m_TargetBuffer = new List<GridCell>(10);

    private void Reset(){
        m_UnresolvedHits.Clear();
        m_InvestigatedHitCell = null;
        m_HasConfirmedOrientation = false;
        m_HasReversedOrientation = false;
        m_RemainingCellsList.Clear();
        m_AIParticipant = null;
        m_TargetGrid = null;
    }

    public void NewGame(Participant aiParticipant, GameGrid targetGrid){
        // Reset runs first so that no state from a previous game carries into this one.
        Reset();
        m_AIParticipant = aiParticipant;
        m_TargetGrid = targetGrid;
        // Fills the pool one column at a time; a 10x10 grid gives 100 cells.
        for(int i = 0; i < targetGrid.m_Columns; i++){
            for(int j = 0; j < targetGrid.m_Rows; j++){
                m_RemainingCellsList.Add(targetGrid.Cell(i,j));
            }
        }
    }

    public void PlayThisTurn(){
        GridCell target = null;
        // A new investigation starts only when none is running and at least one hit is still
        // unresolved.
        if(m_InvestigatedHitCell == null && m_UnresolvedHits.Count > 0){
            m_InvestigatedHitCell = Randomize.ElementInList(m_UnresolvedHits);
            m_InitialInvestigatedHitCell = m_InvestigatedHitCell;
            m_OrientationsToCheck.Clear();
            m_OrientationsToCheck.AddRange(m_TargetGrid.AvailableDirections());
            m_HasConfirmedOrientation = false;
            m_HasReversedOrientation = false;
        }

        if(m_InvestigatedHitCell != null){
            target = NextCellToInvestigate();
            if(target == null){
                m_InvestigatedHitCell = null;
            }
        }
        // Falls back to a random shot when the investigation has no untried neighbour left; the
        // investigation is dropped, so the next turn picks an unresolved hit again.
        if(target == null){
            target = RandomCellTarget();
        }

        if(target == null){
            return;
        }

        // Removing the chosen cell keeps later random picks from reusing it.
        CollectionUtils.RemoveSwapInList(m_RemainingCellsList, target);
        StartCoroutine(GameManager.Instance.ProcessShot(m_AIParticipant, target));
    }

    public void ProcessShotFeedback(ClassicModeShotReport aReport){
        // After a miss on a confirmed line that has not yet been reversed, probing flips to the
        // other side of the first hit. Any other miss drops the confirmation, so the next turn
        // tests another direction.
        if(!aReport.m_HitSomething && m_InvestigatedHitCell != null){
            if(m_HasConfirmedOrientation && !m_HasReversedOrientation){
                ReverseInvestigation();
            }
            else{
                m_HasConfirmedOrientation = false;
            }
        }

        if(aReport.m_HitSomething && !aReport.m_SunkShip){
            // Hits are queued even when no investigation is running, so a lucky random hit is
            // followed up on the next turn.
            m_UnresolvedHits.Add(aReport.m_TargettedCell);

            if(m_InvestigatedHitCell != null){
                // The first probe hit fixes the tested direction as the line; later hits only
                // advance the probe cell.
                if(!m_HasConfirmedOrientation){
                    m_HasConfirmedOrientation = true;
                    m_ConfirmedOrientation = m_TestedOrientation;
                }
                m_InvestigatedHitCell = aReport.m_TargettedCell;
            }
        }
        else if(aReport.m_SunkShip){
            m_InvestigatedHitCell = null;
            // Walks the sunk ship from its Cell along its Direction for m_GridLength cells,
            // removing each one. For example, a ship of length 3 removes Cell and its next two
            // neighbours.
            GridCell previousCell = aReport.m_Ship.Cell;
            CollectionUtils.RemoveSwapInList(m_UnresolvedHits, previousCell);
            for(int i = 1; i < aReport.m_Ship.m_GridLength; i++){
                GridCell followingCell = m_TargetGrid.AdjacentCell(previousCell, aReport.m_Ship.Direction);
                CollectionUtils.RemoveSwapInList(m_UnresolvedHits, followingCell);
                previousCell = followingCell;
            }
        }
    }

    private GridCell RandomCellTarget(){
        m_TargetBuffer.Clear();
        // Draws random cells until five unhit candidates are buffered or the pool is empty. Each
        // hit cell it finds is removed, so the loop always ends.
        while(m_TargetBuffer.Count < 5 && m_RemainingCellsList.Count > 0){
            GridCell target = Randomize.ElementInList(m_RemainingCellsList);
            if(target.AlreadyHit()){
                CollectionUtils.RemoveSwapInList(m_RemainingCellsList, target);
                continue;
            }
            m_TargetBuffer.Add(target);
        }

        GridCell selectedTarget = null;
        // Starting at -1 means even a candidate with clearance 0 gets chosen. On a tie the earlier
        // candidate wins, and an empty buffer returns null.
        int maxClearance = -1;
        for(int i = 0; i < m_TargetBuffer.Count; i++){
            int c = CellClearance(m_TargetBuffer[i]);
            if(c > maxClearance){
                selectedTarget = m_TargetBuffer[i];
                maxClearance = c;
            }
        }
        return selectedTarget;
    }

    /// <summary>
    /// For each available direction, counts the consecutive unhit cells beyond aCell, up to 4, and
    /// adds them up. With four directions, a corner cell that is open along both edges scores
    /// 0+0+4+4=8.
    /// </summary>
    private int CellClearance(GridCell aCell){
        const int clearanceMax = 4;
        int clearance = 0;
        GridVector[] orients = m_TargetGrid.AvailableDirections();
        for(int i = 0; i < orients.Length; i++){
            GridCell cell = aCell;
            int clearanceDirection = 0;
            for(;clearanceDirection < clearanceMax; clearanceDirection++){
                GridCell nextCell = m_TargetGrid.AdjacentCell(cell, orients[i]);
                if(nextCell == null || nextCell.AlreadyHit()){
                    break;
                }
                cell = nextCell;
            }
            clearance += clearanceDirection;
        }
        return clearance;
    }

    private GridCell NextCellToInvestigate(){
        GridCell target = null;
        // Keeps going along the confirmed line. If the edge or a hit cell blocks it, the probe
        // reverses once to the other side of the first hit. If that side is also blocked, the
        // confirmation is dropped and the code falls through to testing the remaining directions.
        if(m_HasConfirmedOrientation){
            target = m_TargetGrid.AdjacentCell(m_InvestigatedHitCell, m_ConfirmedOrientation);
            if(target == null || target.AlreadyHit()){
                target = null;
                if(!m_HasReversedOrientation){
                    ReverseInvestigation();
                    // After the reversal, m_InvestigatedHitCell is the first hit again, so this
                    // looks at the cell on its opposite side.
                    target = m_TargetGrid.AdjacentCell(m_InvestigatedHitCell, m_ConfirmedOrientation);
                    if(target != null && target.AlreadyHit()){
                        target = null;
                    }
                }

                if(target == null){
                    m_HasConfirmedOrientation = false;
                    m_HasReversedOrientation = false;
                }
            }
        }

        if(!m_HasConfirmedOrientation){
            // Tries random untried directions, removing each once it is tried, until one gives an
            // unhit neighbour. Returns null when every direction has been used.
            while(target == null && m_OrientationsToCheck.Count > 0){
                int testedOrientationIndex = Randomize.Index(m_OrientationsToCheck.Count);
                m_TestedOrientation = m_OrientationsToCheck[testedOrientationIndex];
                CollectionUtils.RemoveSwapInList(m_OrientationsToCheck, testedOrientationIndex);
                
                target = m_TargetGrid.AdjacentCell(m_InvestigatedHitCell, m_TestedOrientation);
                if(target != null && target.AlreadyHit()){
                    target = null;
                }
            }
        }

        return target;
    }

    private void ReverseInvestigation(){
        m_ConfirmedOrientation.m_Col *= -1;
        m_ConfirmedOrientation.m_Row *= -1;
        m_InvestigatedHitCell = m_InitialInvestigatedHitCell;
        m_HasReversedOrientation = true;
    }
}
