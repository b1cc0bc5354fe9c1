/*
 * Drives one piece on a tile-matching board: its kind and value, its on-screen slide toward a
 * cell, and a timed state machine that settles, swaps, breaks and removes it. Update moves that
 * machine forward. A CurrentTimer equal to StateChanged_UpdateTimer marks a state just entered
 * whose entry actions are pending. A positive timer counts down, and zero lets the state advance.
 * UpdatePiecePosition and MoveBlockToward move the RectTransform toward BlockTargetRestPosition
 * and change falling, swapping and settling states on arrival. Many steps write to the shared
 * Match3.m3w board, chiefly setting eBoardState to ApplyGravityRequested, and pointer events feed
 * SwappingBlocks.currentSwap.
 */
using System.Collections.Generic;
using System.Text;
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public partial class Block : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
{
    /// <summary>
    /// Counts how often the block has entered Breaking_Stage1, starting at 1; Update wraps it to 0
    /// once it passes int.MaxValue - 2, so the increment never overflows.
    /// </summary>
    public int instanceCounter { get; private set; } = 1;

    /// <summary>
    /// Cell coordinates on the board; SetIndex changes them and recomputes BlockTargetRestPosition
    /// from them.
    /// </summary>
    [HideInInspector] public Point          boardPosition;
    /// <summary>
    /// Anchored position the display moves toward, computed by ResetPosition from boardPosition.
    /// </summary>
    [HideInInspector] public Vector2          BlockTargetRestPosition = new Vector2();
    [HideInInspector] public RectTransform    BlockDisplayedPosition;
    /// <summary>
    /// Falling speed kept between frames so MoveBlockToward can accelerate; it is reset to zero on
    /// entering Stable or Stablizing_Stage2_AcceptMatch.
    /// </summary>
    [HideInInspector] public float            CurrentSpeed            = 0.0f;
    /// <summary>
    /// Stamps from Time.realtimeSinceStartup; float.MinValue, the same value as
    /// StateChanged_UpdateTimer, means unset, and the Stable and Destroyed entry actions write it
    /// back.
    /// </summary>
    public float      LastMoved               = float.MinValue;
    public float      LastMovedByPlayer       = float.MinValue;
    /// <summary>
    /// Timer read by Update: above zero it counts down, exactly zero lets the current state
    /// advance, and StateChanged_UpdateTimer means the entry actions are pending; any other
    /// negative value makes Update throw. Because it starts at that sentinel, a new block runs its
    /// entry actions on its first Update.
    /// </summary>
    private float     CurrentTimer            = float.MinValue;

    /// <summary>
    /// Extra delay that holds off a state's entry actions while positive; SetState takes it as
    /// fAdditionalTime, and Stablizing_WaitForBoard uses it as its longest wait.
    /// </summary>
    private float   AdditionalTimer = 0.0f;

    private int _Param;
    /// <summary>
    /// Selects the gem or powerup variant for the current type; setting it refreshes the sprite
    /// once img exists, which is why Initialize_Common assigns img before Param.
    /// </summary>
    public int Param
    {
        get { return _Param; }
        set
        {
            _Param = value;
            if (img != null) { img.sprite = GetBlockImageAsset(); }
        }
    }

    /// <summary>
    /// Settling runs Falling, Stablizing_Stage1_DelayMatch, Stablizing_Stage2_AcceptMatch, Stable,
    /// with activated blocks landing in Stablizing_WaitForBoard instead; swaps run SwappingForward
    /// to Swapped, and SwappingBack leads to Stage1 or, for a SwapCell, Destroyed; Damage leads,
    /// except for powerups, to Breaking_Stage1, Breaking_Stage2 and Destroyed.
    /// </summary>
    public enum State {
        Stable,
        Falling, Stablizing_WaitForBoard, Stablizing_Stage1_DelayMatch, Stablizing_Stage2_AcceptMatch,
        SwappingForward, Swapped, SwappingBack,
        Breaking_Stage1, Breaking_Stage2,
        Damage, Destroyed,
    }
    public State eState { get; private set; }

    /// <summary>
    /// Only Gem and Gem_Riser can match, and only while resting, settling or Swapped; any moving,
    /// breaking, damaged or destroyed state returns false, and an unlisted type or state throws.
    /// </summary>
    public bool isBlockMatchable {
        get
        {
            switch (eType)
            {
                case Type.Gem               : break;
                case Type.Gem_Riser         : break;
                case Type.Obstacle_Growth   : return false;
                case Type.Obstacle_Stack    : return false;
                case Type.Obstacle_Traveler : return false;
                case Type.Obstacle_Box      : return false;
                case Type.PowerUp           : return false;
                case Type.SwapCell          : return false;
                default: throw new System.NotImplementedException("isBlockMatchable Type " + eType.ToString());
            }
            switch (eState) {
                //Currently moving for any reason is not acceptable. So very exact matches.
                case State.Falling:
                case State.Stablizing_WaitForBoard:
                case State.SwappingForward:
                case State.SwappingBack:
                case State.Breaking_Stage1:
                case State.Breaking_Stage2:
                //Undesirable states.
                case State.Damage:
                case State.Destroyed:
                    return false;
                case State.Stable:
                case State.Stablizing_Stage1_DelayMatch:
                case State.Stablizing_Stage2_AcceptMatch:
                case State.Swapped:
                    return true;
                default: throw new System.NotImplementedException("isBlockMatchable State " + eState.ToString());
            }
        } //get;
    } //isBlockMatchable;

    /// <summary>
    /// Type half of the swap rule: gems, risers, powerups and swap cells may be swapped, obstacles
    /// never; an unlisted type throws.
    /// </summary>
    public bool isSwappableType {
        get
        {
            switch (eType)
            {
                case Type.Gem               :
                case Type.Gem_Riser         :
                case Type.PowerUp           : 
                case Type.SwapCell          : return true;
                case Type.Obstacle_Growth   :
                case Type.Obstacle_Stack    :
                case Type.Obstacle_Traveler :
                case Type.Obstacle_Box      : return false;
                default: throw new System.NotImplementedException("isSwappableType Type " + eType.ToString());
            }
        } //get;
    } //isBlockSwappable;

    /// <summary>
    /// State half of the swap rule: Falling and the resting and settling states allow a swap,
    /// except Stablizing_WaitForBoard, which blocks it like the swapping and breaking states.
    /// </summary>
    public bool isSwappableState {
        get
        {
            switch (eState)
            {
                //Not in this state allowed to move.
                case State.Stablizing_WaitForBoard:
                case State.SwappingForward:
                case State.Swapped:
                case State.SwappingBack:
                case State.Breaking_Stage1:
                case State.Breaking_Stage2:
                //Undesirable states.
                case State.Damage:
                case State.Destroyed:
                    return false;
                case State.Falling:
                    return true;
                case State.Stable:
                case State.Stablizing_Stage1_DelayMatch:
                case State.Stablizing_Stage2_AcceptMatch:
                    return true;
                default: throw new System.NotImplementedException();
            }
        } //get;
    } //isSwappableState;

    /// <summary>
    /// Gems, risers, boxes and powerups fall, while growth, stack and traveler obstacles and swap
    /// cells stay put. Unlike isSwappableState, Stablizing_WaitForBoard still allows gravity and
    /// Swapped does not.
    /// </summary>
    public bool isGravityableBlockAndState {
        get
        {
            switch (eType)
            {
                case Type.Gem               :
                case Type.Gem_Riser         :
                case Type.Obstacle_Box      :
                case Type.PowerUp           : break; //Continue checking eState
                case Type.Obstacle_Growth   :
                case Type.Obstacle_Stack    :
                case Type.Obstacle_Traveler :
                case Type.SwapCell          : return false;
                default: throw new System.NotImplementedException("isGravityableBlockAndState Type missing for gravity check: " + eType.ToString());
            }
            switch (eState)
            {
                //Currently moving for any reason is not actionable.
                case State.SwappingForward:
                case State.Swapped:
                case State.SwappingBack:
                case State.Breaking_Stage1:
                case State.Breaking_Stage2:
                //Undesirable states.
                case State.Damage:
                case State.Destroyed:
                    return false;
                case State.Falling:
                    return true;
                case State.Stable:
                case State.Stablizing_WaitForBoard:
                case State.Stablizing_Stage1_DelayMatch:
                case State.Stablizing_Stage2_AcceptMatch:
                    return true;
                default: throw new System.NotImplementedException("isGravityableBlockAndState Type missing for State type: " + eState.ToString());
            }
        } //get;
    } //isGravityableBlockAndState;

    /// <summary>
    /// Checks state only, not type: a block may slide while resting, falling or settling, including
    /// Stablizing_WaitForBoard, but not while swapping, breaking, damaged or destroyed.
    /// </summary>
    public bool isSlideableState {
        get
        {
            switch (eState)
            {
                case State.Stable:
                case State.Falling:
                case State.Stablizing_WaitForBoard:
                case State.Stablizing_Stage1_DelayMatch:
                case State.Stablizing_Stage2_AcceptMatch: return true;
                //Not in this state allowed to move.
                case State.SwappingForward:
                case State.Swapped:
                case State.SwappingBack:
                case State.Breaking_Stage1:
                case State.Breaking_Stage2:
                case State.Damage:
                case State.Destroyed: return false;
                default: throw new System.NotImplementedException();
            }
        } //get;
    } //isSlideableState;

    //Critical for gravity anticipation. A falling block may be falling to a lower tile, but we want to also make sure that the falling is
    private const float DistanceFromSettlingBeforeBlockCanBeTakenToNewTile = 8.0f;
    /// <summary>
    /// True once the displayed position is within 8 units of the rest target; a block 10 units
    /// above its cell gives false, and one 5 units above gives true.
    /// </summary>
    public bool isAbleToTravelToNextBlock_Distance {
        get
        {
            if (Vector3.Distance(BlockDisplayedPosition.anchoredPosition, BlockTargetRestPosition) > DistanceFromSettlingBeforeBlockCanBeTakenToNewTile) return false;
            return true;
        } //get;
    } //isAbleToTravelToNextBlock_Distance;

    /// <summary>
    /// Every type except SwapCell, including any unlisted type, goes on to the state check; a block
    /// already damaged, breaking or destroyed refuses further damage, so repeated hits can't
    /// restart its break sequence.
    /// </summary>
    public bool isAbleToTakeDamage {
        get
        {
            switch (eType)
            {
                case Type.Gem               :
                case Type.Gem_Riser         :
                case Type.Obstacle_Growth   :
                case Type.Obstacle_Stack    :
                case Type.Obstacle_Traveler :
                case Type.Obstacle_Box      :
                case Type.PowerUp           : break; //Continue checking eState
                case Type.SwapCell          : return false;
                default: break;
            }
            switch (eState)
            {
                case State.Damage:
                case State.Breaking_Stage1:
                case State.Breaking_Stage2:
                case State.Destroyed:
                    return false;
                default:
                    return true;
            }
        } //get;
    } //isAbleToTakeDamage;

    /// <summary>
    /// Same shape as isAbleToTakeDamage, but only a Destroyed block, or any SwapCell, is refused.
    /// </summary>
    public bool isAbleToBeDestroyed {
        get
        {
            switch (eType)
            {
                case Type.Gem               :
                case Type.Gem_Riser         :
                case Type.Obstacle_Growth   :
                case Type.Obstacle_Stack    :
                case Type.Obstacle_Traveler :
                case Type.Obstacle_Box      :
                case Type.PowerUp           : break; //Continue checking eState
                case Type.SwapCell          : return false;
                default: break;
            }
            switch (eState)
            {
                case State.Destroyed:
                    return false;
                default:
                    return true;
            }
        } //get;
    } //isAbleToBeDestroyed;

    /// <summary>
    /// Fade-in for blocks that came from a spawner: it takes how far the block sits below the
    /// spawner's y and maps -32..60 onto 0..1. A block level with the spawner gives 32/92, about
    /// 0.35, and one 60 or more units below is fully opaque. Blocks with no spawner are always
    /// opaque.
    /// </summary>
    private float Alpha
    {
        get
        {
            if (SpawnedFrom == null) return 1;
            float fTopSpawn = SpawnedFrom.vBoardPosition.y;
            float val = fTopSpawn - BlockDisplayedPosition.anchoredPosition.y;
            //Changes the way they spawn on the spawner tile, distance of spawn is changed here.
            //This is 'Spawn Distance'
            return Mathf.Clamp01(Mathf.InverseLerp(-32, 60, val));
        }
    }

    /// <summary>
    /// Uses the same measure as Alpha: true once the block is at least 60 units below its spawner,
    /// or when it has none.
    /// </summary>
    public bool isDoneSpawning
    {
        get
        {
            if (SpawnedFrom == null) return true;
            //This is 'Spawn Distance'
            if (Mathf.Clamp01(Mathf.InverseLerp(-32, 60, SpawnedFrom.vBoardPosition.y - BlockDisplayedPosition.anchoredPosition.y)) == 1.0f) return true;
            return false;
        }
    }

    //-----------------------------------------------------------------------------
    // General

    public  Queue<Block_Identity> oaBlock_OnDestroyed = new Queue<Block_Identity>();

    /// <summary>
    /// Runs in three steps. It first counts CurrentTimer down, stopping while it is still positive.
    /// At zero it advances the state and sets the sentinel. On the sentinel it either spends
    /// AdditionalTimer or runs the new state's entry actions, which set the next timer. Advancing
    /// and entering can both happen in one frame.
    /// </summary>
    public void Update() {
        // A block still fading in from its spawner has alpha below 1, so its colour is recomputed
        // each frame until Alpha reaches 1.
        if (img.color.a < 1) Debug_UpdateStateColor();
        if ( CurrentTimer > 0.0f )
        {
            CurrentTimer -= Time.deltaTime;
            // Clamps to exactly zero so the checks below see an expired timer instead of a small
            // negative value, which would throw.
            if (CurrentTimer <= 0) CurrentTimer = 0;
            if ( CurrentTimer > 0.0f) return;
        }
        // Only zero and the sentinel may remain here; any other negative value means the timer was
        // set outside these rules.
        if (CurrentTimer < 0.0f && !(CurrentTimer == StateChanged_UpdateTimer))
        {
            throw new System.NotImplementedException("Block.Update's current timer is below zero in an unexpected bad state.");
        }

        //Swap the eState from the state entered for the length of time waited in that state.
        if (CurrentTimer == 0.0f)
        {
            // Expired timer, so the state moves on. States that return here are left to
            // UpdatePiecePosition, SetState or their own entry actions to change.
            switch (eState) {
                case State.Stable:
                case State.Falling:
                case State.SwappingForward:
                case State.Swapped:
                case State.SwappingBack:
                case State.Damage:
                    return; //No change in state.

                // Polls each frame. It releases the block when the board reports
                // Stable_CheckActivatedPowerups, or once AdditionalTimer has run out if swaps
                // don't require a stable board. While waiting, break leads to the sentinel, whose
                // entry action sets CurrentTimer back to 0, so this case runs again next frame.
                case State.Stablizing_WaitForBoard:
                    if (AdditionalTimer > 0.0f)
                    {
                        AdditionalTimer -= Time.deltaTime;
                    }
                    if (Match3.m3w.eBoardState == Match3.BoardState.Stable_CheckActivatedPowerups || (!Match3.m3w.oGameRules.SwapsRequireStableBoard && AdditionalTimer <= 0.0f))
                    {
                        // A triggered powerup returns before the sentinel is set, so no entry
                        // actions run for it this frame.
                        if (eType == Type.PowerUp)
                        {
                            Powerup.Powerup_Trigger(Match3.m3w.getTileAtPoint(boardPosition), null, (Powerup.Powerup_List)Param);
                            return;
                        }
                        else
                        {
                            Debug.Log("Block.Update was asked to wait for stable and activate a non-powerup. Unexpected state.");
                            // Assigned directly rather than through SetState; the sentinel set
                            // after the switch still makes Breaking_Stage1's entry actions run in
                            // this frame.
                            eState = State.Breaking_Stage1;
                            AdditionalTimer = 0.0f;
                        }
                    }
                    break;
                case State.Stablizing_Stage1_DelayMatch:
                    eState = State.Stablizing_Stage2_AcceptMatch;
                    break;
                case State.Stablizing_Stage2_AcceptMatch:
                    eState = State.Stable;
                    break;
                
                // Breaking moves one stage per expired timer, and each stage lasts its own
                // GameRules time.
                case State.Breaking_Stage1: eState = State.Breaking_Stage2; break;
                case State.Breaking_Stage2: eState = State.Destroyed; break;
                case State.Destroyed: break;

                default: throw new System.NotImplementedException("Block.Update didn't implement an eState for CurrentTimer == 0.");
            }
            // Marks the new state as just entered, so the entry block below runs in this same
            // frame.
            CurrentTimer = StateChanged_UpdateTimer;
        }
        //A timer is still going.
        if (CurrentTimer == StateChanged_UpdateTimer && AdditionalTimer > 0.0f)
        {
            AdditionalTimer -= Time.deltaTime;
        }
        else if (CurrentTimer == StateChanged_UpdateTimer)
        {
            AdditionalTimer = 0.0f;
            Debug_UpdateStateColor();

            switch (eState)
            {
                // Moving states have no timed length; a timer of 0 leaves them to
                // UpdatePiecePosition, and LastMoved is stamped.
                case State.Falling:
                case State.Stablizing_WaitForBoard:
                case State.SwappingForward:
                case State.SwappingBack:
                    CurrentTimer = 0.0f;
                    LastMoved = Time.realtimeSinceStartup;
                    //Do nothing, time is 0.
                    break;
                // Resting: ask the board to reapply gravity, drop the fall speed, and put the
                // player-move stamp back to its unset value.
                case State.Stable:
                    Match3.m3w.eBoardState = Match3.BoardState.ApplyGravityRequested;
                    CurrentTimer = 0.0f;
                    CurrentSpeed = 0.0f;
                    LastMoved = Time.realtimeSinceStartup;
                    LastMovedByPlayer = StateChanged_UpdateTimer;
                    break;
                // Holds the swap for TimeIn_Swapped; after that the expired-timer switch leaves
                // Swapped unchanged, so leaving it needs a SetState or UpdatePiecePosition change.
                case State.Swapped:
                    LastMovedByPlayer = Time.realtimeSinceStartup;
                    CurrentTimer = Match3.m3w.oGameRules.TimeIn_Swapped;
                    //Wait before reverting
                    break;
                // Both settling stages request gravity again, last their GameRules times, and then
                // step on through the expired-timer switch.
                case State.Stablizing_Stage1_DelayMatch:
                    Match3.m3w.eBoardState = Match3.BoardState.ApplyGravityRequested;
                    CurrentTimer = Match3.m3w.oGameRules.TimeIn_Stablizing_Stage1_DelayMatch;
                    LastMoved = Time.realtimeSinceStartup;
                    //Wait before reverting
                    break;
                case State.Stablizing_Stage2_AcceptMatch:
                    Match3.m3w.eBoardState = Match3.BoardState.ApplyGravityRequested;
                    CurrentTimer = Match3.m3w.oGameRules.TimeIn_Stablizing_Stage2_AcceptMatch;
                    LastMoved = Time.realtimeSinceStartup;
                    CurrentSpeed = 0.0f;
                    //Wait before reverting
                    break;
                // Entering a break counts the instance, and if this block was the last one moved
                // in the current swap, that swap is reset.
                case State.Breaking_Stage1:
                    instanceCounter++;
                    if (instanceCounter > int.MaxValue - 2) instanceCounter = 0;
                    if (SwappingBlocks.currentSwap.LastMoving.referenceBlock == this) SwappingBlocks.currentSwap.ResetSwap();
                    CurrentTimer = Match3.m3w.oGameRules.TimeIn_BreakingStage1;
                    break;

                case State.Breaking_Stage2:
                    CurrentTimer = Match3.m3w.oGameRules.TimeIn_BreakingStage2;
                    break;
                // Damage resolves in one frame. A powerup that activates on damage is destroyed
                // and fired, any other powerup falls again, and every other type starts breaking.
                // SetState sets the sentinel, so the new state's entry actions run next frame.
                case State.Damage:
                    switch (eType)
                    {
                        case Type.PowerUp:
                            if (Powerup.PowerupActivatesOnDamage((Powerup.Powerup_List)Param)) {
                                SetState(State.Destroyed);
                                Powerup.Powerup_Trigger(Match3.m3w.getTileAtPoint(boardPosition), null, (Powerup.Powerup_List)Param);
                            } else SetState(State.Falling);
                            break;
                        default: SetState(State.Breaking_Stage1); break;
                    } //eType
                    break;
                // With nothing queued in oaBlock_OnDestroyed, the block is removed from the board,
                // its tile cleared, and it is hidden and deactivated. Otherwise it becomes the
                // next queued identity on the same cell.
                case State.Destroyed:
                    LastMoved = StateChanged_UpdateTimer;
                    LastMovedByPlayer = StateChanged_UpdateTimer;
                    Match3.m3w.eBoardState = Match3.BoardState.ApplyGravityRequested;
                    if (oaBlock_OnDestroyed.Count == 0)
                    {
                        //Remove block
                        CurrentTimer = Match3.m3w.oGameRules.TimeIn_Destroyed;
                        Match3.m3w.removedBlocks.Add(this);
                        Match3.m3w.DestroyBlock(this); 

                        // The tile is found by boardPosition, so boardPosition must still name the
                        // tile that holds this block.
                        Match3.m3w.getTileAtPoint(boardPosition).blockOnTile = null;
                        img.color = new Color(1, 1, 1, 0);
                        this.gameObject.SetActive(false);
                    }
                    else
                    {
                        //Spawn next block

                        Block_Identity bi = oaBlock_OnDestroyed.Dequeue();
                        // Param's setter swaps the sprite to match the new identity.
                        eType = bi.eType;
                        Param = bi.Param;

                        // OnSpawn decides how the replacement starts: in a breaking stage,
                        // falling, falling with the activated flag so it waits for the board on
                        // landing, or fired at once if it is a powerup.
                        switch (bi.OnSpawn)
                        {
                            case Block_Identity.SpawnSetup.EntersBreaking1: SetState(State.Breaking_Stage1); break;
                            case Block_Identity.SpawnSetup.EntersBreaking2: SetState(State.Breaking_Stage2); break;
                            case Block_Identity.SpawnSetup.Falling        : SetState(State.Falling); break;
                            case Block_Identity.SpawnSetup.EntersActivatedFalling : isActivated_UseGravity_WaitForBoard = true; AdditionalTimer = 1.0f; SetState(State.Falling); break;
                            // An activated powerup fires and returns before the re-registration
                            // below; a non-powerup is sent to breaking instead.
                            case Block_Identity.SpawnSetup.Activated: if (eType == Type.PowerUp)
                            {
                                Powerup.Powerup_Trigger(Match3.m3w.getTileAtPoint(boardPosition), null, (Powerup.Powerup_List)Param);
                                return;
                            }
                            else
                            {
                                Debug.Log("Block.Update [Destroyed] was asked to wait for stable and activate a non-powerup. Unexpected state.");
                                SetState(State.Breaking_Stage1);
                                return;
                            }
                        }
                        // Reached only for the breaking and falling setups, or an OnSpawn value
                        // not listed above; the Activated setup returns earlier.
                        Match3.m3w.AddTo_BlockReferenceArray(this, Match3.m3w.update_blocks);
                    }
                    break;
                default: throw new System.NotImplementedException("Block.Update didn't implement an eState for CurrentTimer == StateReadyToChange.");
            }
        }
    } //Update;

    //-----------------------------------------------------------------------------
    // Cosmetic
    private        bool  updating = false;

    /// <summary>
    /// The block's UI Image, fetched in Initialize_Common; its sprite follows Param and its colour
    /// follows the state.
    /// </summary>
    public Image        img;

    /// <summary>
    /// Palette read by Debug_UpdateStateColor and UpdatePiecePosition: index 3 for normal states, 8
    /// and 9 for the two breaking stages, and 0 for waiting, damaged, destroyed, or breaking blocks
    /// still in motion.
    /// </summary>
    private static Color[] oaDebugColors = new Color[]
    {
        Color.red,
        Color.blue,
        Color.grey,
        Color.white,
        new Color(1.0f, 0.59f, 0.2f),
        new Color(0.82f, 0.9f, 0.2f),
        new Color(0.2f, 0.9f, 0.63f),
        new Color(0.2f, 0.82f, 0.9f),
        new Color(0.43f, 0.2f, 0.9f),
        new Color(0.86f, 0.2f, 0.9f)
    };
    /// <summary>
    /// Set for a block that respawned with EntersActivatedFalling; on landing, UpdatePiecePosition
    /// sends it to Stablizing_WaitForBoard instead of the normal settling stages. Initialize_Common
    /// clears it.
    /// </summary>
    private bool isActivated_UseGravity_WaitForBoard = false;

    /// <summary>
    /// Picks the RGB from the palette by state and takes alpha from Alpha, so spawning blocks fade
    /// in whatever their state.
    /// </summary>
    public void Debug_UpdateStateColor ()
    {
        Color setColor = new Color();

        switch (eState) {
            case State.Stable:
            case State.Falling:
            case State.Stablizing_Stage1_DelayMatch:
            case State.Stablizing_Stage2_AcceptMatch:
            case State.SwappingForward:
            case State.Swapped:
            case State.SwappingBack:
                setColor = oaDebugColors[3]; //State Default
                break;
            case State.Breaking_Stage1: setColor = oaDebugColors[8]; break;
            case State.Breaking_Stage2: setColor = oaDebugColors[9]; break;
            case State.Stablizing_WaitForBoard: 
            case State.Damage: 
            case State.Destroyed: 
                setColor = oaDebugColors[0]; break;
            default: setColor = oaDebugColors[0]; 
                break;
        } //eState
        img.color = new Color(setColor.r, setColor.g, setColor.b,Alpha);
    } //Debug_UpdateStateColor

    public void Debug_SetColor(float r, float g, float b)
    {
    } //Debug_SetColor;

    //-----------------------------------------------------------------------------
    // Helper Math

    public bool isBlockMatchTo(Block otherBlock)
    {
        return isBlockMatchTo(this, otherBlock);
    } //isBlockMatchTo;

    /// <summary>
    /// Once both blocks pass isBlockMatchable, only Param is compared. A Gem and a Gem_Riser with
    /// the same Param therefore match, and a block matches itself.
    /// </summary>
    public static bool isBlockMatchTo (Block thisBlock, Block otherBlock)
    {
        //Null is not a match.
        if (thisBlock == null) return false;
        if (otherBlock == null) return false;
        //Blocks that aren't matchable aren't a match, this also concerns current "eState".
        if (thisBlock.isBlockMatchable == false) return false;
        if (otherBlock.isBlockMatchable == false) return false;
        //Values aren't even the same.
        if (thisBlock.Param != otherBlock.Param) return false;
        //Blocks match. - even if they aren't the same block.
        return true;
    } //isBlockMatchTo

    /// <summary>
    /// Steps toward the rest target without changing state and returns true while more than 1 unit
    /// away; within 1 unit it snaps into place and returns false.
    /// </summary>
    public bool UpdatePiecePosition_Minor()
    {
        if (Vector3.Distance(BlockDisplayedPosition.anchoredPosition, BlockTargetRestPosition) > 1.0f)
        {
            MoveBlockToward(BlockTargetRestPosition);
            return true;
        }
        BlockDisplayedPosition.anchoredPosition = BlockTargetRestPosition;
        return false;
    } //UpdatePiecePosition_Minor;


    /// <summary>
    /// Moves the block toward its rest target and applies the state change that leaving or reaching
    /// it implies. Returns true while the block still moves or settles and needs more calls; false
    /// once it is at rest.
    /// </summary>
    public bool UpdatePiecePosition ()
    {
        //Moving towards target...
        if (Vector3.Distance(BlockDisplayedPosition.anchoredPosition, BlockTargetRestPosition) > 1.0f)
        {
            // The target has moved away from a resting or settling block. It becomes Falling with
            // the sentinel set, and the recursive call takes the first Falling step.
            switch (eState) {
                case State.Stable:
                case State.Stablizing_WaitForBoard:
                case State.Stablizing_Stage1_DelayMatch:
                case State.Stablizing_Stage2_AcceptMatch:
                    eState = State.Falling;
                    CurrentTimer = StateChanged_UpdateTimer;
                    return UpdatePiecePosition();
                // Swapped neither moves nor changes state here, yet still reports true.
                case State.Swapped: break;
                case State.Breaking_Stage1:
                case State.Breaking_Stage2:
                case State.Damage:
                case State.Destroyed:
                    // Breaking, damaged and destroyed blocks still travel home at the default
                    // speed and are tinted with palette index 0.
                    MoveBlockToward(BlockTargetRestPosition);
                    img.color = oaDebugColors[0];
                    break; // or Return false - they're not actionable.
                case State.Falling:
                case State.SwappingForward:
                case State.SwappingBack:
                    MoveBlockToward(BlockTargetRestPosition);
                    updating = true;
                    break;
                default: throw new System.NotImplementedException("Block.UpdatePiecePosition didn't implement an eState. [1]");
            }
            return true;
        }
        //At target...
        else
        {
            // Within 1 unit: snap exactly to the target, then let arrival finish the movement
            // state.
            BlockDisplayedPosition.anchoredPosition = BlockTargetRestPosition;
            updating = false;
            switch (eState)
            {
                // Waiting for the board or for the delayed match keeps callers updating the block.
                case State.Stablizing_WaitForBoard:
                case State.Stablizing_Stage1_DelayMatch:
                    updating = true;
                    break;
                case State.Breaking_Stage1:
                case State.Breaking_Stage2:
                case State.Damage:
                case State.Destroyed:
                    Debug.Log("UpdatePiecePosition: Short distance from target position in. Move it home.");
                    break; // or Return false - they're not actionable.
                case State.Stable:
                case State.Swapped:
                    break;
                case State.Stablizing_Stage2_AcceptMatch:
                    break;
                case State.SwappingForward:
                    eState = State.Swapped; break;
                // A block swapped back settles through Stablizing_Stage1_DelayMatch, except a
                // SwapCell, which is destroyed on return; updating stays false here.
                case State.SwappingBack:
                    if (eType == Type.SwapCell) eState = State.Destroyed;
                    else eState = State.Stablizing_Stage1_DelayMatch;
                    CurrentTimer = StateChanged_UpdateTimer;
                    break;
                // Landing: an activated block waits for the board for up to
                // TimeIn_MaxWaitForStableBoardOnActivatedPowerup, held in AdditionalTimer, and any
                // other block starts the delay-then-accept stages.
                case State.Falling:
                    if (isActivated_UseGravity_WaitForBoard) {
                        eState = State.Stablizing_WaitForBoard;
                        AdditionalTimer = Match3.m3w.oGameRules.TimeIn_MaxWaitForStableBoardOnActivatedPowerup;
                    } else eState = State.Stablizing_Stage1_DelayMatch;
                    CurrentTimer = StateChanged_UpdateTimer;
                    updating = true;
                    break;
                default: throw new System.NotImplementedException("Block.UpdatePiecePosition didn't implement an eState. [2]");
            }
            Debug_UpdateStateColor();
            return updating;
        }
    } //UpdatePiecePosition

    private Tile SpawnedFrom = null;

    /// <summary>
    /// Spawner form: the identity comes from Block_List.Get for that spawner, and SpawnedFrom is
    /// kept afterwards so Alpha fades the block in as it moves below the spawner.
    /// </summary>
    public void Initialize(Point p, Tile_Spawner _SpawnedFrom = null)
    {
        Initialize_Common(p, Block_List.Get(_SpawnedFrom));
        SpawnedFrom = _SpawnedFrom;
    } //Initialize;

    /// <summary>
    /// Form for a given identity: with no spawner the block is opaque and isDoneSpawning is true at
    /// once.
    /// </summary>
    public void Initialize(Point p, Block_Identity blockIdentity)
    {
        Initialize_Common(p, blockIdentity);
        SpawnedFrom = null;
    } //Initialize;

    /// <summary>
    /// Caches the Image and RectTransform, applies the identity, sets cell and name, and starts in
    /// Stablizing_Stage2_AcceptMatch. eState is assigned directly, so whether entry actions run
    /// depends on CurrentTimer. On a new block it is still the sentinel, so the first Update
    /// requests gravity and starts the accept timer.
    /// </summary>
    private void Initialize_Common(Point p, Block_Identity blockIdentity)
    {
        img = GetComponent<Image>();
        BlockDisplayedPosition = GetComponent<RectTransform>();
        eType = blockIdentity.eType;
        Param = blockIdentity.Param;
        isActivated_UseGravity_WaitForBoard = false;

        SetIndex(p);
        eState = State.Stablizing_Stage2_AcceptMatch;
    } //Initialize;

    /// <summary>
    /// Moving a block to another cell only changes its target; the display then travels there
    /// through UpdatePiecePosition.
    /// </summary>
    public void SetIndex (Point p) {
        boardPosition = p;
        ResetPosition();
        UpdateName();
    } //SetIndex;

    /// <summary>
    /// Cells sit 64 units apart, offset by half a cell, with y growing downward: cell (2,3) gives a
    /// target of (160, -224).
    /// </summary>
    public void ResetPosition ()
    {
        BlockTargetRestPosition = new Vector2( 32 + 64 * boardPosition.x,  -32 - 64 * boardPosition.y );
    } //ResetPosition

    /// <summary>
    /// Speed follows state: each swap direction has its own speed, Falling accelerates, and every
    /// other listed state moves at the falling top speed.
    /// </summary>
    public void MoveBlockToward(Vector2 move) {
        switch (eState)
        {
            case State.SwappingForward:
                BlockDisplayedPosition.anchoredPosition = Vector2.MoveTowards(BlockDisplayedPosition.anchoredPosition, move, Time.deltaTime * GameRules.Block_SwapSpeed_Forward);
                break;
            case State.SwappingBack:
                BlockDisplayedPosition.anchoredPosition = Vector2.MoveTowards(BlockDisplayedPosition.anchoredPosition, move, Time.deltaTime * GameRules.Block_SwapSpeed_Back);
                break;
            case State.Stable:
            case State.Stablizing_Stage1_DelayMatch:
            case State.Stablizing_Stage2_AcceptMatch:
            case State.Swapped:
            case State.Breaking_Stage1:
            case State.Breaking_Stage2:
            case State.Damage:
            case State.Destroyed:
                BlockDisplayedPosition.anchoredPosition = Vector2.MoveTowards(BlockDisplayedPosition.anchoredPosition, move, Time.deltaTime * GameRules.Block_FallingSpeed_TopSpeed);
                break;
            case State.Falling:
                // Falling speed grows by Gravity per second and is held between
                // Block_FallingSpeed_Start and Block_FallingSpeed_TopSpeed.
                CurrentSpeed = Mathf.Clamp((Time.deltaTime * GameRules.Gravity) + CurrentSpeed, GameRules.Block_FallingSpeed_Start, GameRules.Block_FallingSpeed_TopSpeed);
                if (move.x == BlockDisplayedPosition.anchoredPosition.x)
                {
                    BlockDisplayedPosition.anchoredPosition = Vector2.MoveTowards(BlockDisplayedPosition.anchoredPosition, move, Time.deltaTime * this.CurrentSpeed);
                }
                else
                {
                    // A sideways target makes the block slide at 45 degrees: the waypoint is
                    // offset by the x difference and the same distance downward, recomputed each
                    // frame. From (96,-32) toward x 160, the waypoint is (160,-96).
                    float fDifference = move.x - BlockDisplayedPosition.anchoredPosition.x;
                    Vector2 nextSlideDestination = new Vector2(BlockDisplayedPosition.anchoredPosition.x + fDifference, BlockDisplayedPosition.anchoredPosition.y - Mathf.Abs(fDifference));
                    BlockDisplayedPosition.anchoredPosition = Vector2.MoveTowards(BlockDisplayedPosition.anchoredPosition, nextSlideDestination, Time.deltaTime * CurrentSpeed);
                }
                break;
        } //eState

    } //MoveBlockToward;

    /// <summary>
    /// Value stored in CurrentTimer to mean a state was just entered; it equals float.MinValue, the
    /// unset value of the LastMoved stamps.
    /// </summary>
    public const float StateChanged_UpdateTimer = float.MinValue;

    /// <summary>
    /// Changes state and queues its entry actions, delayed by fAdditionalTime. Asking for
    /// Breaking_Stage1, Breaking_Stage2 or Destroyed while already in it does nothing, so the break
    /// timer isn't restarted. Re-entering any other state restarts its entry actions.
    /// </summary>
    public void SetState(State eState, float fAdditionalTime = 0.0f)
    {
        if (eState == this.eState) { switch (eState) { case State.Breaking_Stage1: case State.Breaking_Stage2: case State.Destroyed: return; default: break; } };
        this.eState = eState;
        CurrentTimer = StateChanged_UpdateTimer;
        AdditionalTimer = fAdditionalTime;
    } //SetState;

    /// <summary>
    /// The name is set only when SetIndex runs, and it shows the state at that moment; a new block
    /// at (2,3) holding Gem 1 is named "[2,3] blue diamond Stable".
    /// </summary>
    private void UpdateName() {
        this.transform.name = ToString();
    }
    //--------------------
    //Input

    public void OnPointerDown(PointerEventData eventData)
    {
        // Records the pressed tile as highlighted first, then prepares a swap only if the block
        // isn't moving or settling.
        OnPointerEnter(eventData);
        if (updating) { return; }
        SwappingBlocks.currentSwap.SwapPrepare(this);
    } //OnPointerDown;

    public void OnPointerUp(PointerEventData eventData)
    {
        // Unity sends the release to the block that received the press, which hands the swap
        // prepared in OnPointerDown to SwapInitiate.
        SwappingBlocks.currentSwap.SwapInitiate();
    } //OnPointerUp;

    public void OnPointerEnter(PointerEventData eventData)
    {
        {
            // The tile goes into the first empty slot of TileHighlightEmptyTile only if this block
            // is its occupant, matched by instance ID, and the tile isn't listed yet. If every
            // slot is filled, nothing is added.
            bool isBlockOnTile = false; bool isTileHighlighted = false;
            Tile t = Match3.m3w.getTileAtPoint(boardPosition);
            if (t != null) if (t.blockOnTile != null) if (t.blockOnTile.getURID() == this.getURID()) isBlockOnTile = true;
            for (int i = 0; i < Match3.m3w.TileHighlightEmptyTile.Length; i++)
            {
                if (Match3.m3w.TileHighlightEmptyTile[i] == t) {  isTileHighlighted = true; break; }
            }
            if (isBlockOnTile == true && isTileHighlighted == false) {
                for (int i = 0; i < Match3.m3w.TileHighlightEmptyTile.Length; i++)
                {
                    if (Match3.m3w.TileHighlightEmptyTile[i] == null) {
                        Match3.m3w.TileHighlightEmptyTile[i] = t;
                        break;
                    }
                }
            }
        }
    }

    public int getURID() {
        // Unity's instance ID, unique among loaded objects, used here to tell whether the tile's
        // occupant is this very block.
        return GetInstanceID();
    } //getURID;

    /// <summary>
    /// Only powerups react, and they fire with their Param as the powerup kind; every other type is
    /// ignored.
    /// </summary>
    public void ActivateBlock() {
        switch (eType)
        {
            case Type.PowerUp: Powerup.Powerup_Trigger(this, null, (Powerup.Powerup_List)Param); break;
        }
    } //ActivateBlock;

    /// <summary>
    /// Display names for gem Params 0 to 9, used by ToString; any other value gives "UNK shape".
    /// </summary>
    public static string GetGemNameFromValue(int i)
    {
        switch (i)
        {
            case 0: return "white circle";
            case 1: return "blue diamond";
            case 2: return "yellow triangle";
            case 3: return "purple square";
            case 4: return "green pentagon";
            case 5: return "red hexagon";
            case 6: return "black gem";
            case 7: return "light blue diamond";
            case 8: return "neon green octogon";
            case 9: return "orange circle";
            default :return "UNK shape";
        }
    } //GetGemNameFromValue;

    public Sprite GetBlockImageAsset()
    {
        // The sprite comes from a new Block_Identity built from the current type and Param.
        return GetBlockIdentity().GetBlockImageAsset();
    }

    public Block_Identity GetBlockIdentity()
    {
        return new Block_Identity()
        {
            eType = eType,
            Param = Param
        };
    }

    /// <summary>
    /// Debug label "[x,y] name state": an obstacle box with Param 4 at (1,0) in Falling reads
    /// "[1,0] Obstacle_Box-4 Falling".
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("["); sb.Append(boardPosition.x); sb.Append(","); sb.Append(boardPosition.y); sb.Append("] ");
        
        switch (eType)
        {
            case Type.Gem       : sb.Append(GetGemNameFromValue(_Param)); break;
            case Type.Gem_Riser : sb.Append("Riser-"); sb.Append(GetGemNameFromValue(_Param)); break;
            case Type.PowerUp   : sb.Append("P:"); sb.Append(((Powerup.Powerup_List)Param).ToString()); break;
            case Type.SwapCell  : sb.Append("SwapCell"); break;
            default             : sb.Append(eType.ToString()); sb.Append("-"); sb.Append(Param); break;
        }
        sb.Append(" "); sb.Append(eState);
        return sb.ToString();
    }

    /// <summary>
    /// The verbose form adds M, S and G flags for matchable, swappable state and gravity, then
    /// timer, distance, position and target on separate lines; a timer of -3.402823E+38 is the
    /// just-entered sentinel.
    /// </summary>
    public string ToString(bool verbose)
    {
        StringBuilder s = new StringBuilder();
        s.Append(ToString());
        if (!verbose) return s.ToString();
        s.Append("\n");
        s.Append(isBlockMatchable? "M:1 " : "M:0 ");
        s.Append(isSwappableState? "S:1 " : "S:0 ");
        s.Append(isGravityableBlockAndState? "G:1 " : "G:0 ");
        s.Append("\nTimer: ");
        s.Append(CurrentTimer);
        s.Append("\nDistance: ");
        s.Append(Vector3.Distance(BlockDisplayedPosition.anchoredPosition, BlockTargetRestPosition));
        s.Append("\nLoc: ");
        s.Append(BlockDisplayedPosition.anchoredPosition.ToString());
        s.Append("\nTarget: ");
        s.Append(BlockTargetRestPosition.ToString());
        return s.ToString();
    }
    /// <summary>
    /// Writes Type, Param and, unless excluded, Position; only Gem is accepted, and any other type
    /// throws after the object is built, so callers get no result.
    /// </summary>
    public JObject Save(bool includePosition = true)
    {
        JObject result = new JObject();
        result.Add("Type",  eType.ToString());
        result.Add("Param", Param);
        if (includePosition) result.Add("Position", boardPosition.Save());
        switch (eType)
        {
            case Type.Gem:
                break;

            default: throw new System.NotImplementedException("Block save didn't included " + eType.ToString());
        }
        return result;
    }

    /// <summary>
    /// isBlockMatchable, isSwappableType and isGravityableBlockAndState throw for a kind they don't
    /// list, and Save accepts only Gem, so a new kind must be added to each of them.
    /// </summary>
    public enum Type {
        Gem, Gem_Riser,
        Obstacle_Growth, Obstacle_Stack, Obstacle_Traveler, Obstacle_Box,
        PowerUp, SwapCell,
    }
    /// <summary>
    /// Set from the identity in Initialize_Common and replaced when a destroyed block turns into a
    /// queued identity.
    /// </summary>
    public Type eType;
}
