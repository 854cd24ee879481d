/// <summary>
/// Item kinds: single, stacked, cube stack, or tracked by durability.
/// </summary>
public enum ItemType
{
    ItemSingle,
    ItemStack,
    ItemCubeStack,
    ItemDurability,
}
