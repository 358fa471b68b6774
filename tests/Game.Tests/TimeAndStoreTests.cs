/*
 * Covers the main skin's timer, rewarded videos, in-app purchases, local notifications and the
 * network clock. Expired saves a skin whose time is already past, together with its
 * SkipExpireCounter, and starts again on that save. Test hooks decide outcomes:
 * TestLoadRewardedVideo sets whether a video counts as watched, TestCompleteNextPurchase lets the
 * next buy of a product succeed, and Session.Ntp.Offset moves the network time.
 */
using System;
using System.Threading;
using UnityEngine;
using Xunit;

// the main skin's time, rewarded videos, the store, local notifications and the network time (jobs 31-33)
public class TimeAndStoreTests
{
    // a later start whose main skin's time ran out five minutes ago, as GameSession saves it
    static Session Expired(int skinId, int skipExpireCounter)
    {
        var s = Boot.Fresh();
        PlayerPrefs.SetInt("LastMainSkinID", skinId);
        // The expiry is set in the past, so the start shows the time's up state.
        PlayerPrefs.SetString("SkinExpireTime", DateTime.UtcNow.AddMinutes(-5).ToString());
        // The counter is saved alongside the skin; the special offer test starts it at 3.
        PlayerPrefs.SetInt("SkipExpireCounter", skipExpireCounter);
        return Boot.Again(s);
    }

    [Fact]
    public void ExpiredSkinShowsTimesUpAndAWatchedVideoRefillsItsTime()
    {
        var s = Expired(300, 2);
        var block = s.Block();
        Assert.Contains("lbl_timesup: Time's up!", block);
        Assert.Contains("btn_skinRoll", block);

        // A video loaded with true counts as watched, so adding time refills the timer to about
        // 180 seconds, shown as 02:5x or 03:00.
        AdNetwork.TestLoadRewardedVideo(true);
        s.Do("click btn_addTime_main");
        s.Do("wait 1.1");
        Assert.False(GameSession.IsTimeLeft);
        Assert.InRange(GameSession.TimeLeft.TotalSeconds, 170, 180);
        Assert.Matches("lbl_title_time: 0(2:5[0-9]|3:00)", s.Block());
        // the main screen it was watched from is refreshed, not swapped for the game over one
        Assert.True(UIController.Instance.uiMenu.IsMainInited);
        Assert.DoesNotContain("btn_replay", s.Block());
    }

    [Fact]
    public void AddTimeWithoutAWatchedVideoAddsNoTime()
    {
        var s = Expired(300, 2);
        // With no video loaded and no network, the popup shows the no ads label and no skip
        // button.
        s.Do("click btn_addTime_main");
        var block = s.Block();
        Assert.Contains("lbl_noads: ", block);
        Assert.DoesNotContain("btn_skip_ads", block);

        s.Do("click btn_skip_close");
        // Once the network is on, the same button shows a loading dialog instead.
        s.Do("net on");
        s.Do("click btn_addTime_main");
        Assert.Contains("dialog: Video is loading", s.Block());

        s.Do("answer yes");
        // A video loaded with false is not rewarded: the time stays zero and Time's up remains.
        AdNetwork.TestLoadRewardedVideo(false);
        s.Do("click btn_addTime_main");
        s.Do("wait 1.1");
        Assert.True(GameSession.IsTimeLeft);
        Assert.Equal(TimeSpan.Zero, GameSession.TimeLeft);
        Assert.Contains("lbl_timesup: Time's up!", s.Block());
    }

    [Fact]
    public void SkipSkinPopupsVideoTakesThePlayerToANewPick()
    {
        var s = Boot.Again(Boot.WithFirstSkin());
        s.Do("click btn_gacha");
        Assert.DoesNotContain("btn_skip_ads", s.Block());

        AdNetwork.TestLoadRewardedVideo(true);
        // Only once a video is loaded does the skip button lead to the machine, which picks a skin
        // other than the tutorial one.
        s.Do("click btn_skip_ads");
        Assert.Equal(UIController.SCREEN_MACHINE, UIController.Instance.Screen);
        s.Do("wait 3");
        Assert.NotEqual(GameSession.Instance.TutorialSkinID, GameSession.Instance.MainSkinPrefab.ID);
    }

    [Fact]
    public void OnlyAPaidPurchaseUnlocksASkinAndShowsItsLevelComplete()
    {
        var s = Boot.WithFirstSkin();
        s.Do("click btn_newskin_collection");
        s.Do("wait 1");
        s.Do("click PlayerCube(Clone)");
        s.Do("wait 1");
        var cube = GameController.Instance.skinsController.FindSkinByID(0);
        // With no completed purchase the buy fails with a dialog and Cube stays locked.
        s.Do("click btn_skinpage_buy");
        Assert.Contains("dialog: Product Purchase Failed", s.Block());
        Assert.False(cube.IsUnlocked);

        s.Do("answer yes");
        // Completing the next skin_cube purchase makes the second buy unlock Cube and open the
        // level complete screen with its name.
        AndroidInAppPurchaseManager.TestCompleteNextPurchase("skin_cube");
        s.Do("click btn_skinpage_buy");
        Assert.True(cube.IsUnlocked);
        Assert.True(UIController.Instance.uiLevelComplete.gameObject.activeInHierarchy);
        Assert.Contains("lbl_complete_skinname: Cube", s.Block());
    }

