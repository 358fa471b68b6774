/*
 * Tracks how long the player may use the current main skin and saves that countdown in PlayerPrefs
 * so it survives restarts. Init must run first: it loads the saved expiry time and counters,
 * restores the last skin and marks an expired session for a short cold-boot grace period. Update
 * then counts down against NowTime(), which is UTC plus an offset taken from a network time reply.
 * AddVideoTime and Update together animate an ad reward from one second up to the new total. The
 * class also handles the special offer that freezes the timer, analytics events and scheduling of
 * local notifications.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Firebase.Analytics;

public class GameSession : MonoBehaviour
{
	public static GameSession _instance;
    public static GameSession Instance { get { return _instance; } }
    /// <summary>
    /// Offset added to DateTime.UtcNow by NowTime(). OnNTPTimeRecieved sets it, and it stays zero
    /// until a reply arrives.
    /// </summary>
    private static TimeSpan timeCorrection = TimeSpan.Zero;
    private int CurrentSkinAviableSeconds;
    [NonSerialized]
    public int SkinAviableSeconds = 180;
    private int TutorialSkinAviableSeconds = 240;
    public int TutorialSkinID = 300;
    [Space(5)]
    public int AdsAddTimeAmountSeconds = 180;
    [Space(10)]
    public float AddTimeButtonShowPoint = 0.3f;
    public int PlayAsTriesInitial = 5;
    private int ColdBootMinTime = 10;
    /// <summary>
    /// The denominator of TimeLeftRatio. SetNewSkin sets it to the skin's full allowance and
    /// AddVideoTime sets it to AdsAddTimeAmountSeconds.
    /// </summary>
    private int currentTimerFullSeconds;
    public GameController gc;
    public Player MainSkinPrefab;
    public Player CurrentSkinPrefab;
    public DateTime SkinExpireTime;
    /// <summary>
    /// Cached countdown read by the static accessors. Update only refreshes it when it drops by
    /// more than 0.3 s or the skin expires, so between refreshes it can lag slightly behind
    /// SkinExpireTime.
    /// </summary>
    TimeSpan SkinTimeLeft;

    /// <summary>
    /// Instance is assigned in the constructor, so every static accessor reads the GameSession
    /// constructed most recently.
    /// </summary>
    public GameSession()
    {
        _instance = this;
    }

    public delegate void SkinTimeLeftChanged();
    public delegate void SkinTimeExpired();
    public delegate void SkinChanged();
    public SkinTimeLeftChanged OnSkinTimeLeftChanged;
    public SkinTimeExpired OnSkinExpired;
    public SkinChanged OnMainSkinChanged;
    private bool _NeedsPickUpNewMainSkin = false;
    private bool _specialOfferEnabled = false;

    public bool SpecialOfferEnabled
    {
        get { return _specialOfferEnabled; }
        // Only a true value is saved and turns off interstitial ads. Assigning false changes just
        // the field and leaves the saved flag as it was.
        set
        {
            _specialOfferEnabled = value;
            if(_specialOfferEnabled)
            {
                AdsController.Instance.DisableInterstitials = true;
                PlayerPrefsX.SetBool("SpecialOfferEnabled", _specialOfferEnabled);
                PlayerPrefs.Save();
            }
        }
    }

    public bool NeedsPickUpNewMainSkin
    {
        get { return _NeedsPickUpNewMainSkin; }
        set {
            PlayerPrefsX.SetBool("NeedsPickUpNewMainSkin", value);
            PlayerPrefs.Save();
            _NeedsPickUpNewMainSkin = value;
        }
    }

    private bool IsSkinExpired = false;
    public bool PlayerCompletedFirstLevel = false;
    public bool ForceLoadLastUsedSkin = false;

    public static TimeSpan TimeLeft
    {
        get
        {
            return _instance.SkinTimeLeft;
        }
    }
    public static string TimeLeftString
    {
        get
        {
            // Shows only the Minutes and Seconds parts, so 75 seconds left prints "01:15".
            return string.Format("{0:D2}:{1:D2}", _instance.SkinTimeLeft.Minutes, _instance.SkinTimeLeft.Seconds);
        }
    }

    public static float TimeLeftRatio
    {
        get
        {
            // For example, 90 seconds left out of a 180-second allowance gives 0.5.
            return (float)_instance.SkinTimeLeft.TotalSeconds / _instance.currentTimerFullSeconds;
        }
    }

    public static bool IsTimeLeft
    {
        get
        {
            // Returns the expired flag, so it is true when no skin time is left.
            return _instance.IsSkinExpired;
        }
    }

    void CorrectDate()
    {
		SocketClient.StartClient();
    }

    /// <summary>
    /// All timer arithmetic goes through this so the countdown follows the corrected clock rather
    /// than the device clock alone.
    /// </summary>
    public static DateTime NowTime()
    {
        return DateTime.UtcNow + timeCorrection;
    }

    bool addColdBootTime;
    [NonSerialized]
    public int SkipExpireCounter = 0;
    public void Init()
    {
        CorrectDate();
        appHasFocus = true;
        // Defaults to 2 when the key has never been written.
        SkipExpireCounter = PlayerPrefs.GetInt("SkipExpireCounter", 2);
        addVideoCounterInARow = PlayerPrefs.GetInt("AddVideoCounterInARow", 0);
        SpecialOfferEnabled = PlayerPrefsX.GetBool("SpecialOfferEnabled", false);
        // If the stored string is missing or does not parse, TryParse leaves SkinExpireTime at
        // default(DateTime). The subtraction below then makes it count as expired.
        DateTime.TryParse(PlayerPrefs.GetString("SkinExpireTime", String.Empty), out SkinExpireTime);
        _NeedsPickUpNewMainSkin = PlayerPrefsX.GetBool("NeedsPickUpNewMainSkin", false);

        SkinTimeLeft = SkinExpireTime - NowTime();
        if (SkinTimeLeft.TotalSeconds <= 0)
        {
            // With ColdBootMinTime at 10, an expired session is given 10 seconds by
            // OnLevelWasLoaded once the next level loads.
            if (ColdBootMinTime > 0)
                addColdBootTime = true;
            SkinTimeLeft = TimeSpan.Zero;
            IsSkinExpired = true;
        }

        gc.skinsController.LoadPlayerPrefabsFromFolder();
            int lastUsedSkinId = PlayerPrefs.GetInt("LastMainSkinID", -1);
            // Outside the editor the last saved skin is restored. IgnoreTime is true whenever an
            // expiry time was stored, so the remaining time is kept rather than reset, and
            // doRestart is false so no restart happens while booting.
            if (lastUsedSkinId >= 0 && (!Application.isEditor || ForceLoadLastUsedSkin))
            {
                Player skin = gc.skinsController.FindSkinByID(lastUsedSkinId);
                if (skin)
                    SetNewSkin(skin, SkinExpireTime != default(DateTime), false);
            } else if (Application.isEditor && !ForceLoadLastUsedSkin)
            {
                // In the editor without ForceLoadLastUsedSkin, the skin whose ID matches the
                // player already in the scene becomes the main skin instead.
                SetNewSkin(gc.skinsController.FindSkinByID(gc.player.ID), SkinExpireTime != default(DateTime), false);
            }

        // Runs while the prefabs are still loaded, so a bought special offer refills the restored
        // skin to its full allowance at boot.
        SetMaxSkinTime();

        gc.skinsController.UnloadPlayerPrefabs();

        PlayerCompletedFirstLevel = PlayerPrefs.GetInt("PlayerCompletedFirstLevel", 0) == 1;

        // The DontSendTimeleftEvent flag limits this event to once per expiry. SetSkinExpireTime
        // clears the flag whenever new time is saved.
        if (MainSkinPrefab && IsSkinExpired && !PlayerPrefsX.GetBool("DontSendTimeleftEvent"))
        {
            AnalyticsController.LogEvent(AnalyticsEvents.TIME_LEFT, new Dictionary<string, string> { { AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : String.Empty } }, false);
            PlayerPrefsX.SetBool("DontSendTimeleftEvent", true);
            PlayerPrefs.Save();
        }

        // Set only at the end, so a ScheduleLocalNotification call made by SetNewSkin during Init
        // returns early. Later calls do schedule.
        isNotificationPermissionRequested = true;
    }

    float addingTimeTimer;
    public float AddingTimeDuration = 1;
    void Update()
    {
        if (isTimerPaused)
            return;

        if (isAddingTime)
        {
            addingTimeTimer += Time.deltaTime;
            if(addingTimeTimer < AddingTimeDuration)
            {
                // Scales the target time by elapsed progress. With NewVideoTime 180 and
                // AddingTimeDuration 1, at 0.5 s the timer is set to 90 seconds. These frames are
                // not flushed to disk.
                int newTime = Mathf.RoundToInt((float)NewVideoTime * addingTimeTimer / AddingTimeDuration);
                SetSkinExpireTime(newTime, false);
            } else
            {
                // The last step writes the exact target and saves it. It then ends the refill
                // animation and restores the music.
                SetSkinExpireTime(NewVideoTime, true);
                isAddingTime = false;
                UIController.Instance.uiMenu.uiTimer.StopTimeRefill();
                SfxController.Instance.UnmuteMusic();
            }
            if (OnSkinTimeLeftChanged != null)
                OnSkinTimeLeftChanged();

            return;
        }

        // While the special offer is active the countdown is not evaluated, so the skin never
        // expires.
        if (!IsSkinExpired && !SpecialOfferEnabled)
        {
            TimeSpan TimeLeft = SkinExpireTime - NowTime();

            if (TimeLeft.TotalSeconds <= 0)
            {
                TimeLeft = TimeSpan.Zero;
                IsSkinExpired = true;
                if (OnSkinExpired != null)
                    OnSkinExpired();
                AnalyticsController.LogEvent(AnalyticsEvents.TIME_LEFT, new Dictionary<string, string> { { AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : String.Empty } }, false);
            }
            // The 0.3-second threshold limits OnSkinTimeLeftChanged to a few calls per second
            // instead of one every frame. After expiry it fires on every frame that runs this
            // branch.
            if (IsSkinExpired || SkinTimeLeft.TotalSeconds - TimeLeft.TotalSeconds > 0.3f)
            {
                SkinTimeLeft = TimeLeft;
                if (OnSkinTimeLeftChanged != null)
                    OnSkinTimeLeftChanged();
            }
        }
    }

    public void ResetSkipExpireCounter()
    {
        SkipExpireCounter = 0;
        // Stored with SetInt but not flushed. It is written to disk at the next PlayerPrefs.Save
        // elsewhere.
        PlayerPrefs.SetInt("SkipExpireCounter", SkipExpireCounter);
    }

    public void IncrementSkipExpireCounter()
    {
        // The tutorial skin and a missing main skin do not count toward the counter.
        if (MainSkinPrefab && MainSkinPrefab.ID != TutorialSkinID)
        {
            SkipExpireCounter++;
            PlayerPrefs.SetInt("SkipExpireCounter", SkipExpireCounter);
        }
    }

    public void SetNewSkin(Player newSkin, bool IgnoreTime = false, bool doRestart = true)
    {
        CurrentSkinPrefab = MainSkinPrefab = newSkin;
        // The tutorial skin gets 240 seconds and every other skin gets SkinAviableSeconds, which
        // defaults to 180.
        CurrentSkinAviableSeconds = newSkin.ID == TutorialSkinID ? TutorialSkinAviableSeconds : SkinAviableSeconds;

        if (!IgnoreTime)
        {
            SetSkinExpireTime(CurrentSkinAviableSeconds);
        }

        // Only a real skin change clears the pending pick-up flag and the run of ads watched in a
        // row. A restore at boot passes false and keeps both.
        if (doRestart)
        {
            NeedsPickUpNewMainSkin = false;
            AddVideoCounterInARow = 0;
        }
        GameController.Instance.ChangeSkin(newSkin, null, doRestart);

        if (OnMainSkinChanged != null)
            OnMainSkinChanged();

        // Read back by Init on the next launch to restore this skin.
        PlayerPrefs.SetInt("LastMainSkinID", newSkin.ID);

        PlayerPrefs.Save();

        currentTimerFullSeconds = CurrentSkinAviableSeconds;

        ScheduleLocalNotification();
        AdsController.Instance.OnNewSkinPicked();
    }

    public void LevelCompleted(uint crystalsCnt, uint CrystalsPos)
    {
        gc.skinsController.SetSkinCrystals(CurrentSkinPrefab, crystalsCnt, CrystalsPos);
        SetPlayerCompletedFirstLevel();
    }

    public void SetPlayerCompletedFirstLevel()
    {
        PlayerCompletedFirstLevel = true;
        PlayerPrefs.SetInt("PlayerCompletedFirstLevel", PlayerCompletedFirstLevel ? 1 : 0);
        PlayerPrefs.Save();
    }

    void SetSkinExpireTime(int seconds, bool save = true)
    {
        // A zero or negative value leaves the expired flag as it is. Update still detects expiry
        // from SkinExpireTime on its next pass.
        if (seconds > 0)
            IsSkinExpired = false;
        SkinExpireTime = NowTime().AddSeconds(seconds);
        // Built from whole seconds, so SkinTimeLeft matches the requested amount exactly even
        // though NowTime() has moved on a little.
        SkinTimeLeft = new TimeSpan(0, 0, seconds);
        if (OnSkinTimeLeftChanged != null)
            OnSkinTimeLeftChanged();
        PlayerPrefs.SetString("SkinExpireTime", SkinExpireTime.ToString());
        // The unsaved path is used for the frame-by-frame refill. The final saved write also
        // re-arms the once-per-expiry TIME_LEFT event.
        if (save)
        {
            PlayerPrefsX.SetBool("DontSendTimeleftEvent", false);
            PlayerPrefs.Save();
        }
    }

    public int AddVideoCounterInARow
    {
        get { return addVideoCounterInARow; }
        set
        {
            // Skips the prefs write when the value is unchanged.
            if (addVideoCounterInARow == value)
                return;
            addVideoCounterInARow = value;
            PlayerPrefs.SetInt("AddVideoCounterInARow", addVideoCounterInARow);
        }
    }

    int addVideoCounterInARow = 0;

    bool isAddingTime;
    int NewVideoTime;
    public void AddVideoTime(int seconds = 0, bool noanim = false)
    {
        int newtime;
        // Zero means a rewarded-video grant: it counts the video, uses AdsAddTimeAmountSeconds and
        // logs the ADD_TIME event with the count so far.
        if (seconds == 0)
        {
            AddVideoCounterInARow ++;
            seconds = AdsAddTimeAmountSeconds;
            AnalyticsController.LogEvent(AnalyticsEvents.ADD_TIME, new Dictionary<string, string> {
                { AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : String.Empty },
                { AnalyticsParams.ADD_TIME_INAROW, AddVideoCounterInARow.ToString() }
            }, false);
        }
        currentTimerFullSeconds = AdsAddTimeAmountSeconds;
        // The new total is clamped to 0..CurrentSkinAviableSeconds. For example, 50 seconds left
        // plus 180 against a 180 cap gives 180, and 20 left plus 60 gives 80.
        newtime = (int)SkinTimeLeft.TotalSeconds + seconds;
        if(newtime > CurrentSkinAviableSeconds)
        {
            newtime = CurrentSkinAviableSeconds;
        }
        if (newtime < 0)
        {
            newtime = 0;
        }
        if (!noanim)
        {
            NewVideoTime = newtime;
            isAddingTime = true;
            addingTimeTimer = 0;
            // Dropping the timer to one second clears the expired flag and gives the refill
            // animation in Update a visible start point.
            SetSkinExpireTime(1, false);
            UIController.Instance.uiMenu.uiTimer.StartTimeRefill();
        }
        else
        {
            SetSkinExpireTime(newtime, true);
        }
        PlayerPrefsX.SetBool("DontSendTimeleftEvent", false);
        PlayerPrefs.Save();
    }

    public static bool IsPlayingMainSkin
    {
        get
        {
            return Instance.MainSkinPrefab && Instance.MainSkinPrefab.ID == GameController.Instance.player.ID;
        }
    }

    public static bool IsPlayingMainSkinLoop
    {
        get
        {
            return IsPlayingMainSkin && !Instance.NeedsPickUpNewMainSkin;
        }
    }
    public static bool IsPlayingMainSkinLevel
    {
        get
        {
            // Compares level paths, so it is true for any skin that shares the main skin's level.
            return Instance.MainSkinPrefab && Instance.MainSkinPrefab.LevelPath == GameController.Instance.player.LevelPath;
        }
    }


    public void ResetPlayerPrefs()
    {
        // Wipes every key, including the saved expiry time, counters and last skin ID.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }


    public static DateTime NtpTime()
    {
        // Makes up to three attempts with a 100 ms pause after each failure. If all three fail it
        // falls back to the device's UTC clock.
        for (int i = 0; i < 3; i++)
        {
            Socket socket = null;
            try
            {
                IPAddress[] ipAddresses = Dns.GetHostEntry("pool.ntp.org").AddressList;

                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Only the first address returned by DNS is tried on each attempt.
                socket.Connect(new IPEndPoint(ipAddresses[0], 123));
                socket.ReceiveTimeout = 1000;
                
                byte[] ntpData = new byte[48];
                ntpData[0] = 0x1B;

                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();

                // Bytes 40–47 hold the reply's transmit timestamp, big-endian: 32 bits of whole
                // seconds since 1 Jan 1900 followed by 32 bits of fraction.
                ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
                ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

                // Dividing fraction×1000 by 2^32 turns it into milliseconds. A fraction of
                // 0x80000000 adds 500 ms.
                var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

                return networkDateTime;
            }
            catch (Exception x)
            {
                if (socket != null) socket.Close();
                Debug.Log("Could not get NTP time");
                Debug.Log(x);
                System.Threading.Thread.Sleep(100);
            }
        }
        return DateTime.UtcNow;
    }

    /// <summary>
    /// Receives the reply from the socket client started by CorrectDate. The buffer must hold at
    /// least 48 bytes.
    /// </summary>
    public void OnNTPTimeRecieved(byte[] ntpData)
    {
        ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
        ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

        var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

        // Stores server time minus local UTC. If the server is 2 seconds ahead, NowTime() adds 2
        // seconds from then on.
        timeCorrection = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds) - DateTime.UtcNow;
    }

    bool appHasFocus = false;
    void OnApplicationFocus(bool hasFocus)
    {
        // Ignores repeated notifications of the same state. Focus and pause both route here and
        // can report the same change twice.
        if (appHasFocus == hasFocus)
            return;
        appHasFocus = hasFocus;
        if (hasFocus == true)
        {
            // On regaining focus the clock is synced again and the once-per-expiry TIME_LEFT event
            // is sent if the skin ran out while the app was away.
            CorrectDate();
            if (MainSkinPrefab && IsSkinExpired && !PlayerPrefsX.GetBool("DontSendTimeleftEvent"))
            {
                AnalyticsController.LogEvent(AnalyticsEvents.TIME_LEFT, new Dictionary<string, string> { { AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : String.Empty } }, false);
                PlayerPrefsX.SetBool("DontSendTimeleftEvent", true);
                PlayerPrefs.Save();
            }
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing is handled as losing focus and resuming as gaining it.
        OnApplicationFocus(!pauseStatus);
    }

    bool isNotificationPermissionRequested = false;
    public void RequestNotificationsPermission()
    {
        if (isNotificationPermissionRequested)
            return;
        
        isNotificationPermissionRequested = true;
        PlayerPrefsX.SetBool("IsNotificationPermissionRequested", true);
        PlayerPrefs.Save();
    }

    public void CancelLocalNotifications()
    {
        if (AndroidNotificationManager.Instance)
        {
            AndroidNotificationManager.Instance.CancelAllLocalNotifications();
        }
    }

    //First notification after 24h, the second after 3 days, the third after a week
    public double LocalNotificationDelay = 60 * 60 * 24;
    public double LocalNotificationDelay2 = 60 * 60 * 24 * 3;
    public double LocalNotificationDelay3 = 60 * 60 * 24 * 7;
    public void ScheduleLocalNotification()
    {
        if (!isNotificationPermissionRequested)
            return;

        // Existing notifications are always cancelled before scheduling, so repeated calls replace
        // them instead of stacking. None are rescheduled once every skin is unlocked.
        CancelLocalNotifications();
        if (GameController.Instance.skinsController.LockedSkinsCount == 0)
            return;

        SheduleNotification(LocalNotificationDelay);
        SheduleNotification(LocalNotificationDelay2);
        SheduleNotification(LocalNotificationDelay3);
    }

    void SheduleNotification(double delay)
    {
        string text = SmartLocalization.LanguageManager.Instance.GetTextValue("notification_text");
        // Each notification gets a fresh ID and the product name as its title. The delay is
        // truncated to whole seconds.
        AndroidNotificationBuilder Notification = new AndroidNotificationBuilder(SA.Common.Util.IdFactory.NextId, Application.productName, text, (int)delay);
        if (AndroidNotificationManager.Instance)
        {
            AndroidNotificationManager.Instance.ScheduleLocalNotification(Notification);
        }
    }

    bool isTimerPaused;
    double PauseSecondsLeft;
    public void PauseTimer()
    {
        if (isTimerPaused)
            return;
        isTimerPaused = true;
        // Saves the remaining seconds so that wall-clock time passing during the pause is not
        // taken from the skin.
        PauseSecondsLeft = TimeLeft.TotalSeconds;
    }

    public void UnpauseTimer()
    {
        if (!isTimerPaused)
            return;
        isTimerPaused = false;
        // Resumes by setting a new expiry of now plus the saved seconds. With nothing left, the
        // expiry is left alone and Update finds it expired.
        if (PauseSecondsLeft > 0)
            SetSkinExpireTime((int)PauseSecondsLeft);
    }

    public void SetMaxSkinTime()
    {
        // Only applies while the special offer is active, refilling the main skin to its full
        // allowance.
        if (MainSkinPrefab && SpecialOfferEnabled)
        {
            CurrentSkinAviableSeconds = MainSkinPrefab.ID == TutorialSkinID ? TutorialSkinAviableSeconds : SkinAviableSeconds;
            SetSkinExpireTime(CurrentSkinAviableSeconds);
            UIController.Instance.lbl_TitleTimer.UpdateLabel();
        }
    }

    public void OnSpecialOfferBought()
    {
        SpecialOfferEnabled = true;
        SetMaxSkinTime();

        // Rebuilds whichever menu is showing so it reflects the offer: the main screen if it was
        // set up, otherwise the game-over screen.
        if (UIController.Instance.uiMenu.IsMainInited)
            UIController.Instance.uiMenu.InitMain();
        else
            UIController.Instance.uiMenu.InitGameOver();
    }

    void OnLevelWasLoaded(int level)
    {
        // Applies the cold-boot grace set by Init once, on the first level load after an expired
        // start.
        if (addColdBootTime)
        {
            addColdBootTime = false;
            SetSkinExpireTime(ColdBootMinTime);
        }
    }
}
