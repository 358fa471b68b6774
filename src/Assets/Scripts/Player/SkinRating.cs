// difficulty of a skin's level; ordered (SkinRandomizer casts 0..3), UI key lbl_rating_<lower>
public enum SkinRating
{
    Easy,
    Normal,
    Hard,
    Extreme
}
