/*
 * Holds a weighted pool of block identities, each with an optional stock, and picks one at random
 * on each Get. The constructor fills in missing weights and quantities, and it swaps in a six-gem
 * default when arrays are absent or mismatched. Get subtracts weights from a random draw to choose
 * an entry, then spends that entry's stock. When the stock reaches zero, its weight leaves
 * iWeightsTotal so it can no longer be picked.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Block_List
{
    int[] iaWeights;
    int iWeightsTotal;
    /// <summary>
    /// -1 means unlimited stock. Any other value counts down by one with each pick.
    /// </summary>
    int[] iaQuanity;
    public Block_Identity[] oaBlock { get; private set; }

    public Block_List(Block_Identity[] _oaBlock, int[] _iaWeights, int[] _iaQuanity)
    {
        bool configError = false;

        if (_oaBlock == null || _oaBlock.Length == 0) {
            configError = true;
            _oaBlock = new Block_Identity[0];
        }
        if (_iaWeights == null || _iaWeights.Length == 0) {
            // Missing weights default to 1 each, which gives every block an equal chance.
            _iaWeights = new int[_oaBlock.Length];
            for (int i = 0; i < _iaWeights.Length; i++)
                _iaWeights[i] = 1;
        }
        if (!(_iaWeights.Length == _oaBlock.Length)) {
            configError = true;
        }
        if (_iaQuanity == null || _iaQuanity.Length == 0) {
            _iaQuanity = new int[_oaBlock.Length];
            for (int i = 0; i < _iaQuanity.Length; i++)
                _iaQuanity[i] = -1; //infinite
        }
        if (!(_iaQuanity.Length == _oaBlock.Length)) {
            configError = true;
        }

        // Any error replaces blocks, weights and quantities together with six gems, Param 0 to 5,
        // each with weight 1 and unlimited stock. Whatever was passed in is discarded.
        if (configError) //Safe guard
        {
            _oaBlock = new Block_Identity[]
            {
                 new Block_Identity { eType = Block.Type.Gem, Param = 0 },
                 new Block_Identity { eType = Block.Type.Gem, Param = 1 },
                 new Block_Identity { eType = Block.Type.Gem, Param = 2 },
                 new Block_Identity { eType = Block.Type.Gem, Param = 3 },
                 new Block_Identity { eType = Block.Type.Gem, Param = 4 },
                 new Block_Identity { eType = Block.Type.Gem, Param = 5 },
            };
            _iaWeights = new int[_oaBlock.Length];
            for (int i = 0; i < _iaWeights.Length; i++)
                _iaWeights[i] = 1;
            _iaQuanity = new int[_oaBlock.Length];
            for (int i = 0; i < _iaQuanity.Length; i++)
                _iaQuanity[i] = -1; //infinite
        }

        this.iaWeights = _iaWeights;
        UpdateWeightsTotal();
        this.iaQuanity = _iaQuanity;
        this.oaBlock = _oaBlock;
    }

    public static Block_Identity Get(Tile_Spawner spawnerTile)
    {
        // A null spawner or an index past the end of baSpawnList falls back to list 0.
        if (spawnerTile == null || spawnerTile.indexOfBlockList >= Tile_Spawner.baSpawnList.Length)
            return Tile_Spawner.baSpawnList[0].Get();
        else
            return Tile_Spawner.baSpawnList[spawnerTile.indexOfBlockList].Get();
    }

    public Block_Identity Get()
    {
        int indexSelected = -1;

        int decendingAttempt = Match3.m3w.random.Next(0, iWeightsTotal);

        for (int i = 0; i < iaWeights.Length; i++)
        {
            if (iaWeights[i] == 0) continue;
            // Example: weights {2,0,3}, total 5. A draw of 3 gives 3-2=1 at index 0, skips index
            // 1, then 1-3=-2 at index 2, so index 2 is picked. A draw of 0 or 1 picks index 0.
            decendingAttempt -= iaWeights[i];

            if (decendingAttempt < 0)
            {
                indexSelected = i;
                break;
            }
        }

        if (iaQuanity[indexSelected] != -1)
        {
            iaQuanity[indexSelected]--;
            if (iaQuanity[indexSelected] == 0)
            {
                // Removing the weight from the total keeps the draw range equal to the sum of the
                // remaining weights.
                iWeightsTotal -= iaWeights[indexSelected];
                iaWeights[indexSelected] = 0;
            }
        }

        return oaBlock[indexSelected];
    }

    void UpdateWeightsTotal() {
        iWeightsTotal = 0;
        foreach(int val in iaWeights)
            iWeightsTotal += val;
    }

    public override string ToString()
    {
        StringBuilder o = new StringBuilder();

        o.Append("List[");
        o.Append(oaBlock.Length);
        o.Append("]: ");

        bool first = true;

        for (int i = 0; i < oaBlock.Length; i++)
        {
            if (first) first = false;
            else o.Append(", ");

            o.Append(oaBlock[i].eType);
            o.Append(":");
            o.Append(oaBlock[i].Param);
            o.Append("[");
            o.Append(iaWeights[i]);
            // Each entry ends with "]: ", for example "List[1]: Gem:0[1]: ". The weight shown is
            // the current one, which is 0 once the stock runs out.
            o.Append("]: ");
        }

        return o.ToString();
    }
}
