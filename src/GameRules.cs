/*
 * Holds the rules for the game board: swap, fill, gravity and break options, block movement
 * speeds, how long each block state lasts, and which powerup each match shape maps to. Setting
 * ActiveMode copies a preset into the rule fields. Setting eBlockDropSpeed or eBlockStateTimeIn
 * copies a preset into the speed statics or the TimeIn fields. The movement speeds are static, so
 * a preset written through one instance changes them for every reader. GetCurrentState serializes
 * rules, board, blocks and spawn lists to JSON, and LoadState passes JSON on to
 * Match3.m3w.SetBoard.
 */
using Newtonsoft.Json.Linq;
using System;

using UnityEngine;

public class GameRules : MonoBehaviour
{
    /// <summary>
    /// The ActiveMode setter accepts only Standard_Action, Standard_Thoughtful, Standard_Debug and
    /// Custom. The other members throw there.
    /// </summary>
    public enum GameMode {Standard_Debug, Standard_Action, Standard_Thoughtful,  PuzzleLeagueMode, IlluminatedSwipes_Freestyle, Idle, Custom}

    public enum SwapOptions { UpDownLeftRight, LeftRight }
    public enum BlockFillMethod { None, Above_AutoFill, Below_OverTime }
    public enum GravityStyle { SlideFillLikeSand, StraightDownOnly }

    public enum BreakStyle { Normal, Delayed_BoardWide, Delayed_IndividualBlocks }

    public enum BlockDropSpeed {Classic, Debug, Initalization, LiveSwaps }
    public enum BlockStateTimeIn {Classic, Debug, Initalization, LiveSwaps }

    //Hard Coded common values
    public static float Gravity = 700;
    public static float Block_FallingSpeed_Start = 600;
    public static float Block_FallingSpeed_TopSpeed = 2000;

    public static float Block_SwapSpeed_Forward = 600;
    public static float Block_SwapSpeed_Back = 200;

    /// <summary>
    /// eBlockDropSpeed does not touch this value. The ActiveMode presets set it to true.
    /// </summary>
    public static bool Block_SpawnSpeedApplifiesAsBlocksContinueToFall = true;

    public static float PowerupDelayUnits = 0.025f;

    //STATE VAR
    JObject lastState;

    //Current mode type
    GameMode _ActiveMode;

    [Header("Current State")]
    public SwapOptions eSwapOptions;
    public BlockFillMethod eBlockFillMethod;
    public BreakStyle eBreakStyle;
    public GravityStyle eGravityStyle;
    public bool SwapsAreValidatedForBreaks;

    public bool SwapsRequireStableBoard;

    /// <summary>
    /// Backing field only. Assign through eBlockDropSpeed so the statics change with it.
    /// </summary>
    BlockDropSpeed _eBlockDropSpeed;

    /// <summary>
    /// Backing field only. Assign through eBlockStateTimeIn so the TimeIn fields change with it.
    /// </summary>
    BlockStateTimeIn _eBlockStateTimeIn;

    /// <summary>
    /// The Initialize_ and GamePlay_ fields are plain settings. Nothing in this class applies them
    /// to ActiveMode, eBlockDropSpeed or eBlockStateTimeIn.
    /// </summary>
    [Header("Initial State")]
    public GameMode Initialize_GameMode = GameMode.Standard_Action;
    public bool InitializeWithBlocks = false;
    public BlockDropSpeed Initialize_BlockDropSpeed = BlockDropSpeed.LiveSwaps;
    public BlockStateTimeIn Initialize_BlockStateTimeIn = BlockStateTimeIn.LiveSwaps;

    public BlockDropSpeed GamePlay_BlockDropSpeed = BlockDropSpeed.LiveSwaps;
    public BlockStateTimeIn GamePlay_BlockStateTimeIn = BlockStateTimeIn.LiveSwaps;

    public bool BreakPattern_Squares = true;

    /// <summary>
    /// The six state times below start at the Classic preset values. The powerup wait does not: it
    /// starts at 1, while Classic sets it to 2.
    /// </summary>
    public float TimeIn_Stablizing_Stage1_DelayMatch = 0.1f;
    public float TimeIn_Stablizing_Stage2_AcceptMatch = 0.3f;
    public float TimeIn_Swapped = 0.5f;
    public float TimeIn_BreakingStage1 = 0.5f;
    public float TimeIn_BreakingStage2 = 0.3f;

