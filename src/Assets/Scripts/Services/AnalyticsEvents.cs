// names of the events and parameters handed to AnalyticsController.LogEvent
public static class AnalyticsEvents
{
    /// <summary>
    /// Event names passed as the name argument of AnalyticsController.LogEvent, which hands them to
    /// Firebase Analytics unchanged, at once or after Init.
    /// </summary>
    public const string PLAYER_DIED = "player_died";
    public const string LEVEL_COMPLETED = "level_completed";
    public const string GAME_STARTED = "game_started";
    public const string TIME_LEFT = "time_left";
    public const string ADD_TIME = "add_time";
    public const string POPUP_COMING_SOON = "popup_coming_soon";
    public const string BUY_SKIN = "buy_skin";
    public const string BUY_SKIN_DONE = "buy_skin_done";
}

/// <summary>
/// Keys of the parameter dictionary that goes with an event; an event logged before Init keeps a
/// copy of its dictionary, so later changes by the caller do not reach it.
/// </summary>
public static class AnalyticsParams
{
    public const string LEVEL_NAME = "level_name";
    public const string GAME_MODE = "game_mode";
    public const string CRYSTALS = "crystals";
    public const string SKIN_NAME = "skin_name";
    public const string SCREEN = "screen";
    public const string TOGGLE_ENABLED = "toggle_enabled";
    public const string ADD_TIME_INAROW = "add_time_inarow";
    public const string DIED_CAUSE = "died_cause";
    public const string DIED_COL = "died_col";
    public const string DIED_PERC = "died_perc";
    public const string DIED_PERCRANGE = "died_percrange";
    public const string DIED_LASTSWIPE = "died_lastswipe";
}
