/*
 * Connects to Google Play Games and exposes leaderboard, achievement and score calls; each public
 * method forwards to an Android-specific private method. Init runs the setup once, hooking the
 * plugin's static events and connecting. A successful connection triggers one load each of
 * achievements and leaderboards. Their handlers unsubscribe themselves, and the leaderboard
 * handler raises the local distance total to the player's best server score. Showing a UI while
 * disconnected displays a message and retries the connection. Scores and achievements sent while
 * disconnected are dropped.
 */
using UnityEngine;
using System;

public class GamecenterController : MonoBehaviour 
{
    public GamecenterIDs LeaderboardCrystalIds;
    public GamecenterIDs LeaderboardDistanceIds;
    public bool DebugMode;


    static GamecenterController _instance;

    public static GamecenterController Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The static Instance is set in the constructor to the last GamecenterController created.
    /// </summary>
    public GamecenterController()
    {
        _instance = this;
    }

    bool isInited = false;
    public void Init()
    {
        // Later calls do nothing. Reconnect attempts go through InitAndroid directly.
        if (isInited)
            return;
        isInited = true;
        InitAndroid();
    }

    public void ShowLeaderboards()
    {
        AnalyticsController.LogEvent("Btn leaderboards", null, false);
        ShowLeaderboardsAndroid();
    }
    public void ShowAchievments()
    {
        AnalyticsController.LogEvent("Btn achievements", null, false);
        ShowAchievementsAndroid();
    }

    public void ReportScore(GamecenterIDs id, long score)
    {
        SubmitScoreAndroid(id.AndroidId, score);
    }

    public void ReportAchievment(GamecenterIDs id, float progress)
    {
        ReportAchievmentAndroid(id.AndroidId, progress);
    }

    #region Android

    void InitAndroid()
    {
        // Each handler is removed before it is added, so repeated InitAndroid calls from the Show
        // methods never register it twice on the static events.
        GooglePlayConnection.ActionConnectionResultReceived -= HandleActionConnectionResultReceived;
        GooglePlayManager.ActionAchievementUpdated -= OnAchievementUpdated;
        GooglePlayManager.ActionScoreSubmited -= OnScoreSubmited;
        GooglePlayConnection.ActionConnectionResultReceived += HandleActionConnectionResultReceived;
        GooglePlayManager.ActionAchievementUpdated += OnAchievementUpdated;
        GooglePlayManager.ActionScoreSubmited += OnScoreSubmited;
		if(!GooglePlayConnection.Instance.IsConnected)
        {
            Debug.Log("gps android init");
            GooglePlayConnection.Instance.Connect();
        }
    }

    void HandleActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        if (result.IsSuccess)
        {
            Debug.Log("Google play services Connected!");
            // Each list is requested only until it loads successfully. A failed load leaves its
            // flag false, so the next successful connection tries again.
            if(!isAchievementsLoaded)
            {
                GooglePlayManager.ActionAchievementsLoaded += OnAchivmentsLoaded;
                GooglePlayManager.Instance.LoadAchievements();
            }

            if(!isLeaderboardsLoaded)
            {
                GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderBoardsLoaded;
                GooglePlayManager.Instance.LoadLeaderBoards();
            }
        }
        else
        {
            Debug.Log("Google play services connection failed with code: " + result.code.ToString());
        }
    }

    void ShowLeaderboardsAndroid()
    {
        if (GooglePlayConnection.Instance.IsConnected)
            GooglePlayManager.Instance.ShowLeaderBoardsUI();
        else
        {
            // Shows the not-signed-in message and then starts a new connection attempt. The user
            // has to press the button again once connected.
            PurchaseController.ShowMessage("msgbox_gamecenter_noauth_title_android", "msgbox_gamecenter_noauth_content_android");
            InitAndroid();
        }
    }

    void SubmitScoreAndroid(string id, long score)
    {
        // Scores submitted while disconnected are not queued or retried.
        if (GooglePlayConnection.Instance.IsConnected)
        {
            Debug.Log("Submiting score " + id + " " + score);
            GooglePlayManager.Instance.SubmitScore(id, score);
        }
    }

    void ShowAchievementsAndroid()
    {
        if(GooglePlayConnection.Instance.IsConnected)
            GooglePlayManager.Instance.ShowAchievementsUI();
        else
        {
            PurchaseController.ShowMessage("msgbox_gamecenter_noauth_title_android", "msgbox_gamecenter_noauth_content_android");
            InitAndroid();
        }
    }

    void ReportAchievmentAndroid(string id, float progress)
    {
        Debug.Log("ReportAchievmentAndroid " + id);
        if (GooglePlayConnection.Instance.IsConnected)
        {
            Debug.Log("UnlockAchievement " + id);
            // IDs that contain "achievement_" go through UnlockAchievement and all others through
            // UnlockAchievementById. The progress value is not passed to either call.
            if (id.Contains("achievement_"))
                GooglePlayManager.Instance.UnlockAchievement(id);
            else
                GooglePlayManager.Instance.UnlockAchievementById(id);
        }
        else {
            Debug.Log("ReportAchievmentAndroid: not connected");
        }
    }

    void OnAchievementUpdated(GP_AchievementResult result)
    {
        string status = result.Response.ToString();
        string achievementId = result.achievementId;

        Debug.Log("Achievement Updated Id: " + achievementId + "\n status: " + status);
    }

    void OnScoreSubmited(GP_LeaderboardResult result)
    {
        string leaderboardId = result.Leaderboard.Id;
        string message = result.Message;
        Debug.Log("Score Submit Result for leaderboard " + leaderboardId + " :" + message);
    }

    bool isAchievementsLoaded = false;
    void OnAchivmentsLoaded(GooglePlayResult result) {
        // Unsubscribed first, so this handler runs once per load request whether it succeeds or
        // fails.
        GooglePlayManager.ActionAchievementsLoaded -= OnAchivmentsLoaded;

        if (result.IsSucceeded) {
            isAchievementsLoaded = true;

            if (DebugMode)
            {
                Debug.Log("Total Achievements:" + GooglePlayManager.Instance.Achievements.Count.ToString());
            }
		}
		else {
			Debug.LogError("Achievements Loaded error: " + result.Message);
		}
	}

    bool isLeaderboardsLoaded = false;
    void OnLeaderBoardsLoaded(GooglePlayResult result)
    {
        GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderBoardsLoaded;
        if (result.IsSucceeded)
        {
            isLeaderboardsLoaded = true;
            Debug.Log("lb loaded");
            // Looks up the distance leaderboard by its Android ID. It does nothing if the board or
            // the player's all-time global score is missing.
            GPLeaderBoard lb = GooglePlayManager.Instance.GetLeaderBoard(LeaderboardDistanceIds.AndroidId);
            if(lb != null)
            {
                GPScore score = lb.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
                if(score != null)
                {
                    // Only raises the local total. With 120 locally and 300 on the server it
                    // becomes 300, and with 400 locally it stays 400.
                    if (GameController.Instance.TotalRowsPassedCount < score.LongScore)
                    {
                        GameController.Instance.TotalRowsPassedCount = score.LongScore;
                    }
                    Debug.Log("Updated TotalRowsPassedCount" + score.LongScore);
                }
            }
        }
        else
        {
            Debug.LogError("Leader-Boards Loaded error: " + result.Message);
        }
    }
    #endregion
}
