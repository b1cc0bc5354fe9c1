using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's statics (Match3.m3w, the spawn lists, the speeds) are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game through the example's scene builder and the stand-in's frame loop.</summary>
static class Play
{
    /// <summary>
    /// Gem colours that no spawn list holds, so on a board filled from the spawners only the gems a
    /// test sets have them.
    /// </summary>
    public const int Lone = 5, Other = 8, Third = 9;

    /// <summary>
    /// Columns 1-6 of rows 6-11 are open tiles on every layout GetLevel can pick. A pre-filled
    /// board has no match, so no power-up either.
    /// </summary>
    public static GameScene Start(GameRules.GameMode mode = GameRules.GameMode.Standard_Action, Func<GameScene, bool> layoutWanted = null, bool withBlocks = false)
    {
        GameScene scene = new GameScene(mode, withBlocks);
        scene.RunFrames(1);
        while (layoutWanted != null && !layoutWanted(scene))
        {
            scene = new GameScene(mode, withBlocks);
            scene.RunFrames(1);
        }
        scene.RunUntilStable();
        Assert.Equal(Match3.BoardState.Stable, scene.match3.eBoardState);
        return scene;
    }

    public static IEnumerable<Tile> Tiles(GameScene scene)
    {
        return scene.match3.board.Cast<Tile>();
    }

    public static void Gems(this GameScene scene, int param, params (int x, int y)[] tiles)
    {
        foreach (var t in tiles)
        {
            scene.BlockAt(t.x, t.y).eType = Block.Type.Gem;
            scene.BlockAt(t.x, t.y).Param = param;
        }
    }

    public static Block PowerUp(this GameScene scene, int x, int y, Powerup.Powerup_List power)
    {
        Block block = scene.BlockAt(x, y);
        block.eType = Block.Type.PowerUp;
        block.Param = (int)power;
        return block;
    }

    /// <summary>The tile letters of the screen, a row a line.</summary>
    public static string[] Grid(this GameScene scene)
    {
        string[] lines = scene.Screen().TrimEnd('\n').Split('\n');
        return lines[(lines.Length - scene.match3.height)..];
    }

    /// <summary>What Debug.Log and the frame loop printed while the action ran.</summary>
    public static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// Notes whether a condition held after the Updates or at the end of any frame from now on; a
    /// destroyed block can be reused by gravity in LateUpdate within its frame.
    /// </summary>
    public static Seen Watch(Func<bool> condition)
    {
        return (Seen)new GameObject("watch").AddComponent(new Seen { condition = condition });
    }

    public class Seen : MonoBehaviour
    {
        public Func<bool> condition;
        public bool seen;

        void Update() { seen |= condition(); }
        void LateUpdate() { seen |= condition(); }
    }
}
