/// <summary>
/// One of three settings, None, OnlyFirst or N, for assigning side rows.
/// </summary>
public enum AssignSideRowsType
{
    None,
    OnlyFirst,
    N
}
