using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host's part, as the Unity editor and the game's scene would do it: builds the scene in code,
/// then drives frames and pointer input through the engine stand-in.
/// </summary>
public class GameScene
{
    /// <summary>A minute of frames; a board that has not settled by then is shown as it is.</summary>
    const int MaxFramesToSettle = 3600;

    public readonly GameRules rules;
    public readonly Match3 match3;

    public GameScene(GameRules.GameMode mode, bool withBlocks)
    {
        EngineLoop.Clear();

        GameObject game = new GameObject("Game");
        rules = new GameRules(GameRules.GameMode.Standard_Action);
        // Set as the inspector would.
        rules.Initialize_GameMode = mode;
        rules.InitializeWithBlocks = withBlocks;
        game.AddComponent(rules);
        match3 = game.AddComponent<Match3>();
        game.AddComponent<SwappingBlocks>();

        match3.pieces = Sprites("gem", 10);
        match3.tiles = Sprites("tile", 19);
        match3.powerups = Sprites("powerup", 6);
        match3.debug = Sprites("debug", 1);
        match3.errorPiece = new Sprite { name = "error" };

        match3.tileBoard = (RectTransform)new GameObject("TileBoard").transform;
        match3.gameBoard = (RectTransform)new GameObject("GameBoard").transform;
        match3.destroyedBoard = (RectTransform)new GameObject("DestroyedBoard").transform;
        match3.debugText = (TMP_Text)new GameObject("DebugText").AddComponent(new TMP_Text());

        match3.nodePiece = Prefab("NodePiece", new Image(), new Block(), new Block_Juice());
        match3.destroyedBlock = Prefab("DestroyedBlock", new Image(), new Block_Destroyed());
        match3.tileSlot = Prefab("TileSlot", new Image(), new Tile());
        match3.tileSlot_Spawner = Prefab("TileSlot_Spawner", new Image(), new Tile_Spawner());
        match3.tileSlot_Blocker = Prefab("TileSlot_Blocker", new Image(), new Tile_Blocker());
    }

    static Sprite[] Sprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = new Sprite { name = name + i };
        return sprites;
    }

    /// <summary>Prefabs are kept inactive, so they take no part in frames.</summary>
    static GameObject Prefab(string name, params Component[] components)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        foreach (Component c in components) prefab.AddComponent(c);
        return prefab;
    }

    /// <summary>False when Match3.Start refused the scene, for example for a mode without rules.</summary>
    public bool Started { get { return Match3.m3w == match3; } }

    public void RunFrames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.RunFrame();
    }

    public void RunUntilStable()
    {
        for (int i = 0; i < MaxFramesToSettle; i++)
        {
            EngineLoop.RunFrame();
            if (!Started || match3.eBoardState == Match3.BoardState.Stable) return;
        }
    }

    public Block BlockAt(int x, int y)
    {
        Tile tile = match3.getTileAtPoint(x, y);
        return tile == null ? null : tile.blockOnTile;
    }

    /// <summary>
    /// Pointer down on the block at (x, y), the mouse moved 64 pixels toward direction (screen y
    /// grows upward, board y downward), pointer enter on the block there, pointer up.
    /// </summary>
    public void Drag(int x, int y, Point direction)
    {
        Block picked = BlockAt(x, y);
        if (picked == null) return;
        Vector2 start = picked.BlockDisplayedPosition.anchoredPosition;
        Input.mousePosition = start;
        picked.OnPointerDown(new PointerEventData());
        Input.mousePosition = start + new Vector2(64 * direction.x, -64 * direction.y);
        RunFrames(3);
        Block entered = BlockAt(x + direction.x, y + direction.y);
        if (entered != null) entered.OnPointerEnter(new PointerEventData());
        picked.OnPointerUp(new PointerEventData());
        RunUntilStable();
    }

    public void Click(int x, int y)
    {
        Block picked = BlockAt(x, y);
        if (picked == null) return;
        Input.mousePosition = picked.BlockDisplayedPosition.anchoredPosition;
        picked.OnPointerDown(new PointerEventData());
        RunFrames(1);
        picked.OnPointerUp(new PointerEventData());
    }

    /// <summary>The debug text Match3 writes, then what each tile's image shows.</summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder(match3.debugText.text);
        for (int y = 0; y < match3.height; y++)
        {
            for (int x = 0; x < match3.width; x++) screen.Append(Glyph(match3.board[x, y]));
            screen.AppendLine();
        }
        return screen.ToString();
    }

    /// <summary>A gem's sprite index, a power-up's sprite slot as A-F, ? for the error piece.</summary>
    char Glyph(Tile tile)
    {
        switch (tile.eTileType)
        {
            case Tile.TileType.Blocker: return 'x';
            case Tile.TileType.Spawner: return 's';
            case Tile.TileType.FallThrough: return '.';
        }
        if (tile.blockOnTile == null) return '-';
        Sprite sprite = tile.blockOnTile.img.sprite;
        int index = Array.IndexOf(match3.pieces, sprite);
        if (index >= 0) return (char)('0' + index);
        index = Array.IndexOf(match3.powerups, sprite);
        if (index >= 0) return (char)('A' + index);
        return '?';
    }
}
