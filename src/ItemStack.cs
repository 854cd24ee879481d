using System.IO;

/// <summary>
/// A stack of items. Each millimeter round is an item,
/// each mineral chunk is an item. Despite being an unstackable
/// item, we can still choose how many we want to spawn at once.
/// </summary>
public class ItemStack : ItemBase
{
    public int mnAmount;

    public ItemStack(int itemEntryID, int amount) :
        base(ItemType.ItemStack,
            itemEntryID)
    {
        mnAmount = amount;
    }

    /// <summary>
    /// Reads only the amount, matching what Write stores, and ignores itemVersion. Any change to
    /// the saved layout has to change both methods together.
    /// </summary>
    public override void Read(BinaryReader reader, int itemVersion)
    {
        mnAmount = reader.ReadInt32();
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(mnAmount);
    }
}
