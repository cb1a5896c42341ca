/*
 * Serializable pairing of a shop item type with an enabled flag.
 */
using System;

[Serializable]
public class ShopItemTypeList
{
    public ShopItemType type;
    public bool isEnable;
}