    [Fact]
    public void SpecialOfferComesOnlineEveryFourthTimesUpAndItsPurchaseEndsTheTimer()
    {
        // With the counter at 3 and no network there is no special offer button; turning the
        // network on and leaving the settings screen brings it up.
        var s = Expired(1, 3);
        Assert.DoesNotContain("btn_show_special", s.Block());

        s.Do("net on");
        s.Do("click btn_settings");
        s.Do("click btn_settings_back");
        s.Do("click btn_show_special");
        // Showing the offer resets the counter to 0; buying it turns off interstitials and sets
        // the timer to 180 seconds, and the main screen then drops both time labels.
        Assert.Equal(0, GameSession.Instance.SkipExpireCounter);
        AndroidInAppPurchaseManager.TestCompleteNextPurchase("special_offer");
        s.Do("click btn_buy_special");
        Assert.True(GameSession.Instance.SpecialOfferEnabled);
        Assert.True(AdsController.Instance.DisableInterstitials);
        Assert.Equal(180, (int)Math.Round(GameSession.TimeLeft.TotalSeconds));
        var block = s.Block();
        Assert.Contains("btn_play", block);
        Assert.DoesNotContain("lbl_timesup", block);
        Assert.DoesNotContain("lbl_title_time", block);
    }

    [Fact]
    public void PaidNoAdsDisablesInterstitialsAndHidesItsButton()
    {
        var s = Expired(300, 2);
        s.Do("click btn_settings");
        // Without a completed purchase, No Ads leaves interstitials on; once noads completes, they
        // are turned off and the button disappears.
        s.Do("click btn_noads");
        Assert.False(AdsController.Instance.DisableInterstitials);

        s.Do("answer yes");
        AndroidInAppPurchaseManager.TestCompleteNextPurchase("noads");
        s.Do("click btn_noads");
        Assert.True(AdsController.Instance.DisableInterstitials);
        Assert.DoesNotContain("btn_noads", s.Block());
    }

    [Fact]
    public void NotificationsAreScheduledForLockedSkinsAndCancelledWhenNoneIsLeft()
    {
        var s = Boot.WithFirstSkin();
        var scheduled = AndroidNotificationManager.Instance.Scheduled;
        // The first start schedules exactly three notifications, in this order of times, each with
        // the localized notification text.
        Assert.Equal(new[] { 86400, 259200, 604800 }, new[] { scheduled[0].Time, scheduled[1].Time, scheduled[2].Time });
        Assert.Equal(3, scheduled.Count);
        Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("notification_text"), scheduled[0].Message);

        s = Boot.Again(s);
        s.Do("click btn_settings");
        s.Do("click btn_languages");
        s.Do("click btn_ru");
        // Switching language reschedules them, still three; after the dev panel unlocks every
        // skin, the next language switch cancels all of them.
        Assert.Equal(3, AndroidNotificationManager.Instance.Scheduled.Count);
        s.Do("click btn_languages_close");
        s.Do("click btn_settings_back");
        Boot.DevPanel(s);
        s.Do("click cb_UnlockAllSkins");
        s.Do("click btn_dev_apply");
        s.Do("click btn_settings");
        s.Do("click btn_languages");
        s.Do("click btn_en");
        Assert.Empty(AndroidNotificationManager.Instance.Scheduled);
    }

    [Fact]
    public void TimeServerAheadCorrectsTheClockAndTheSkinTimeRunsOut()
    {
        var s = Boot.Again(Boot.WithFirstSkin());
        Assert.NotNull(Session.Ntp);
        Assert.Contains("lbl_title_time: 03:", s.Block());

        // A one hour server offset is taken up on resume; the loop waits at most 200 times 10 ms
        // for the game clock to run 59 minutes ahead.
        Session.Ntp.Offset = TimeSpan.FromHours(1);
        s.Do("app pause");
        s.Do("app resume");
        for (int i = 0; i < 200 && GameSession.NowTime() - DateTime.UtcNow < TimeSpan.FromMinutes(59); i++)
        {
            Thread.Sleep(10);
        }
        s.Do("wait 0.1");
        // About 3600 seconds ahead is well past the three minute timer, so Time's up shows.
        Assert.InRange((GameSession.NowTime() - DateTime.UtcNow).TotalSeconds, 3599, 3601);
        Assert.Contains("lbl_timesup: Time's up!", s.Block());
    }
}
