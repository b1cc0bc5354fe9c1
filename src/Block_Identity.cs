/*
 * Describes a block by a Block.Type plus an integer Param and how it spawns, and turns that into a
 * sprite, a JSON object and display text. GetBlockImageAsset reads the sprite arrays held by
 * Match3.m3w, so those arrays must be set before it is called. For gems Param indexes the gem
 * sprites, and for powerups Param is cast to Powerup.Powerup_List and mapped to a slot. Save
 * returns only for gems.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Block_Identity
{
    public enum SpawnSetup { EntersBreaking1, EntersBreaking2, EntersActivatedFalling, Activated, Falling }
    public Block.Type eType;
    public int Param;
    /// <summary>
    /// Defaults to Falling, so an object initializer that sets only eType and Param, as Block_List
    /// does, gets a falling spawn.
    /// </summary>
    public SpawnSetup OnSpawn = SpawnSetup.Falling;

    public Sprite GetBlockImageAsset()
    {
        switch (eType)
        {
            case Block.Type.Gem:
                // Param is used directly as an index into pieces. A value outside 0 to Length-1,
                // such as -1 or pieces.Length, gets errorPiece instead of an exception.
                if (Param >= 0 && Param < Match3.m3w.pieces.Length) return Match3.m3w.pieces[Param];
                else return Match3.m3w.errorPiece;

            case Block.Type.PowerUp:
                // Param is cast to the enum without a range check. An int that matches no listed
                // member reaches the default case and throws.
                switch ((Powerup.Powerup_List)Param)
                {
                    case Powerup.Powerup_List.None:
                        // None has no icon, so asking for it throws instead of returning a sprite.
                        throw new Exception("Asked to give img to powerup 'None'");
                    // Several members share one slot of powerups, so a new powerup can reuse an
                    // existing sprite by index alone. Every index used here must stay below
                    // powerups.Length.
                    case Powerup.Powerup_List.Seeking_Color: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Seeking_HighestPoint: return Match3.m3w.powerups[0];
                    case Powerup.Powerup_List.Directional_Line_Up: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Directional_Line_Down: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Directional_Line_Right: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Directional_Line_Left: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Diagonal_LeftUp: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Diagonal_RightUp: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_SingleOrthogonal: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Vertical: return Match3.m3w.powerups[2];
                    case Powerup.Powerup_List.Line_Horizonal: return Match3.m3w.powerups[1];
                    case Powerup.Powerup_List.AoE_3: return Match3.m3w.powerups[3];
                    case Powerup.Powerup_List.Line_Orthogonal: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.AoE_3_Double: return Match3.m3w.powerups[3];
                    case Powerup.Powerup_List.AoE_5: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Directional_Line_Choice: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Diagonal_LeftUp_3: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Diagonal_RightUp_3: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Vertical_3: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Horizonal_3: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.AoE_5_Double: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Diagonal_3: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.Line_Orthogonal_3: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.AoE_7: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.AoE_7_Double: return Match3.m3w.powerups[5];
                    case Powerup.Powerup_List.DestroyAllOfColor: return Match3.m3w.powerups[4];
                    case Powerup.Powerup_List.DestroyBoard: return Match3.m3w.powerups[5];
                    default: throw new NotImplementedException("Powerup icon needed for " + Param.ToString() + " which is outside the bounds of powerup list.");
                }

            case Block.Type.SwapCell:
                return Match3.m3w.powerups[5];
        }

        // Reached by any Block.Type without a case above. The Gem and PowerUp cases always return
        // or throw, so they never fall through to here.
        throw new NotImplementedException("Image needs set during value change for " + eType.ToString());
    }
    public JObject Save()
    {
        JObject jo = new JObject
        {
            { "Type", eType.ToString() },
            { "Param", Param }
        };

        // The JSON is built first but returned only for gems. Any other type throws, and that
        // exception passes up to whatever is serializing the block.
        if (eType != Block.Type.Gem) throw new NotImplementedException("Block save didn't included " + eType.ToString());

        return jo;
    }

    public override string ToString()
    {
        if (eType == Block.Type.Gem) return Block.GetGemNameFromValue(Param);
        // Non-gem text is the type in braces followed by Param. For example, PowerUp with Param 3
        // gives "{PowerUp}3".
        return "{" + eType.ToString() + "}" + Param.ToString();
    }
}
