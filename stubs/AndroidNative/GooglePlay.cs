// Stand-in for Stans Assets Android Native (Google Play Games services): there are no Google Play services
// on this machine, so sign-in always fails (not connected) and every games call answers a failed result.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GP_ConnectionResultCode
{
    SUCCESS = 0,
    SERVICE_MISSING = 1
}

public enum GP_GamesStatusCodes
{
    STATUS_OK = 0,
    STATUS_CLIENT_RECONNECT_REQUIRED = 2
}

public enum GPBoardTimeSpan
{
    ALL_TIME
}

public enum GPCollectionType
{
    GLOBAL
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;

    public GooglePlayConnectionResult(GP_ConnectionResultCode code)
    {
        this.code = code;
    }

    public bool IsSuccess
    {
        get { return code == GP_ConnectionResultCode.SUCCESS; }
    }
}

public class GooglePlayConnection
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    static GooglePlayConnection instance;

    public static GooglePlayConnection Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GooglePlayConnection();
            }
            return instance;
        }
    }

    // sign-in never succeeds here
    public bool IsConnected
    {
        get { return false; }
    }

    /// <summary>
    /// Connect raises the failed result at once, before it returns, whereas the plugin's connection
    /// result arrives later through Android callbacks.
    /// </summary>
    public void Connect()
    {
        Debug.Log("Google Play: sign-in failed, Google Play services are missing");
        if (ActionConnectionResultReceived != null)
        {
            ActionConnectionResultReceived(new GooglePlayConnectionResult(GP_ConnectionResultCode.SERVICE_MISSING));
        }
    }
}

public class GooglePlayResult
{
    GP_GamesStatusCodes response;
    string message;

    public GooglePlayResult(GP_GamesStatusCodes response, string message)
    {
        this.response = response;
        this.message = message;
    }

    public GP_GamesStatusCodes Response
    {
        get { return response; }
    }

    public string Message
    {
        get { return message; }
    }

    public bool IsSucceeded
    {
        get { return response == GP_GamesStatusCodes.STATUS_OK; }
    }
}

public class GP_AchievementResult : GooglePlayResult
{
    public string achievementId;

    public GP_AchievementResult(GP_GamesStatusCodes response, string message, string achievementId)
        : base(response, message)
    {
        this.achievementId = achievementId;
    }
}

public class GP_LeaderboardResult : GooglePlayResult
{
    GPLeaderBoard leaderboard;

    public GP_LeaderboardResult(GP_GamesStatusCodes response, string message, GPLeaderBoard leaderboard)
        : base(response, message)
    {
        this.leaderboard = leaderboard;
    }

    public GPLeaderBoard Leaderboard
    {
        get { return leaderboard; }
    }
}

public class GPScore
{
    public long LongScore;
    public GPBoardTimeSpan TimeSpan;
    public GPCollectionType Collection;
}

public class GPLeaderBoard
{
    public string Id;
    public List<GPScore> CurrentPlayerScores = new List<GPScore>();

    public GPLeaderBoard(string id)
    {
        Id = id;
    }

    public GPScore GetCurrentPlayerScore(GPBoardTimeSpan timeSpan, GPCollectionType collection)
    {
        foreach (var score in CurrentPlayerScores)
        {
            if (score.TimeSpan == timeSpan && score.Collection == collection)
            {
                return score;
            }
        }
        return null;
    }
}

public class GPAchievement
{
    public string Id;
}

// without sign-in nothing is loaded, submitted, unlocked or shown: every call answers "not connected"
public class GooglePlayManager
{
    /// <summary>
    /// Every load, submit and unlock raises its event at once, inside the call, with
    /// STATUS_CLIENT_RECONNECT_REQUIRED, whereas the plugin answers later from Android; nothing is
    /// ever loaded, so Achievements stays empty.
    /// </summary>
    public static event Action<GP_AchievementResult> ActionAchievementUpdated;
    public static event Action<GP_LeaderboardResult> ActionScoreSubmited;
    public static event Action<GooglePlayResult> ActionAchievementsLoaded;
    public static event Action<GooglePlayResult> ActionLeaderboardsLoaded;

    const GP_GamesStatusCodes NotConnected = GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED;
    const string NotConnectedMessage = "Not signed in to Google Play Games.";

    static GooglePlayManager instance;

    List<GPAchievement> achievements = new List<GPAchievement>();

    public static GooglePlayManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GooglePlayManager();
            }
            return instance;
        }
    }

    public List<GPAchievement> Achievements
    {
        get { return achievements; }
    }

    // no leaderboard was loaded
    public GPLeaderBoard GetLeaderBoard(string id)
    {
        return null;
    }

    public void LoadAchievements()
    {
        if (ActionAchievementsLoaded != null)
        {
            ActionAchievementsLoaded(new GooglePlayResult(NotConnected, NotConnectedMessage));
        }
    }

    public void LoadLeaderBoards()
    {
        if (ActionLeaderboardsLoaded != null)
        {
            ActionLeaderboardsLoaded(new GooglePlayResult(NotConnected, NotConnectedMessage));
        }
    }

    public void SubmitScore(string leaderboardId, long score)
    {
        if (ActionScoreSubmited != null)
        {
            ActionScoreSubmited(new GP_LeaderboardResult(NotConnected, NotConnectedMessage, new GPLeaderBoard(leaderboardId)));
        }
    }

    public void UnlockAchievement(string achievementName)
    {
        UnlockAchievementById(achievementName);
    }

    public void UnlockAchievementById(string achievementId)
    {
        if (ActionAchievementUpdated != null)
        {
            ActionAchievementUpdated(new GP_AchievementResult(NotConnected, NotConnectedMessage, achievementId));
        }
    }

    public void ShowLeaderBoardsUI()
    {
        Debug.Log("Google Play: leaderboards not shown: " + NotConnectedMessage);
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("Google Play: achievements not shown: " + NotConnectedMessage);
    }
}
