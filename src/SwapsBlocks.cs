using UnityEngine;

[System.Serializable]
public class SwappedBlocks
{
    public Block_Reference MainSwap = new Block_Reference();
    public Block_Reference OffSwap = new Block_Reference();
    //if either are true or not null, both are expecting to have been broken.
    public bool? isAtLeastOneBreak = null;
    public bool isSwapWithEmpty = false;

    /// <summary>
    /// A null off block marks this as a swap into an empty tile, and OffSwap is then left unset.
    /// </summary>
    public SwappedBlocks(Block _MainSwap, Block _OffSwap)
    {
        MainSwap.SetReference(_MainSwap);

        if (_OffSwap==null)
            isSwapWithEmpty = true;
        else
            OffSwap.SetReference(_OffSwap);
    }

    /// <summary>
    /// Returns the partner of p only while both references still match their blocks; a broken
    /// reference sets isAtLeastOneBreak and yields null.
    /// </summary>
    public Block_Reference getOtherBlock(Block p)
    {
        if (isSwapWithEmpty)
        {
            throw new System.Exception("I don't think this is written correctly.");
        }
        else
        {
                if (MainSwap.IsSameReference() && OffSwap.IsSameReference())
                {
                    if (p == MainSwap.referenceBlock)
                        return OffSwap;
                    else if (p == OffSwap.referenceBlock)
                        return MainSwap;
                    // p is neither block of this swap.
                    return null;
                }
            isAtLeastOneBreak = true;
            return null;
        }
    }
}

