// UI key lbl_rarity_<lower>
public enum SkinRarity
{
    Common,
    Rare,
    Epic,
    Legendary
}
