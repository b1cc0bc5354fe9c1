using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Powerup;
using System.Text;

//what's the tile under this block (on the board)?
public class Tile : MonoBehaviour
{
    [HideInInspector]
    public RectTransform BlockDisplayedPosition;

    public Vector2 vBoardPosition;
    public Point boardPosition;

    public Block blockOnTile;   //the block on this tile.

    //this tile has either infinite or fixed blocks for spawning.
    public TileType eTileType;
    public enum TileType { Spawner, Standard, FallThrough, Blocker }

    [System.FlagsAttribute]
    public enum DamageType
    {
        None = 0,
        VerticalLine = 1 << 0,
        HorizonalLine = 1 << 1,
        DestroyBlockStack = 1 << 2
    }

    public Image img;

    public enum SlideType {  NeedsPrepared, LeftOnly, RightOnly, Both, Neither}
    public SlideType eSlide = SlideType.NeedsPrepared;
    /// <summary>
    /// Only read when both sides can slide; it flips after each block taken from the preferred
    /// side.
    /// </summary>
    public bool isSlideFromLeftNext = false;   // last slide was right, so next is left if both. Meaningless if left or right only.
                                                // alternates as pieces slide in, if it is able to.

    //if we can't slide, consier swapping.
    public Tile tile_Left = null;   //the two tiles the chooser will select from.
    public Tile tile_Right = null;  //the two tiles the chooser will select from.
    public Tile tile_Above = null;
    public Tile tile_FallThrough_Below = null;

