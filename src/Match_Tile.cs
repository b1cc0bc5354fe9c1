/*
 * Decides which matched tile groups break and which power-up each match drops. AddGroupToArray
 * registers each group found elsewhere, flags its cells on a per-cell info board and queues each
 * tile once. SelectBreaks then repeatedly picks the next thing to break: an intersecting pair of
 * lines, or else the largest group. For each pick it asks SelectPowerup for a reward and a target
 * tile, queues that power-up on the target block's destroyed queue, and has MarkGroup set the
 * blocks breaking. The info board's isBreaking flags persist between passes, so groups overlapping
 * an already broken cell are caught.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A set of matched tiles with flags for its shape (line direction, 2x2 block) and its breaking
/// state; isLateBreak marks a group flagged because an earlier chosen group already broke one of
/// its cells.
/// </summary>
public class Tile_Match_Group
{
	public List<Tile> connected = new List<Tile>();
	public bool isPartOfAHorizonalLine = false;
	public bool isPartOfAVerticalLine = false;
	public bool isBlock = false;
	public bool isBreaking = false;
	public bool isLateBreak = false;

    /// <summary>
    /// Debug text such as "[2,3][3,3][4,3] H #"; isLateBreak is not shown.
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder LogThis = new System.Text.StringBuilder();
        foreach (Tile thisTile in connected)
        {
            LogThis.Append("[" + thisTile.boardPosition.x + "," + thisTile.boardPosition.y + "]");
        }

        if (isPartOfAHorizonalLine) LogThis.Append(" H");
        if (isPartOfAVerticalLine) LogThis.Append(" V");
        if (isBlock) LogThis.Append(" B");
        if (isBreaking) LogThis.Append(" #");

        return LogThis.ToString();
    }
}

public class Tile_Match_Master
{
	public List<Tile_Match_Group> oaMatchGroup = new List<Tile_Match_Group>();

	/// <summary>
	/// One info cell per board position, sized from the board dimensions when the master is
	/// constructed and indexed by boardPosition x then y.
	/// </summary>
	public Tile_Match_TileInfo[,] oaInfoBoard = new Tile_Match_TileInfo[Match3.m3w.width, Match3.m3w.height];	
	/// <summary>
	/// Tiles from registered groups, each enqueued at most once because of the isSearch_Or_Searched
	/// guard.
	/// </summary>
	public Queue<Tile> oaToSearch = new Queue<Tile>();
	int iMarkedGroups = 0;

	/// <summary>
	/// Fills every cell so later lookups by board position never find null.
	/// </summary>
	public Tile_Match_Master()
	{
		int iX, iY;
		for (iX = 0; iX < Match3.m3w.width; iX++)
		{
			for (iY = 0; iY < Match3.m3w.height; iY++)
			{
				oaInfoBoard[iX, iY] = new Tile_Match_TileInfo();
			}
		}
	}

	/// <summary>
	/// Flags are only ever set here, never cleared, so a cell shared by a horizontal and a vertical
	/// group ends up with both.
	/// </summary>
	public void AddGroupToArray(Tile_Match_Group oMatchGroup)
	{
		//Flag all the tiles in this set.
		foreach (Tile oMatch_Candidate in oMatchGroup.connected)
		{
			if (oMatchGroup.isBlock) oaInfoBoard[oMatch_Candidate.boardPosition.x, oMatch_Candidate.boardPosition.y].isPartOfSquare = true;
			if (oMatchGroup.isPartOfAHorizonalLine) oaInfoBoard[oMatch_Candidate.boardPosition.x, oMatch_Candidate.boardPosition.y].isPartOfHorizonal = true;
			if (oMatchGroup.isPartOfAVerticalLine) oaInfoBoard[oMatch_Candidate.boardPosition.x, oMatch_Candidate.boardPosition.y].isPartOfVertical = true;

			// The search flag keeps a tile shared by two groups from being queued twice.
			if (!oaInfoBoard[oMatch_Candidate.boardPosition.x, oMatch_Candidate.boardPosition.y].isSearch_Or_Searched)
			{
				oaInfoBoard[oMatch_Candidate.boardPosition.x, oMatch_Candidate.boardPosition.y].isSearch_Or_Searched = true;
				oaToSearch.Enqueue(oMatch_Candidate);
			}
		}
		oaMatchGroup.Add(oMatchGroup);
	}

	#region The core logic behind the group logic
	/// <summary>
	/// True as soon as any tile in any group has no block or holds a block still in
	/// Stablizing_Stage1_DelayMatch; false when there are no groups or every block has left that
	/// state.
	/// </summary>
	public bool isDelayedMatch()
	{
		//Are we in delayed match mode?
		foreach (Tile_Match_Group oGroup in oaMatchGroup)
		{
			foreach (Tile oCurrentCandidate in oGroup.connected)
			{
				if (oCurrentCandidate.blockOnTile == null)
				{
					return (true);
				}
				else if (oCurrentCandidate.blockOnTile.eState == Block.State.Stablizing_Stage1_DelayMatch)
				{
					return (true);
				}
			}
		}
		return (false);
	}

	public void SelectBreaks()
	{
		Tile oTargetTile;
		Powerup.Powerup_List ePwr_List;
		// A lone group needs no ranking: it gets its power-up and breaks directly.
		if (oaMatchGroup.Count == 1)
		{
			ePwr_List = SelectPowerup(out oTargetTile, oaMatchGroup[0]);
			if (ePwr_List != Powerup.Powerup_List.None)
			{
				// The power-up rides on the block's destroyed queue, so it appears when that block
				// is destroyed; a target without a block gets no reward.
				if (oTargetTile != null && (oTargetTile.blockOnTile != null))
				{
					oTargetTile.blockOnTile.oaBlock_OnDestroyed.Enqueue(new Block_Identity() { eType = Block.Type.PowerUp, Param = (int)ePwr_List });
				}
			}
			MarkGroup(oaMatchGroup[0]);
		}
		else
		{
			int iMaxV = 0;
			int iBreakCount = 0;
			Tile_Match_Group Largest = null;
			bool HandleCase4Block_done = false;

			// Each pass picks one group, or one crossing pair, and marks it; the loop ends when no
			// group remains that is neither breaking nor touching a broken cell.
			while (true)
			{
				iMaxV = 0;
				iBreakCount = 0;
				Largest = null;
				HandleCase4Block_done = false;

				foreach (Tile_Match_Group oGroup in oaMatchGroup)
				{
					if (oGroup.isBreaking) continue;
					else
					{
						// A group touching a cell broken by an earlier pick becomes a late break:
						// it gets no power-up of its own and is marked after the loop.
						foreach (Tile oTile in oGroup.connected)
						{
							if (oaInfoBoard[oTile.boardPosition.x, oTile.boardPosition.y].isBreaking == true)
							{
								oGroup.isBreaking = true;
								oGroup.isLateBreak = true;
							}
						}
						if (oGroup.isLateBreak == true) continue;
					}

					iBreakCount++;
					// A 2x2 block ranks as size 4, and a non-block group of exactly 4 seen after
					// it takes over. Example: block then 3-line keeps the block; block then 4-line
					// picks the 4-line; a 5-line always wins.
					if ((oGroup.isBlock == false & iMaxV < oGroup.connected.Count) || (HandleCase4Block_done == true && oGroup.isBlock == false && oGroup.connected.Count == 4))
					{
						iMaxV = oGroup.connected.Count;
						Largest = oGroup;
						HandleCase4Block_done = false;
					}
					else if (oGroup.isBlock == true && iMaxV < 4)
					{
						iMaxV = 4;
						HandleCase4Block_done = true;
						Largest = oGroup;
					}
				}
				if (iBreakCount == 0) break;
				// With no group longer than 4, two line groups sharing a cell form a T and are
				// broken before the largest group.
				if (iMaxV <= 4 && oaMatchGroup.Count > 1)
				{
					List<Point> oaT_Groups = new List<Point>();
					List<Point> oaT_Group_T = new List<Point>();
					bool bPosMatch;
					for (int iAxis = 0; iAxis < oaMatchGroup.Count; iAxis++)
					{
						if (oaMatchGroup[iAxis].isPartOfAHorizonalLine == false && oaMatchGroup[iAxis].isPartOfAVerticalLine == false) continue;
						if (oaMatchGroup[iAxis].isBreaking) continue;
						// Every ordered pair is checked, so each crossing is recorded twice, as
						// (i,j) and (j,i); either pick marks the same two groups.
						for (int iAxis2 = 0; iAxis2 < oaMatchGroup.Count; iAxis2++)
						{
							if (oaMatchGroup[iAxis2].isPartOfAHorizonalLine == false && oaMatchGroup[iAxis2].isPartOfAVerticalLine == false) continue;
							if (iAxis == iAxis2) continue;
							if (oaMatchGroup[iAxis2].isBreaking) continue;
							
							bPosMatch = false;
							for (int iT = 0; iT < oaMatchGroup[iAxis].connected.Count; iT++)
							{
								for (int iT2 = 0; iT2 < oaMatchGroup[iAxis2].connected.Count; iT2++)
								{
									// Two parallel lines sharing a cell throw, since a T needs one
									// horizontal and one vertical group.
									if (oaMatchGroup[iAxis].connected[iT].boardPosition == oaMatchGroup[iAxis2].connected[iT2].boardPosition)
									{
										if (oaMatchGroup[iAxis].isPartOfAHorizonalLine && oaMatchGroup[iAxis2].isPartOfAHorizonalLine) throw new System.Exception("Double horizonal line causing a T powerup?");
										if (oaMatchGroup[iAxis].isPartOfAVerticalLine && oaMatchGroup[iAxis2].isPartOfAVerticalLine) throw new System.Exception("Double vertical line causing a T powerup?");
										bPosMatch = true;
										oaT_Groups.Add(new Point(iAxis, iAxis2));
										oaT_Group_T.Add(oaMatchGroup[iAxis].connected[iT].boardPosition);
										break;
									}
								}
								if (bPosMatch)
									break;
							}
						}
					}
					if (oaT_Groups.Count > 0)
					{
						// The T power-up goes on the shared cell of the chosen pair, not on the
						// recently moved tile that SelectPowerup would choose.
						int iSelectRandom = Match3.m3w.random.Next(0, oaT_Groups.Count);
						oTargetTile = Match3.m3w.getTileAtPoint(oaT_Group_T[iSelectRandom].x, oaT_Group_T[iSelectRandom].y);
						if (oTargetTile != null && (oTargetTile.blockOnTile != null))
						{
							oTargetTile.blockOnTile.oaBlock_OnDestroyed.Enqueue(new Block_Identity() { eType = Block.Type.PowerUp, Param = (int)Match3.m3w.oGameRules.DropOn_T });
						}
						MarkGroup(oaMatchGroup[oaT_Groups[iSelectRandom].x]);
						MarkGroup(oaMatchGroup[oaT_Groups[iSelectRandom].y]);
						// The next pass re-checks the remaining groups against the cells just
						// marked.
						continue;
					}
				}
				// Otherwise the largest group breaks, with a power-up chosen from its length or
				// block shape.
				ePwr_List = SelectPowerup(out oTargetTile, Largest);
				if (oTargetTile != null && (oTargetTile.blockOnTile != null) && ePwr_List != Powerup.Powerup_List.None)
				{
					oTargetTile.blockOnTile.oaBlock_OnDestroyed.Enqueue(new Block_Identity() { eType = Block.Type.PowerUp, Param = (int)ePwr_List });
				}
				MarkGroup(Largest);
			}

			// Late-break groups already carry isBreaking but their blocks are not yet in the
			// breaking state; MarkGroup does that here.
			foreach (Tile_Match_Group oMatchGroup1 in oaMatchGroup)
				if (oMatchGroup1.isLateBreak) MarkGroup(oMatchGroup1);
		}
	}

	/// <summary>
	/// Tiles without a block are skipped and their info cell stays unflagged, so they cannot turn
	/// other groups into late breaks.
	/// </summary>
	void MarkGroup(Tile_Match_Group oMatchGroup)
	{
		foreach (Tile c in oMatchGroup.connected)
			if (c.blockOnTile != null)
			{
				c.blockOnTile.SetState(Block.State.Breaking_Stage1, 0f);
				oaInfoBoard[c.boardPosition.x, c.boardPosition.y].isBreaking = true;
			}
		oMatchGroup.isBreaking = true;
	}

	/// <summary>
	/// Logs and returns None with a null target for no group, a null first group or an empty first
	/// group.
	/// </summary>
	Powerup.Powerup_List SelectPowerup(out Tile targetTile, params Tile_Match_Group[] oaTileMatchGroup)
	{
		if (oaTileMatchGroup.Length == 0)
		{
			Debug.Log("Error state: Tile_Match_Master: Zero count in array.");
			targetTile = null;
			return (Powerup.Powerup_List.None);
		}
		if (oaTileMatchGroup[0] == null)
		{
			Debug.Log("Error state: Tile_Match_Master: Null group provided");
			targetTile = null;
			return (Powerup.Powerup_List.None);
		}
		if (oaTileMatchGroup[0].connected.Count == 0)
		{
			Debug.Log("Error state: Tile_Match_Master: Zero count in [0]");
			targetTile = null;
			return (Powerup.Powerup_List.None);
		}
		bool bLine_Vertical = false;
		bool bLine_Horizonal = false;
		bool bBlock_2by2 = false;

		// iMax is the longest line among the groups; a block group that is not also a line adds
		// nothing to it.
		int iMax = 0;
		Tile TileForPlayerMove = null;
		// Starting from the first tile gives a fallback target even when no tile holds a block.
		Tile TileForLastMove = oaTileMatchGroup[0].connected[0];
		foreach(Tile_Match_Group oTile_Group in oaTileMatchGroup)
		{
			if (oTile_Group.isBlock) bBlock_2by2 = true;
			if (oTile_Group.isPartOfAHorizonalLine)
			{
				bLine_Horizonal = true;
				if (iMax < oTile_Group.connected.Count) iMax = oTile_Group.connected.Count;
			}
			if (oTile_Group.isPartOfAVerticalLine)
			{
				bLine_Vertical = true;
				if (iMax < oTile_Group.connected.Count) iMax = oTile_Group.connected.Count;
			}
			foreach (Tile oCurrentCandidate in oTile_Group.connected)
			{
				if (oCurrentCandidate.blockOnTile == null) continue;
				TileForLastMove = CompareTilesForRecentlyMoved(TileForLastMove, oCurrentCandidate, false);
				// A player-moved tile wins over one that merely fell, with the latest
				// LastMovedByPlayer; only when none was player-moved does the latest LastMoved
				// decide.
				if (oCurrentCandidate.blockOnTile.LastMovedByPlayer > 0) TileForPlayerMove = CompareTilesForRecentlyMoved(TileForPlayerMove, oCurrentCandidate, true);
			}
		}

		if (TileForPlayerMove != null) targetTile = TileForPlayerMove;
		else targetTile = TileForLastMove;

		//Check what is the length of the line.
		if (iMax > 4)
		{
			// Order of precedence: a line of 5, 6 or more; then a horizontal-vertical crossing;
			// then a line of 4; then a 2x2 block. Example: iMax 8 falls to default and uses
			// DropOn_Match7.
			switch (iMax)
			{
				case 5: return SelectPowerup_SpecificOne(Match3.m3w.oGameRules.DropOn_Match5, oaTileMatchGroup);
				case 6: return SelectPowerup_SpecificOne(Match3.m3w.oGameRules.DropOn_Match6, oaTileMatchGroup);
				default: return SelectPowerup_SpecificOne(Match3.m3w.oGameRules.DropOn_Match7, oaTileMatchGroup);
			}
		}
		if (bLine_Horizonal & bLine_Vertical)
			return SelectPowerup_SpecificOne(Match3.m3w.oGameRules.DropOn_T, oaTileMatchGroup);
		else if (iMax == 4) 
			return SelectPowerup_SpecificOne(Match3.m3w.oGameRules.DropOn_Match4, oaTileMatchGroup);
		else if (bBlock_2by2)
			return SelectPowerup_SpecificOne(Match3.m3w.oGameRules.DropOn_Square2By2, oaTileMatchGroup);
		else
			return (Powerup.Powerup_List.None);
	}

	/// <summary>
	/// A blockless challenger never wins and a null or blockless lead always loses; otherwise the
	/// strictly later timestamp wins, so on a tie the first tile seen is kept.
	/// </summary>
	Tile CompareTilesForRecentlyMoved(Tile tileLead, Tile tileChallenge, bool MovedByPlayer)
	{
		if (tileChallenge.blockOnTile == null) return tileLead;
		if (tileLead == null || tileLead.blockOnTile == null) return tileChallenge;
		if (MovedByPlayer)
		{
			if (tileChallenge.blockOnTile.LastMovedByPlayer > tileLead.blockOnTile.LastMovedByPlayer) return tileChallenge;
			else return tileLead;
		}
		else
		{
			if (tileChallenge.blockOnTile.LastMoved > tileLead.blockOnTile.LastMoved) return tileChallenge;
			else return tileLead;
		}
	}

	/// <summary>
	/// Turns Line_SingleOrthogonal into the line crossing the first group: a horizontal group
	/// yields Line_Vertical, a vertical one Line_Horizonal, and a non-line group throws; other
	/// values pass through unchanged.
	/// </summary>
	Powerup.Powerup_List SelectPowerup_SpecificOne(Powerup.Powerup_List oPowerUp, Tile_Match_Group[] oaTileMatchGroup)
	{
		if (oaTileMatchGroup.Length == 0) throw new System.Exception("SelectPowerup_SpecificOne was asked to match for a empty set.");
		switch (oPowerUp)
		{
			case Powerup.Powerup_List.Line_SingleOrthogonal:
				if (oaTileMatchGroup[0].isPartOfAHorizonalLine)
					return Powerup.Powerup_List.Line_Vertical;
				else if (oaTileMatchGroup[0].isPartOfAVerticalLine)
					return Powerup.Powerup_List.Line_Horizonal;

				throw new System.NotImplementedException("Select a single Orthodonal requested without being part of a line.");

			default:
				return (oPowerUp);
		}
	}
	#endregion
}


/// <summary>
/// Per-cell flags that Tile_Match_Master keeps for one board position.
/// </summary>
public class Tile_Match_TileInfo
{
	public bool isSearch_Or_Searched = false;
	public bool isPartOfVertical = false;
	public bool isPartOfHorizonal = false;
	public bool isPartOfSquare = false;
	public bool isBreaking = false;
}
