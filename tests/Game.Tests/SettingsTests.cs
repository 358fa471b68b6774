/*
 * Checks settings, language, rating, video sharing, picture sharing, sign-in prompts, analytics,
 * the back key and the debug panels. Each test boots a later start through Menu or Boot, works the
 * UI through Session commands, and often restarts with Boot.Again to see that values were saved
 * and read back. Calls leaving the game are checked through what Host, BaseAndroidPopup,
 * Everyplay, NativeShare and FirebaseAnalytics record. WinLevel completes a level through the dev
 * panel, and Last finds the newest logged event with a given name.
 */
using System.Collections.Generic;
using Firebase.Analytics;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// settings and services: jobs 34 to 42
public class SettingsTests
{
    // a later start: MAIN with the tutorial skin and its time left
    static Session Menu(bool tutorialDone = false)
    {
        var s = Boot.WithFirstSkin();
        // Stored before Boot.Again, so the restarted game reads the tutorial as completed.
        if (tutorialDone) PlayerPrefsX.SetBool("IsTutorialCompleted", true);
        return Boot.Again(s);
    }

    // the dev panel's win button completes the run's level
    static void WinLevel(Session s, string play, float wait)
    {
        // The win button must be enabled and applied before the run starts; it is clicked half a
        // second into the run, then the test waits the given seconds.
        Boot.DevPanel(s);
        s.Do("click cb_winbutton");
        s.Do("click btn_dev_apply");
        s.Do("click " + play);
        s.Do("wait 0.5");
        s.Do("click dev_btnwin");
        s.Do("wait " + wait);
    }

    static LoggedEvent Last(string name)
    {
        LoggedEvent found = null;
        // Walks all the events and keeps the last match, then fails the test if none was found.
        foreach (var e in FirebaseAnalytics.LoggedEvents) if (e.Name == name) found = e;
        Assert.NotNull(found);
        return found;
    }

    [Fact]
    public void SoundMusicAndGraphicsTogglesAreAppliedSavedAndReadBack()
    {
        var s = Menu();
        s.Do("click btn_settings");
        Assert.Equal(UIController.SCREEN_SETTINGS, UIController.Instance.Screen);
        // The graphics setting is captured first because its starting value is not fixed; each
        // check then expects it flipped.
        bool low = GameController.Instance.LowGraphicsQuality;
        s.Do("click btn_sound");
        s.Do("click btn_music");
        s.Do("click btn_graphics");
        Assert.False(SfxController.Instance.SoundOn);
        Assert.True(SfxController.Instance.MusicPlayer.mute);
        Assert.Equal(!low, GameController.Instance.LowGraphicsQuality);
        s.Do("click btn_settings_back");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);

        s = Boot.Again(s);
        Assert.False(SfxController.Instance.SoundOn);
        // After the restart, music is read through MusicOn instead of the player's mute flag.
        Assert.False(SfxController.Instance.MusicOn);
        Assert.Equal(!low, GameController.Instance.LowGraphicsQuality);
        s.Do("click btn_settings");
        Assert.Contains("toggles: btn_sound off, btn_music off, btn_graphics " + (low ? "on" : "off"), s.Block());