    /// <summary>
    /// No time-in preset writes this value, so it keeps whatever is set here or in the Inspector.
    /// </summary>
    public float TimeIn_BreakingStage2_AdditionalPerBlock = 0f;
    public float TimeIn_Destroyed = 0.5f;

    public float TimeIn_MaxWaitForStableBoardOnActivatedPowerup = 1f;

    public float Time_DoubleClickToActivateBlockMaximum = 2;

    [HideInInspector]
    public bool isGravity = true;

    /// <summary>
    /// None means no powerup is assigned for that shape.
    /// </summary>
    public Powerup.Powerup_List DropOn_Match3 = Powerup.Powerup_List.None;
    public Powerup.Powerup_List DropOn_Match4 = Powerup.Powerup_List.Line_SingleOrthogonal;
    public Powerup.Powerup_List DropOn_Match5 = Powerup.Powerup_List.DestroyAllOfColor;
    public Powerup.Powerup_List DropOn_Match6 = Powerup.Powerup_List.DestroyAllOfColor;
    public Powerup.Powerup_List DropOn_Match7 = Powerup.Powerup_List.DestroyAllOfColor;
    public Powerup.Powerup_List DropOn_Square2By2 = Powerup.Powerup_List.Seeking_HighestPoint;
    public Powerup.Powerup_List DropOn_T = Powerup.Powerup_List.AoE_3;

    public int MinConnectionsForBreak = 3;

    public bool OffHandPowerupsDontActivate = false;

    public bool SoloSwapsValid = false;

    public GameMode ActiveMode {
        get { return _ActiveMode; } 
        set { 
            // Each preset writes the rule fields before _ActiveMode is stored. An unsupported mode
            // therefore throws and leaves both the mode and the fields unchanged. Custom changes
            // nothing and keeps whatever was set by hand.
            switch(value)
            {
                case GameMode.Standard_Action:
                    eSwapOptions = SwapOptions.UpDownLeftRight;
                    eBlockFillMethod = BlockFillMethod.Above_AutoFill;
                    eBreakStyle = BreakStyle.Normal;
                    eGravityStyle = GravityStyle.SlideFillLikeSand;
                    SwapsAreValidatedForBreaks = true;
                    SwapsRequireStableBoard = false;
                    Block_SpawnSpeedApplifiesAsBlocksContinueToFall = true;
                    break;
                case GameMode.Standard_Thoughtful:
                    eSwapOptions = SwapOptions.UpDownLeftRight;
                    eBlockFillMethod = BlockFillMethod.Above_AutoFill;
                    eBreakStyle = BreakStyle.Normal;
                    eGravityStyle = GravityStyle.SlideFillLikeSand;
                    SwapsAreValidatedForBreaks = true;
                    SwapsRequireStableBoard = true;
                    Block_SpawnSpeedApplifiesAsBlocksContinueToFall = true;
                    break;
                // Debug leaves SwapsAreValidatedForBreaks at its current value, unlike the other
                // two presets.
                case GameMode.Standard_Debug:
                    eSwapOptions = SwapOptions.UpDownLeftRight;
                    eBlockFillMethod = BlockFillMethod.Above_AutoFill;
                    eBreakStyle = BreakStyle.Normal;
                    eGravityStyle = GravityStyle.SlideFillLikeSand;
                    SwapsRequireStableBoard = false;
                    Block_SpawnSpeedApplifiesAsBlocksContinueToFall = true;
                    break;
                case GameMode.Custom:
                    break;
                default:
                    throw new NotImplementedException("Game mode requested doesn't have rules options selected.");
            }
            _ActiveMode = value;
        }
    }

