/*
 * Runs a match-three board in Unity: it builds a grid of tiles from a text layout, fills the grid
 * with blocks, and each frame moves blocks, turns finished swaps into breaks or power-up triggers,
 * and applies gravity and side slides. Start picks a layout at random, builds tiles and their
 * sprites in InitializeBoard, and works out in BakeSlideFlows which tiles blocks can reach. It
 * then fills those tiles either directly or by letting blocks fall in. Update animates the blocks
 * listed in update_blocks and update_visualOnly and checks finished blocks and the swap pairs in
 * flipped for matches. LateUpdate reruns gravity and moves eBoardState one step toward Stable once
 * the number of settled tiles equals BakedStableCount, and the static m3w instance gives other
 * code access to the board, the rules and these lists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using System.Text;

public class Match3 : MonoBehaviour
{
    /// <summary>
    /// Rebuilt at the start of every Update and written to debugText, so the overlay always shows
    /// the current frame only.
    /// </summary>
    StringBuilder sbDebug;
    public const Boolean isDebugOn_Info = true;
    public const Boolean isDebugOn_Colors = false;
    public const Boolean isDebugOn_DeleteWithDKeyClick = false;
    public const Boolean isDebugOn_Seed = false;
    public const Boolean isDebugOn_Level = false;
    private const DebugLevel startLevel = DebugLevel.Simple;
    /// <summary>
    /// Selects the branch that ToString takes; in the code shown both branches append the same
    /// per-tile state character.
    /// </summary>
    private const DebugBoardToString boardToString = DebugBoardToString.State;

    enum DebugBoardToString
    {
        SlidesAndState,
        State
    }

    enum DebugLevel
    {
        Simple
        , Simple_FallThroughBelowBlocker
        , SingleColumnInsert_Blockers
        , SwitchbacksInUpper
        , TallThin
    }

    /// <summary>
    /// Returns a layout as rows separated by CRLF, and every row must have the same length.
    /// InitializeBoard reads 's' and 'S' as spawners, 'x' as a blocker, '.' as a fall-through tile
    /// and a space as a standard tile. Any enum value without a case falls into the default and
    /// throws.
    /// </summary>
    string GetLevel(DebugLevel eLevel)
    {
        switch(eLevel)
        {
            case DebugLevel.Simple:
                return "ssssssss\r\n        \r\n x    x \r\n        \r\n x    x \r\n        \r\ns  ..  s\r\n        \r\n.      .\r\n        \r\nx      x\r\n        \r\n   xx   \r\nx      x";
            case DebugLevel.Simple_FallThroughBelowBlocker:
                return "ssssssss\r\n        \r\n x    x \r\n        \r\n x xx x \r\n   ..   \r\nx      x\r\n        \r\n.      .\r\n        \r\nx      x\r\n        \r\n   xx   \r\nx      x";
                            
            case DebugLevel.SwitchbacksInUpper:
                return "ssssssss\r\n        \r\n x x x x\r\nx x x x \r\n x x x x\r\nx x x x \r\nx      x\r\n        \r\n.      .\r\n        \r\nx      x\r\n        \r\n   xx   \r\nx      x";
            case DebugLevel.SingleColumnInsert_Blockers:
                return "xxxsxxxx\r\nxxx xxxx\r\nxx   xxx\r\nx     xx\r\n       x\r\n        \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        ";
            case DebugLevel.TallThin:
                return "xsxxxxSx\r\nx xxxx x\r\n  xxxx  \r\n   xx   \r\n   xx   \r\n   xx   \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        \r\n        ";
            default:
                throw new System.Exception();
        }
    }
    /// <summary>
    /// m_frameCounter and m_timeCounter build up over m_refreshTime seconds, and at the end of that
    /// window m_lastFramerate becomes frames divided by seconds.
    /// </summary>
    int m_frameCounter = 0;
    float m_timeCounter = 0.0f;
    float m_lastFramerate = 0.0f;
    float m_refreshTime = 0.5f;
    /// <summary>
    /// The lowest instant frame rate seen since the component started; nothing shown resets it.
    /// </summary>
    float m_worstFrame = float.MaxValue;
    /// <summary>
    /// Length in seconds of the window over which m_worstFrameOfDuration_frame keeps the lowest
    /// frame rate before it starts over.
    /// </summary>
    const float m_worstFrameOfDuration_refresh = 3.0f;
    float m_worstFrameOfDuration_frame = float.MaxValue;
    float m_worstFrameOfDuration_duration = 0.0f;

    /// <summary>
    /// Set in Start. ToString reads the board through this instance rather than through this, so
    /// the dump shows whichever component last ran Start.
    /// </summary>
    public static Match3 m3w;
    /// <summary>
    /// Fetched from the same GameObject in Start; every rule, speed and saved state used here comes
    /// from it.
    /// </summary>
    public GameRules oGameRules;

    // board:
    [Header("UI Elements")]
    public Sprite[] pieces;
    /// <summary>
    /// Indexed by the four-character neighbour identity in InitializeBoard; indexes 0 to 11 and 16
    /// to 18 are used there.
    /// </summary>
    public Sprite[] tiles;
    public Sprite[] powerups;
    public Sprite errorPiece;
    /// <summary>
    /// Parent of every block object, laid out at 64 units per cell with the centre of cell (0,0) at
    /// (32,-32).
    /// </summary>
    public RectTransform gameBoard;
    public RectTransform destroyedBoard;
    public RectTransform tileBoard;
    /// <summary>
    /// debug[0] is the sprite given to tiles whose identity string is empty, which means blockers
    /// and spawners.
    /// </summary>
    public Sprite[] debug;
    public TMP_Text debugText;

    [Header("Prefabs")]
    public GameObject nodePiece;
    public GameObject destroyedBlock;
    public GameObject tileSlot;
    public GameObject tileSlot_Spawner;
    public GameObject tileSlot_Blocker;

    /// <summary>
    /// Indexed [x, y], with x the column and y the row counted from the top; y grows downward on
    /// screen because positions use -32 - 64 * y.
    /// </summary>
    public Tile[,] board;
    // The tiles the player touched, for highlighting: the picked tile and its target.
    public Tile[] TileHighlightEmptyTile = new Tile[2];
    /// <summary>
    /// Splitting on the CR and LF characters with RemoveEmptyEntries drops the empty piece between
    /// each CR and LF, so each layout row becomes one entry. width and height are read from this
    /// array, so replacing it changes the board size that every loop uses.
    /// </summary>
    string[] saBoard = "ssssssss\r\n        \r\n xxx x x\r\nx x x x \r\n xxx x x\r\nx x x x \r\n xx    x\r\nx x     \r\n xx    .\r\nx xx    \r\n x xxxxx\r\n        \r\n        \r\n       x".Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

    // public board pieces for update
    public List<Block_Reference> update_blocks;
    /// <summary>
    /// Blocks whose display only has to move, with no match check. Update drops an entry once its
    /// move is done, once its reference is stale, or once the block also appears in update_blocks.
    /// </summary>
    List<Block_Reference> update_visualOnly;

    /// <summary>
    /// Swap pairs still in progress. Update removes a pair once it is resolved, and
    /// ProgressBoardState waits for this list to empty before it reports Stable or leaves
    /// SwapStarted.
    /// </summary>
    public List<SwappedBlocks> flipped;
    /// <summary>
    /// Pool of inactive blocks. GetNewBlankPiece takes from the front, so blocks are reused in the
    /// order they were added.
    /// </summary>
    public List<Block> removedBlocks;
    /// <summary>
    /// Pool of destruction effects; DestroyBlock reuses the first entry whose falling flag is false
    /// and only then creates a new one.
    /// </summary>
    List<Block_Destroyed> destroyed;
    /// <summary>
    /// Any entry makes isEntityBlockingPoint throw, so this list must stay empty for the shown code
    /// to run.
    /// </summary>
    List<object> update_entities;
    /// <summary>
    /// True while the opening fill falls at the Initialize speeds. LateUpdate switches to the
    /// GamePlay speeds and clears this flag the first time the board settles.
    /// </summary>
    bool ApplyGravityInitialization = false;
    /// <summary>
    /// Count of Standard tiles that blocks can reach, set by BakeSlideFlows. It starts at
    /// int.MaxValue so that LateUpdate cannot treat the board as settled before the first bake.
    /// </summary>
    int BakedStableCount = int.MaxValue;

    #region BoardState
    /// <summary>
    /// ProgressBoardState steps SwapStarted to ApplyGravityRequested to BreakingFalling to
    /// Stable_CheckActivatedPowerups to Stable, one step per settled LateUpdate.
    /// </summary>
    public enum BoardState
    {
        Stable                          //The board will progress to Stable after each action it invokes.
        , Stable_CheckActivatedPowerups //After all blocks have settled, this step is to check for power up blocks and cells that were forced into a break.
        , SwapStarted                   //Waiting on swaps to finish
        , BreakingFalling               //Waiting for breaks, gravity, fills, spawners, slides, and animations to finish
        , ApplyGravityRequested         //Something has requested gravity be run.
    }

    /// <summary>
    /// Starting in BreakingFalling makes LateUpdate run gravity from the first frame, before any
    /// swap can happen.
    /// </summary>
    public BoardState eBoardState = BoardState.BreakingFalling;
    #endregion

    /// <summary>
    /// The order matters to isConnected: index + 2 is the opposite direction, and index + 1
    /// (wrapping 3 to 0) is the next direction at a right angle.
    /// </summary>
    readonly Point[] CardinalDirections = new Point[] { Point.up, Point.right, Point.down, Point.left };

    /// <summary>
    /// Seeded once in Start. It decides the layout pick, the signs given to blockers and the gem
    /// rerolls, so one seed reproduces all three.
    /// </summary>
    public System.Random random;

    /// <summary>
    /// Builds a 20-character string with UnityEngine.Random. Only the string's GetHashCode reaches
    /// System.Random, so that hash is the value that actually seeds the board.
    /// </summary>
    string getRandomSeed()
    {
        string sSeed = "";
        string sAllowedCharsList = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdeghijklmnopqrstuvwxyz1234567890!@#$%^&*()";
        for (int i = 0; i < 20; i++) sSeed += sAllowedCharsList[UnityEngine.Random.Range(0, sAllowedCharsList.Length)];
        return sSeed;
    }




    /// <summary>
    /// Both properties follow saBoard. After saBoard is replaced, board has to be rebuilt by
    /// InitializeBoard before width or height are used to index it.
    /// </summary>
    public int width { get { return saBoard[0].Length; } }
    public int height { get { return saBoard.Length; } }

    /// <summary>
    /// The order matters: the rules component must exist before the fill speeds are set, the lists
    /// must exist before InitializeBoard and gravity add to them, and BakeSlideFlows needs the
    /// tiles that InitializeBoard creates.
    /// </summary>
    void Start()
    {
        oGameRules = this.GetComponent<GameRules>();

        oGameRules.ActiveMode = oGameRules.Initialize_GameMode;

        if (!ValidateBoardLayout()) throw new System.Exception("Board isn't in a valid state.");

        m3w = this;
        string sSeed;
        DebugLevel eLevel;

        sSeed = getRandomSeed();

        debugText.text = string.Empty;

        random = new System.Random(sSeed.GetHashCode());

        Boolean?[,] baHasFlow;
        // Random.Next(1, n) returns 1 to n-1, so the entry at index 0 is never drawn; with five
        // entries, one of the last four is picked.
        eLevel = (DebugLevel)random.Next(1, Enum.GetNames(typeof(DebugLevel)).Length);
        saBoard = GetLevel(eLevel).Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        // These lists must exist before InitializeBoard and ApplyGravityToBoard, because spawning
        // and ResetPiece add to update_blocks, and Update reads all their counts.
        update_blocks = new List<Block_Reference>();
        update_visualOnly = new List<Block_Reference>();
        flipped = new List<SwappedBlocks>();
        removedBlocks = new List<Block>();
        destroyed = new List<Block_Destroyed>();
        update_entities = new List<object>();

        InitializeBoard();
        // The returned grid decides which tiles get an opening block on the direct-fill path
        // below.
        baHasFlow = BakeSlideFlows();

        #region debug add tiles to matrix
        // The direct path puts a block on every empty Standard tile that has flow, uses the
        // gameplay speeds at once, and then rerolls colours so the board opens with no matches.
        if (oGameRules.InitializeWithBlocks)
        {
            oGameRules.eBlockDropSpeed = oGameRules.GamePlay_BlockDropSpeed;
            oGameRules.eBlockStateTimeIn = oGameRules.GamePlay_BlockStateTimeIn;
            Tile oTile;
            GameObject node;
            Block oBlock;
            RectTransform xform;

            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // A null entry counts as no flow, so only tiles marked true receive a block.
                    if (!(baHasFlow[x, y] ?? false)) continue;
                    oTile = getTileAtPoint(x, y);
                    if (oTile.eTileType != Tile.TileType.Standard) continue;
                    if (oTile.blockOnTile != null) continue;

                    node = Instantiate(nodePiece, gameBoard);
                    oBlock = node.GetComponent<Block>();
                    xform = node.GetComponent<RectTransform>();
                    // Same formula as getPositionFromPoint; cell (2,3) lands at (160,-224).
                    xform.anchoredPosition = new Vector2((32 + (64 * x)), (-32 - 64 * y));
                    oBlock.Initialize(new Point(x, y));
                    oTile.SetBlock(oBlock);
                }

            // Runs only after every block is placed, because a reroll checks the neighbours in all
            // four directions.
            InitializeBoard_MakeZeroMatches();
        }
        #endregion
        else
        {
            oGameRules.eBlockDropSpeed = oGameRules.Initialize_BlockDropSpeed;
            oGameRules.eBlockStateTimeIn = oGameRules.Initialize_BlockStateTimeIn;

            // On the falling path the board starts empty and spawners fill it through gravity at
            // the initialization speeds until LateUpdate sees it settle.
            ApplyGravityInitialization = true;
        }

        // falling fill
        ApplyGravityToBoard();
        // Records the board after the first gravity pass as the saved state.
        this.oGameRules.SetSavedState(oGameRules.GetCurrentState());
    }

    /// <summary>
    /// Loads a JSON state onto the existing board. Size, tile types and block types must match the
    /// live board, or it throws NotImplementedException; it updates only spawner list indexes and
    /// gem Param values. A parse failure or a missing tile returns false, which can happen after
    /// some tiles are already changed. The update lists are replaced with empty ones.
    /// </summary>
    public Boolean SetBoard(JObject jo)
    {
        int x, y;
        Tile oTile;
        update_blocks = new List<Block_Reference>();
        update_visualOnly = new List<Block_Reference>();
        flipped = new List<SwappedBlocks>();
        removedBlocks = new List<Block>();
        update_entities = new List<object>();

        // Enum.TryParse sets the out value to the enum's default when parsing fails, so a bad
        // field resets that rule rather than keeping its old value.
        Enum.TryParse(jo["SwapOptions"].ToString(), out oGameRules.eSwapOptions);
        Enum.TryParse(jo["BlockFillMethod"].ToString(), out oGameRules.eBlockFillMethod);
        Enum.TryParse(jo["BreakStyle"].ToString(), out oGameRules.eBreakStyle);
        Enum.TryParse(jo["eGravityStyle"].ToString(), out oGameRules.eGravityStyle);

        // Boolean.TryParse likewise leaves false in the rule when the text is not a boolean.
        Boolean.TryParse(jo["SwapsAreValidatedForBreaks"].ToString(), out oGameRules.SwapsAreValidatedForBreaks);
        Boolean.TryParse(jo["SwapsRequireStableBoard"].ToString(), out oGameRules.SwapsRequireStableBoard);

        int sourceWidth, sourceHeight;

        if (!Int32.TryParse(jo["Level"]["width"].ToString(), out sourceWidth)
            || !Int32.TryParse(jo["Level"]["height"].ToString(), out sourceHeight))
        {
            Debug.Log("Failed to parse the level's width or height.");
            return false;
        }

        // Loading is defined only for the same width and height as the current layout.
        if (sourceWidth != width
            || sourceHeight != height
            ) throw new System.NotImplementedException("I still need to consider how to paste in a game state that is a different size than what the board was.");


        #region Loop through the board tiles, reset the tiles to the saved state.
        Tile.TileType type;
        // Each tile object needs Position as [x, y] and Type; spawners also need BlockListIndex.
        foreach (JObject oJSONTile in jo["Level"]["Tiles"])
        {
            if (!Int32.TryParse(oJSONTile["Position"][0].ToString(), out x)
                || !Int32.TryParse(oJSONTile["Position"][1].ToString(), out y))
            {
                Debug.Log("Failed to parse a tile's position: " + oJSONTile.ToString());
                return false;
            }

            oTile = getTileAtPoint(x, y);
            if (oTile == null)
            {
                Debug.Log("A tile wasn't found. Was null. " + oJSONTile.ToString());
                return false;
            }

            Enum.TryParse(oJSONTile["Type"].ToString(), out type);
            if (oTile.eTileType != type) throw new System.NotImplementedException("A tile changed types. I need to impletement how this change happens.");

            switch (type)
            {
                case Tile.TileType.Spawner:
                    // x is reused to hold the parsed index, because the position has already been
                    // used to find oTile.
                    if (!Int32.TryParse(oJSONTile["BlockListIndex"].ToString(), out x))
                    {
                        Debug.Log("Failed to parse a tile's BlockListIndex: " + oJSONTile.ToString());
                        return false;
                    }

                    ((Tile_Spawner)oTile).indexOfBlockList = x;
                    break;
                case Tile.TileType.Standard:
                case Tile.TileType.Blocker:
                case Tile.TileType.FallThrough:
                    //nothing other than position and type can be defined at this time.
                    break;
                default:
                    throw new System.NotImplementedException("Load level, a tile had an unexpected type.");
            }

            // Both loops reset the tile's slide preference so slides restart from the left after a
            // load.
            oTile.isSlideFromLeftNext = true;
        }
        #endregion

        // Each block entry must match a tile that already has a block of the same type; only Gem
        // entries are handled, and their Param replaces the current gem.
        foreach (JObject oJSONBlock in jo["Level"]["Blocks"])
        {
            Block.Type eBlockType;

            if (!Int32.TryParse(oJSONBlock["Position"][0].ToString(), out x)
                || !Int32.TryParse(oJSONBlock["Position"][1].ToString(), out y))
            {
                Debug.Log("Failed to parse a block's position: " + oJSONBlock.ToString());
                return false;
            }

            oTile = getTileAtPoint(x, y);
            if (oTile == null)
            {
                Debug.Log("A tile for a requested block's position wasn't found. Was null. " + oJSONBlock.ToString());
                return false;
            }

            if (oTile.blockOnTile == null) throw new System.NotImplementedException("A tile didn't have a block already. I need to figure out how to provide it a block.");

            Enum.TryParse(oJSONBlock["Type"].ToString(), out eBlockType);
            if (oTile.blockOnTile.eType != eBlockType) throw new System.NotImplementedException("A block's type changed. " + oJSONBlock.ToString());

            switch (eBlockType)
            {
                case Block.Type.Gem:
                    if (!Int32.TryParse(oJSONBlock["Param"].ToString(), out x))
                    {
                        Debug.Log("Failed to parse a tile's BlockListIndex: " + oJSONBlock.ToString());
                        return false;
                    }

                    oTile.blockOnTile.Param = x;
                    break;
                default:
                    throw new System.NotImplementedException("Load level, a tile had an unexpected type.");
            }

            oTile.isSlideFromLeftNext = true;
        }

        // Rebaking resets slides and BakedStableCount for the loaded board; the returned flow grid
        // is not needed here.
        BakeSlideFlows();
        return true;
    }

    private bool ValidateBoardLayout()
    {
        int h = 0, i = -1;
        foreach(string sLine in saBoard)
        {
            h++;
            if (i == -1) i = sLine.Length;
            else if (i != sLine.Length) throw new System.Exception("board is not in a valid shape. Line " + h + " was " +sLine.Length + " wide, while line 1 was " + i + " wide.");
        }

        return true;
    }

    /// <summary>
    /// Decides for each tile whether blocks can ever reach it (flow) and from which side it may
    /// take slides. Pass one resets slides and links fall-through tiles to the tile below. Pass two
    /// fixes blockers as no flow and gives flow to each spawner column down to the first blocker.
    /// Pass three runs row by row from the top, resolving each remaining tile from its side
    /// neighbours and extending flow down its column. The result grid is returned, and
    /// BakedStableCount is set from it.
    /// </summary>
    Boolean?[,] BakeSlideFlows()
    {
        Boolean?[,] baHasFlow = new Boolean?[width, height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                board[x, y].ResetSlides();
                baHasFlow[x, y] = null;
                // getTileAtPoint returns null past the bottom edge, so a fall-through tile on the
                // last row gets a null tile_FallThrough_Below.
                if (board[x, y].eTileType == Tile.TileType.FallThrough) board[x, y].tile_FallThrough_Below = getTileAtPoint(x, y + 1);
            }



        //Blockers never flow, and everything below a spawner is given a flow.
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                // Only tiles whose eSlide reads NeedsPrepared after the reset are handled here;
                // others keep what they already have.
                if (board[x, y].eSlide != Tile.SlideType.NeedsPrepared) continue;

                switch (board[x, y].eTileType)
                {
                    case Tile.TileType.Blocker:
                        board[x, y].eSlide = Tile.SlideType.Neither;
                        baHasFlow[x, y] = false;
                        break;
                    case Tile.TileType.Spawner:
                        // The walk starts on the spawner's own row, so the spawner itself is
                        // marked flowing with eSlide Neither before its column is.
                        BakeSlideFlows_SetBelowToNeither(x, y, ref baHasFlow);
                        break;
                    case Tile.TileType.Standard:
                    case Tile.TileType.FallThrough:
                        break;
                    default:
                        throw new System.NotImplementedException("BakeSlideFlows > TileType missing.");
                }
            }

        //Resolve the slide flows of every tile that is still unset.
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // A tile under a tile with no flow loses tile_Above, so ApplyGravityToBoard has to
                // take its block from a side slide instead. Row 0 keeps its tile_Above because it
                // has no row above.
                if (y != 0)
                {
                    if (!(baHasFlow[x, y - 1] ?? false)) board[x, y].tile_Above = null;
                }

                if (baHasFlow[x, y] != null)
                {
                    //All of the data is pre-determined here.
                    continue;
                }
                else
                {

                    switch (board[x, y].eTileType)
                    {
                        case Tile.TileType.Blocker:
                            throw new Exception("BakeSlideFlows > Blocker was missed in step 1, ran during step 2.");
                        case Tile.TileType.Spawner:
                            throw new Exception("BakeSlideFlows > Spawner was missed in step 1, ran during step 2.");
                        case Tile.TileType.Standard:
                        case Tile.TileType.FallThrough:
                            if (y == height)
                            {
                                //We never want to bake out a fall through tile below the board.
                                baHasFlow[x, y] = false;
                                board[x, y].eSlide = Tile.SlideType.Neither;
                            }
                            else
                            {
                                // PrepareSlide sets eSlide; the switch then keeps a side only if
                                // the neighbour on that side already has flow.
                                board[x, y].PrepareSlide();
                                switch (board[x, y].eSlide)
                                {
                                    case Tile.SlideType.Both:
                                        // An edge neighbour returns false, and a neighbour not yet
                                        // resolved (to the right, on the same row) is null, which
                                        // ?? turns into false. For example, with the left
                                        // neighbour flowing and the right one still unset, the
                                        // tile becomes LeftOnly.
                                        Boolean bLeft = BakeSlideFlows_GetHasFlow(board[x, y].tile_Left, baHasFlow) ?? false;
                                        Boolean bRight = BakeSlideFlows_GetHasFlow(board[x, y].tile_Right, baHasFlow) ?? false;

                                        if (bLeft && bRight) break; //Don't overwrite baHasFlow below here as both is in fact correct.
                                        else if (bLeft)
                                        {
                                            board[x, y].eSlide = Tile.SlideType.LeftOnly;
                                            board[x, y].PrepareSlide_Cleanup(); //We never want to leave any flags placed by prepareslides() incase of nulls occuring because of a bug.
                                        }
                                        else if (bRight)
                                        {
                                            board[x, y].eSlide = Tile.SlideType.RightOnly;
                                            board[x, y].PrepareSlide_Cleanup(); //We never want to leave any flags placed by prepareslides() incase of nulls occuring because of a bug.
                                        }
                                        else
                                        {
                                            board[x, y].eSlide = Tile.SlideType.Neither;
                                            board[x, y].PrepareSlide_Cleanup(); //We never want to leave any flags placed by prepareslides() incase of nulls occuring because of a bug.
                                        }
                                        break;
                                    case Tile.SlideType.LeftOnly:
                                        if (!(BakeSlideFlows_GetHasFlow(board[x, y].tile_Left, baHasFlow) ?? false))
                                        {
                                            board[x, y].eSlide = Tile.SlideType.Neither;
                                            board[x, y].PrepareSlide_Cleanup();
                                        }
                                        break;
                                    case Tile.SlideType.RightOnly:
                                        if (!(BakeSlideFlows_GetHasFlow(board[x, y].tile_Right, baHasFlow) ?? false))
                                        {
                                            board[x, y].eSlide = Tile.SlideType.Neither;
                                            board[x, y].PrepareSlide_Cleanup();
                                        }
                                        break;
                                    case Tile.SlideType.Neither:
                                        board[x, y].PrepareSlide_Cleanup(); //We never want to leave any flags placed by prepareslides() incase of nulls occuring because of a bug.
                                        break;
                                    case Tile.SlideType.NeedsPrepared:
                                        throw new System.Exception("BakeSlideFlows found a slide in an unexpected state.");
                                    default:
                                        throw new System.Exception("BakeSlideFlows > unknown slide.");
                                }

                                // A tile that keeps any side gets flow, and the walk from y + 1
                                // passes that flow to every unset tile below it down to the next
                                // blocker.
                                if (board[x, y].eSlide == Tile.SlideType.Neither)
                                {
                                    baHasFlow[x, y] = false;
                                }
                                else
                                {
                                    baHasFlow[x, y] = true;
                                    BakeSlideFlows_SetBelowToNeither(x, y + 1, ref baHasFlow);
                                }

                            }
                            break;
                        default:
                            throw new System.NotImplementedException("BakeSlideFlows > TileType missing.");
                    }
                }
            }
        }

        // Counts only Standard tiles with flow; fall-through tiles are left out because blocks
        // pass through them. LateUpdate waits for exactly this many settled tiles.
        BakedStableCount = 0;
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                if ((baHasFlow[x, y] ?? false)
                    && board[x, y].eTileType == Tile.TileType.Standard) BakedStableCount++;
            }

        return baHasFlow;
    }

    /// <summary>
    /// Overload used to continue a walk from a blocker's portal exit tile.
    /// </summary>
    void BakeSlideFlows_SetBelowToNeither(Tile t, ref Boolean?[,] baHasFlow)
    {
        BakeSlideFlows_SetBelowToNeither(t.boardPosition.x, t.boardPosition.y, ref baHasFlow);
    }
    /// <summary>
    /// Walks down column x from _y, marking each unset tile as flowing with eSlide Neither. It
    /// stops at the first tile that already has a value. A blocker ends the walk and is marked as
    /// no flow; if the blocker has a Portal_Exit, the walk continues from that exit, and the exit
    /// is then forced to true even if an earlier walk had already set it.
    /// </summary>
    void BakeSlideFlows_SetBelowToNeither(int x, int _y, ref Boolean?[,] baHasFlow)
    {
        for (int y = _y; y < height; y++)
        {
            if (baHasFlow[x, y] != null) return;
            board[x, y].eSlide = Tile.SlideType.Neither;
            switch (board[x, y].eTileType)
            {
                case Tile.TileType.Blocker:
                    baHasFlow[x, y] = false;
                    if (((Tile_Blocker)board[x, y]).Portal_Exit != null)
                    {
                        BakeSlideFlows_SetBelowToNeither(((Tile_Blocker)board[x, y]).Portal_Exit, ref baHasFlow);
                        baHasFlow[((Tile_Blocker)board[x, y]).Portal_Exit.boardPosition.x, ((Tile_Blocker)board[x, y]).Portal_Exit.boardPosition.y] = true;
                    }
                    return;
                case Tile.TileType.Spawner:
                    baHasFlow[x, y] = true;
                    break;
                case Tile.TileType.Standard:
                case Tile.TileType.FallThrough:
                    baHasFlow[x, y] = true;
                    break;
                default:
                    throw new System.NotImplementedException("BakeSlideFlows_SetBelowToNeither > TileType missing.");
            }
        }
    }
    /// <summary>
    /// A missing neighbour (off the grid) counts as false. A tile not yet resolved returns null,
    /// and callers decide how to read it.
    /// </summary>
    Boolean? BakeSlideFlows_GetHasFlow(Tile t, Boolean?[,] baHasFlow)
    {
        if (t == null) return false;
        return baHasFlow[t.boardPosition.x, t.boardPosition.y];
    }

    #region debugging
    /// <summary>
    /// Each frame, in this order: refresh the debug overlay, run gravity, advance the visual-only
    /// moves, advance real block moves, then check the blocks that finished and resolve their swap
    /// pairs.
    /// </summary>
    void Update()
    {
        sbDebug = new StringBuilder();

        #region Performance Highlights
        // Instant frame rate; a frame that takes 0.016 seconds reads 62.5.
        float currentframe = 1.0f / Time.deltaTime;
        m_worstFrame = Mathf.Min(m_worstFrame, currentframe);

        // Frames are added until the window reaches m_refreshTime. For example, 30 frames over 0.5
        // seconds gives 60, and the frame that closes the window is not added to the next one.
        if (m_timeCounter < this.m_refreshTime)
        {
            m_timeCounter += Time.deltaTime;
            m_frameCounter++;
        }
        else
        {
            //This code will break if you set your m_refreshTime to 0, which makes no sense.
            m_lastFramerate = m_frameCounter / m_timeCounter;
            m_frameCounter = 0;
            m_timeCounter = 0.0f;
        }

        // Keeps the lowest instant rate over a 3-second window, then clears it to float.MaxValue
        // so the next window starts fresh.
        if (m_worstFrameOfDuration_duration < m_worstFrameOfDuration_refresh)
        {
            m_worstFrameOfDuration_frame = Mathf.Min(m_worstFrameOfDuration_frame, currentframe);
            m_worstFrameOfDuration_duration += Time.deltaTime;
        }
        else
        {
            m_worstFrameOfDuration_frame = float.MaxValue;
            m_worstFrameOfDuration_duration = 0.0f;
        }

        sbDebug.Append("Frames: ");
        sbDebug.Append(m_lastFramerate);
        sbDebug.Append("\nWorst ");
        sbDebug.Append(m_worstFrameOfDuration_refresh);
        sbDebug.Append("s: ");
        sbDebug.Append(m_worstFrameOfDuration_frame);
        sbDebug.Append("\nUpdate: ");
        sbDebug.Append(update_blocks.Count);
        sbDebug.Append("\nVisual: ");
        sbDebug.Append(update_visualOnly.Count);
        sbDebug.Append("\nFlipped: ");
        sbDebug.Append(flipped.Count);
        sbDebug.Append("\nEntities: ");
        sbDebug.Append(update_entities.Count);
        sbDebug.Append("\nBoard: ");
        sbDebug.Append(eBoardState.ToString());
        sbDebug.Append("\n\n");
        // Appends the per-tile dump from ToString under the counters.
        sbDebug.Append(this.ToString());
        debugText.text = sbDebug.ToString();
        #endregion

        #region declarations
        List<Block_Reference> oaTempPieceContainer = new List<Block_Reference>();
        List<SwappedBlocks> toRemove = new List<SwappedBlocks>();
        SwappedBlocks thisSet;
        Block_Reference other = null;
        Boolean bNoOtherFlippedPiece;
        Boolean bPowerupAbilityTriggeredFromOtherSwapped, bPowerupAbilityTriggeredFromSelfSwap, bAbilityActivated;
        Tile_Match_Master match = null, offmatch = null;
        #endregion

        // Gravity runs here on every frame, and LateUpdate runs it again while the board is not
        // Stable.
        ApplyGravityToBoard();

        #region visual only to visual only
        // Entries are collected first and removed after the loop, because removing from a List
        // inside its own foreach throws. Stale references and blocks that update_blocks also moves
        // are dropped. A false result from UpdatePiecePosition_Minor also ends an entry.
        foreach (Block_Reference piece in update_visualOnly)
        {
            if (!piece.IsSameReference()
                || update_blocks.Contains(piece))
            {
                oaTempPieceContainer.Add(piece);
                continue;
            }
            if (!piece.referenceBlock.UpdatePiecePosition_Minor()) oaTempPieceContainer.Add(piece);
        }

        foreach (Block_Reference piece in oaTempPieceContainer) update_visualOnly.Remove(piece);
        #endregion

        #region update block
        oaTempPieceContainer = new List<Block_Reference>();
        // A false result from UpdatePiecePosition marks a block as done moving. If its swap
        // partner is still SwappingForward or SwappingBack, the block is held back so that both
        // halves of a swap are judged on the same frame. Stale references are also passed to the
        // loop below.
        foreach (Block_Reference piece in update_blocks)
        {
            if (!piece.IsSameReference())
            {
                oaTempPieceContainer.Add(piece);
                continue;
            }

            if (!piece.referenceBlock.UpdatePiecePosition())
            {
                thisSet = getFlipped(piece.referenceBlock);
                bNoOtherFlippedPiece = thisSet == null;

                if (!bNoOtherFlippedPiece)
                {
                    other = thisSet.getOtherBlock(piece.referenceBlock);
                    switch (other.referenceBlock.eState)
                    {
                        case Block.State.SwappingForward:
                        case Block.State.SwappingBack:
                            continue;
                    }
                }

                oaTempPieceContainer.Add(piece);
            }
        }

        // For each block that stopped: search for matches through it, and through its swap partner
        // when the pair has not yet been judged and the two blocks do not match each other. Then
        // decide whether to swap back, break, or trigger power-ups.
        foreach (Block_Reference piece in oaTempPieceContainer)
        {
            Boolean bBreakOccuring = false;
            thisSet = getFlipped(piece.referenceBlock);
            bNoOtherFlippedPiece = thisSet == null;
            if (!bNoOtherFlippedPiece) other = thisSet.getOtherBlock(piece.referenceBlock);

            match = new Tile_Match_Master();
            offmatch = new Tile_Match_Master();
            isConnected(getTileAtPoint(piece.referenceBlock.boardPosition), match, true);
            if (!bNoOtherFlippedPiece && !thisSet.isAtLeastOneBreak.HasValue && !thisSet.MainSwap.referenceBlock.isBlockMatchTo(thisSet.OffSwap.referenceBlock))
            {
                isConnected(getTileAtPoint(other.referenceBlock.boardPosition), offmatch, true);
            }

            // A swapped power-up always counts for itself. Its partner's power-up counts only when
            // this block is not itself a power-up and OffHandPowerupsDontActivate is false.
            bPowerupAbilityTriggeredFromSelfSwap = !bNoOtherFlippedPiece && piece.referenceBlock.eType == Block.Type.PowerUp;
            bPowerupAbilityTriggeredFromOtherSwapped = !bPowerupAbilityTriggeredFromSelfSwap && !bNoOtherFlippedPiece && other.referenceBlock.eType == Block.Type.PowerUp && !m3w.oGameRules.OffHandPowerupsDontActivate;
            bAbilityActivated = bPowerupAbilityTriggeredFromSelfSwap || bPowerupAbilityTriggeredFromOtherSwapped;

            // With no match and no power-up, a swap that has not yet been judged is marked as
            // breakless and flipped back. A block that is not in a swap just drops through to
            // removal below.
            if (match.oaMatchGroup.Count + offmatch.oaMatchGroup.Count == 0 && !bAbilityActivated)
            {
                if (!bNoOtherFlippedPiece && !thisSet.isAtLeastOneBreak.HasValue)
                {
                    thisSet.isAtLeastOneBreak = false;
                    SwappingBlocks.FlipPieces(piece.referenceBlock.boardPosition, other.referenceBlock.boardPosition, false);
                }
            }
            else
            {
                // Matches that isDelayedMatch reports as delayed are not broken now.
                if (!match.isDelayedMatch() && match.oaMatchGroup.Count != 0)
                {
                    match.SelectBreaks();
                    bBreakOccuring = true;

                }
                if (!offmatch.isDelayedMatch() && offmatch.oaMatchGroup.Count != 0)
                {
                    offmatch.SelectBreaks();
                    bBreakOccuring = true;
                }

                Powerup_MixResult powerupsToApply;

                if (bAbilityActivated)
                {
                    // When both blocks are power-ups they combine once per swap, in MainSwap then
                    // OffSwap order; the HasValue check stops the partner's pass from combining
                    // them a second time.
                    if (thisSet.OffSwap.referenceBlock.eType == Block.Type.PowerUp
                        && thisSet.MainSwap.referenceBlock.eType == Block.Type.PowerUp)
                    {
                        if (!thisSet.isAtLeastOneBreak.HasValue)
                        {
                            powerupsToApply = Powerup.Powerup_Combine((Powerup.Powerup_List)thisSet.MainSwap.referenceBlock.Param
                                                , (Powerup.Powerup_List)thisSet.OffSwap.referenceBlock.Param);
                            Powerup.Powerup_Trigger(thisSet.MainSwap.referenceBlock, thisSet.OffSwap.referenceBlock, powerupsToApply);
                        }

                    }
                    else if (piece.referenceBlock.eType == Block.Type.PowerUp)
                    {
                        // A single power-up is combined with None and passed first, with the other
                        // block of the swap as its target.
                        powerupsToApply = Powerup.Powerup_Combine((Powerup.Powerup_List)piece.referenceBlock.Param, Powerup.Powerup_List.None);
                        Powerup.Powerup_Trigger(piece.referenceBlock, other.referenceBlock, powerupsToApply);
                    }
                    else if (other.referenceBlock.eType == Block.Type.PowerUp)
                    {

                        powerupsToApply = Powerup.Powerup_Combine((Powerup.Powerup_List)other.referenceBlock.Param, Powerup.Powerup_List.None);
                        Powerup.Powerup_Trigger(other.referenceBlock, piece.referenceBlock, powerupsToApply);
                    }

                    bBreakOccuring = true;
                }

                // If every match was delayed, the block stays in update_blocks and its pair stays
                // in flipped, so both are checked again on a later frame.
                if (!bBreakOccuring)
                {
                    continue;
                }

                // Marks the pair as having broken, so later passes over the same pair skip both
                // the swap-back and the power-up combine.
                if (!bNoOtherFlippedPiece) thisSet.isAtLeastOneBreak = true;
            }

            //Update pieces will be forced to realize all blocks must be stable and
            //LateUpdate() will detect to run gravity, and cycle back here.
            if (thisSet == null) update_blocks.Remove(piece);
            else if (!toRemove.Contains(thisSet)) toRemove.Add(thisSet);
        }

        // The else after each type check binds to that inner if, so a half that is not in the
        // Swapped state, or whose reference is stale, is left untouched. A SwapCell placeholder is
        // destroyed; any other block starts stabilizing. The pair then leaves flipped.
        foreach (SwappedBlocks set in toRemove)
        {
            if (set.MainSwap.IsSameReference() && set.MainSwap.referenceBlock.eState == Block.State.Swapped)
                if (set.MainSwap.referenceBlock.eType == Block.Type.SwapCell) set.MainSwap.referenceBlock.SetState(Block.State.Destroyed);
                else set.MainSwap.referenceBlock.SetState(Block.State.Stablizing_Stage1_DelayMatch);
            if (set.OffSwap.IsSameReference() && set.OffSwap.referenceBlock.eState == Block.State.Swapped)
                if (set.OffSwap.referenceBlock.eType == Block.Type.SwapCell) set.OffSwap.referenceBlock.SetState(Block.State.Destroyed);
                else set.OffSwap.referenceBlock.SetState(Block.State.Stablizing_Stage1_DelayMatch);
            flipped.Remove(set);
        }
        #endregion
    }

    /// <summary>
    /// Runs only while the board is busy or the opening fill is falling. When the settled count
    /// equals BakedStableCount, the state moves one step; otherwise it is put back to
    /// BreakingFalling. For example, 38 settled tiles against a baked 40 keeps the state in
    /// BreakingFalling.
    /// </summary>
    private void LateUpdate()
    {
        if (eBoardState != BoardState.Stable || ApplyGravityInitialization)
        {
            var result = ApplyGravityToBoard();
            if (result.SettledTiles == BakedStableCount)
            {
                ProgressBoardState();
                if (ApplyGravityInitialization)
                {
                    oGameRules.eBlockDropSpeed = oGameRules.GamePlay_BlockDropSpeed;
                    oGameRules.eBlockStateTimeIn = oGameRules.GamePlay_BlockStateTimeIn;
                    ApplyGravityInitialization = false;
                }
            }
            else
            {
                //put it back into BreakingFalling incase ProgressBoardState() did something
                eBoardState = BoardState.BreakingFalling;
            }
        }

    }

    /// <summary>
    /// Moves at most one step per call, and LateUpdate calls it at most once per frame, so going
    /// from BreakingFalling to Stable takes at least two settled frames. The
    /// Stable_CheckActivatedPowerups and SwapStarted steps wait while blocks or swaps are still
    /// pending.
    /// </summary>
    private void ProgressBoardState()
    {
        switch (eBoardState)
        {
            case BoardState.ApplyGravityRequested:
                eBoardState = BoardState.BreakingFalling;
                break;
            case BoardState.BreakingFalling:
                eBoardState = BoardState.Stable_CheckActivatedPowerups;
                break;
            case BoardState.Stable_CheckActivatedPowerups:
                if (update_blocks.Count > 0) return;
                if (flipped.Count > 0) return;
                eBoardState = BoardState.Stable;
                break;
            case BoardState.Stable:
                break;
            case BoardState.SwapStarted:
                if (flipped.Count > 0) return;
                eBoardState = BoardState.ApplyGravityRequested;
                break;
        }
    }

    /// <summary>
    /// Moves blocks down into tiles that want one. With no arguments it scans columns left to right
    /// and rows bottom to top, first pulling only from tile_Above, then in a second pass with
    /// isSlidesStep true that also allows side slides. After each scan it rescans from every slide
    /// source so the blocks above an emptied source can drop. The counts returned are those of this
    /// call's own scan; the results of nested calls are discarded.
    /// </summary>
    private ApplyGravityResult ApplyGravityToBoard(int xColumnStart = -1, int yRowStart = -1, Boolean isSlidesStep = false)
    {
        ApplyGravityResult oResults = new ApplyGravityResult();
        Tile oDestinationTile, oSourceTile;
        bool bSourceWasViaSlideFlow;
        List<Tile> oaSlideToList = new List<Tile>();

        // Any x other than -1 is a column request. The x loop still runs to width, so a request
        // from column 3 also scans every column to its right, each one from yRowStart upward.
        bool isSingleColumnRequest = xColumnStart != -1;

        if (!isSingleColumnRequest)
        {
            xColumnStart = 0;
            yRowStart = height - 1;
        }
        else
        {
            if (!((xColumnStart <= width) && xColumnStart >= 0 && yRowStart <= height && yRowStart >= 0)) throw new System.Exception("ApplyGravityToBoard Single Column request was outside of the puzzle.");
        }

        for (int x = xColumnStart; x < width; x++)
        {
            for (int y = yRowStart; y >= 0; y--)
            {
                bSourceWasViaSlideFlow = false;

                oDestinationTile = board[x, y];

                // if the tile doesn't want a block or is locked, count it and go to next loop
                if (!oDestinationTile.wantsABlock || oDestinationTile.isTileLocked)
                {
                    // A tile counts as settled when its block is Stable or
                    // Stablizing_WaitForBoard; LateUpdate compares this count with
                    // BakedStableCount.
                    if (oDestinationTile.blockOnTile != null && (oDestinationTile.blockOnTile.eState == Block.State.Stable
                        || oDestinationTile.blockOnTile.eState == Block.State.Stablizing_WaitForBoard)) oResults.SettledTiles++;
                    oResults.HasBlockOrIsLocked++;
                    continue;
                }

                // if tile above is dead, look for first valid tile to the side to get it's block
                if (oDestinationTile.tile_Above != null) oSourceTile = oDestinationTile.tile_Above;
                else
                {
                    oSourceTile = oDestinationTile.GetNextSlideFromTile();
                    // if there is no tile above, and nowhere for a block around it to slide in- continue
                    if (oSourceTile == null) continue;
                    bSourceWasViaSlideFlow = true;
                }

                // Slide moves wait for the slide pass, so straight falls fill tiles first.
                if (bSourceWasViaSlideFlow && !isSlidesStep) continue;

                if (oSourceTile.isTileLocked) continue;

                switch (oSourceTile.eTileType)
                {
                    // An active spawner gives nothing this pass. Otherwise a new block is created
                    // straight into the destination, and no slide source is recorded.
                    case Tile.TileType.Spawner:
                        if (((Tile_Spawner)oSourceTile).isSpawnActive) continue;
                        SetupPieceFromSpawner(((Tile_Spawner)oSourceTile), oDestinationTile, false);
                        continue;
                    // A plain blocker gives nothing; a blocker with a portal entrance throws.
                    case Tile.TileType.Blocker:
                        if (((Tile_Blocker)oSourceTile).Portal_Entrance != null) throw new System.NotImplementedException("Blocker says is has a portal, but gravity doesn't yet know what to do about that. -QX 06.08.2022");
                        continue;

                    case Tile.TileType.Standard:
                    case Tile.TileType.FallThrough:
                        // The source block must exist, must be in a state that gravity moves, and
                        // must have travelled far enough for the next block to follow.
                        if (oSourceTile.blockOnTile == null) continue;
                        if (!oSourceTile.blockOnTile.isGravityableBlockAndState) continue;
                        if (!oSourceTile.blockOnTile.isAbleToTravelToNextBlock_Distance) continue;
                        break;
                    default:
                        throw new System.NotImplementedException("ValidateTileForSliding was asked to us an unknown tile type.");
                }

                //If we are going to fallthrough, we need to find the tile to actually insert too.
                //This will occur when it is the last free fall space in a stack of fallthrough tiles.
                while (oDestinationTile != null && oDestinationTile.eTileType == Tile.TileType.FallThrough)
                {
                    // Walks down through fall-through tiles; if cell (x,8) is fall-through and
                    // (x,9) is standard, the block lands at (x,9).
                    oDestinationTile = getTileAtPoint(oDestinationTile.boardPosition.x, oDestinationTile.boardPosition.y + 1);
                }

                // The block moves in the data at once; its display catches up through
                // update_blocks in Update.
                oDestinationTile.SetBlock(oSourceTile.blockOnTile);
                oSourceTile.SetBlock(null);
                //REQUIRED, after break fill and falling fill because we have no idea if
                //we are in this situation, or if we falling 1 space into a grid that the blocks
                //fell into from a break leaving a 2 space pattern to move down. We need to
                //make sure all of them start again.
                ApplyFallingThisAndToAbove(oDestinationTile);

                AddTo_BlockReferenceArray(oDestinationTile.blockOnTile, update_blocks);

                // Each slide source is recorded once even if several destinations pulled from it.
                if (bSourceWasViaSlideFlow && !oaSlideToList.Contains(oSourceTile)) oaSlideToList.Add(oSourceTile);
            }
        }

        //We want to wait and use this later so ApplyGravityToMatrix has a deterministic order in some logic.
        foreach (Tile oTileToProcessAsSlideTo in oaSlideToList)
        {
            // These calls leave isSlidesStep false, so each one runs both its straight pass and
            // its own slide pass from that source's column and row.
            ApplyGravityToBoard(oTileToProcessAsSlideTo.boardPosition.x
                , oTileToProcessAsSlideTo.boardPosition.y);
        }
        oaSlideToList.Clear();

        //Run a second pass that allows the slide flows to move blocks.
        if (!isSlidesStep)
        {
            // Only a call that is not already a slide pass starts one, which stops the recursion
            // at one level.
            ApplyGravityToBoard(xColumnStart, yRowStart, true);
        }

        return oResults;
    }

    /// <summary>
    /// Sets Stable blocks to Falling from oSource up the column, stopping at the top, at an empty
    /// tile or at a block that is not Stable. For example, with Stable blocks at rows 5 and 4 and
    /// row 3 empty, rows 5 and 4 start falling.
    /// </summary>
    private void ApplyFallingThisAndToAbove(Tile oSource)
    {
        Tile oTile;
        for (int y = oSource.boardPosition.y; y >= 0; y--)
        {
            oTile = getTileAtPoint(oSource.boardPosition.x, y);
            if (oTile == null) return;
            if (oTile.blockOnTile == null) return;
            if (oTile.blockOnTile.eState != Block.State.Stable) return;
            oTile.blockOnTile.SetState(Block.State.Falling);
        }
    }

    /// <summary>
    /// Places a SwapCell block with no speed on an empty tile so that a swap into empty space still
    /// has two blocks. Update destroys that placeholder when the swap resolves, and the method
    /// returns false if the tile already has a block.
    /// </summary>
    public Boolean SetupBlankPieceFromEmptySwap(Tile thatTile)
    {
        if (thatTile.blockOnTile != null) return false;
        Block piece = GetNewBlankPiece();
        piece.CurrentSpeed = 0f;
        piece.Initialize(thatTile.boardPosition, new Block_Identity() { eType = Block.Type.SwapCell, Param = 0 });
        piece.BlockDisplayedPosition.anchoredPosition = thatTile.vBoardPosition;
        thatTile.SetBlock(piece);
        return true;
    }

    /// <summary>
    /// The display starts at the spawner's spawn position while the data is already on the
    /// destination, so the block falls visibly into place. Gravity calls this with isSlideSpawn
    /// false and checks isSpawnActive itself before the call.
    /// </summary>
    private Boolean SetupPieceFromSpawner(Tile_Spawner spawnerTile, Tile destinationTile, Boolean isSlideSpawn)
    {
        if (isSlideSpawn && spawnerTile.isSpawnActive)
        {
            return false;
        }
        Block piece = GetNewBlankPiece();
        // When the rule is on, a new block starts at the spawner's last spawn speed instead of its
        // default.
        if (GameRules.Block_SpawnSpeedApplifiesAsBlocksContinueToFall) piece.CurrentSpeed = spawnerTile.GetLastSpawnSpeed();
        Vector2 inFillPos = spawnerTile.GetSpawnFor(piece);
        piece.Initialize(destinationTile.boardPosition, spawnerTile);
        piece.BlockDisplayedPosition.anchoredPosition = inFillPos;
        destinationTile.SetBlock(piece);
        destinationTile.blockOnTile.SetState(Block.State.Falling);
        ResetPiece(piece);
        return true;
    }

    /// <summary>
    /// Reuses the oldest pooled block and reactivates it, or creates a new one under gameBoard. The
    /// caller must Initialize it before use.
    /// </summary>
    private Block GetNewBlankPiece()
    {
        Block piece;
        if (removedBlocks.Count > 0)
        {
            removedBlocks[0].gameObject.SetActive(true);
            piece = removedBlocks[0];
            removedBlocks.RemoveAt(0);
        }
        else
        {
            piece = Instantiate(nodePiece, gameBoard).GetComponent<Block>();
        }
        return piece;
    }

    /// <param name="p">piece you are checking to see if is already in a SwappedBlocks</param>
    /// <returns>the swapped set if the piece is in it, else null</returns>
    private SwappedBlocks getFlipped(Block p)
    {
        // Returns the first pair for which getOtherBlock gives a partner for p.
        for (int i = 0; i < flipped.Count; i++) if (flipped[i].getOtherBlock(p) != null) return flipped[i];
        return null;
    }

    #region making board and preboard validation
    /// <summary>
    /// Builds the two spawner block lists, creates one tile per layout character, then picks each
    /// open tile's sprite from its walled sides. Lists are shared by all spawners through a static
    /// field, and list 0 and list 1 differ only in their last gem Param, 6 against 7.
    /// </summary>
    void InitializeBoard()
    {
        Tile_Spawner.baSpawnList = new Block_List[2];

        Tile_Spawner.baSpawnList[0] = new Block_List(new Block_Identity[]
            {
                new Block_Identity(){eType=Block.Type.Gem,Param=0}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=1}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=2}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=3}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=4}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=6}
            },null, null);

        Tile_Spawner.baSpawnList[1] = new Block_List(new Block_Identity[]
            {
                new Block_Identity(){eType=Block.Type.Gem,Param=0}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=1}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=2}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=3}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=4}
                ,new Block_Identity(){eType=Block.Type.Gem,Param=7}
            }, null, null);

        board = new Tile[width, height];

        // build tile board
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                // 's' and 'S' pass 0 and 1 as Initialize's second argument. An unknown character
                // becomes a Blocker built from the plain tile prefab.
                switch (saBoard[y][x])
                {
                    case ' ':
                        board[x, y] = Instantiate(tileSlot, tileBoard).GetComponent<Tile>();
                        board[x, y].Initialize(Tile.TileType.Standard, 0, new Point(x, y));
                        break;
                    case 's':
                        board[x, y] = Instantiate(tileSlot_Spawner, tileBoard).GetComponent<Tile_Spawner>();
                        board[x, y].Initialize(Tile.TileType.Spawner, 0, new Point(x, y));
                        break;
                    case 'S':
                        board[x, y] = Instantiate(tileSlot_Spawner, tileBoard).GetComponent<Tile_Spawner>();
                        board[x, y].Initialize(Tile.TileType.Spawner, 1, new Point(x, y));
                        break;
                    case '.':
                        board[x, y] = Instantiate(tileSlot, tileBoard).GetComponent<Tile>();
                        board[x, y].Initialize(Tile.TileType.FallThrough, 0, new Point(x, y));
                        break;
                    case 'x':
                        board[x, y] = Instantiate(tileSlot_Blocker, tileBoard).GetComponent<Tile_Blocker>();
                        // Each blocker draws from random to get +1 or -1, so the seed also fixes
                        // these values.
                        board[x, y].Initialize(Tile.TileType.Blocker, (random.Next(0, 2) == 1 ? 1 : -1), new Point(x, y));
                        break;
                    default:
                        board[x, y] = Instantiate(tileSlot, tileBoard).GetComponent<Tile>();
                        board[x, y].Initialize(Tile.TileType.Blocker, (random.Next(0, 2) == 1 ? 1 : -1), new Point(x, y));
                        break;
                }

            }

        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                // The identity lists up, right, down and left, with 'x' for a wall or the edge and
                // a space for open. A top-left open tile with open right and down reads "x  x" and
                // gets tiles[1]. An enclosed tile, "xxxx", has no case and keeps its prefab
                // sprite.
                switch (GetTileIdentity(x, y))
                {
                    // Blocker needed sprites
                    case "  xx":
                        board[x, y].img.sprite = tiles[0];
                        break;
                    case "x  x":
                        board[x, y].img.sprite = tiles[1];
                        break;
                    case "xx  ":
                        board[x, y].img.sprite = tiles[2];
                        break;
                    case " xx ":
                        board[x, y].img.sprite = tiles[3];
                        break;
                    case " xxx":
                        board[x, y].img.sprite = tiles[4];
                        break;
                    case "x xx":
                        board[x, y].img.sprite = tiles[5];
                        break;
                    case "xx x":
                        board[x, y].img.sprite = tiles[6];
                        break;
                    case "xxx ":
                        board[x, y].img.sprite = tiles[7];
                        break;
                    case "   x":
                        board[x, y].img.sprite = tiles[8];
                        break;
                    case "x   ":
                        board[x, y].img.sprite = tiles[9];
                        break;
                    case " x  ":
                        board[x, y].img.sprite = tiles[10];
                        break;
                    case "  x ":
                        board[x, y].img.sprite = tiles[11];
                        break;
                    // back sprites
                    case " x x":
                        board[x, y].img.sprite = tiles[16];
                        break;
                    case "x x ":
                        board[x, y].img.sprite = tiles[17];
                        break;
                    case "    ":
                        board[x, y].img.sprite = tiles[18];
                        break;
                    // Blockers and spawners return an empty identity and get the debug sprite.
                    case ""://trash
                        board[x, y].img.sprite = debug[0];
                        break;
                }

                // Fall-through tiles share the standard tile's sprites and are told apart only by
                // this blue tint.
                if (saBoard[y][x].ToString() == ".") board[x, y].img.color = Color.blue;
            }
    }

    /// <summary>
    /// Only standard and fall-through tiles get a four-character identity; every other tile gets an
    /// empty string.
    /// </summary>
    string GetTileIdentity(int x, int y)
    {
        switch (GetBoardSlot(x, y).ToString())
        {
            case ".":
            case " ":
                return GetBoardSlot(x, y - 1).ToString() + GetBoardSlot(x + 1, y).ToString() + GetBoardSlot(x, y + 1).ToString() + GetBoardSlot(x - 1, y).ToString();

            default:
                return "";
        }
    }

    /// <summary>
    /// Off-grid cells and spawners read as walls, and fall-through reads as open. Any other
    /// character is returned as it is, which matches none of the identity cases.
    /// </summary>
    string GetBoardSlot(int x, int y)
    {
        if (!(x >= 0 && x < width && y >= 0 && y < height)) return "x";
        switch (saBoard[y][x].ToString())
        {
            case "x":
            case "s":
            case "S":
                return "x";
            case ".":
                return " ";
            default:
                return saBoard[y][x].ToString();
        }
    }
    #endregion

    #region initializeBoard validation
    /// <summary>
    /// Goes column by column and rerolls a Standard tile's gem while any match passes through it,
    /// removing each gem tried from the candidates. Candidates are the indexes 0 to pieces.Length -
    /// 1, so gem Param values must fall within that range. It throws once no candidates remain.
    /// </summary>
    void InitializeBoard_MakeZeroMatches()
    {
        List<int> oGemListMasterIndexes;
        Tile oTileSource;
        Tile_Match_Master oMatchGroups;
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
            {
                oTileSource = getTileAtPoint(x, y);
                if (oTileSource.eTileType != Tile.TileType.Standard) continue;
                oGemListMasterIndexes = new List<int>();
                //Create a List<> of every piece, then remove a connected match's piece in the for loop below. If none are left to randomize through, throw and exception.
                for (int i = 0; i < pieces.Length; i++) oGemListMasterIndexes.Add(i);


                oMatchGroups = new Tile_Match_Master();
                isConnected(oTileSource, oMatchGroups, true);
                while (oMatchGroups.oaMatchGroup.Count > 0)
                {
                    oGemListMasterIndexes.Remove(oTileSource.blockOnTile.Param);

                    oTileSource.blockOnTile.Param = oGemListMasterIndexes[random.Next(0, oGemListMasterIndexes.Count)];

                    if (oGemListMasterIndexes.Count == 0) throw new System.Exception("InitializeBoard_MakeZeroMatches ran out of available options to swap a piece to for an initial stable board.");

                    oMatchGroups = new Tile_Match_Master();
                    isConnected(oTileSource, oMatchGroups, true);
                }
        }
    }
    #endregion


    #endregion


    #region visual helper functions
    /// <summary>
    /// Sends the block back to its rest position and queues it for a full update, including the
    /// match check when it stops.
    /// </summary>
    public void ResetPiece(Block piece)
    {
        if (piece == null) return;
        piece.ResetPosition();
        AddTo_BlockReferenceArray(piece, update_blocks);
    }
    public void ResetPiece(Tile tile)
    {
        if (tile == null) return;
        if (tile.blockOnTile == null) return;
        ResetPiece(tile.blockOnTile);
    }
    /// <summary>
    /// With no target the block returns to its rest position; with one, the target is overwritten.
    /// Either way only the display moves, and no match check follows.
    /// </summary>
    public void MoveVisualOfPiece(Block b, Vector2? v = null)
    {
        if (b == null) return;
        if (v == null)
        {
            b.ResetPosition();
            AddTo_BlockReferenceArray(b, update_visualOnly);
        }
        else
        {
            b.BlockTargetRestPosition = v ?? Vector2.zero;
            AddTo_BlockReferenceArray(b, update_visualOnly);
        }
    }
    /// <summary>
    /// Plays a destruction effect at the block's position using its image. The effect object is
    /// taken from the pool or created and added to it; the block itself is not touched here.
    /// </summary>
    public void DestroyBlock(Block thisBlock)
    {
        // we don't need to null anything out, we know exactly what piece it is
        Block_Destroyed piece = null;
        for (int i = 0; i < destroyed.Count; i++)
        {
            if (!destroyed[i].falling)
            {
                piece = destroyed[i];
                break;
            }
        }
        if (piece == null)
        {
            GameObject p = Instantiate(destroyedBlock, destroyedBoard);
            piece = p.GetComponent<Block_Destroyed>();
            destroyed.Add(piece);
        }
        try
        {
            piece.Initialize(thisBlock.GetBlockImageAsset(), thisBlock.boardPosition);
        }
        catch
        {
        }
    }
    #endregion


    #region board helper functions
    /// <param name="isMain">for debugging purposes</param>
    private void isConnected(Tile thisTile, Tile_Match_Master master, Boolean isMain)
    {
        if (isMain)
        {
            master.oaInfoBoard[thisTile.boardPosition.x, thisTile.boardPosition.y].isSearch_Or_Searched = true;
        }

        Tile oRootTile, oSearcher;
        Tile_Match_Group localMatch;

        #region Look for vertical and horizontal
        int local;
        // Setting MinConnectionsForBreak to 20 or more turns line matching off entirely.
        if (m3w.oGameRules.MinConnectionsForBreak < 20)
        {
            // direction 0 (up) and 1 (right) each scan their own way and then the opposite way
            // (index + 2), counting the tile plus every adjacent matching block. A direction is
            // skipped when the tile is already part of a line in that axis.
            for (int direction = 0; direction < 2; direction++)
            {
                int searchDirection = direction;
                localMatch = new Tile_Match_Group();
                localMatch.connected.Add(thisTile);
                switch (searchDirection)
                {
                    case 0:
                    case 2:
                        if (master.oaInfoBoard[thisTile.boardPosition.x, thisTile.boardPosition.y].isPartOfVertical)
                            continue;
                        break;
                    case 1:
                    case 3:
                        if (master.oaInfoBoard[thisTile.boardPosition.x, thisTile.boardPosition.y].isPartOfHorizonal)
                            continue;
                        break;
                }

                local = 0;
                while (true)
                {
                    while (true)
                    {
                        local += 1;

                        oSearcher = getTileAtPoint(Point.add(thisTile.boardPosition, Point.mult(CardinalDirections[searchDirection], local)));

                        if (oSearcher == null)
                        {
                            break;
                        }
                        if (!oSearcher.isBlockOnTileMatchTo(thisTile))
                        {
                            break;
                        }

                        localMatch.connected.Add(oSearcher);
                    }

                    //search the opposite direction as well
                    if (searchDirection <= 1)
                    {
                        searchDirection += 2;
                        local = 0;
                    }
                    else break;
                }

                // For example, 2 matches one way and 1 the other, plus the tile, gives 4
                // connected; with a minimum of 3 it is kept.
                if (localMatch.connected.Count < oGameRules.MinConnectionsForBreak) continue;
                if (searchDirection == 2) localMatch.isPartOfAVerticalLine = true;
                else localMatch.isPartOfAHorizonalLine = true;
                master.AddGroupToArray(localMatch);
            }
        }


        #endregion

        #region look for blocks
        if (m3w.oGameRules.BreakPattern_Squares)
        {
            for (int i = 0; i < 4; i++)
            {
                localMatch = new Tile_Match_Group();
                localMatch.connected.Add(thisTile);

                // j is the next direction round the list, wrapping 3 to 0, so the three points are
                // two side neighbours at a right angle and the diagonal between them. For i = 1
                // the check covers right, down and down-right.
                int j = i + 1;
                if (j >= 4) j -= 4;

                foreach (Point pt in new Point[] { Point.add(thisTile.boardPosition, CardinalDirections[i]), Point.add(thisTile.boardPosition, CardinalDirections[j]), Point.add(thisTile.boardPosition, Point.add(CardinalDirections[i], CardinalDirections[j])) })
                {
                    oRootTile = getTileAtPoint(pt);

                    if (oRootTile == null)
                    {
                        break;
                    }
                    if (!oRootTile.isBlockOnTileMatchTo(thisTile))
                    {
                        break;
                    }
                    if (master.oaInfoBoard[oRootTile.boardPosition.x, oRootTile.boardPosition.y].isPartOfSquare)
                    {
                        break;
                    }

                    localMatch.connected.Add(oRootTile);
                }

                // More than three means the tile and all three other corners matched, and none of
                // them was already part of a square.
                if (localMatch.connected.Count > 3)
                {
                    localMatch.isBlock = true;
                    master.AddGroupToArray(localMatch);
                }
            }
        }
        #endregion


        if (isMain)
        {
            while (master.oaToSearch.Count > 0)
            {
                isConnected(master.oaToSearch.Dequeue(), master, false);
            }
        }
    }


    /// <summary>
    /// Adds b at most once. An entry for the same block whose reference has gone stale is refreshed
    /// in place rather than duplicated.
    /// </summary>
    public void AddTo_BlockReferenceArray(Block b, List<Block_Reference> oaBlockRef)
    {
        Block_Reference br;
        foreach (Block_Reference oBlockRef in oaBlockRef)
        {
            if (b == oBlockRef.referenceBlock)
            {
                if (oBlockRef.IsSameReference()) return;
                oBlockRef.SetReference(b);
                return;
            }
        }

        br = new Block_Reference();
        br.SetReference(b);
        oaBlockRef.Add(br);
    }

    // this should be moved to the Tile class.
    public Tile getTileAtPoint(int x, int y)
    {
        return getTileAtPoint(new Point(x, y));
    }
    // this should be moved to the Tile class.
    public Tile getTileAtPoint(Point p)
    {
        if (!(p.x >= 0 && p.x < width && p.y >= 0 && p.y < height)) return null;
        return board[p.x, p.y];
    }

    private float fZeroZero_x = float.MinValue;
    private float fZeroZero_y = float.MinValue;
    /// <summary>
    /// The true argument to Obsolete turns any call to this method into a compile error.
    /// </summary>
    [Obsolete("This isn't accurate.", true)]
    public Tile getDontUseThisTileAtCord(float x, float y)
    {
        if (fZeroZero_x == float.MinValue)
        {
            Tile oZeroZero = getTileAtPoint(1, 1);
            fZeroZero_x = oZeroZero.blockOnTile.BlockTargetRestPosition.x;
            fZeroZero_y = oZeroZero.blockOnTile.BlockTargetRestPosition.y;

        }

        x -= fZeroZero_x;
        y -= fZeroZero_y;
        if (x < 0) return null;
        if (y < 0) return null;
        return getTileAtPoint(Mathf.FloorToInt(x / 64f), Mathf.FloorToInt(y / 64f));
    }

    /// <summary>
    /// Cell (0,0) maps to (32,-32), the centre of a 64-unit cell, with y going negative as rows go
    /// down.
    /// </summary>
    public static Vector2 getPositionFromPoint(Point p)
    {
        return new Vector2((32 + (64 * p.x)), (-32 - 64 * p.y));
    }
    #endregion

    #region entity system - I haven't worked on this at all. As far as I know, Entities may not be a thing.
    /// <summary>
    /// Returns false only while no entities exist; any entity makes it throw.
    /// </summary>
    public bool isEntityBlockingPoint(Point p)
    {
        if (update_entities.Count > 0) throw new NotImplementedException("isEntityBlockingPoint was asked to check if an entity was block a point.");
        return false;
    }
    #endregion

    #region Implementation of different board states

    public enum GameMode
    {
        Standard_Action,
        Standard_Thoughtful,
        PuzzleLeagueMode,
        IlluminatedSwipes_Freestyle,
        Idle,
    }
    #endregion

    /// <summary>
    /// Debug dump of the board, with column numbers across the top and row numbers padded to two
    /// characters. boardToString is fixed to State, so the slide view is never printed.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sbBoard = new StringBuilder();

        sbBoard.Append("   ");
        for (int x = 0; x < width; x++)
        {
            sbBoard.Append(x);
        }
        sbBoard.Append(Environment.NewLine);
        for (int y = 0; y < height; y++)
        {
            // Pads single-digit row numbers so the rows line up; the column header prints numbers
            // back to back, so it lines up only up to 10 columns.
            if (y < 10) sbBoard.Append(" ");
            sbBoard.Append(y);
            sbBoard.Append(" ");
            for (int x = 0; x < width; x++)
            {
                switch (boardToString)
                {
                    case DebugBoardToString.SlidesAndState:
                        var oTileAndState = ToString_GetTile(m3w.board[x, y]);
                        sbBoard.Append(oTileAndState);
                        break;
                    case DebugBoardToString.State:
                        sbBoard.Append(ToString_GetTile(m3w.board[x, y]));
                        break;
                    default:
                        break;
                }

            }
            sbBoard.Append(Environment.NewLine);
        }
        sbBoard.Append(Environment.NewLine);

        return sbBoard.ToString();
    }

    /// <summary>
    /// One character per tile. Non-standard tiles show their type even when they hold a block, so a
    /// falling block on a fall-through tile still shows '.', while one on a standard tile shows
    /// 'F'.
    /// </summary>
    public string ToString_GetTile(Tile oTile)
    {
        switch (oTile.eTileType)
        {
            case Tile.TileType.Blocker:
                return "_";
            case Tile.TileType.FallThrough:
                return ".";
            case Tile.TileType.Spawner:
                return "s";
            case Tile.TileType.Standard:
                if (oTile.blockOnTile == null)
                {
                    return " ";
                }
                switch (oTile.blockOnTile.eState)
                {
                    case Block.State.Swapped:
                        return "*";
                    case Block.State.Stable:
                        return "`";
                    case Block.State.Stablizing_Stage1_DelayMatch:
                        return "1";
                    case Block.State.Stablizing_Stage2_AcceptMatch:
                        return "2";
                    case Block.State.SwappingForward:
                        return "S";
                    case Block.State.SwappingBack:
                        return "s";
                    case Block.State.Falling:
                        return "F";

                    case Block.State.Breaking_Stage1:
                        return "b";
                    case Block.State.Breaking_Stage2:
                        return "B";
                    case Block.State.Destroyed:
                        return "D";
                    default:
                        return "?";
                }
            default:
                return "?";
        }
    }

    /// <summary>
    /// One character per slide type; LeftOnly shows '&lt;', and NeedsPrepared shows '!'.
    /// </summary>
    public string ToString_GetSlide(Tile.SlideType eSlide)
    {
        switch (eSlide)
        {
            case Tile.SlideType.Both:
                return "2";
            case Tile.SlideType.LeftOnly:
                return "<";
            case Tile.SlideType.RightOnly:
                return ">";
            case Tile.SlideType.NeedsPrepared:
                return "!";
            case Tile.SlideType.Neither:
                return " ";
            default:
                return "?";
        }
    }
}
