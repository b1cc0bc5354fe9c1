/*
 * Turns power-up blocks on a match-3 board into damage. Powerup_Combine maps an unordered pair of
 * powers to a Powerup_MixResult that holds up to three powers to fire now, one power to fire
 * later, and placement flags. Powerup_Trigger marks the power-up blocks as breaking, fires each
 * held power through Internal_Powerup_Trigger from the primary tile or from tiles offset from it,
 * and queues the largest follow-up power on a block. Internal_Powerup_Trigger issues Tile damage
 * calls whose delay grows with distance. It reads the board, its size and the random source from
 * the shared Match3.m3w. Enum order drives the pair lookup, the follow-up choice and the Param
 * encoding.
 */
using System;
using UnityEngine;

/// <summary>
/// The class holds no state of its own. Every method is static and works on the board reached
/// through Match3.m3w, so each call acts on whatever world that static reference holds at that
/// moment.
/// </summary>
public class Powerup
{
    /// <summary>
    /// Declaration order gives each power its integer value, and three parts of the file rely on
    /// it. Powerup_Combine swaps its inputs so the smaller value comes first. Powerup_Trigger keeps
    /// whichever follow-up has the larger value. Powers are also stored in a block's integer Param
    /// and read back from it. Inserting or moving a member therefore changes which inner switch a
    /// pair lands in, which follow-up wins, and what Param values already on blocks mean.
    /// </summary>
    public enum Powerup_List
    {
        /// <summary>
        /// Value 0 means no power. Powerup_Combine treats it as an empty slot, Powerup_Trigger
        /// skips result slots holding it, and Internal_Powerup_Trigger returns it to mean there is
        /// no follow-up.
        /// </summary>
        None,
        Seeking_Color,
        Seeking_HighestPoint,
        AoE_Orthodonal_1,
        Directional_Line_Choice,
        Directional_Line_Up,
        Directional_Line_Down,
        Directional_Line_Right,
        Directional_Line_Left,
        Line_Diagonal_LeftUp,
        Line_Diagonal_RightUp,
        Line_SingleOrthogonal,
        Line_Vertical,
        Line_Horizonal,
        AoE_3,
        AoE_Orthodonal_2,
        AoE_Orthodonal_3,
        Line_Orthogonal,
        /// <summary>
        /// Each _Double power sits after its plain counterpart: AoE_3 is 14 and this is 18, AoE_5
        /// is 21 and AoE_5_Double is 26, AoE_7 is 29 and AoE_7_Double is 30. When fired, a _Double
        /// power returns its plain counterpart, and Powerup_Trigger queues that as the delayed
        /// follow-up.
        /// </summary>
        AoE_3_Double,
        AoE_Orthodonal_4,
        AoE_Orthodonal_5,
        AoE_5,
        Line_Diagonal_LeftUp_3,
        Line_Diagonal_RightUp_3,
        Line_Vertical_3,
        Line_Horizonal_3,
        AoE_5_Double,
        Line_Diagonal_3,
        Line_Orthogonal_3,
        AoE_7,
        AoE_7_Double,
        /// <summary>
        /// DestroyAllOfColor and DestroyBoard have the two highest values. Because Powerup_Combine
        /// orders each pair ascending, a pair of DestroyAllOfColor with a smaller power is looked
        /// up in the smaller power's block. That is why nearly every block ends with a
        /// DestroyAllOfColor case.
        /// </summary>
        DestroyAllOfColor,
        DestroyBoard
    };

    /// <summary>
    /// Returns false only for DestroyAllOfColor and DestroyBoard, and true for every other value,
    /// None included. These two are the powers whose cases in Internal_Powerup_Trigger walk the
    /// whole board rather than an area around the origin.
    /// </summary>
    public static bool PowerupActivatesOnDamage(Powerup_List power)
    {
        switch(power)
        {
            case Powerup_List.DestroyAllOfColor:
            case Powerup_List.DestroyBoard:
                return false;
        }
        return true;
    }