        // the switch's Toggle call acts as a click: it turns on once, with the sound
        var sound = UIController.Instance.uiSettingsControl.btn_sound;
        sound.Toggle();
        Assert.True(sound.IsON);
        Assert.True(SfxController.Instance.SoundOn);
    }

    [Fact]
    public void LanguageChangesTextsAndFontsAndIsUsedAtTheNextStart()
    {
        var s = Menu();
        s.Do("click btn_gacha");
        s.Do("click btn_skip_close");
        s.Do("click btn_settings");
        s.Do("click btn_languages");
        Assert.Contains("lbl_ru: Русский [font Cyrillic]", s.Block());
        s.Do("click btn_ru");
        s.Do("click btn_languages_close");
        s.Do("click btn_settings_back");
        s.Do("click btn_gacha");
        // The expected text is built from the current culture's value, so the check holds whatever
        // the Russian wording is.
        string expected = "lbl_skip_timeleft: " + LanguageManager.Instance.GetTextValue("lbl_skip_timeleft") + " [font Cyrillic]";
        Assert.Contains(expected, s.Block());
        Assert.Equal("ru", PlayerPrefs.GetString("UILangualgeCode"));

        s = Boot.Again(s);
        Assert.Equal("ru", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        s.Do("click btn_gacha");
        Assert.Contains(expected, s.Block());
    }

    [Fact]
    public void RateFromTheMenuAndSettingsOpensTheStorePage()
    {
        var s = Menu();
        s.Do("click btn_rate");
        // Exactly one URL has been opened, the store page, and the rate button is then gone from
        // MAIN.
        Assert.Equal(new[] { RateTool.Instance.AndtoidRateUrl }, Host.OpenedUrls);
        Assert.True(RateTool.Instance.WasRateClicked);
        Assert.DoesNotContain("btn_rate", s.Block());
        s.Do("click btn_settings");
        s.Do("click btn_settings_rate");
        Assert.Equal(2, Host.OpenedUrls.Count);
    }

    [Fact]
    public void HavingFunAfterTheSecondCompletedLevelOnlineLeadsToTheStore()
    {
        var s = Boot.WithFirstSkin();
        // One completed level is stored first, so the win makes two and brings up the first popup.
        PlayerPrefs.SetInt("LevelsCompletedCount", 1);
        s = Boot.Again(s);
        s.Do("net on");
        WinLevel(s, "btn_play_free", 9);
        Assert.Equal(2, GameController.Instance.LevelsCompletedCount);
        var fun = Assert.Single(BaseAndroidPopup.Open);
        Assert.Equal(LanguageManager.Instance.GetTextValue("msgbox_rate_fun"), fun.message);
        s.Do("answer yes");
        // Answering yes to the first popup brings up a second one; answering yes to that opens the
        // store page.
        Assert.Equal(LanguageManager.Instance.GetTextValue("msgbox_rate_ask"), Assert.Single(BaseAndroidPopup.Open).message);
        s.Do("answer yes");
        Assert.Equal(new[] { RateTool.Instance.AndtoidRateUrl }, Host.OpenedUrls);
    }

    [Fact]
    public void EveryplayRecordsTheRunAndSharesItFromGameOver()
    {
        var s = Menu(true);
        s.Do("click btn_everyplay_recording");
        // Turning recording on goes through one popup; the toggle shows on only after it is
        // answered yes.
        Assert.Single(BaseAndroidPopup.Open);
        s.Do("answer yes");
        Assert.Contains("toggles: btn_everyplay_recording on", s.Block());
        s.Do("click btn_play");
        s.Do("wait 4");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
        // The run ends in game over after 4 s, with one video and one thumbnail taken and the
        // thumbnail shown.
        Assert.Equal(1, Everyplay.VideosRecorded);
        Assert.Equal(1, Everyplay.ThumbnailsTaken);
        Assert.True(UIController.Instance.uiMenu.img_everyplay_thumb.enabled);
        s.Do("click btn_everyplay_share");
        Assert.Equal(new[] { "SharingModal" }, Everyplay.Shown);
    }

    [Fact]
    public void CollectionPictureGoesThroughThePopupToTheShareSheet()
    {
        var s = Menu();
        s.Do("click btn_collection");
        s.Do("click btn_collection_share");
        Assert.Contains("btn_share_ok", s.Block());
        s.Do("click btn_share_ok");
        var item = Assert.Single(NativeShare.Shared);
        // The shared picture is as wide as the screen; afterwards the collection screen stays and
        // the popup is gone.
        Assert.Equal(Screen.width, item.width);
        Assert.Contains("btn_collection_share", s.Block());
        Assert.DoesNotContain("btn_share_ok", s.Block());
    }

    [Fact]
    public void LeaderboardsAndAchievementsTellThePlayerToSignIn()
    {
        var s = Menu();
        s.Do("click btn_leaderboards");
        string title = LanguageManager.Instance.GetTextValue("msgbox_gamecenter_noauth_title_android");
        Assert.Equal(title, Assert.Single(BaseAndroidPopup.Open).title);
        s.Do("answer yes");
        s.Do("click btn_achievements");
        Assert.Equal(title, Assert.Single(BaseAndroidPopup.Open).title);
        s.Do("answer yes");

        // a completed level reports its achievement: not signed in, nothing happens
        WinLevel(s, "btn_play", 1);
        Assert.True(UIController.Instance.uiLevelComplete.gameObject.activeInHierarchy);
        Assert.Empty(BaseAndroidPopup.Open);
    }

    [Fact]
    public void RunEventsReachAnalyticsWithTheirParameters()
    {
        var s = Menu(true);
        s.Do("click btn_play");
        var started = Last(AnalyticsEvents.GAME_STARTED);
        Assert.Equal("Level_Tutorial", started.Parameters[AnalyticsParams.LEVEL_NAME]);
        Assert.Equal("Standart", started.Parameters[AnalyticsParams.GAME_MODE]);
        s.Do("swipe left");
        s.Do("wait 0.2");
        s.Do("swipe right");
        s.Do("wait 2");
        var died = Last(AnalyticsEvents.PLAYER_DIED).Parameters;
        Assert.Equal("Crashed", died[AnalyticsParams.DIED_CAUSE]);
        // The player swiped left, then right back into the middle column, so death is logged in
        // column 1 with "right" as the last swipe.
        Assert.Equal("1", died[AnalyticsParams.DIED_COL]);
        Assert.Equal("right", died[AnalyticsParams.DIED_LASTSWIPE]);
        Assert.InRange(int.Parse(died[AnalyticsParams.DIED_PERC]), 1, 99);
    }

    [Fact]
    public void BackKeyOnEachScreenAndPopup()
    {
        var s = Menu(true);
        s.Do("click btn_settings");
        s.Do("key Escape");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);

        // the share popup closes alone; then the collection goes back
        s.Do("click btn_collection");
        s.Do("click btn_collection_share");
        // The first Escape only closes the share popup and does not ask to quit; the second goes
        // back to MAIN.
        s.Do("key Escape");
        Assert.False(Host.QuitRequested);
        Assert.Equal(UIController.SCREEN_SKINS, UIController.Instance.Screen);
        Assert.DoesNotContain("btn_share_ok", s.Block());
        s.Do("key Escape");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);

        s.Do("click btn_play");
        s.Do("wait 0.5");
        s.Do("key Escape");
        Assert.Equal(UIController.SCREEN_PAUSE, UIController.Instance.Screen);
        s.Do("wait 0.5");
        // Escape on PAUSE, half a second in, returns to GAME. The run then ends within 6 s, and
        // Escape on game over is the one that asks to quit.
        s.Do("key Escape");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        s.Do("wait 6");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
        Assert.False(Host.QuitRequested);
        s.Do("key Escape");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void DebugSettingsAndDevPanelApplyTheirValues()
    {
        var s = Menu();
        s.Do("click btn_debug_settings");
        Assert.Equal("5", GameObject.Find("ed_player_speed").GetComponent<InputField>().text);
        s.Do("type ed_player_speed 9");
        s.Do("type ed_spawn_min_trurn_space 3");
        s.Do("click btn_settings_save");
        Assert.Equal(9f, GameController.Instance.skinsController.StartSpeed);
        // The value is cleared in memory, so the 9 seen after load must come from the saved file.
        SettingsStorage._["player_speed"] = 0f;
        Assert.True(SettingsStorage.load());
        Assert.Equal(9f, SettingsStorage._["player_speed"]);

        // No dev button exists until Boot.DevPanel opens it.
        Assert.Null(GameObject.Find("btn_dev"));
        Boot.DevPanel(s);
        s.Do("type ed_timeleft 100");
        s.Do("click btn_dev_apply");
        // 100 seconds entered; by the time of the check, 98 to 100 remain.
        Assert.InRange(GameSession.TimeLeft.TotalSeconds, 98, 100);

        s.Do("click btn_play");
        Assert.Equal(9f, GameController.Instance.player.Speed);
        // The saved speed and turn spacing are used by the next run.
        Assert.Equal(3, GameController.Instance.Spawn.Generator.FreeRowsForTurnCount);

        SettingsStorage.DeleteConfigFile();
        // With the config file deleted, load reports false.
        Assert.False(SettingsStorage.load());
    }
}
