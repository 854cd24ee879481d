/// <summary>
/// A single item that cannot stack.
/// </summary>
public class ItemSingle: ItemBase
{
    /// <summary>
    /// Carries no amount; only the item entry ID is held by the base.
    /// </summary>
    public ItemSingle(int itemEntryID) :
        base(ItemType.ItemSingle,
            itemEntryID)
    {}
}