    /// <summary>
    /// Looks up the result of merging two powers. After the None checks the pair is sorted by enum
    /// value, so (AoE_5, AoE_3) and (AoE_3, AoE_5) both reach the AoE_3 block and its AoE_5 case.
    /// Each inner switch therefore lists only partners at or above its own value. A pair with no
    /// case, for example any pair that holds AoE_Orthodonal_1 or Directional_Line_Choice, falls out
    /// of both switches and ends in the NotImplementedException at the bottom.
    /// </summary>
    public static Powerup_MixResult Powerup_Combine(Powerup_List powerOne, Powerup_List powerTwo)
    {
        /*
        Check to see if the mix is empty or happens to be a secret none combine.
        */
        if (powerTwo == Powerup_List.None)
        {
            // If the second slot is empty, the first power passes through alone, even when it is
            // None as well. In that case every slot of the result is None and Powerup_Trigger
            // fires nothing.
            return new Powerup_MixResult
            {
                result1 = powerOne,
                result2 = Powerup_List.None,
                result3 = Powerup_List.None,
                result_Delay = Powerup_List.None
            };
        }

        // This point is reached only when powerTwo is not None, so the result always carries
        // powerTwo as its single power.
        if (powerOne == Powerup_List.None)
        {
            return new Powerup_MixResult
            {
                result1 = powerTwo,
                result2 = Powerup_List.None,
                result3 = Powerup_List.None,
                result_Delay = Powerup_List.None
            };
        }
        /*
        Reorder for consistency 
        */
        if(powerOne > powerTwo)
        {
            //move one into temp so we can swap
            Powerup_List temp = powerOne;
            // Swapping so that powerOne holds the smaller value halves the table. Example:
            // powerOne AoE_5 (21) and powerTwo Line_Vertical (12) become powerOne Line_Vertical
            // and powerTwo AoE_5. The Line_Vertical block then answers with Line_Orthogonal_3 plus
            // AoE_5.
            powerOne = powerTwo;
            powerTwo = temp;
        }



        // Most entries build a fresh result and set every unused slot to None explicitly. Entries
        // of the form result1 = powerOne, result2 = powerTwo mean the pair does not merge: both
        // powers fire on their own from the same tile, smaller value first.
        switch (powerOne)
        {
            // Pairs holding Seeking_Color. Against a directional, line or area power, the partner
            // is kept as result1 and SeeksHighestColorResult is set. Against the other seeking
            // power or DestroyAllOfColor, that flag is left at its default.
            case Powerup_List.Seeking_Color:
                switch (powerTwo)
                {
                    // Two Seeking_Color powers give three of them in result1 to result3. No offset
                    // flag is set, so Powerup_Trigger fires all three from the same primary tile.
                    case Powerup_List.Seeking_Color:
                        return new Powerup_MixResult
                        {
                            result1 = Powerup_List.Seeking_Color,
                            result2 = Powerup_List.Seeking_Color,
                            result3 = Powerup_List.Seeking_Color,
                            result_Delay = Powerup_List.None
                        };
                    // The two seeking powers do not merge. Both are returned to fire from the same
                    // tile, the colour-seeking one first.
                    case Powerup_List.Seeking_HighestPoint:
                        return new Powerup_MixResult { result1 = Powerup_List.Seeking_Color, result2 = Powerup_List.Seeking_HighestPoint, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Up:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Directional_Line_Up, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Down:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Directional_Line_Down, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Right:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Directional_Line_Right, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Left:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Directional_Line_Left, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Diagonal_LeftUp, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Diagonal_RightUp, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_SingleOrthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Vertical, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Horizonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.AoE_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // An AoE_3_Double partner is split. AoE_3 fires at once, and a second AoE_3
                    // goes into result_Delay, which Powerup_Trigger queues on the primary block
                    // instead of firing.
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.AoE_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_3 };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Diagonal_LeftUp_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Diagonal_RightUp_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Vertical_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Horizonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // Unlike the AoE_3_Double and AoE_5_Double rows, this row keeps the partner
                    // whole. The end effect in Powerup_Trigger matches an explicit split: firing
                    // AoE_7_Double returns AoE_7, which is larger than the None in result_Delay
                    // and so becomes the queued follow-up.
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { SeeksHighestColorResult = true, result1 = Powerup_List.AoE_7_Double, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // DestroyAllOfColor absorbs the seeking power. It is the only result and no
                    // seek flag is set. Every other block ends with the same DestroyAllOfColor
                    // row.
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                // A partner with no case in this block leaves through this break and reaches the
                // exception after the outer switch. The same applies to the break at the end of
                // every block below.
                break;
            // This block mirrors the Seeking_Color block, with SeeksHighestPointResult in place of
            // SeeksHighestColorResult. Seeking_Color itself is absent here: the swap always puts
            // it in powerOne, so that pair is answered in the block above.
            case Powerup_List.Seeking_HighestPoint:
                switch (powerTwo)
                {
                    // Three Seeking_HighestPoint powers, all fired from the primary tile because
                    // no offset flag is set.
                    case Powerup_List.Seeking_HighestPoint:
                        return new Powerup_MixResult
                        {
                            result1 = Powerup_List.Seeking_HighestPoint,
                            result2 = Powerup_List.Seeking_HighestPoint,
                            result3 = Powerup_List.Seeking_HighestPoint,
                            result_Delay = Powerup_List.None
                        };
                    case Powerup_List.Directional_Line_Up:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Directional_Line_Up, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Down:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Directional_Line_Down, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Right:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Directional_Line_Right, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Left:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Directional_Line_Left, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Diagonal_LeftUp, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Diagonal_RightUp, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_SingleOrthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Vertical, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Horizonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.AoE_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.AoE_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_3 };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Diagonal_LeftUp_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Diagonal_RightUp_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Vertical_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Horizonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // Here AoE_7_Double is split into AoE_7 now and AoE_7 in result_Delay, the
                    // same split this block uses for the smaller _Double powers.
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { SeeksHighestPointResult = true, result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Directional_Line_Up. Most partners are returned
            // unmerged. The exceptions are a second Up (three staggered Ups), Down (one full
            // Line_Vertical), AoE_5_Double and AoE_7_Double (each split into an immediate and a
            // delayed area power), and DestroyAllOfColor.
            case Powerup_List.Directional_Line_Up:
                switch (powerTwo)
                {
                    // Offset2And3_horizonally makes Powerup_Trigger fire result2 one column to the
                    // left of the primary and result3 one column to its right. Example: a primary
                    // block at (4,4) gives Up lines from (4,4), (3,4) and (5,4).
                    case Powerup_List.Directional_Line_Up:
                        return new Powerup_MixResult { Offset2And3_horizonally = true, result1 = Powerup_List.Directional_Line_Up, result2 = Powerup_List.Directional_Line_Up, result3 = Powerup_List.Directional_Line_Up, result_Delay = Powerup_List.None };
                    // Up and Down merge into Line_Vertical. Its offsets run from minus to plus the
                    // board height, which covers both half-lines at once.
                    case Powerup_List.Directional_Line_Down:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Vertical, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Right:
                        // Up and Right stay separate and both start from the primary tile, so the
                        // two half-lines meet at the origin and damage it twice.
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Left:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // result2 is AoE_3_Double and result_Delay is already AoE_3. Firing
                    // AoE_3_Double returns AoE_3, which equals the queued value and is not larger,
                    // so exactly one AoE_3 is queued.
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_3 };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // AoE_5_Double is replaced by AoE_5 fired at once, with AoE_5 also held in
                    // result_Delay, beside the Up line in result1.
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Directional_Line_Up, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Directional_Line_Up, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Directional_Line_Down. Up is not listed because its
            // value is lower, so Up plus Down is answered in the block above. Every partner other
            // than a second Down and DestroyAllOfColor is returned unmerged.
            case Powerup_List.Directional_Line_Down:
                switch (powerTwo)
                {
                    // Three Down lines, staggered across columns the same way as the triple Up:
                    // primary column, one to the left, one to the right.
                    case Powerup_List.Directional_Line_Down:
                        return new Powerup_MixResult { Offset2And3_horizonally = true, result1 = Powerup_List.Directional_Line_Down, result2 = Powerup_List.Directional_Line_Down, result3 = Powerup_List.Directional_Line_Down, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Right:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Left:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // This row is returned unmerged with result_Delay None, yet a delay still
                    // arises. When Powerup_Trigger fires AoE_3_Double, it returns AoE_3, which
                    // beats None and becomes the queued follow-up.
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Directional_Line_Right. Only a second Right merges. Up
            // and Down pairs were answered above, and every other partner except DestroyAllOfColor
            // fires unmerged.
            case Powerup_List.Directional_Line_Right:
                switch (powerTwo)
                {
                    // Offset2And3_vertically stacks the three Right lines in rows. Example: a
                    // primary at (4,4) fires from (4,4), then from (4,3) for result2 and from
                    // (4,5) for result3.
                    case Powerup_List.Directional_Line_Right:
                        return new Powerup_MixResult { Offset2And3_vertically = true, result1 = Powerup_List.Directional_Line_Right, result2 = Powerup_List.Directional_Line_Right, result3 = Powerup_List.Directional_Line_Right, result_Delay = Powerup_List.None };
                    case Powerup_List.Directional_Line_Left:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Same layout for Left. A second Left gives three vertically staggered Left lines, and
            // every other partner apart from DestroyAllOfColor fires unmerged.
            case Powerup_List.Directional_Line_Left:
                switch (powerTwo)
                {
                    case Powerup_List.Directional_Line_Left:
                        return new Powerup_MixResult { Offset2And3_vertically = true, result1 = Powerup_List.Directional_Line_Left, result2 = Powerup_List.Directional_Line_Left, result3 = Powerup_List.Directional_Line_Left, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Diagonal_LeftUp. Area partners and Line_Orthogonal
            // widen the diagonal into Line_Diagonal_3. AoE_5 and AoE_7 sized partners keep an area
            // power beside it as result2. Single straight lines and the three-wide forms fire
            // unmerged.
            case Powerup_List.Line_Diagonal_LeftUp:
                switch (powerTwo)
                {
                    // Two LeftUp diagonals become one diagonal of each kind, both fired from the
                    // primary tile, so the result is two crossing lines.
                    case Powerup_List.Line_Diagonal_LeftUp:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_LeftUp, result2 = Powerup_List.Line_Diagonal_RightUp, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // An AoE_3 partner is absorbed. The diagonal becomes Line_Diagonal_3, which
                    // fires both three-wide diagonals, and nothing of the AoE_3 remains.
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_3 };
                    // AoE_5 is kept as result2 next to the widened diagonals, so Powerup_Trigger
                    // fires Line_Diagonal_3 and then AoE_5 from the same tile.
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // In this block, AoE_3, AoE_3_Double and AoE_5 partners each become Line_Diagonal_3
            // alone. AoE_7 and AoE_7_Double become Line_Diagonal_3 plus AoE_7, with nothing
            // delayed. Line_Orthogonal and AoE_5_Double fire unmerged.
            case Powerup_List.Line_Diagonal_RightUp:
                switch (powerTwo)
                {
                    // Two RightUp diagonals give RightUp and then LeftUp, the same cross that two
                    // LeftUp diagonals give.
                    case Powerup_List.Line_Diagonal_RightUp:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_RightUp, result2 = Powerup_List.Line_Diagonal_LeftUp, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_SingleOrthogonal. Meeting another single-axis line
            // upgrades it to Line_Orthogonal. Most other partners fire unmerged.
            case Powerup_List.Line_SingleOrthogonal:
                switch (powerTwo)
                {
                    // A Line_SingleOrthogonal, Line_Vertical or Line_Horizonal partner produces
                    // one Line_Orthogonal, which fires a full row and a full column.
                    case Powerup_List.Line_SingleOrthogonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // This is the only random entry in the table. The result depends on the shared
                    // random source, so the same pair can give either a three-wide column with a
                    // single row, or a single column with a three-wide row.
                    case Powerup_List.Line_Orthogonal:
                        {
                            // The code treats a draw of 1 as the first outcome and any other value
                            // as the second, so only whether the draw equals 1 matters.
                            int rand = Match3.m3w.random.Next(1, 3);
                            if (rand == 1)
                            {
                                return new Powerup_MixResult { result1 = Powerup_List.Line_Vertical_3, result2 = Powerup_List.Line_Horizonal, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                            }
                            else
                            {
                                return new Powerup_MixResult { result1 = Powerup_List.Line_Vertical, result2 = Powerup_List.Line_Horizonal_3, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                            }
                        }
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // Against Line_Orthogonal_3, the single line is absorbed and only the
                    // three-wide cross fires.
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Vertical. Area partners and the three-wide lines
            // widen the result to Line_Orthogonal_3. AoE_5, AoE_7 and AoE_7_Double also keep an
            // area power as result2. No row in this block sets result_Delay.
            case Powerup_List.Line_Vertical:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Vertical:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // Unlike the random Line_SingleOrthogonal row above, Line_Vertical plus
                    // Line_Orthogonal always gives the three-wide column with a single row.
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Vertical_3, result2 = Powerup_List.Line_Horizonal, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Horizonal. Line_Orthogonal and Line_Horizonal_3
            // partners widen the row and add a single column. Line_Vertical_3 and the diagonals
            // fire unmerged. Area partners give Line_Orthogonal_3, with AoE_5 or AoE_7 kept beside
            // it where the partner is that size.
            case Powerup_List.Line_Horizonal:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Horizonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Horizonal_3, result2 = Powerup_List.Line_Vertical, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // A three-wide row meeting a single row yields that three-wide row plus a
                    // single column.
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Horizonal_3, result2 = Powerup_List.Line_Vertical, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is AoE_3. Area partners produce a larger or repeated blast
            // with a delayed follow-up. Line partners are turned into their three-wide form, and
            // the AoE_3 itself is absorbed.
            case Powerup_List.AoE_3:
                switch (powerTwo)
                {
                    // Two AoE_3 merge into one AoE_5 with nothing delayed.
                    case Powerup_List.AoE_3:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // Worked case: AoE_7 fires now and AoE_5 sits in result_Delay. Firing AoE_7
                    // returns None, which is not larger than AoE_5, so AoE_5 is the power that
                    // gets queued.
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // The delayed follow-up here is AoE_3, smaller than the AoE_7 that fires at
                    // once.
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_3 };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Orthogonal. Most partners turn it into
            // Line_Orthogonal_3, and AoE_5 or AoE_7 sized partners keep an area power beside it.
            // The three-wide diagonals fire unmerged.
            case Powerup_List.Line_Orthogonal:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Orthogonal:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_3_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is AoE_3_Double. Area partners give AoE_5 or AoE_7 with a
            // delayed follow-up. Line partners fire unmerged, and AoE_3_Double's own follow-up,
            // AoE_3, is then queued by Powerup_Trigger.
            case Powerup_List.AoE_3_Double:
                switch (powerTwo)
                {
                    case Powerup_List.AoE_3_Double:
                        // Two AoE_3_Double powers become AoE_5 now and AoE_5 later.
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_5, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is AoE_5. Area partners give AoE_7 now, with AoE_5 or
            // AoE_7 later. Line partners fire unmerged beside the AoE_5.
            case Powerup_List.AoE_5:
                switch (powerTwo)
                {
                    case Powerup_List.AoE_5:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_5 };
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Diagonal_LeftUp_3. Every partner except
            // DestroyAllOfColor fires unmerged. That includes a second LeftUp_3, which is then
            // fired twice from the same tile.
            case Powerup_List.Line_Diagonal_LeftUp_3:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Diagonal_LeftUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Diagonal_RightUp_3. A second RightUp_3 becomes
            // Line_Diagonal_3. AoE_5_Double, AoE_7 and AoE_7_Double partners give Line_Diagonal_3
            // plus an area power, with nothing delayed.
            case Powerup_List.Line_Diagonal_RightUp_3:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Diagonal_RightUp_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Vertical_3. Line_Horizonal_3, a second
            // Line_Vertical_3, Line_Orthogonal_3 and the area partners give Line_Orthogonal_3,
            // with AoE_5 or AoE_7 kept beside it where the partner is an area power.
            case Powerup_List.Line_Vertical_3:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Vertical_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Pairs whose smaller power is Line_Horizonal_3. This block follows the
            // Line_Vertical_3 block except for the Line_Diagonal_3 partner.
            case Powerup_List.Line_Horizonal_3:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Horizonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    // With a Line_Diagonal_3 partner, Line_Diagonal_3 fires together with an AoE_5
                    // in result2, and the three-wide row itself does not fire.
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.AoE_5, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.AoE_7, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // AoE_5_Double with itself or a larger area power always ends as AoE_7 now and AoE_7
            // later.
            case Powerup_List.AoE_5_Double:
                switch (powerTwo)
                {
                    case Powerup_List.AoE_5_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // A pair of Line_Diagonal_3 gives a single Line_Diagonal_3. Larger line and area
            // partners fire unmerged.
            case Powerup_List.Line_Diagonal_3:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Diagonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Diagonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // Two Line_Orthogonal_3 collapse into one. AoE_7 partners fire unmerged beside it.
            case Powerup_List.Line_Orthogonal_3:
                switch (powerTwo)
                {
                    case Powerup_List.Line_Orthogonal_3:
                        return new Powerup_MixResult { result1 = Powerup_List.Line_Orthogonal_3, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = powerOne, result2 = powerTwo, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // AoE_7 with itself or AoE_7_Double gives AoE_7 now and AoE_7 later.
            case Powerup_List.AoE_7:
                switch (powerTwo)
                {
                    case Powerup_List.AoE_7:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            case Powerup_List.AoE_7_Double:
                switch (powerTwo)
                {
                    case Powerup_List.AoE_7_Double:
                        return new Powerup_MixResult { result1 = Powerup_List.AoE_7, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.AoE_7 };
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyAllOfColor, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // The only partner listed here is another DestroyAllOfColor, and the pair upgrades to
            // a single DestroyBoard.
            case Powerup_List.DestroyAllOfColor:
                switch (powerTwo)
                {
                    case Powerup_List.DestroyAllOfColor:
                        return new Powerup_MixResult { result1 = Powerup_List.DestroyBoard, result2 = Powerup_List.None, result3 = Powerup_List.None, result_Delay = Powerup_List.None };
                }
                break;
            // DestroyBoard is the highest value, so after the swap this block is reached only when
            // both inputs are DestroyBoard. The result is a single DestroyBoard.
            case Powerup_List.DestroyBoard:
                return new Powerup_MixResult
                {
                    result1 = Powerup_List.DestroyBoard,
                    result2 = Powerup_List.None,
                    result3 = Powerup_List.None,
                    result_Delay = Powerup_List.None
                };
        }
        // Reached for any pair that no block lists. The message names both powers after the swap,
        // so the smaller value appears first.
        throw new System.NotImplementedException("Powerup_Combine was asked to combine " + powerOne.ToString()+" and "+powerTwo.ToString()+". No result happened.");
    }
    


    /// <summary>
    /// Overload for a lone power. It wraps the power as result1 of a Powerup_MixResult, leaving
    /// every other member as the initializer left it, then resolves the blocks to tiles through the
    /// Block overload below.
    /// </summary>
    public static void Powerup_Trigger(Block bPrimary, Block bSecondary, Powerup_List power)
    {
        Powerup_Trigger(bPrimary, bSecondary, new Powerup_MixResult { result1 = power });
    }
    /// <summary>
    /// Same wrapping for callers that already hold tiles; this goes straight to the main tile
    /// overload.
    /// </summary>
    public static void Powerup_Trigger(Tile tilePrimary, Tile tileSecondary, Powerup_List power)
    {
        Powerup_Trigger(tilePrimary, tileSecondary, new Powerup_MixResult { result1 = power });
    }
    /// <summary>
    /// Maps each block to the tile found at its boardPosition. bPrimary is dereferenced
    /// unconditionally, so it must not be null. A null bSecondary yields a null secondary tile,
    /// which the main overload accepts.
    /// </summary>
    public static void Powerup_Trigger(Block bPrimary, Block bSecondary, Powerup_MixResult oMixResult)
    {
        Tile tilePrimary = Match3.m3w.getTileAtPoint(bPrimary.boardPosition);
        Tile tileSecondary = null;
        if (bSecondary != null)
            tileSecondary = Match3.m3w.getTileAtPoint(bSecondary.boardPosition);

        Powerup_Trigger(tilePrimary, tileSecondary, oMixResult);
    }


    /// <summary>
    /// Main entry. It marks the power-up blocks as breaking, then fires result1, result2 and
    /// result3 in turn, keeping the largest follow-up any of them returns. Finally it queues the
    /// resulting result_Delay as a new power-up on the block of the last tile used. The primary
    /// tile must hold a block, because its eType is read first.
    /// </summary>
    public static void Powerup_Trigger(Tile tilePrimary, Tile tileSecondary, Powerup_MixResult oMixResult)
    {
        // A primary block of any other type throws here, before any block is marked or damaged.
        if (tilePrimary.blockOnTile.eType != Block.Type.PowerUp)
            throw new Exception("Powerup_Trigger was asked to activate on a non-powerup.");

        // The secondary is optional. Only a power-up secondary is put into Breaking_Stage1 here. A
        // gem or other partner block is left as it is, although DestroyAllOfColor,
        // Directional_Line_Choice and Line_SingleOrthogonal still read it when they fire.
        if (tileSecondary != null && tileSecondary.blockOnTile != null)
        {
            if (tileSecondary.blockOnTile.eType == Block.Type.PowerUp)
            {
                //setup to break
                tileSecondary.blockOnTile.SetState(Block.State.Breaking_Stage1);
            }
        }
        // The primary is marked after the secondary and before any power fires, so both power-up
        // blocks are already in Breaking_Stage1 when the damage calls run.
        tilePrimary.blockOnTile.SetState(Block.State.Breaking_Stage1);

        Powerup_List powerUseThisFrame;

        // Empty slots are skipped independently, so a result whose only non-None member is
        // result_Delay just queues that power.
        if (oMixResult.result1 != Powerup_List.None)
        {
            powerUseThisFrame = Internal_Powerup_Trigger(tilePrimary, tileSecondary, oMixResult.result1);
            // Keeps the follow-up with the larger enum value. Example: result_Delay is None and
            // result1 is AoE_3_Double, which returns AoE_3, so result_Delay becomes AoE_3. Had
            // result_Delay already been AoE_5, the returned AoE_3 would have been dropped.
            if (oMixResult.result_Delay < powerUseThisFrame)
                oMixResult.result_Delay = powerUseThisFrame;
        }

        if (oMixResult.result2 != Powerup_List.None)
        {
            // The offset is taken from the boardPosition of the block on the current primary tile,
            // not from the tile. The chosen tile replaces tilePrimary for the rest of the method.
            // With neither flag set, result2 fires from the original primary tile.
            if (oMixResult.Offset2And3_horizonally)
                tilePrimary = Match3.m3w.getTileAtPoint(tilePrimary.blockOnTile.boardPosition.x - 1, tilePrimary.blockOnTile.boardPosition.y);
            else if (oMixResult.Offset2And3_vertically)
                tilePrimary = Match3.m3w.getTileAtPoint(tilePrimary.blockOnTile.boardPosition.x, tilePrimary.blockOnTile.boardPosition.y - 1);
            // tileSecondary is passed unchanged. A direction-picking power fired from an offset
            // tile therefore aims from that offset tile toward the original secondary.
            powerUseThisFrame = Internal_Powerup_Trigger(tilePrimary, tileSecondary, oMixResult.result2);
            if (oMixResult.result_Delay < powerUseThisFrame)
                oMixResult.result_Delay = powerUseThisFrame;
        }

        // The offset here starts from the tile chosen for result2, not the original primary tile,
        // so it steps two to land on the other side of the primary.
        if (oMixResult.result3 != Powerup_List.None)
        {
            if (oMixResult.Offset2And3_horizonally)
                tilePrimary = Match3.m3w.getTileAtPoint(tilePrimary.blockOnTile.boardPosition.x + 2, tilePrimary.blockOnTile.boardPosition.y);
            else if (oMixResult.Offset2And3_vertically)
                tilePrimary = Match3.m3w.getTileAtPoint(tilePrimary.blockOnTile.boardPosition.x, tilePrimary.blockOnTile.boardPosition.y + 2);
            // Same max rule as for result1 and result2, so the largest follow-up of the three
            // fired powers is the one that survives.
            powerUseThisFrame = Internal_Powerup_Trigger(tilePrimary, tileSecondary, oMixResult.result3);
            if (oMixResult.result_Delay < powerUseThisFrame)
                oMixResult.result_Delay = powerUseThisFrame;
        }

        // When an offset flag was set, tilePrimary here is the tile that result2 or result3 last
        // moved to; otherwise it is still the original primary. The follow-up is queued on that
        // tile's block.
        if (oMixResult.result_Delay != Powerup_List.None)
        {
            // The follow-up is stored as a PowerUp Block_Identity whose Param is the enum's
            // integer value, the same encoding the DestroyAllOfColor case reads back with a
            // (Powerup_List) cast. This queue entry uses EntersActivatedFalling, while the drops
            // queued by DestroyAllOfColor use Activated.
            tilePrimary.blockOnTile.oaBlock_OnDestroyed.Enqueue(new Block_Identity
            {
                eType = Block.Type.PowerUp,
                Param = (int)oMixResult.result_Delay,
                OnSpawn = Block_Identity.SpawnSetup.EntersActivatedFalling
            });
        }

    }

    /// <summary>
    /// Fires one power from tilePowerOrigin and returns the follow-up power that Powerup_Trigger
    /// should queue: AoE_3, AoE_5 or AoE_7 for the matching _Double power, and None for the other
    /// powers that return. Composite powers recurse into this method for their parts. Damage goes
    /// through Tile.DamageBlockOnOffset or Tile.DamageBlockOn, with delays in
    /// GameRules.PowerupDelayUnits.
    /// </summary>
    private static Powerup_List Internal_Powerup_Trigger(Tile tilePowerOrigin, Tile tileSecondary, Powerup_List power)
    {
        // A null origin tile fires nothing and yields no follow-up, so an offset tile that came
        // back null from the lookup does no damage.
        if (tilePowerOrigin == null)
            return Powerup_List.None;

        if (power == Powerup_List.None)
            return Powerup_List.None;

        // delay starts at 0. Most cases reassign it for each target, but AoE_3 never does, so its
        // whole 3x3 area is hit with no delay.
        float delay = 0f;
        switch (power)
        {
            case Powerup_List.None:
                break;
            case Powerup_List.AoE_3:
                // Nine cells: offsets -1 to 1 on both axes, the origin included.
                for (int xOffset = -1; xOffset <= 1; xOffset++)
                {
                    for (int yOffset = -1; yOffset <= 1; yOffset++)
                    {
                        Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, yOffset, delay);
                    }
                }
                return Powerup_List.None;
                
            // Same 3x3 area as AoE_3, all at delay 0. The difference is the AoE_3 it returns,
            // which Powerup_Trigger queues so the area is blasted again later.
            case Powerup_List.AoE_3_Double:
                for (int xOffset = -1; xOffset <= 1; xOffset++)
                {
                    for (int yOffset = -1; yOffset <= 1; yOffset++)
                    {
                        Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, yOffset, 0);
                    }
                }
                return Powerup_List.AoE_3;

            // A 5x5 square centred on the origin, offsets -2 to 2 on both axes.
            case Powerup_List.AoE_5:
                for (int xOffset = -2; xOffset <= 2; xOffset++)
                {
                    for (int yOffset = -2; yOffset <= 2; yOffset++)
                    {
                        // Delay grows with Manhattan distance minus one, floored at 0, so the
                        // origin and its four direct neighbours go off together. Example: offset
                        // (1,1) waits 1 unit, (2,1) waits 2, and the corner (2,2) waits 3.
                        delay = Math.Max(Math.Abs(xOffset) + Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                        Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, yOffset, delay);
                    }
                }
                return Powerup_List.None;
            // Same 5x5 area but with no delay ramp; every cell is hit at 0. It returns AoE_5 as
            // the follow-up.
            case Powerup_List.AoE_5_Double:
                for (int xOffset = -2; xOffset <= 2; xOffset++)
                {
                    for (int yOffset = -2; yOffset <= 2; yOffset++)
                    {
                        Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, yOffset, 0);
                    }
                }
                return Powerup_List.AoE_5;
            // A 7x7 square with the same Manhattan ramp. The corners at (±3,±3) wait 5 units, and
            // cells at Manhattan distance 1 or less wait none.
            case Powerup_List.AoE_7:
                for (int xOffset = -3; xOffset <= 3; xOffset++)
                {
                    for (int yOffset = -3; yOffset <= 3; yOffset++)
                    {
                        delay = Math.Max(Math.Abs(xOffset) + Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                        Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, yOffset, delay);
                    }
                }
                return Powerup_List.None;
            // Damage is identical to AoE_7, ramp included. Only the returned AoE_7 follow-up
            // differs.
            case Powerup_List.AoE_7_Double:
                for (int xOffset = -3; xOffset <= 3; xOffset++)
                {
                    for (int yOffset = -3; yOffset <= 3; yOffset++)
                    {
                        delay = Math.Max(Math.Abs(xOffset) + Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                        Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, yOffset, delay);
                    }
                }
                return Powerup_List.AoE_7;

            // Cross with arms of length 1. The row loop and the column loop each include offset 0,
            // so the origin is passed to DamageBlockOnOffset twice.
            case Powerup_List.AoE_Orthodonal_1:
                for (int xOffset = -1; xOffset <= 1; xOffset++)
                {
                    // Delay is distance minus one, floored at 0. With arms of length 1, every cell
                    // gets 0.
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay);
                }
                for (int yOffset = -1; yOffset <= 1; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay);
                }
                return Powerup_List.None;
            // Arms of length 2. Offsets ±2 wait one unit; the rest wait none.
            case Powerup_List.AoE_Orthodonal_2:
                for (int xOffset = -2; xOffset <= 2; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay);
                }
                for (int yOffset = -2; yOffset <= 2; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay);
                }
                return Powerup_List.None;
            // Arms of length 3. Offsets ±3 wait two units.
            case Powerup_List.AoE_Orthodonal_3:
                for (int xOffset = -3; xOffset <= 3; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay);
                }
                for (int yOffset = -3; yOffset <= 3; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay);
                }
                return Powerup_List.None;
            case Powerup_List.AoE_Orthodonal_4:
                for (int xOffset = -4; xOffset <= 4; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay);
                }
                for (int yOffset = -4; yOffset <= 4; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay);
                }
                return Powerup_List.None;
            // The Orthodonal variants differ only in arm length. For arm length 5, the delays run
            // 0, 0, 1, 2, 3, 4 units outward from the origin along each arm.
            case Powerup_List.AoE_Orthodonal_5:
                for (int xOffset = -5; xOffset <= 5; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay);
                }
                for (int yOffset = -5; yOffset <= 5; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay);
                }
                return Powerup_List.None;

            // Destroys every matchable block of one colour. The colour comes from a gem secondary
            // if there is one, otherwise from a count over the board. A power-up secondary does
            // not set the colour; instead it sets a power that each destroyed block drops.
            case Powerup_List.DestroyAllOfColor:
                // -1 marks that no colour has been chosen yet. It is tested once to decide whether
                // to count colours, and again after counting.
                int paramSelected = -1;
                Powerup_List powerDrop = Powerup_List.None;

                if(tileSecondary != null && tileSecondary.blockOnTile != null)
                {
                    switch (tileSecondary.blockOnTile.eType)
                    {
                        // A gem's Param serves as its colour index, the same index the colour
                        // count below uses for colorCounter.
                        case Block.Type.Gem:
                        case Block.Type.Gem_Riser:
                            paramSelected = tileSecondary.blockOnTile.Param;
                            break;
                        // A power-up secondary contributes its own power, decoded from Param.
                        // paramSelected stays -1, so the colour is then chosen by count.
                        case Block.Type.PowerUp:
                            //if we matched another destroy color together, we need to find one that isn't "None"
                            powerDrop = (Powerup_List)tileSecondary.blockOnTile.Param;
                            if (powerDrop == Powerup_List.DestroyAllOfColor)
                                powerDrop = (Powerup_List)tilePowerOrigin.blockOnTile.Param;
                            break;
                        // Any secondary block type other than Gem, Gem_Riser and PowerUp throws
                        // here, before this power damages anything.
                        default:
                            throw new Exception("Powerup DestroyAllOfColor triggered with secondary that wasn't expected type "
                                + tileSecondary.blockOnTile.eType.ToString());
                    }
                }

                // Entered with no secondary, a secondary tile with no block, or a power-up
                // secondary.
                if (paramSelected == -1)
                {
                    //figure out the best color
                    int[] colorCounter = new int[Match3.m3w.pieces.Length];
                    //for each color, calculate the frequency to find the best color to remove
                    //do this by iterating through the 2D array
                    foreach (Tile currentTile in Match3.m3w.board)
                    {
                        if (currentTile.blockOnTile == null)
                            continue;

                        if (currentTile.blockOnTile.eType != Block.Type.Gem &&
                            currentTile.blockOnTile.eType != Block.Type.Gem_Riser)
                            continue;

                        // Only Gem and Gem_Riser blocks reach this line, so their Param must be an
                        // index below pieces.Length, or the array access throws.
                        colorCounter[currentTile.blockOnTile.Param]++;

                    }

                    // Strict > keeps the first colour that reaches the top count, so ties go to
                    // the lowest index. Example: counts {3, 5, 5} pick index 1. A colour needs a
                    // count above 0 to be picked at all.
                    int highestSeenSoFar = 0;
                    for (int i = 0; i < Match3.m3w.pieces.Length; ++i)
                    {
                        if (colorCounter[i]> highestSeenSoFar)
                        {
                            highestSeenSoFar = colorCounter[i];
                            paramSelected = i;
                        }
                    }

                    // Possible only when every count is 0, for example when no gem or gem riser is
                    // on the board.
                    if(paramSelected == -1)
                    {
                        //we shouldn't get here. Lets blow up ourselves so we end this infinite loop.
                        Tile.DamageBlockOn(tilePowerOrigin, tilePowerOrigin, delay);
                        Tile.DamageBlockOn(tileSecondary, tileSecondary, delay);
                        return Powerup_List.None;

                    }
                }
                // Targets are chosen by matchability and Param, not by block type. Any matchable
                // block whose Param equals the chosen colour is hit.
                foreach (Tile currentTile in Match3.m3w.board)
                {
                    if (currentTile.blockOnTile == null)
                        continue;

                    //we don't want to destroy power ups here, they count as their own match
                    if (currentTile.blockOnTile.isBlockMatchable == false)
                        continue;

                    if (currentTile.blockOnTile.Param != paramSelected)
                        continue;

                    // Each targeted block gets its own new Block_Identity queued. Example: a
                    // colour with 7 matching blocks queues 7 activated power-ups of the dropped
                    // kind.
                    if (powerDrop != Powerup_List.None)
                    {
                        currentTile.blockOnTile.oaBlock_OnDestroyed.Enqueue(new Block_Identity
                        {
                            eType = Block.Type.PowerUp,
                            Param = (int)powerDrop,
                            OnSpawn = Block_Identity.SpawnSetup.Activated
                        });
                    }

                    // Delay is twice the Point.distance from the origin, in PowerupDelayUnits.
                    // Example: a block at distance 3 waits 6 units.
                    delay = GameRules.PowerupDelayUnits * Point.distance(tilePowerOrigin.boardPosition, currentTile.boardPosition) * 2f;
                    Tile.DamageBlockOn(tilePowerOrigin, currentTile, delay);
                }

                // The origin's own block is damaged last, with no delay, whatever its colour or
                // matchability.
                Tile.DamageBlockOn(tilePowerOrigin, tilePowerOrigin, 0);


                return Powerup_List.None;
            // Every tile that holds a block is damaged, whatever the block's type, with a delay of
            // twice its Point.distance from the origin in delay units.
            case Powerup_List.DestroyBoard:
                //also delete itself
                foreach (Tile currentTile in Match3.m3w.board)
                {
                    if (currentTile.blockOnTile == null)
                        continue;

                    // This is the same distance-based delay as the DestroyAllOfColor sweep. The
                    // origin tile itself is in the loop like any other tile.
                    delay = GameRules.PowerupDelayUnits * Point.distance(tilePowerOrigin.boardPosition, currentTile.boardPosition) * 2f;
                    Tile.DamageBlockOn(tilePowerOrigin, currentTile, delay);
                }
                return Powerup_List.None;

                


            // Fires one half-line: toward the secondary when the secondary holds a block,
            // otherwise in a random direction. The recursive call's return value is ignored;
            // directional lines return None anyway.
            case Powerup_List.Directional_Line_Choice:
                //see if there is secondary tile
                if (tileSecondary != null && tileSecondary.blockOnTile != null)
                {
                    //we need to pick a direction from primary to secondary to trigger a line that way, not a random direction
                    if (tileSecondary.boardPosition.x - tilePowerOrigin.boardPosition.x > 0)
                    {
                        // x is checked before y, so a secondary that is off both axes still
                        // produces a horizontal line. Example: a secondary at (+2,+1) relative to
                        // the origin fires Right.
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Right); 
                    }
                    else if (tileSecondary.boardPosition.x - tilePowerOrigin.boardPosition.x < 0)
                    {
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Left);
                    }
                    else if (tileSecondary.boardPosition.y - tilePowerOrigin.boardPosition.y > 0)
                    {
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Up);
                    }
                    else
                    {
                        // Reached when the x difference is 0 and the y difference is not positive.
                        // That includes a secondary on the origin tile itself.
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Down);
                    }

                    return Powerup_List.None;
                }

                //there is no secondary to aim at, let's do it randomly instead
                switch (Match3.m3w.random.Next(0, 4))
                {
                    // The draw is 0 to 3, one value per direction. tileSecondary here is null or
                    // holds no block, and it is passed on unchanged.
                    case 0:
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Right);
                        break;
                    case 1:
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Left);
                        break;
                    case 2:
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Up);
                        break;
                    case 3:
                        Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Directional_Line_Down);
                        break;
                    // Any draw outside 0 to 3 throws.
                    default:
                        throw new System.NotImplementedException("Directional_Line_Choice failed switch select on random.");
                }
                return Powerup_List.None;

            // Half-line toward negative y. yOffset runs from -height up to 0, so from any origin
            // row it reaches past the board edge. The origin is included.
            case Powerup_List.Directional_Line_Down:
                for (int yOffset = Match3.m3w.height * -1; yOffset <= 0; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay, Tile.DamageType.VerticalLine);
                }
                return Powerup_List.None;
            // Half-line toward negative x, xOffset from -width to 0, origin included. Offsets 0
            // and -1 wait nothing, and each cell beyond waits one more unit.
            case Powerup_List.Directional_Line_Left:
                for (int xOffset = Match3.m3w.width * -1; xOffset <= 0; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay, Tile.DamageType.HorizonalLine);
                }
                return Powerup_List.None;
            // Half-line toward positive x, xOffset from 0 to +width. Same delay rule: offsets 0
            // and 1 go at once, and offset 4 waits 3 units.
            case Powerup_List.Directional_Line_Right:
                for (int xOffset = 0; xOffset <= Match3.m3w.width; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay, Tile.DamageType.HorizonalLine);
                }
                return Powerup_List.None;
            // Half-line toward positive y, yOffset from 0 to +height, tagged VerticalLine like the
            // Down line.
            case Powerup_List.Directional_Line_Up:
                for (int yOffset = 0; yOffset <= Match3.m3w.height; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay, Tile.DamageType.VerticalLine);
                }
                return Powerup_List.None;


            // Fires both three-wide diagonals from the same origin. At cnt 0 both of them hit the
            // three cells of the origin's row, so those cells are damaged twice.
            case Powerup_List.Line_Diagonal_3:
                //apply the multi-target versions
                Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Diagonal_LeftUp_3);
                Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Diagonal_RightUp_3);
                return Powerup_List.None;
            case Powerup_List.Line_Diagonal_LeftUp:
                // The limit is the longer board side, so the diagonal spans the board from any
                // origin.
                int diagLeftUpLimit = Math.Max(Match3.m3w.height, Match3.m3w.width);
                // cnt runs from -limit to limit-1. Each step moves x and y by the same amount, so
                // y rises as x rises, and the delay grows with the step count away from the
                // origin.
                for (int cnt = -1 * diagLeftUpLimit; cnt < diagLeftUpLimit; cnt++)
                {
                    delay = Math.Max(Math.Abs(cnt) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt, cnt, delay);
                }

                return Powerup_List.None;
            // Three-wide form of the (cnt, cnt) diagonal. At each step it hits x-1, x and x+1 in
            // the same row, widening the line along x.
            case Powerup_List.Line_Diagonal_LeftUp_3:
                int diagLeftUpLimit3 = Math.Max(Match3.m3w.height, Match3.m3w.width);
                for (int cnt = -1 * diagLeftUpLimit3; cnt < diagLeftUpLimit3; cnt++)
                {
                    delay = Math.Max(Math.Abs(cnt) - 1, 0) * GameRules.PowerupDelayUnits;
                    // All three cells of a step share one delay, so the wide diagonal advances as
                    // a single front.
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt - 1, cnt, delay);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt, cnt, delay);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt + 1, cnt, delay);
                }

                return Powerup_List.None;
            case Powerup_List.Line_Diagonal_RightUp:
                // The other diagonal uses offsets (cnt, -cnt), so y falls as x rises. Range and
                // delay are as for the LeftUp diagonal.
                int diagRightUpLimit = Math.Max(Match3.m3w.height, Match3.m3w.width);
                for (int cnt = -1 * diagRightUpLimit; cnt < diagRightUpLimit; cnt++)
                {
                    delay = Math.Max(Math.Abs(cnt) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt, -1 * cnt, delay);
                }

                return Powerup_List.None;
            // Three-wide form of the (cnt, -cnt) diagonal, again widened along x at each step.
            case Powerup_List.Line_Diagonal_RightUp_3:
                int diagRightUpLimit3 = Math.Max(Match3.m3w.height, Match3.m3w.width);
                for (int cnt = -1 * diagRightUpLimit3; cnt < diagRightUpLimit3; cnt++)
                {
                    delay = Math.Max(Math.Abs(cnt) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt - 1, -1 * cnt, delay);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt, -1 * cnt, delay);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, cnt + 1, -1 * cnt, delay);
                }

                return Powerup_List.None;
            // Full row through the origin. xOffset runs from -width to +width, and the delay
            // mirrors on each side of the origin.
            case Powerup_List.Line_Horizonal:
                for (int xOffset = Match3.m3w.width * -1; xOffset <= Match3.m3w.width; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay, Tile.DamageType.HorizonalLine);
                }
                return Powerup_List.None;
            // Rows y-1, y and y+1 share each step's delay, so the three-wide row advances as one
            // front.
            case Powerup_List.Line_Horizonal_3:
                for (int xOffset = Match3.m3w.width * -1; xOffset <= Match3.m3w.width; xOffset++)
                {
                    delay = Math.Max(Math.Abs(xOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, -1, delay, Tile.DamageType.HorizonalLine);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 0, delay, Tile.DamageType.HorizonalLine);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, xOffset, 1, delay, Tile.DamageType.HorizonalLine);
                }
                return Powerup_List.None;
            // Row, then column, from the same origin. The origin cell is damaged by both lines.
            case Powerup_List.Line_Orthogonal:
                //apply the two one directionals
                Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Horizonal);
                Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Vertical);
                return Powerup_List.None;
            // Three-wide row, then three-wide column. The 3x3 around the origin is covered by
            // both.
            case Powerup_List.Line_Orthogonal_3:
                //apply the two one directionals
                Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Horizonal_3);
                Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Vertical_3);
                return Powerup_List.None;
            // Resolves to exactly one full line, either a row or a column. The chosen line's
            // return value is passed back, and it is None for both lines.
            case Powerup_List.Line_SingleOrthogonal:
                if (tileSecondary != null && tileSecondary.blockOnTile != null)
                {
                    // A secondary in a different column gives a row, and one in the same column
                    // gives a column.
                    if (tileSecondary.boardPosition.x - tilePowerOrigin.boardPosition.x != 0)
                        return Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Horizonal);
                    else
                        return Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Powerup_List.Line_Vertical);
                }
                //there is no secondary to aim at, so the line is picked at random.
                return Internal_Powerup_Trigger(tilePowerOrigin, tileSecondary, Match3.m3w.random.Next(1, 3) == 1 ? Powerup_List.Line_Vertical : Powerup_List.Line_Horizonal);
            // Full column through the origin. yOffset runs from -height to +height, tagged
            // VerticalLine.
            case Powerup_List.Line_Vertical:
                for (int yOffset = Match3.m3w.height * -1; yOffset <= Match3.m3w.height; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay, Tile.DamageType.VerticalLine);
                }
                return Powerup_List.None;
            // Columns x-1, x and x+1, with a shared delay for each step.
            case Powerup_List.Line_Vertical_3:
                for (int yOffset = Match3.m3w.height * -1; yOffset <= Match3.m3w.height; yOffset++)
                {
                    delay = Math.Max(Math.Abs(yOffset) - 1, 0) * GameRules.PowerupDelayUnits;
                    Tile.DamageBlockOnOffset(tilePowerOrigin, -1, yOffset, delay, Tile.DamageType.VerticalLine);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 0, yOffset, delay, Tile.DamageType.VerticalLine);
                    Tile.DamageBlockOnOffset(tilePowerOrigin, 1, yOffset, delay, Tile.DamageType.VerticalLine);
                }
                return Powerup_List.None;
            case Powerup_List.Seeking_Color:
                //highest match type
                throw new System.NotImplementedException("Powerup_Trigger, Seeking_Color");
            // Hits the origin and its four orthogonal neighbours through the DamageBlockOnOffset
            // overload that takes no delay or damage type.
            case Powerup_List.Seeking_HighestPoint:
                //damage explode
                Tile.DamageBlockOnOffset(tilePowerOrigin, 1, 0);
                Tile.DamageBlockOnOffset(tilePowerOrigin, 0, 1);
                Tile.DamageBlockOnOffset(tilePowerOrigin, -1, 0);
                Tile.DamageBlockOnOffset(tilePowerOrigin, 0, -1);
                Tile.DamageBlockOnOffset(tilePowerOrigin, 0, 0);
                return Powerup_List.None;
            // Every declared Powerup_List value has its own case, so this is reached only by an
            // integer outside the enum, for example a block Param cast to Powerup_List.
            default:
                throw new System.NotImplementedException("Powerup_Trigger, Not found");

        }
        // Every effect must return from its case. A case that breaks ends here with an exception.
        throw new System.NotImplementedException("Powerup_Trigger, fell out of switch. This probably means that a new powerup broke in case instead of returning in case.");
    }
}
