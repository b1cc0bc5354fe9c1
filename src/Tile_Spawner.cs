/*
 * A tile subclass that spawns blocks. It places each new block stacked above the last block it
 * spawned, while that block has not yet dropped below the spawner. It also reports that block's
 * current speed and whether it is still spawning.
 */
using UnityEngine;

public class Tile_Spawner : Tile
{
    public static Block_List[] baSpawnList;
    public int indexOfBlockList;

    private Block_Reference LastSpawned = new Block_Reference();
    public Vector2 GetSpawnFor(Block b)
    {
        // With no valid last block, the new block starts at the spawner itself.
        if (LastSpawned.IsSameReference() == false)
        {
            LastSpawned.SetReference(b);
            return vBoardPosition;
        }

        Vector2 vPosReturn;
        // Example: spawner y 400, last block displayed at y 430, so the new block goes to 494, one
        // 64-unit step above it.
        if (LastSpawned.referenceBlock.BlockDisplayedPosition.anchoredPosition.y >= vBoardPosition.y)
            vPosReturn = new Vector2(vBoardPosition.x, LastSpawned.referenceBlock.BlockDisplayedPosition.anchoredPosition.y + 64);
        else
            vPosReturn = vBoardPosition;
        LastSpawned.SetReference(b);
        return vPosReturn;
    }

    public float GetLastSpawnSpeed()
    {
        if (LastSpawned.IsSameReference() == false)
            return 0.0f;

        return LastSpawned.referenceBlock.CurrentSpeed;
    }

    /// <summary>
    /// False when there is no valid last block or it has finished spawning.
    /// </summary>
    public bool isSpawnActive { get { if (LastSpawned.IsSameReference() == false) return (false); else if (LastSpawned.referenceBlock.isDoneSpawning) return (false); else return (true); } }
}
