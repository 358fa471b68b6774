/// <summary>
/// Two tutorial kinds, one for each swipe direction: left and right.
/// </summary>
public enum TutorialType
{
    SwipeLeft,
    SwipeRight
}