/// <summary>
/// Handles the start, visible travel and end of the swapping process
/// </summary>
public class SwappingBlocks : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last SwappingBlocks to wake is the one other code reaches.
    /// </summary>
    public static SwappingBlocks currentSwap;

    Block_Reference LastTarget = new Block_Reference();
    Block_Reference Moving = new Block_Reference();
    public Block_Reference LastMoving = new Block_Reference();  //not swapping, but selecting.
    /// <summary>
    /// Starts at float.MinValue so the first click can never fall inside the double-click window.
    /// </summary>
    float LastMovingTime = float.MinValue;
    Point targetIndex;   //the overall grid position we are moving over.
    Vector2 mouseStart;

    private void Awake()
    {
        currentSwap = this;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Runs only while a drag picked up in SwapPrepare is live and its reference has not gone
        // stale.
        if (Moving.referenceBlock == null)
            return;
        if (!Moving.IsSameReference())
            return;

        // When swaps need a stable board and it is not, the pieces go home and a release makes no
        // swap.
        if (Match3.m3w.oGameRules.SwapsRequireStableBoard && Match3.m3w.eBoardState != Match3.BoardState.Stable)
        {
            Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock);
            Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
            targetIndex = Point.clone(Moving.referenceBlock.boardPosition);
            return;
        }

        // Screen-pixel distance from where the drag began.
        Vector2 mouseOffset = (Vector2)Input.mousePosition - mouseStart;  //offset from mouse original position
        Vector2 mouseNormalized = mouseOffset.normalized;
        Vector2 mouseMagnitude = new Vector2(Mathf.Abs(mouseOffset.x), Mathf.Abs(mouseOffset.y));

        //where we planned to swap with.
        targetIndex = Point.clone(Moving.referenceBlock.boardPosition);
        Point travel = Point.zero;
        // Drags of 32 pixels or less count as no move, so small jitters never pick a direction.
        if (mouseOffset.magnitude > 32)
        {
            // The larger axis wins, for example an offset of (40, 10) becomes a move right.
            if (mouseMagnitude.x > mouseMagnitude.y)
                //left right motion
                travel = new Point((mouseNormalized.x > 0) ? 1 : -1, 0);
            else
                //up down motion
                travel = new Point(0, (mouseNormalized.y > 0) ? -1 : 1);
        }

        //what the mouse offset is normalized to the closest board direction.
        if (travel.x==0 && travel.y==0)
        {
            // With no direction chosen, both pieces snap back to their own tiles.
            Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock);
            Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
            return;
        }

        targetIndex.add(travel);

        Tile targetTile = Match3.m3w.getTileAtPoint(targetIndex);
        // Drags off the board or onto spawner and fall-through tiles are refused and the visuals
        // reset.
        if (targetTile == null
            || targetTile?.eTileType == Tile.TileType.Spawner
            || targetTile?.eTileType == Tile.TileType.FallThrough)
        {
            Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock);
            Match3.m3w.MoveVisualOfPiece(targetTile?.blockOnTile);
            Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
            return;
        }
        else if(targetTile?.eTileType == Tile.TileType.Blocker)
        {
            // Blocker tiles are never a drag target; the pieces are put back.
            Tile_Blocker t = (Tile_Blocker)targetTile;

            if (t.Portal_Entrance != null && travel == Point.up)
            {
            }
            if (t.Portal_Exit != null && travel == Point.down)
            {
            }
            Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock);
            Match3.m3w.MoveVisualOfPiece(targetTile?.blockOnTile);
            Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
            return;
        }

        // The drag preview is refused when the moving block can't swap, when the target is empty
        // but solo swaps are off, or when the target block can't swap.
        if (!Moving.referenceBlock.isSwappableState ||
            !(Match3.m3w.oGameRules.SoloSwapsValid || targetTile?.blockOnTile != null) || (targetTile?.blockOnTile != null && !targetTile.blockOnTile.isSwappableState))
        {
            //this move can't be dragged, keep the pieces in their places.
            if (targetTile?.blockOnTile == null)
            {
                //reset the visuals of the pieces.
                Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock);
                Match3.m3w.MoveVisualOfPiece(targetTile.blockOnTile);
                Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
            }
            else
            {
                // Only target blocks in settled, matching or breaking states are snapped back;
                // blocks already mid-swap are left to the swap that owns them.
                switch (targetTile.blockOnTile.eState)
                {
                    case Block.State.Stable:
                    case Block.State.Stablizing_Stage1_DelayMatch:
                    case Block.State.Stablizing_Stage2_AcceptMatch:
                    case Block.State.Breaking_Stage1:
                    case Block.State.Breaking_Stage2:
                    case Block.State.Destroyed:
                        Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock);
                        Match3.m3w.MoveVisualOfPiece(targetTile.blockOnTile);
                        Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
                        break;
                    case Block.State.SwappingForward:
                    case Block.State.Swapped:
                    case Block.State.SwappingBack:
                        //do nothing. The invalid swap has been done and we will soon be reseting the swap.
                        break;
                    case Block.State.Falling:
                        //if it was falling, it should have been caught as invalid. ^--^
                        break;
                }
            }

            return;
        }

        //move both pieces halfway.
        Vector2 offset = Match3.getPositionFromPoint(Moving.referenceBlock.boardPosition);
        Vector2 match = Match3.getPositionFromPoint(targetIndex);
        if (!targetIndex.Equals(Moving.referenceBlock.boardPosition))
        {
            // travel.y is negated because screen y runs opposite to board y.
            offset = offset + Point.mult(new Point(travel.x, -travel.y), 16).ToVector();
            match = match + Point.mult(new Point(-travel.x, travel.y), 16).ToVector();
        }

                //not in position directly, but full board width.
        Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock, offset);
        Match3.m3w.MoveVisualOfPiece(targetTile?.blockOnTile, match);

        // When the target changes, the previous target is snapped back before the new one is
        // recorded, so only one neighbour shows the preview.
        if (targetTile?.blockOnTile != Moving.referenceBlock)
        {
            if (LastTarget == null)
            {
                //targetting a new object, and since we were targeting nult, just set the reference.
                LastTarget.SetReference(targetTile?.blockOnTile);
            }
            else if (targetTile != null && LastTarget.referenceBlock != targetTile.blockOnTile)
            {
                Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
                LastTarget.SetReference(targetTile.blockOnTile);    //we are targetting a new object.
            }
        }
        else
        {
            //clear out the last target, since we are back to moving ourself
            if (LastTarget != null)
                Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
        }
    }

    /// <summary>
    /// Ignores a second pick-up while one drag is live, and pieces that can't swap.
    /// </summary>
    public void SwapPrepare(Block piece)
    {
        if (Moving.referenceBlock != null)
            return;   //already moving something.

        if (!piece.isSwappableState)
            return;   //can't swap this piece, it can't move.

        if (Match3.m3w.oGameRules.SwapsRequireStableBoard && Match3.m3w.eBoardState != Match3.BoardState.Stable)
            return;

        Moving.SetReference(piece);
        // Stored so Update measures the drag from where it began.
        mouseStart = Input.mousePosition;
    }

    //When the movement is finished, swap the two positions.
    public void SwapInitiate()
    {
        if (Moving.referenceBlock == null)
            return;

        if (!Moving.IsSameReference())
            return;

        // Released without leaving its own tile: a click, not a swap.
        if (Moving.referenceBlock.boardPosition.x == targetIndex.x && Moving.referenceBlock.boardPosition.y == targetIndex.y)
        {
            //this was a short movement or invalid swap. reset no matter what inside SwapInitialize.
            if (LastMoving.referenceBlock == Moving.referenceBlock
                && Time.realtimeSinceStartup - LastMovingTime < Match3.m3w.oGameRules.Time_DoubleClickToActivateBlockMaximum)
            {
                Moving.referenceBlock.ActivateBlock();
            }
            // Records this click as the first half of a possible double click.
            LastMoving.SetReference(Moving.referenceBlock);
            LastMovingTime = Time.realtimeSinceStartup;
            Moving.SetReference(null);
            LastTarget.SetReference(null);
            return;
        }

        // targetIndex is the neighbour last chosen by Update.
        FlipPieces(Moving.referenceBlock.boardPosition, targetIndex, true);
        Moving.SetReference(null);
        LastTarget.SetReference(null);
    }

    public void ResetSwap()
    {
        Match3.m3w.MoveVisualOfPiece(Moving.referenceBlock);
        Match3.m3w.MoveVisualOfPiece(LastTarget.referenceBlock);
        Moving.SetReference(null);
        LastTarget.SetReference(null);
    }

    /// <summary>
    ///  for full swaping step with validation for all other pieces that might shift into place.
    /// </summary>
    /// <param name="thisPoint"></param>
    /// <param name="thatPoint"></param>
    /// <param name="initialSwap"></param>
    public static void FlipPieces(Point thisPoint, Point thatPoint, bool initialSwap)
    {
        Tile thisTile = Match3.m3w.getTileAtPoint(thisPoint);
        Tile thatTile = Match3.m3w.getTileAtPoint(thatPoint);

        SwappingBlocks_ValidationReturn validation = new SwappingBlocks_ValidationReturn();

        if (initialSwap)
        {
            validation = FlipPieces_InitialSwapValidation(thisTile,thatTile);
        }
        else
        {
            //Validate all the changes should be valid?
            if( !Match3.m3w.oGameRules.SwapsAreValidatedForBreaks )
            {
                // Without break validation the pieces are put back rather than swapped back.
                validation = new SwappingBlocks_ValidationReturn() { resetPieces = true };
            }
        }

        // A swap into an empty tile needs a blank piece set up on that tile first; if that fails,
        // the swap is reset.
        if (validation.soloSwap && !validation.resetPieces)
        {
            //Is it valid to allow us to swap with nothing?
            if (Match3.m3w.SetupBlankPieceFromEmptySwap(thatTile) == false)
                validation.resetPieces = true;
        }

        // A reset puts both tiles' pieces back and leaves the board state untouched.
        if (validation.resetPieces)
        {
            Match3.m3w.ResetPiece(thisTile);
            Match3.m3w.ResetPiece(thatTile);
            return;
        }

        //do swap
        Block P = thisTile.blockOnTile;                  //get initial main block
        thisTile.SetBlock(thatTile.blockOnTile);             //set initial main block to off block
        thatTile.SetBlock(P);       //set initial off block to the stored main block.

        if (initialSwap)
        {
            // Only player swaps are logged, marking the board as SwapStarted.
            Match3.m3w.flipped.Add(new SwappedBlocks(thatTile.blockOnTile, thisTile.blockOnTile)); //Log the flip \\ its possible that this will have been added twice if a swap causes nothing, and swaps back
                                                                                                   
                    thisTile.blockOnTile.SetState(Block.State.SwappingForward);               // set the two block animations to swap.
                    thatTile.blockOnTile.SetState(Block.State.SwappingForward);

            Match3.m3w.eBoardState = Match3.BoardState.SwapStarted;
        }
        else
        {
            //validate to see if anything is valid, if not - we could be swapping back.
            thisTile.blockOnTile.SetState(Block.State.SwappingBack);               // set the two block animations to swap.
            thatTile.blockOnTile.SetState(Block.State.SwappingBack);
        }

        // Both blocks are queued for update so their swap animations run.
        Match3.m3w.AddTo_BlockReferenceArray(thisTile.blockOnTile, Match3.m3w.update_blocks);
        Match3.m3w.AddTo_BlockReferenceArray(thatTile.blockOnTile, Match3.m3w.update_blocks);
    }

    /// <summary>
    /// Checks the source first, then the target tile, then the target block; an empty target is
    /// allowed only when solo swaps are valid.
    /// </summary>
    static SwappingBlocks_ValidationReturn FlipPieces_InitialSwapValidation(Tile thisTile, Tile thatTile)
    {
        // flip could be invalid for a number of reasons.
        if (thisTile == null             //there's no tile there,
            || thisTile.eTileType != Tile.TileType.Standard       //they can't slide this type of tile.
            || thisTile.isTileLocked     //there is a powerup stopping this from moving.
            || thisTile.blockOnTile == null      //there's no piece to move
            || !thisTile.blockOnTile.isSwappableType   //it's not a piece that could have been given a swap animation.
            || !thisTile.blockOnTile.isSwappableState)   //it's not in a state that could swap.
        {
            return new SwappingBlocks_ValidationReturn() { resetPieces = true };
        }
        else if (thatTile == null || thatTile.eTileType != Tile.TileType.Standard || thatTile.isTileLocked)
        {
            //New location is invalid.
            return new SwappingBlocks_ValidationReturn() { resetPieces = true };
        }
        else if (thatTile.blockOnTile == null)
        {
            //New Location is an empty tile.. is this a valid movement?
            if (!Match3.m3w.oGameRules.SoloSwapsValid)
            {
                return new SwappingBlocks_ValidationReturn() { resetPieces = true };
            }
            else
                return new SwappingBlocks_ValidationReturn() { soloSwap = true };
        }
        else
        {
            //This is trying to swap and so both of these pieces need to tell if this is valid for a 'match 4 or 5'
            if (!thatTile.blockOnTile.isSwappableType || !thatTile.blockOnTile.isSwappableState)
            {
                return new SwappingBlocks_ValidationReturn() { resetPieces = true };
            }
            else
            {
                //all good.
                return new SwappingBlocks_ValidationReturn();
            }
        }

    }
}
//---------------------------------------

public class SwappingBlocks_ValidationReturn
{
    /// <summary>
    /// Default of false on both means a normal two-block swap is allowed.
    /// </summary>
    public bool resetPieces = false;
    /// <summary>
    /// Set when the target tile is empty and solo swaps are allowed.
    /// </summary>
    public bool soloSwap = false;
}
