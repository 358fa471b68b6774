/// <summary>
/// The new direction a direction changer cell takes (BlockPlatformDescriptor.DirChangerNewDir).
/// </summary>
public enum Directions
{
    None,
    UpLeft,
    UpForward,
    RightVertical,
    RightHorizontal,
    ForwardVertical,
    ForwardHorizontal,
    LeftVertical,
    LeftHorizontal
}