    public BlockDropSpeed eBlockDropSpeed {
        get { return _eBlockDropSpeed; }
        // All four defined speeds have a case, so default runs only for an integer cast that
        // matches none of them. Switching from Classic to LiveSwaps raises Gravity from 600 to 900
        // and top speed from 2000 to 3000 for every user of these statics.
        set { switch(value)
            {
                case BlockDropSpeed.Classic:
                    Gravity = 600;
                    Block_FallingSpeed_Start = 400;
                    Block_FallingSpeed_TopSpeed = 2000;

                    Block_SwapSpeed_Forward = 600;
                    Block_SwapSpeed_Back = 300;
                    break;
                case BlockDropSpeed.Initalization:
                    Gravity = 9000;
                    Block_FallingSpeed_Start = 6000;
                    // 999_999 is far above the other presets' caps of 200 to 3000.
                    Block_FallingSpeed_TopSpeed = 999_999;

                    Block_SwapSpeed_Forward = 600;
                    Block_SwapSpeed_Back = 300;
                    break;
                case BlockDropSpeed.Debug:
                    Gravity = 250;
                    Block_FallingSpeed_Start = 100;
                    Block_FallingSpeed_TopSpeed = 200;

                    Block_SwapSpeed_Forward = 100;
                    Block_SwapSpeed_Back = 100;
                    break;
                case BlockDropSpeed.LiveSwaps:
                    Gravity = 900;
                    Block_FallingSpeed_Start = 600;
                    Block_FallingSpeed_TopSpeed = 3000;

                    Block_SwapSpeed_Forward = 600;
                    Block_SwapSpeed_Back = 300;
                    break;
                default:
                    Gravity = 700;
                    Block_FallingSpeed_Start = 600;
                    Block_FallingSpeed_TopSpeed = 2000;

                    Block_SwapSpeed_Forward = 600;
                    Block_SwapSpeed_Back = 300;
                    break;
            }
            _eBlockDropSpeed = value;
        }
    }

    public BlockStateTimeIn eBlockStateTimeIn {
        get { return _eBlockStateTimeIn; }
        set {
            // The backing field is stored before the switch, unlike in eBlockDropSpeed. A value
            // that matches no case is still stored but leaves every TimeIn field unchanged.
            _eBlockStateTimeIn = value;
            switch(value)
            {
                case BlockStateTimeIn.Classic:
                    TimeIn_Stablizing_Stage1_DelayMatch = 0.1f;
                    TimeIn_Stablizing_Stage2_AcceptMatch = 0.3f;
                    TimeIn_Swapped = 0.5f;
                    TimeIn_BreakingStage1 = 0.5f;
                    TimeIn_BreakingStage2 = 0.3f;
                    TimeIn_Destroyed = 0.5f;

                    TimeIn_MaxWaitForStableBoardOnActivatedPowerup = 2;
                    break;
                case BlockStateTimeIn.Initalization:
                    TimeIn_Stablizing_Stage1_DelayMatch = 0.05f;
                    TimeIn_Stablizing_Stage2_AcceptMatch = 0.05f;
                    TimeIn_Swapped = 0.05f;
                    TimeIn_BreakingStage1 = 0.05f;
                    TimeIn_BreakingStage2 = 0.05f;
                    TimeIn_Destroyed = 0.05f;

                    TimeIn_MaxWaitForStableBoardOnActivatedPowerup = 0.2f;
                    break;
                case BlockStateTimeIn.LiveSwaps:
                    TimeIn_Stablizing_Stage1_DelayMatch = 0.1f;
                    TimeIn_Stablizing_Stage2_AcceptMatch = 0.3f;
                    TimeIn_Swapped = 0.5f;
                    TimeIn_BreakingStage1 = 0.3f;
                    TimeIn_BreakingStage2 = 0.2f;
                    TimeIn_Destroyed = 0.5f;

                    TimeIn_MaxWaitForStableBoardOnActivatedPowerup = 1;
                    break;
                case BlockStateTimeIn.Debug:
                    TimeIn_Stablizing_Stage1_DelayMatch = 0.7f;
                    TimeIn_Stablizing_Stage2_AcceptMatch = 0.7f;
                    TimeIn_Swapped = 0.7f;
                    TimeIn_BreakingStage1 = 0.7f;
                    TimeIn_BreakingStage2 = 0.7f;
                    TimeIn_Destroyed = 0.7f;

                    TimeIn_MaxWaitForStableBoardOnActivatedPowerup = 2;
                    break;
            }
        }
    }

