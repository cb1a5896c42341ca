/// <summary> 상점 아이템 타입 (IAP_DATA 의 IAP_ITEM_TYPE) </summary>
public enum ShopItemType
{
    GOLD,
    PACKAGE1,
    PACKAGE2,
    ITEM1,
    ITEM2,
    ITEM3,
    ADS1,
}
