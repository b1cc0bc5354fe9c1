/*
 * Plain data holder for a powerup mix outcome: three results and a delayed one, each starting as
 * None, plus four flags that start false.
 */
using UnityEngine;

using static Powerup;


public class Powerup_MixResult
{
    public Powerup_List result1 = Powerup_List.None;
    public Powerup_List result2 = Powerup_List.None;
    public Powerup_List result3 = Powerup_List.None;
    public Powerup_List result_Delay = Powerup_List.None;
    public bool SeeksHighestColorResult = false;
    public bool SeeksHighestPointResult = false;
    public bool Offset2And3_horizonally = false;
    public bool Offset2And3_vertically = false;

}
