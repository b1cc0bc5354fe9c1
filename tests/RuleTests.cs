/*
 * Exercises the game's rules one fact at a time through the Play helpers. Each test builds a
 * GameScene, runs frames to settle or drive it, and forces gems or power-ups onto chosen tiles. It
 * then asserts on block states, types and params, or on text captured from the console. Randomness
 * is steered by replacing match3.random, often with the Scripted subclass, which serves queued
 * picks in order and records the upper bound of every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Play;
using static Powerup;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>Answers Next with the given picks and notes the upper bounds it was asked for.</summary>
    class Scripted : System.Random
    {
        /// <summary>
        /// Picks are served first in, first out; asking for more picks than were queued makes
        /// Dequeue throw InvalidOperationException.
        /// </summary>
        readonly Queue<int> picks;
        /// <summary>
        /// Holds every maxValue in call order, so a test can see how many choices each pick had; in
        /// the quantity case, 2, 1, 1 shows an entry dropping out of the draw.
        /// </summary>
        public readonly List<int> bounds = new List<int>();

        public Scripted(params int[] picks) { this.picks = new Queue<int>(picks); }

        /// <summary>
        /// Only the two-bound Next is overridden, so calls to other overloads go to System.Random
        /// unscripted and unrecorded.
        /// </summary>
        public override int Next(int minValue, int maxValue)
        {
            bounds.Add(maxValue);
            return picks.Dequeue();
        }
    }

    [Fact]
    public void EveryLayoutFillsFromItsSpawnersToStable()
    {
        // Layouts are told apart by a string of each tile type's first letter, so two layouts with
        // identical letter sequences would count as one.
        var layouts = new HashSet<string>();
        // Up to 80 fresh scenes are built until four distinct layouts turn up; the final assert
        // fails if fewer appear in that many tries.
        for (int i = 0; i < 80 && layouts.Count < 4; i++)
        {
            GameScene scene = new GameScene(GameRules.GameMode.Standard_Action, false);
            scene.RunFrames(1);
            // A layout already seen is skipped without settling, so each distinct layout is
            // settled and checked only once.
            if (!layouts.Add(string.Concat(Tiles(scene).Select(t => t.eTileType.ToString()[0])))) continue;
            scene.RunUntilStable();
            Assert.Equal(Match3.BoardState.Stable, scene.match3.eBoardState);
            // Grid keeps only the bottom board-height lines of the screen, so this covers every
            // board row.
            Assert.All(scene.Grid(), row => Assert.DoesNotContain('-', row));
            // TallThin's spawner of list 1 walls the tile below it as its mirror of list 0 does.
            if (scene.match3.getTileAtPoint(6, 0) is Tile_Spawner { indexOfBlockList: 1 })
                Assert.Same(scene.match3.getTileAtPoint(1, 1).img.sprite, scene.match3.getTileAtPoint(6, 1).img.sprite);
        }
        Assert.Equal(4, layouts.Count);
    }

    [Fact]
    public void BlockListPicksByWeightSpendsQuantitiesAndFallsBackToSixGems()
    {
        GameScene scene = new GameScene(GameRules.GameMode.Standard_Action, false);
        scene.RunFrames(1);
        Block_Identity a = new Block_Identity { eType = Block.Type.Gem, Param = 0 };
        Block_Identity b = new Block_Identity { eType = Block.Type.Gem, Param = 1 };

        // With weights 2 and 1, picks 0 and 1 fall in a's share and pick 2 in b's, giving a, a, b.
        Block_List weighted = new Block_List(new[] { a, b }, new[] { 2, 1 }, null);
        scene.match3.random = new Scripted(0, 1, 2);
        Assert.Equal(new[] { a, a, b }, new[] { weighted.Get(), weighted.Get(), weighted.Get() });

        // a may be handed out once; b, with -1, comes out twice in a row, so -1 does not stop it
        // within these picks.
        Block_List limited = new Block_List(new[] { a, b }, null, new[] { 1, -1 });
        Scripted random = new Scripted(0, 0, 0);
        scene.match3.random = random;
        Assert.Equal(new[] { a, b, b }, new[] { limited.Get(), limited.Get(), limited.Get() });
        // After a's single use the bound falls from 2 to 1, showing the spent entry leaves the
        // draw.
        Assert.Equal(new[] { 2, 1, 1 }, random.bounds);

        // A weights array whose length differs from the block array's is not used, and the list
        // falls back to gems 0 to 5.
        Block_List mismatched = new Block_List(new[] { a }, new[] { 1, 1 }, null);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, mismatched.oaBlock.Select(i => i.Param));

        // Spawner list 0 ends in gem 6 and list 1 in gem 7; a missing spawner or list uses list 0.
        scene.match3.random = new Scripted(5, 5, 5);
        Assert.Equal(6, Block_List.Get(null).Param);
        Assert.Equal(7, Block_List.Get(new Tile_Spawner { indexOfBlockList = 1 }).Param);
        Assert.Equal(6, Block_List.Get(new Tile_Spawner { indexOfBlockList = 2 }).Param);
    }

    [Fact]
    public void GameModesSetTheirRulesAndAModeWithoutRulesIsRefused()
    {
        // The constructor takes Standard_Action, while Standard_Thoughtful is accepted only
        // through the ActiveMode setter, as the last assert shows.
        GameRules rules = new GameRules(GameRules.GameMode.Standard_Action);
        rules.ActiveMode = GameRules.GameMode.Standard_Thoughtful;
        Assert.True(rules.SwapsRequireStableBoard);

        rules.SwapsAreValidatedForBreaks = false;
        rules.ActiveMode = GameRules.GameMode.Standard_Debug;
        Assert.False(rules.SwapsRequireStableBoard);
        Assert.False(rules.SwapsAreValidatedForBreaks);

        // Switching to Custom keeps the break style set just before rather than resetting it.
        rules.eBreakStyle = GameRules.BreakStyle.Delayed_BoardWide;
        rules.ActiveMode = GameRules.GameMode.Custom;
        Assert.Equal(GameRules.BreakStyle.Delayed_BoardWide, rules.eBreakStyle);

        // Idle has no rules, so the setter throws and the previous mode, Custom, stays in place.
        Assert.Throws<NotImplementedException>(() => rules.ActiveMode = GameRules.GameMode.Idle);
        Assert.Equal(GameRules.GameMode.Custom, rules.ActiveMode);
        Assert.Throws<NotImplementedException>(() => new GameRules(GameRules.GameMode.Standard_Thoughtful));
    }

    [Fact]
    public void ThoughtfulSwapsWaitForAStableBoard()
    {
        // With blocks and only one frame run, the board is still settling, which is the window
        // this test needs.
        GameScene scene = new GameScene(GameRules.GameMode.Standard_Thoughtful, true);
        scene.RunFrames(1);
        Assert.NotEqual(Match3.BoardState.Stable, scene.match3.eBoardState);

        // A click on an unsettled board sets no reference block on the current swap.
        scene.Click(3, 9);
        Assert.Null(SwappingBlocks.currentSwap.LastMoving.referenceBlock);

        scene.RunUntilStable();
        // Once settled, the same click is taken up and the clicked block becomes the swap's
        // last-moving reference.
        scene.Click(3, 9);
        Assert.Same(scene.BlockAt(3, 9), SwappingBlocks.currentSwap.LastMoving.referenceBlock);

        // A drag held while a blast unsettles the board is neither previewed nor made.
        scene.PowerUp(1, 9, Powerup_List.Line_Vertical);
        // Two clicks in quick succession fire the power-up, and its blast unsettles the board.
        scene.Click(1, 9);
        scene.Click(1, 9);
        scene.RunFrames(1);
        // The rest position is captured so the later assert shows no drag preview moved the block
        // while the board was unstable.
        Block held = scene.BlockAt(5, 10);
        Vector2 rest = held.BlockTargetRestPosition;
        Seen unstable = Watch(() => scene.match3.eBoardState != Match3.BoardState.Stable);
        Seen swapped = Watch(() => held.eState == Block.State.SwappingForward);
        // The pointer goes down at the block's rest point, then moves 64 units up toward (5,9) and
        // stays there for 40 frames.
        Input.mousePosition = rest;
        held.OnPointerDown(new PointerEventData());
        Input.mousePosition = rest + new Vector2(0, 64);
        scene.RunFrames(40);
        // Proves the 40 frames did pass through an unstable board, so the unchanged rest position
        // is down to the wait rule.
        Assert.True(unstable.seen);
        Assert.Equal(rest, held.BlockTargetRestPosition);
        // Entering the neighbour and releasing would complete a swap on a stable board; the
        // swapped watch must stay false through settling.
        scene.BlockAt(5, 9).OnPointerEnter(new PointerEventData());
        held.OnPointerUp(new PointerEventData());
        scene.RunUntilStable();
        Assert.False(swapped.seen);
    }

    [Fact]
    public void SwapsThatEndInOneFrameEachGoBackToTheirOwnTiles()
    {
        GameScene scene = Start();
        // Each pair is two gems of one colour that no spawner holds, so a swap changes no colours,
        // makes no match and is undone.
        scene.Gems(Other, (1, 9), (1, 10));
        scene.Gems(Third, (5, 9), (5, 10));
        Block[] blocks = { scene.BlockAt(1, 9), scene.BlockAt(1, 10), scene.BlockAt(5, 9), scene.BlockAt(5, 10) };

        SwappingBlocks.FlipPieces(new Point(1, 10), new Point(1, 9), true);
        SwappingBlocks.FlipPieces(new Point(5, 10), new Point(5, 9), true);
        scene.RunUntilStable();

        // Blocks are compared by reference, so a block that came back to the other pair's tile, or
        // stayed put, fails.
        Assert.Equal(blocks, new[] { scene.BlockAt(1, 9), scene.BlockAt(1, 10), scene.BlockAt(5, 9), scene.BlockAt(5, 10) });
    }

    [Fact]
    public void ClicksFurtherApartThanTheDoubleClickWindowDoNotFire()
    {
        GameScene scene = Start();
        Block power = scene.PowerUp(3, 9, Powerup_List.Line_Vertical);

        // 130 frames between clicks exceeds the double-click window, so the second click counts as
        // a new first click.
        scene.Click(3, 9);
        scene.RunFrames(130);
        scene.Click(3, 9);
        // 30 more frames give a misfired blast time to change the power-up's state or type.
        scene.RunFrames(30);

        Assert.Equal(Block.State.Stable, power.eState);
        Assert.Equal(Block.Type.PowerUp, power.eType);
    }

    [Fact]
    public void PowerupCombineIsTheSameInEitherOrderAndRefusesAPairWithoutARule()
    {
        // A single orthogonal with a full cross picks its three-wide axis at random.
        GameScene scene = new GameScene(GameRules.GameMode.Standard_Action, false);
        // The scene supplies match3.random, which Combine reseeds with 0 before every call so both
        // orders see the same draws.
        scene.RunFrames(1);
        string Combine(Powerup_List one, Powerup_List two)
        {
            scene.match3.random = new System.Random(0);
            try
            {
                Powerup_MixResult r = Powerup.Powerup_Combine(one, two);
                // All result fields are joined into one string so the two orders are compared
                // field by field with a single equality.
                return string.Join(",", r.result1, r.result2, r.result3, r.result_Delay, r.SeeksHighestColorResult, r.SeeksHighestPointResult, r.Offset2And3_horizonally, r.Offset2And3_vertically);
            }
            catch (NotImplementedException)
            {
                // A pair with no rule throws NotImplementedException; turning it into a marker
                // lets refusals be checked for symmetry too.
                return "refused";
            }
        }

        // Covers every ordered pair of the enum, including each value paired with itself.
        foreach (Powerup_List one in Enum.GetValues<Powerup_List>())
            foreach (Powerup_List two in Enum.GetValues<Powerup_List>())
                Assert.Equal(Combine(one, two), Combine(two, one));

        Assert.Equal("refused", Combine(Powerup_List.AoE_Orthodonal_1, Powerup_List.AoE_3));
        // None with a power-up yields that power-up alone, and two AoE_3 grow into AoE_5.
        Assert.StartsWith("AoE_3,None,None,None,", Combine(Powerup_List.None, Powerup_List.AoE_3));
        Assert.StartsWith("AoE_5,None,None,None,", Combine(Powerup_List.AoE_3, Powerup_List.AoE_3));
        Assert.StartsWith("DestroyBoard,", Combine(Powerup_List.DestroyAllOfColor, Powerup_List.DestroyAllOfColor));
    }

    [Theory]
    [InlineData("line of five", Powerup_List.DestroyAllOfColor)]
    [InlineData("T", Powerup_List.AoE_3)]
    [InlineData("square", Powerup_List.Seeking_HighestPoint)]
    [InlineData("column of four", Powerup_List.Line_Horizonal)]
    public void MatchShapesDropTheirPowerUpOnThePlayersBlock(string shape, Powerup_List expected)
    {
        var shapes = new Dictionary<string, (int, int)[]>
        {
            // Each shape omits (3,9), which the swap fills; for example, row 9 gets Lone at 1, 2,
            // 4, 5 plus 3 for five in a row, and the square is (2,8), (3,8), (2,9), (3,9).
            ["line of five"] = new[] { (1, 9), (2, 9), (4, 9), (5, 9) },
            ["T"] = new[] { (2, 9), (4, 9), (3, 7), (3, 8) },
            ["square"] = new[] { (2, 8), (3, 8), (2, 9) },
            ["column of four"] = new[] { (3, 6), (3, 7), (3, 8) },
        };
        GameScene scene = Start();
        scene.Gems(Lone, shapes[shape]);
        // The player's Lone gem starts at (3,10) under an Other gem at (3,9), so dragging it up
        // swaps the two and completes the shape.
        scene.Gems(Lone, (3, 10));
        scene.Gems(Other, (3, 9));
        Block players = scene.BlockAt(3, 10);

        // The assert checks that the power-up lands on the moved block itself, now at (3,9).
        scene.Drag(3, 10, Point.up);

        Assert.Equal(Block.Type.PowerUp, players.eType);
        // A vertical column of four yields Line_Horizonal.
        Assert.Equal(expected, (Powerup_List)players.Param);
    }

    [Fact]
    public void LineDamageUpgradesPowerUpsAndDamagesOnlyWhatCanTakeIt()
    {
        GameScene scene = Start();
        // Only the origin handed to DamageBlockOn; the targets are the power-ups placed in row 9.
        Tile source = scene.match3.getTileAtPoint(1, 6);
        Tile TileOf(Block b) => scene.match3.getTileAtPoint(b.boardPosition);
        // Each entry is a power-up, the line that hits it and what it turns into; AoE_3 stays
        // AoE_3.
        var upgrades = new (Powerup_List power, Tile.DamageType line, Powerup_List becomes)[]
        {
            (Powerup_List.Line_Vertical, Tile.DamageType.VerticalLine, Powerup_List.Line_Vertical_3),
            (Powerup_List.Line_Vertical_3, Tile.DamageType.VerticalLine, Powerup_List.AoE_5),
            (Powerup_List.Line_SingleOrthogonal, Tile.DamageType.HorizonalLine, Powerup_List.Line_Horizonal_3),
            (Powerup_List.Line_Horizonal_3, Tile.DamageType.HorizonalLine, Powerup_List.AoE_5),
            (Powerup_List.AoE_3, Tile.DamageType.VerticalLine, Powerup_List.AoE_3),
        };
        for (int i = 0; i < upgrades.Length; i++)
        {
            // One power-up per column 1 to 5 of row 9, so each hit lands on a fresh block.
            Block power = scene.PowerUp(1 + i, 9, upgrades[i].power);
            Tile.DamageBlockOn(source, TileOf(power), 0, upgrades[i].line);
            Assert.Equal(upgrades[i].becomes, (Powerup_List)power.Param);
            // An upgraded power-up is still damaged, not spared.
            Assert.Equal(Block.State.Damage, power.eState);
        }

        Block directional = scene.PowerUp(1, 10, Powerup_List.Directional_Line_Up);
        Tile.DamageBlockOn(source, TileOf(directional), 0, Tile.DamageType.VerticalLine);
        // Either straight line is accepted, since the random source is not scripted here.
        Assert.Contains((Powerup_List)directional.Param, new[] { Powerup_List.Line_Vertical, Powerup_List.Line_Horizonal });

        Block colourClear = scene.PowerUp(2, 10, Powerup_List.DestroyAllOfColor);
        Tile.DamageBlockOn(source, TileOf(colourClear), 0, Tile.DamageType.VerticalLine);
        // A line leaves DestroyAllOfColor undamaged and Stable.
        Assert.Equal(Block.State.Stable, colourClear.eState);

        scene.Gems(Third, (3, 10), (4, 10));
        Block breaking = scene.BlockAt(3, 10), stacked = scene.BlockAt(4, 10);
        breaking.SetState(Block.State.Breaking_Stage1);
        Tile.DamageBlockOn(source, TileOf(breaking), 0);
        // A block already breaking keeps its stage when damaged again.
        Assert.Equal(Block.State.Breaking_Stage1, breaking.eState);

        // The queued identity would appear when the block is destroyed; DestroyBlockStack empties
        // the queue and still damages the block, here with a 0.5 delay.
        stacked.oaBlock_OnDestroyed.Enqueue(new Block_Identity { eType = Block.Type.PowerUp, Param = (int)Powerup_List.AoE_3 });
        Tile.DamageBlockOn(source, TileOf(stacked), 0.5f, Tile.DamageType.DestroyBlockStack);
        Assert.Empty(stacked.oaBlock_OnDestroyed);
        Assert.Equal(Block.State.Damage, stacked.eState);
    }

    [Fact]
    public void PowerupTriggerRefusesAGemAndFiresALoneSingleLineAtRandom()
    {
        GameScene scene = Start();
        scene.Gems(Third, (3, 9));
        // Assert.Throws matches the exact type, so triggering a plain gem must throw a bare
        // Exception, not a subclass.
        Assert.Throws<Exception>(() => Powerup.Powerup_Trigger(scene.BlockAt(3, 9), null, Powerup_List.AoE_3));

        Block single = scene.PowerUp(3, 9, Powerup_List.Line_SingleOrthogonal);
        Block inColumn = scene.BlockAt(3, 10), inRow = scene.BlockAt(4, 9);
        // Pick 1 sends the single line down column 3, so the block below is damaged and the one to
        // the right in row 9 is not.
        scene.match3.random = new Scripted(1);
        Powerup.Powerup_Trigger(single, null, Powerup_List.Line_SingleOrthogonal);
        Assert.Equal(Block.State.Damage, inColumn.eState);
        Assert.NotEqual(Block.State.Damage, inRow.eState);
    }

    [Fact]
    public void AGemOutsideTheSpritesShowsTheErrorPiece()
    {
        GameScene scene = Start();
        // pieces.Length is one past the last sprite index, so this gem has no sprite.
        scene.Gems(scene.match3.pieces.Length, (3, 9));
        // Grid rows are indexed by y and characters by x, so [9][3] is tile (3,9).
        Assert.Equal('?', scene.Grid()[9][3]);
    }

    [Fact]
    public void LoadRefusesAMissingStateAndBoardsThatDoNotFit()
    {
        // Blocks are included so the saved state has a Blocks array for the block-type refusal.
        GameScene scene = Start(withBlocks: true);
        // Each entry alters one part of a freshly saved state and lists messages that must appear
        // in the log.
        var refusals = new (Action<JObject> change, string[] logged)[]
        {
            (s => s["Level"]["width"] = "wide", new[] { "Failed to parse the level's width or height.", "Paste Failed" }),
            (s => s["Level"]["width"] = scene.match3.width + 1, new[] { "Load state Catch. I still need to consider how to paste in a game state that is a different size" }),
            (s => s["Level"]["Tiles"][0]["Position"][0] = "left", new[] { "Failed to parse a tile's position", "Paste Failed" }),
            (s => s["Level"]["Tiles"][0]["Position"][0] = 99, new[] { "A tile wasn't found. Was null.", "Paste Failed" }),
            (s => s["Level"]["Tiles"][0]["Type"] = "Standard", new[] { "Load state Catch. A tile changed types." }),
            (s => s["Level"]["Blocks"][0]["Type"] = "PowerUp", new[] { "Load state Catch. A block's type changed." }),
            (s => s.Remove("SwapOptions"), new[] { "Load state Catch. Object reference not set" }),
        };

        // Trim drops the trailing newline of the console output, so the null state must log this
        // one line and nothing else.
        Assert.Equal("Load state asked to run while state wasn't set.", Log(() => scene.rules.LoadState(null)).Trim());
        foreach (var (change, logged) in refusals)
        {
            // A new state is taken for every entry so earlier changes do not pile up.
            JObject state = scene.rules.GetCurrentState();
            change(state);
            string log = Log(() => scene.rules.LoadState(state));
            // Messages are matched as substrings of the whole capture, so other lines around them
            // do not matter.
            Assert.All(logged, line => Assert.Contains(line, log));
            // A refused load must not also report success.
            Assert.DoesNotContain("Paste Success", log);
        }
    }
}
