/*
 * Two integer tallies, both starting at zero: settled tiles, and tiles that hold a block or are
 * locked.
 */
using UnityEngine;

public class ApplyGravityResult
{
    public int SettledTiles = 0;
    public int HasBlockOrIsLocked = 0;
}