    public GameRules(GameMode eGameMode)
    {
        // The ActiveMode setter already applies these Standard_Action fields. The switch repeats
        // them and throws for every other mode, including ones the setter accepts, such as Custom.
        ActiveMode = eGameMode;
        switch(eGameMode)
        {
            case GameMode.Standard_Action:
                eSwapOptions = SwapOptions.UpDownLeftRight;
                eBlockFillMethod = BlockFillMethod.Above_AutoFill;
                eBreakStyle = BreakStyle.Normal;
                eGravityStyle = GravityStyle.SlideFillLikeSand;
                SwapsAreValidatedForBreaks = true;
                SwapsRequireStableBoard = false;
                break;
            default:
                throw new NotImplementedException("Game mode requested doesn't have rules options selected.");
        }
    }

    // Update is called once per frame
    public void Update()
    {
        
    }

    public void LoadState(JObject jo)
    {
        // A null object is logged and ignored rather than passed to SetBoard.
        if (jo == null)
        {
            Debug.Log("Load state asked to run while state wasn't set.");
            return;
        }

        try
        {
            // SetBoard's boolean result only decides which message is logged. Nothing is returned
            // to the caller.
            if (Match3.m3w.SetBoard(jo)) Debug.Log("Paste Success");
            else Debug.Log("Paste Failed");
        }
        catch (Exception catchErr)
        {
            // Any exception from SetBoard is logged by its message and swallowed, so the caller
            // cannot tell a failed load from a successful one.
            Debug.Log("Load state Catch. " + catchErr.Message);
        }
    }

    public void SetSavedState(JObject jo)
    {
        // Only stores jo and does not apply it. LoadState must be called with the object to change
        // the board.
        lastState = jo;
    }

    public JObject GetCurrentState()
    {
        // Enum rules are stored by name, and LevelName is always empty. The gravity key keeps its
        // e prefix, unlike the other rule keys.
        JObject jo = new JObject
        {
            {"LevelName", "" },
            {"SwapOptions", eSwapOptions.ToString() },
            {"BlockFillMethod", eBlockFillMethod.ToString() },
            {"BreakStyle", eBreakStyle.ToString() },
            {"eGravityStyle", eGravityStyle.ToString() },
            {"SwapsAreValidatedForBreaks", SwapsAreValidatedForBreaks },
            {"SwapsRequireStableBoard", SwapsRequireStableBoard }
        };

        var Level = new JObject
            {
                { "width", Match3.m3w.width },
                { "height", Match3.m3w.height }
            };

        var Tiles = new JArray();
        // Rows are the outer loop and columns the inner, while the board is indexed [column,row].
        // So tile (x,y) lands at index y*width + x; on an 8-wide board, tile (2,1) is entry 10.
        for(int i=0;i<Match3.m3w.height;i++)
        {
            for(int j=0;j<Match3.m3w.width;j++)
            {
                Tiles.Add(Match3.m3w.board[j, i].Save());
            }
        }
        Level.Add("Tiles", Tiles);

        var Blocks = new JArray();
        for (int i = 0; i < Match3.m3w.height; i++)
        {
            for (int j = 0; j < Match3.m3w.width; j++)
            {
                // Empty tiles are skipped. Whenever any tile is empty, Blocks is shorter than
                // Tiles and their indexes no longer line up.
                if(Match3.m3w.board[j, i].blockOnTile != null)
                    Blocks.Add(Match3.m3w.board[j, i].blockOnTile.Save(true));
            }
        }
        Level.Add("Blocks", Blocks);

        JArray Spawner = new JArray();
        JArray BlockListSpawner;
        // Writes one inner array per spawn list, in baSpawnList order. Block_Identity.Save throws
        // for non-gem types, so a non-gem entry in any list makes this method throw.
        foreach (var blockList in Tile_Spawner.baSpawnList)
        {
            BlockListSpawner = new JArray();
            foreach (var block in blockList.oaBlock)
            {
                BlockListSpawner.Add(block.Save());
            }
            Spawner.Add(BlockListSpawner);
        }
        Level.Add("BlockList", Spawner);

        jo.Add("Level", Level);

        return jo;
    }

    public override string ToString()
    {
        // Builds the full board JSON on every call, so it carries GetCurrentState's exceptions and
        // cost.
        return GetCurrentState().ToString();
    }
}
