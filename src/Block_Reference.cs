using System.Text;

//Since the blocks are reused, this class was written to keep track if we accidentially reference a block which has been reused.
public class Block_Reference
{
    /// <summary>
    /// -1 pairs with a null reference; otherwise it holds the block's counter at the moment it was
    /// captured.
    /// </summary>
    int instanceCounter = -1;

    public Block referenceBlock { get; private set; }

    /// <summary>
    /// Sets a reference, if b is null it resets.
    /// </summary>
    /// <param name="b"></param>
    public void SetReference(Block b)
    {
        referenceBlock = b;
        if (b == null) instanceCounter = -1;
        else           instanceCounter = b.instanceCounter;
    }

    public bool IsSameReference()
    {
        if (referenceBlock == null) return false;
        // A reused block gets a different instanceCounter, so a mismatch marks this reference as
        // stale.
        if (referenceBlock.instanceCounter != instanceCounter) return false;
        return true;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        if (IsSameReference())  sb.Append("Active ");
        else                    sb.Append("Dead ");

        sb.Append("reference to ");
        sb.Append(referenceBlock);

        return sb.ToString();
    }
}