    /// <summary>
    /// Locked whenever a board entity sits on this tile's position.
    /// </summary>
    public bool isTileLocked {
        get {
            if (Match3.m3w.isEntityBlockingPoint(boardPosition))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Spawner and standard tiles can feed a slide; a blocker can only when it has a portal
    /// entrance.
    /// </summary>
    bool isAbleToProduceSlideableBlocks
    {
        get
        {
            switch (eTileType)
            {
                case TileType.Spawner:
                case TileType.Standard:
                    return true;
                case TileType.Blocker:
                    if (((Tile_Blocker)this).Portal_Entrance != null)
                        return true;
                    return false;
                case TileType.FallThrough:
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// A standard tile wants a block only when empty; a fall-through asks the tile below it; a
    /// spawner never does.
    /// </summary>
    public bool wantsABlock
    {
        get
        {
            switch (eTileType)
            {
                case TileType.Spawner:
                    //all done.
                    return false;
                case TileType.Blocker:
                    if (((Tile_Blocker)this).Portal_Exit != null)
                    {
                        // A portal exit that wants a block throws, so this branch only ever
                        // returns false.
                        if (((Tile_Blocker)this).Portal_Exit.wantsABlock)
                        {
                            throw new System.Exception("wantsABlock was asked to give a portal exit a block. Needs coded.");
                        }
                        return ((Tile_Blocker)this).Portal_Exit.wantsABlock;
                    }
                    return false;
                case TileType.FallThrough:
                    //check below.
                    return (tile_FallThrough_Below != null ? tile_FallThrough_Below.wantsABlock : false);
                case TileType.Standard:
                    //moment of truth, do I need a block?
                    return blockOnTile == null;
                default:
                    throw new System.NotImplementedException("wantsABlock was asked to us an unknown tile type.");
            }
        }
    }

    //initial setup function
    public void Initialize(TileType eType, int v, Point position)
    {
        eTileType = eType;
        boardPosition = position;

        vBoardPosition = Match3.getPositionFromPoint(boardPosition);

        img = GetComponent<Image>();
        // Every tile starts with the first tile sprite.
        img.sprite = Match3.m3w.tiles[0];

        BlockDisplayedPosition = GetComponent<RectTransform>();
        BlockDisplayedPosition.anchoredPosition = vBoardPosition;

        switch (eTileType)
        {
            case TileType.Spawner:
                ((Tile_Spawner)this).indexOfBlockList = v;
                break;
            case TileType.Blocker:
                //for a type of blocker, where does the blocker prefer it's no-op spawns?
                if (v == 0)
                    ((Tile_Blocker)this).isSlideFromLeftNext = true;    //when random, which side should be selected first.
                else
                    ((Tile_Blocker)this).isSlideFromLeftNext = false;
                break;
        }
    }

    //set the block that is on the tile.
    public void SetBlock(Block b)
    {
        blockOnTile = b;

        // Passing null clears the tile; the index is only set on a real block.
        if (blockOnTile == null)
            return;

        blockOnTile.SetIndex(boardPosition);
    }

    //is the block on the other tile, something this tile can match to stack a power-up.
    public bool isBlockOnTileMatchTo(Tile otherTile)
    {
        if (otherTile.blockOnTile == null)
            return false;

        if (blockOnTile == null)
            return false;

        return Block.isBlockMatchTo(blockOnTile, otherTile.blockOnTile);
    }

    public override string ToString()
    {
        StringBuilder s = new StringBuilder();
        s.Append("[");
        s.Append(boardPosition.x);
        s.Append(",");
        s.Append(boardPosition.y);
        s.Append("]: ");
        s.Append(eTileType.ToString());
        s.Append(" with ");
        if (blockOnTile == null)
            s.Append("a hole.");
        else
            s.Append(blockOnTile.ToString());

        return s.ToString();
    }

    /// <summary>
    /// Standard and fall-through tiles save only type and position; spawners add their list index
    /// and blockers add any portal tiles.
    /// </summary>
    public JObject Save()
    {
        JObject results = new JObject
        {
            { "Type", eTileType.ToString() },
            { "Position", boardPosition.Save() }
        };

        switch (eTileType)
        {
            case TileType.Standard:
            case TileType.FallThrough:
                break;
            case TileType.Spawner:
                results.Add("BlockListIndex", ((Tile_Spawner)this).indexOfBlockList);
                break;
            case TileType.Blocker:
                Tile_Blocker thisT = (Tile_Blocker)this;
                if(thisT.Portal_Exit != null)
                    results.Add("Portal_Exit", thisT.Portal_Exit.Save());
                if (thisT.Portal_Entrance != null)
                    results.Add("Portal_Entrance", thisT.Portal_Entrance.Save());
                break;
            default:
                throw new System.NotImplementedException("Block save didn't included " + eTileType.ToString());
        }

        return results;
    }

    //make the damage to this block, good or bad and let it clean itself up if it wants.
    public static void DamageBlockOnOffset(Tile SourceOfDamageTile, int xOffset, int yOffset,
        float delayOfDamage = 0,
        DamageType eDamageType = DamageType.None)
    {
        //select that tile,
        Tile receivingDamageTile = Match3.m3w.getTileAtPoint(SourceOfDamageTile.boardPosition.x + xOffset, SourceOfDamageTile.boardPosition.y + yOffset);

        if (receivingDamageTile == null || receivingDamageTile.blockOnTile == null)
            return;

        DamageBlockOn(SourceOfDamageTile, receivingDamageTile, delayOfDamage, eDamageType);
    }

    public static void DamageBlockOn(Tile SourceOfDamageTile, Tile ReceivingDamageTile, float delayOfEvent,
        DamageType eDamageType = DamageType.None)
    {
        if (ReceivingDamageTile == null || ReceivingDamageTile.blockOnTile == null)
            return;

        // A destroy-stack hit clears the block's on-destroyed power-ups before the damage check,
        // so this happens even if the block then takes no damage.
        if(eDamageType.HasFlag(DamageType.DestroyBlockStack) && ReceivingDamageTile.blockOnTile.isAbleToBeDestroyed)
        {
            //Clear out any remaining OnDestroyed powerups, so they don't cause unintended activations.
            ReceivingDamageTile.blockOnTile.oaBlock_OnDestroyed.Clear();
        }

        if (!ReceivingDamageTile.blockOnTile.isAbleToTakeDamage)
            return;

        // A vertical hit upgrades a power-up: a directional piece turns into a random line, a
        // single line becomes a triple line, and a triple line becomes a radial explosion.
        if (eDamageType.HasFlag(DamageType.VerticalLine)
            && ReceivingDamageTile.blockOnTile.eType == Block.Type.PowerUp)
        {
            switch ((Powerup_List)ReceivingDamageTile.blockOnTile.Param)
            {
                case Powerup_List.Directional_Line_Choice:
                case Powerup_List.Directional_Line_Down:
                case Powerup_List.Directional_Line_Up:
                    //we picked a card, were aligned with it, and we're in favor of the direction we just activated. Triggeers a line bomb above/below those other two woud have.
                    if (Match3.m3w.random.Next(1, 3) == 1)
                        ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.Line_Vertical;
                    else
                        ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.Line_Horizonal;
                    break;
                case Powerup_List.Line_SingleOrthogonal:
                case Powerup_List.Line_Vertical:
                    ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.Line_Vertical_3;
                    break;
                case Powerup_List.Line_Vertical_3:
                    ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.AoE_5;
                    break;
            }
        }
        else if (eDamageType.HasFlag(DamageType.HorizonalLine) 
            && ReceivingDamageTile.blockOnTile.eType == Block.Type.PowerUp)
        {
            switch ((Powerup_List)ReceivingDamageTile.blockOnTile.Param)
            {
                case Powerup_List.Directional_Line_Choice:
                case Powerup_List.Directional_Line_Right:
                case Powerup_List.Directional_Line_Left:
                    //we picked a card, were aligned with it, and we're in favor of the direction we just activated. Triggeers a line bomb above/below those other two woud have.
                    if (Match3.m3w.random.Next(1, 3) == 1)
                        ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.Line_Vertical;
                    else
                        ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.Line_Horizonal;
                    break;
                case Powerup_List.Line_SingleOrthogonal:
                case Powerup_List.Line_Horizonal:
                    ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.Line_Horizonal_3;
                    break;
                case Powerup_List.Line_Horizonal_3:
                    ReceivingDamageTile.blockOnTile.Param = (int)Powerup_List.AoE_5;
                    break;
            }
        }

        // Power-ups that don't activate on damage keep their upgrade but don't change state.
        if ( ReceivingDamageTile.blockOnTile.eType == Block.Type.PowerUp 
            && !Powerup.PowerupActivatesOnDamage((Powerup_List)ReceivingDamageTile.blockOnTile.Param) )
        {
            //do nothing.
        }
        else if (delayOfEvent <= 0)
            ReceivingDamageTile.blockOnTile.SetState(Block.State.Damage);    //Process Now
        else
            ReceivingDamageTile.blockOnTile.SetState(Block.State.Damage, delayOfEvent);    //Process Later [by provided seconds]
    }

    /// <summary>
    /// Clears slide sources so PrepareSlide must run again; only standard and fall-through tiles
    /// get a tile above.
    /// </summary>
    public void ResetSlides()
    {
        tile_Left = null;
        tile_Right = null;

        switch (eTileType)
        {
            case TileType.Spawner:
            case TileType.Blocker:
                tile_Above = null;
                break;
            case TileType.Standard:
            case TileType.FallThrough:
                // Board y grows downward, so the tile above is at y - 1.
                tile_Above = Match3.m3w.getTileAtPoint(boardPosition.x, boardPosition.y - 1);
                break;
        }
        eSlide = SlideType.NeedsPrepared;
    }

    /// <summary>
    /// Slide sources are the diagonal tiles above, at (x-1, y-1) and (x+1, y-1); a side that can't
    /// produce slideable blocks is dropped.
    /// </summary>
    public void PrepareSlide()
    {
        //                                      Left and Up      or       Right and Up
        tile_Left = Match3.m3w.getTileAtPoint(boardPosition.x - 1, boardPosition.y - 1);
        tile_Right = Match3.m3w.getTileAtPoint(boardPosition.x + 1, boardPosition.y - 1);

        //We've got ourselves some nulls.

        if (tile_Left == null || tile_Right == null)
        {
            //Neither are set, we have no valid ways of sliding. DEAD END
            if (tile_Left == null && tile_Right == null)
            {
                eSlide = SlideType.Neither;
            }
            else if (tile_Left == null)
            {
                //is Right accepting this type of block?
                if (tile_Right.isAbleToProduceSlideableBlocks)
                    eSlide = SlideType.RightOnly;
                else
                    eSlide = SlideType.Neither;
            }
            else
            {
                //is Left accepting this type of block?
                if (tile_Left.isAbleToProduceSlideableBlocks)
                    eSlide = SlideType.LeftOnly;
                else
                    eSlide = SlideType.Neither;
            }

            PrepareSlide_Cleanup();
            return;
        }

        //both left and right are set.
        if (!tile_Left.isAbleToProduceSlideableBlocks || !tile_Right.isAbleToProduceSlideableBlocks)
        {
            //Logic to see if we can't accept either, reject right
            if (tile_Left.isAbleToProduceSlideableBlocks)
                eSlide = SlideType.LeftOnly;
            else if (tile_Right.isAbleToProduceSlideableBlocks)
                eSlide = SlideType.RightOnly;
            else
                eSlide = SlideType.Neither;

            PrepareSlide_Cleanup();
            return;
        }

        //They are both able to produce slidable blocks.
        eSlide = SlideType.Both;
    }

    /// <summary>
    /// Nulls the unused side so only the chosen sources stay set.
    /// </summary>
    public void PrepareSlide_Cleanup()
    {
        //since its valid, we might want to clear out the right or left?
        switch (eSlide)
        {
            case SlideType.Both:
                //Nothing to alter all are valid.
                break;
            case SlideType.LeftOnly:
                tile_Right = null;
                break;
            case SlideType.RightOnly:
                tile_Left = null;
                break;
            case SlideType.Neither:
                tile_Left = null;
                tile_Right = null;
                break;
            case SlideType.NeedsPrepared:
                //not expected to be here.
                break;
            default:
                throw new System.NotImplementedException("PrepareSlide_Cleanup > Slide unknown");

        }
    }

    /// <summary>
    /// Takes the preferred side first; only a success there flips the preference, and a fallback to
    /// the other side leaves it as it was.
    /// </summary>
    public Tile GetNextSlideFromTile()
    {
        switch (eSlide)
        {
            case SlideType.NeedsPrepared:
                // PrepareSlide must have run before this is called.
                throw new System.Exception("GetNextSlideFromTile was called on a NeedsPrepared tile. Baked should have handled this.");
            case SlideType.LeftOnly:
                return ValidateTileForSliding(tile_Left).ResponseTile;
            case SlideType.RightOnly:
                return ValidateTileForSliding(tile_Right).ResponseTile;
            case SlideType.Both:
                Tile_BlockerResponse response;
                if (isSlideFromLeftNext)
                    response = ValidateTileForSliding(tile_Left);
                else
                    response = ValidateTileForSliding(tile_Right);

                switch (response.eResponse)
                {
                    case Tile_BlockerResponse.ResponseType.BlockFound:
                    case Tile_BlockerResponse.ResponseType.GetBlockFromSpawner:
                        isSlideFromLeftNext = !isSlideFromLeftNext;     //gonna swap anyway
                        return response.ResponseTile;
                    case Tile_BlockerResponse.ResponseType.NoValidBlocksAvailable:
                    case Tile_BlockerResponse.ResponseType.Delay_SpawnerBusy:
                    case Tile_BlockerResponse.ResponseType.Delay_FallingInProgress:
                    case Tile_BlockerResponse.ResponseType.BlockCantSlide:
                        //Consider the lesser preferred side.
                        if (isSlideFromLeftNext)
                            response = ValidateTileForSliding(tile_Right);
                        else
                            response = ValidateTileForSliding(tile_Left);

                        switch (response.eResponse)
                        {
                            case Tile_BlockerResponse.ResponseType.BlockFound:
                            case Tile_BlockerResponse.ResponseType.GetBlockFromSpawner:
                                return response.ResponseTile;
                            case Tile_BlockerResponse.ResponseType.NoValidBlocksAvailable:
                            case Tile_BlockerResponse.ResponseType.Delay_SpawnerBusy:
                            case Tile_BlockerResponse.ResponseType.Delay_FallingInProgress:
                            case Tile_BlockerResponse.ResponseType.BlockCantSlide:
                                // Neither side can give a block right now; the caller gets null.
                                return null;
                            case Tile_BlockerResponse.ResponseType.NoValidTiles_AskLower:
                            default:
                                //not expected.
                                throw new System.Exception("Unexpected state. Tile_BlockerResponse.ResponseType was in an unexpected state.");
                        }
                    case Tile_BlockerResponse.ResponseType.NoValidTiles_AskLower:
                        //not expected, I should have caught this from the response.
                        throw new System.Exception("Slide request of a both said Tile null. Unexpected state.");
                    default:
                        //not expected.
                        throw new System.Exception("Unexpected state. Tile_BlockerResponse.ResponseType was in an unexpected state.");
                }
            case SlideType.Neither:
                return null;
            default:
                throw new System.NotImplementedException("GetNextSlideTile attempted to get an unknown type.");
        }
    }

    /// <summary>
    /// Spawners answer busy or give a block; other tiles need a block present that can still travel
    /// and is in a slideable state.
    /// </summary>
    public Tile_BlockerResponse ValidateTileForSliding(Tile target)
    {
        Tile_BlockerResponse response = new Tile_BlockerResponse();

        // A null target returns NoValidTiles_AskLower with no tile.
        if (target == null)
        {
            //This should have been caught, but ok.
            response.eResponse = Tile_BlockerResponse.ResponseType.NoValidTiles_AskLower;
            return response;
        }

        switch (target.eTileType)
        {
            case TileType.Spawner:
                //we are using a spawner. Check if this spawner is able to send us a block right now.
                if (((Tile_Spawner)target).isSpawnActive)
                    response.eResponse = Tile_BlockerResponse.ResponseType.Delay_SpawnerBusy;
                else
                {
                    response.ResponseTile = target;
                    response.eResponse = Tile_BlockerResponse.ResponseType.GetBlockFromSpawner;
                }
                return response;
            case TileType.Standard:
            case TileType.FallThrough:
            case TileType.Blocker:
                break;
            default:
                throw new System.NotImplementedException("ValidateTileForSliding was asked to us an unknown tile type.");
        }
        //all other validations are standard tiles.

        //is there anything on that tile?
        if (target.blockOnTile == null)
        {
            response.eResponse = Tile_BlockerResponse.ResponseType.NoValidBlocksAvailable;
            return response;
        }

        //is this the type that doesn't want to move anymore?
        if (!target.blockOnTile.isAbleToTravelToNextBlock_Distance)
        {
            response.eResponse = Tile_BlockerResponse.ResponseType.NoValidBlocksAvailable;
            return response;
        }


        //is this block in a state that it can slide away?
        if (!target.blockOnTile.isSlideableState)
        {
            response.eResponse = Tile_BlockerResponse.ResponseType.BlockCantSlide;
            return response;
        }

        response.ResponseTile = target;
        response.eResponse = Tile_BlockerResponse.ResponseType.BlockFound;
        return response;
    }
}

public class Tile_Blocker : Tile
{
    public Tile Portal_Entrance;
    public Tile Portal_Exit;
}

public class Tile_BlockerResponse
{
    /// <summary>
    /// Only BlockFound and GetBlockFromSpawner carry a ResponseTile; every other answer leaves it
    /// null.
    /// </summary>
    public enum ResponseType
    {
        NoValidTiles_AskLower, NoValidBlocksAvailable, Delay_SpawnerBusy, Delay_FallingInProgress, BlockFound, BlockCantSlide, GetBlockFromSpawner
    }
    public ResponseType eResponse;
    public Tile ResponseTile = null;
}
