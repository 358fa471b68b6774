// tags of the project settings that the platforms compare with
public static class Tags
{
    public const string PLAYER = "Player";
    public const string DEATH_TRIGGER = "DeathTrigger";
}
