/*
 * Component pairing a board tile with an integer value.
 */
using UnityEngine;

public class Tile_Return : MonoBehaviour
{
    public Tile oTile;
    public int iValue;
}
