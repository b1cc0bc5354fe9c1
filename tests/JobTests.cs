/*
 * Plays whole scenes through GameScene and checks them by their blocks, tiles and the rows of
 * glyphs that Screen draws. The tests cover the first fill, pre-filled starts, refused modes,
 * swaps that match, swap back or are refused, power-ups made and fired, saving and loading JSON,
 * and destroyed blocks falling away. Most tests place chosen gems or power-ups on fixed cells and
 * register Watch conditions for states that last only some frames. They then act through Drag or
 * Click and assert on what was seen and on the settled board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Play;
using static Powerup;

/// <summary>One test a job of ../shared/JOBS.md, run as the example program joins the game.</summary>
public class JobTests
{
    [Fact]
    public void StartsAGameThatFillsFromTheSpawnersAndSettles()
    {
        GameScene scene = Start();

        string[] grid = scene.Grid();
        // '-' is a playable tile with no block, so none in any row means the fill reached every
        // such tile; an 's' in row 0 is a spawner on the top row.
        Assert.All(grid, row => Assert.DoesNotContain('-', row));
        Assert.Contains('s', grid[0]);
        // Standard tiles show one of the tile sprites; blockers and spawners show the debug
        // sprite, and fall-through tiles are not checked.
        foreach (Tile tile in Tiles(scene))
            if (tile.eTileType == Tile.TileType.Standard) Assert.Contains(tile.img.sprite, scene.match3.tiles);
            else if (tile.eTileType != Tile.TileType.FallThrough) Assert.Same(scene.match3.debug[0], tile.img.sprite);
        // Gameplay speeds replace the initialisation ones once the first fill has settled.
        Assert.Equal(GameRules.BlockDropSpeed.LiveSwaps, scene.rules.eBlockDropSpeed);
        Assert.Equal(900, GameRules.Gravity);
        Assert.Contains("Board: ", scene.Screen());
    }

    [Fact]
    public void StartsPreFilledWithNoMatchStanding()
    {
        GameScene scene = new GameScene(GameRules.GameMode.Standard_Action, true);
        // With blocks the board is expected to be full after a single frame, without waiting for
        // it to settle.
        scene.RunFrames(1);

        string[] grid = scene.Grid();
        Assert.All(grid, row => Assert.DoesNotContain('-', row));
        Assert.All(grid, row => Assert.DoesNotContain('?', row));
        for (int y = 0; y < grid.Length; y++)
            for (int x = 0; x < grid[y].Length; x++)
            {
                char c = grid[y][x];
                // Only gem digits are checked; letters, x, s and . are skipped.
                if (!char.IsDigit(c)) continue;
                // Same looks only right and down, so each run is caught at its first cell: gems 5
                // at (2,4), (3,4) and (4,4) fail at x=2, y=4. The bounds check keeps the look
                // inside the grid.
                bool Same(int dx, int dy) => y + dy < grid.Length && x + dx < grid[y].Length && grid[y + dy][x + dx] == c;
                Assert.False(Same(1, 0) && Same(2, 0), "a row of three at " + x + "," + y);
                Assert.False(Same(0, 1) && Same(0, 2), "a column of three at " + x + "," + y);
                Assert.False(Same(1, 0) && Same(0, 1) && Same(1, 1), "a square at " + x + "," + y);
            }
    }

    [Fact]
    public void ModesWithRulesStartAndOneWithoutIsRefused()
    {
        foreach (GameRules.GameMode mode in new[] { GameRules.GameMode.Standard_Thoughtful, GameRules.GameMode.Standard_Debug, GameRules.GameMode.Custom })
            Assert.Equal(mode, Start(mode).rules.ActiveMode);

        GameScene refused = null;
        // Match3.Start throws; the engine loop prints the exception as type and message and goes
        // on, and Started stays false.
        string log = Log(() =>
        {
            refused = new GameScene(GameRules.GameMode.PuzzleLeagueMode, false);
            refused.RunUntilStable();
        });
        Assert.False(refused.Started);
        Assert.Contains("NotImplementedException: Game mode requested doesn't have rules options selected.", log);
    }

    [Fact]
    public void DragThatMatchesBreaksAndRefills()
    {
        GameScene scene = Start();
        // Dragging (3,10) up swaps it with (3,9), so the Lone gem lands beside (1,9) and (2,9) and
        // makes a row of three on row 9.
        scene.Gems(Lone, (1, 9), (2, 9), (3, 10));
        scene.Gems(Other, (3, 9));
        Block[] matched = { scene.BlockAt(1, 9), scene.BlockAt(2, 9), scene.BlockAt(3, 10) };
        // The reference is taken on a block that will break; once it has broken and its tile has
        // refilled, IsSameReference is expected to be false.
        Block_Reference reference = new Block_Reference();
        reference.SetReference(matched[0]);
        Seen stage1 = Watch(() => matched.All(b => b.eState == Block.State.Breaking_Stage1));
        Seen stage2 = Watch(() => matched.All(b => b.eState == Block.State.Breaking_Stage2));
        Seen destroyed = Watch(() => matched.All(b => b.eState == Block.State.Destroyed));

        scene.Drag(3, 10, Point.up);

        Assert.True(stage1.seen && stage2.seen && destroyed.seen);
        Assert.False(reference.IsSameReference());
        Assert.Equal(Match3.BoardState.Stable, scene.match3.eBoardState);
        Assert.All(scene.Grid(), row => Assert.DoesNotContain('-', row));
        // TileHighlightEmptyTile keeps the swap's tiles, the dragged one first and the target
        // second.
        Assert.Equal(scene.match3.getTileAtPoint(3, 10), scene.match3.TileHighlightEmptyTile[0]);
        Assert.Equal(scene.match3.getTileAtPoint(3, 9), scene.match3.TileHighlightEmptyTile[1]);
    }

    [Fact]
    public void DragThatMatchesNothingSwapsBack()
    {
        GameScene scene = Start();
        scene.Gems(Other, (3, 9));
        scene.Gems(Third, (3, 10));
        Block moved = scene.BlockAt(3, 10);
        // Screen y grows upward, so the preview is expected to shift the rest target 16 units
        // toward (3,9) before the block swaps back.
        Vector2 halfway = moved.BlockTargetRestPosition + new Vector2(0, 16);
        Seen previewed = Watch(() => moved.BlockTargetRestPosition.Equals(halfway));
        Seen back = Watch(() => moved.eState == Block.State.SwappingBack);

        scene.Drag(3, 10, Point.up);

        Assert.True(previewed.seen && back.seen);
        Assert.Same(moved, scene.BlockAt(3, 10));
        Assert.Equal(Other, scene.BlockAt(3, 9).Param);
    }

    [Fact]
    public void DragsOntoABlockerASpawnerAFallThroughTileOrOffTheBoardAreRefused()
    {
        // The layout must hold a fall-through tile, or no cell beside one could be found below.
        GameScene scene = Start(layoutWanted: s => Tiles(s).Any(t => t.eTileType == Tile.TileType.FallThrough));
        // From x=0 a drag to the left leaves the board.
        var refusals = new List<(int x, int y, Point direction)> { (0, 9, Point.left) };
        // For each kind, the query picks the first block on a standard tile that has a tile of
        // that kind beside it, together with the direction toward that tile; First throws if there
        // is none.
        foreach (Tile.TileType type in new[] { Tile.TileType.Blocker, Tile.TileType.Spawner, Tile.TileType.FallThrough })
            refusals.Add((from t in Tiles(scene)
                          where t.eTileType == Tile.TileType.Standard && t.blockOnTile != null
                          from d in new[] { Point.up, Point.down, Point.left, Point.right }
                          let there = scene.match3.getTileAtPoint(Point.add(t.boardPosition, d))
                          where there != null && there.eTileType == type
                          select (t.boardPosition.x, t.boardPosition.y, d)).First());

        foreach (var (x, y, direction) in refusals)
        {
            Block picked = scene.BlockAt(x, y);
            Seen swapped = Watch(() => picked.eState == Block.State.SwappingForward);
            scene.Drag(x, y, direction);
            // A refused drag never enters SwappingForward and leaves the block in place.
            Assert.False(swapped.seen);
            Assert.Same(picked, scene.BlockAt(x, y));
        }
    }

    [Fact]
    public void LineOfFourDropsALinePowerUpAcrossItWhereThePlayersBlockBreaks()
    {
        GameScene scene = Start();
        // After the swap Lone fills (3,9), and row 9 holds four in a row from x=1 to x=4.
        scene.Gems(Lone, (1, 9), (2, 9), (4, 9), (3, 10));
        scene.Gems(Other, (3, 9));
        Block players = scene.BlockAt(3, 10);

        scene.Drag(3, 10, Point.up);

        // The dragged block itself becomes the power-up; its sprite is slot 2, which Glyph shows
        // as C.
        Assert.Equal(Block.Type.PowerUp, players.eType);
        Assert.Equal(Powerup_List.Line_Vertical, (Powerup_List)players.Param);
        Assert.Same(scene.match3.powerups[2], players.img.sprite);
    }

    [Fact]
    public void PowerUpsFireByDoubleClickBySwapAndByDamage()
    {
        // A double click fires a column; the triple line it hits becomes an AoE_5 and fires.
        GameScene scene = Start();
        scene.PowerUp(3, 9, Powerup_List.Line_Vertical);
        Block triple = scene.PowerUp(3, 6, Powerup_List.Line_Vertical_3);
        scene.Gems(Third, (3, 11));
        // (3,11) is in column 3, below the clicked block, so its breaking shows that the column
        // fired.
        Block inColumn = scene.BlockAt(3, 11);
        Seen columnBroke = Watch(() => inColumn.eState == Block.State.Breaking_Stage1);
        Seen upgraded = Watch(() => triple.eType == Block.Type.PowerUp && triple.Param == (int)Powerup_List.AoE_5);
        Seen tripleFired = Watch(() => triple.eState == Block.State.Breaking_Stage1);
        // Two clicks on the same block in a row make the double click.
        scene.Click(3, 9);
        scene.Click(3, 9);
        // The board stays Stable while the power-up breaks; it only needs settling once blocks go.
        scene.RunFrames(120);
        Assert.True(columnBroke.seen && upgraded.seen && tripleFired.seen);

        // A colour clear swapped with a gem breaks every gem of that colour.
        scene = Start();
        scene.PowerUp(3, 10, Powerup_List.DestroyAllOfColor);
        // (1,6) and (6,11) touch neither the swap nor each other, so only a colour clear can break
        // the watched (6,11).
        scene.Gems(Other, (3, 9), (1, 6), (6, 11));
        Block far = scene.BlockAt(6, 11);
        Seen farBroke = Watch(() => far.eState == Block.State.Breaking_Stage1);
        scene.Drag(3, 10, Point.up);
        Assert.True(farBroke.seen);

        // Two power-ups swapped together fire what Powerup_Combine makes of them, seen as two gems breaking.
        bool SwappedTogetherBreak(Powerup_List top, Powerup_List bottom, (int x, int y) one, (int x, int y) two)
        {
            // Each call starts a new scene with the two power-ups stacked in column 3 and two
            // Third gems as witnesses.
            scene = Start();
            scene.PowerUp(3, 9, top);
            scene.PowerUp(3, 10, bottom);
            scene.Gems(Third, one, two);
            Block first = scene.BlockAt(one.x, one.y), second = scene.BlockAt(two.x, two.y);
            Seen broke = Watch(() => first.eState == Block.State.Breaking_Stage1 && second.eState == Block.State.Breaking_Stage1);
            scene.Drag(3, 10, Point.up);
            return broke.seen;
        }
        // A row and a column.
        Assert.True(SwappedTogetherBreak(Powerup_List.Line_Vertical, Powerup_List.Line_Horizonal, (6, 9), (3, 6)));
        // Two like directional lines fire three: on the primary's row and on the rows either side.
        Assert.True(SwappedTogetherBreak(Powerup_List.Directional_Line_Left, Powerup_List.Directional_Line_Left, (1, 8), (1, 10)));
    }

    [Fact]
    public void SavesTheBoardAsJsonWithGemsOnly()
    {
        GameScene scene = Start(withBlocks: true);

        JObject state = scene.rules.GetCurrentState();

        // ToString of the rules gives the same JSON as GetCurrentState.
        Assert.Equal(state.ToString(), scene.rules.ToString());
        // Tiles holds one entry per cell, and Blocks one per tile that has a block.
        Assert.Equal(scene.match3.width * scene.match3.height, state["Level"]["Tiles"].Count());
        Assert.Equal(Tiles(scene).Count(t => t.blockOnTile != null), state["Level"]["Blocks"].Count());
        // Position is saved as [x, y], so this picks the block at (3,9).
        JToken block = state["Level"]["Blocks"].First(b => (int)b["Position"][0] == 3 && (int)b["Position"][1] == 9);
        Assert.Equal(scene.BlockAt(3, 9).Param, (int)block["Param"]);
        Assert.Equal(2, state["Level"]["BlockList"].Count());

        // With a power-up on the board, saving throws, since only gems are saved.
        scene.PowerUp(3, 9, Powerup_List.AoE_3);
        Assert.Throws<NotImplementedException>(() => scene.rules.GetCurrentState());
    }

    [Fact]
    public void LoadsASavedBoardOntoTheSameBoard()
    {
        GameScene scene = Start(withBlocks: true);
        JObject state = scene.rules.GetCurrentState();
        // The saved gem at (3,9) becomes Third before loading, so the changed Param and its sprite
        // show that the load took effect.
        state["Level"]["Blocks"].First(b => (int)b["Position"][0] == 3 && (int)b["Position"][1] == 9)["Param"] = Third;

        string log = Log(() => scene.rules.LoadState(state));

        Assert.Contains("Paste Success", log);
        Assert.Equal(Third, scene.BlockAt(3, 9).Param);
        Assert.Same(scene.match3.pieces[Third], scene.BlockAt(3, 9).img.sprite);
    }

    [Fact]
    public void DestroyedBlocksFallAwayAndAreReusedAndLandingBlocksSquash()
    {
        GameScene scene = Start();
        scene.Gems(Lone, (1, 9), (2, 9), (3, 10));
        scene.Gems(Other, (3, 9));
        // The block at (1,8) sits above the matched (1,9), so it falls one row and lands.
        Block landing = scene.BlockAt(1, 8);
        Block_Juice above = landing.GetComponent<Block_Juice>();
        Transform image = landing.img.transform;
        // Landing squashes the image wider and shorter; after 120 more frames it should be back to
        // scale one at the origin.
        Seen squashed = Watch(() => above.landSqueezing && image.localScale.x > 1 && image.localScale.y < 1);
        scene.Drag(3, 10, Point.up);
        scene.RunFrames(120);

        // Match3 keeps its Block_Destroyed images in a private list, read here by reflection.
        var destroyed = (List<Block_Destroyed>)typeof(Match3).GetField("destroyed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene.match3);
        Assert.True(squashed.seen);
        Assert.Equal(Vector3.one, image.localScale);
        Assert.Equal(Vector3.zero, image.localPosition);
        Assert.NotEmpty(destroyed);
        Assert.All(destroyed, d => Assert.False(d.falling || d.gameObject.activeSelf));

        // The same match again must set the first pooled image falling, which shows it is reused.
        Block_Destroyed first = destroyed[0];
        Seen reused = Watch(() => first.falling);
        scene.Gems(Lone, (1, 9), (2, 9), (3, 10));
        scene.Gems(Other, (3, 9));
        scene.Drag(3, 10, Point.up);
        Assert.True(reused.seen);
    }
}
