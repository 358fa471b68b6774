/*
 * Drives the skins collection, the skin page and the skins machine through a booted Session,
 * sending UI commands with Do and reading the rendered screen text with Block. Saved writes the
 * main skin, its expiry and the unlocked list into the prefs of a fresh boot, then starts again so
 * the game loads them. After each step the tests read the UIController, GameController and
 * GameSession singletons. Waits come before screen checks wherever a transition is animated.
 */
using System;
using Firebase.Analytics;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class SkinTests
{
    // the next start after a session that left this main skin, its time and these unlocked skins
    static Session Saved(int mainSkinID, double minutesLeft, params int[] unlocked)
    {
        // The prefs are written into the fresh boot's session and only take effect through
        // Boot.Again, which starts the game again on top of it.
        var s = Boot.Fresh();
        PlayerPrefs.SetInt("LastMainSkinID", mainSkinID);
        // The expiry is built from GameSession.NowTime, the game's own clock, so minutesLeft
        // counts against the clock the game checks; a negative value, such as -1, saves an already
        // expired skin.
        PlayerPrefs.SetString("SkinExpireTime", GameSession.NowTime().AddMinutes(minutesLeft).ToString());
        // With no unlocked arguments this saves an empty list, as Saved(0, 3) does.
        PlayerPrefsX.SetIntArray("UnlockedSkins", unlocked);
        return Boot.Again(s);
    }

    [Fact]
    public void CollectionOpensFromMainPagesCountsAndOpensTheTappedSkinsPage()
    {
        // Main skin 2 with three minutes left and only skin 1 unlocked, so the counters read 07 in
        // total and 01 unlocked, padded to two digits.
        var s = Saved(2, 3, 1);
        s.Do("click btn_collection");
        Assert.Equal(UIController.SCREEN_SKINS, UIController.Instance.Screen);
        var block = s.Block();
        Assert.Contains("lbl_totalCount: 07", block);
        Assert.Contains("lbl_unlockedCount: 01", block);

        // currentValue is the page index and smoothValue its animated position; after one second
        // of waiting it should sit between 0.9 and 1.1.
        var pages = UIController.Instance.uiCollection.swipeCtrl;
        s.Do("swipe left");
        s.Do("wait 1");
        Assert.Equal(1, pages.currentValue);
        Assert.InRange(pages.smoothValue, 0.9f, 1.1f);
        s.Do("swipe right");
        Assert.Equal(0, pages.currentValue);

        // the main skin's icon: the hidden game player has the same name
        s.Do("click PlayerMoon(Clone)");
        // The 0.6 second waits let the page transition finish before Screen is checked.
        s.Do("wait 0.6");
        Assert.Equal(UIController.SCREEN_SKINPAGE, UIController.Instance.Screen);
        Assert.Contains("lbl_skinpage_title: Moon", s.Block());

        s.Do("click btn_skinpage_back");
        s.Do("wait 0.6");
        Assert.Equal(UIController.SCREEN_SKINS, UIController.Instance.Screen);
        s.Do("click btn_collection_back");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
    }

    [Fact]
    public void CollectionFromPauseOrGameOverReturnsToMainOrGameOver()
    {
        var s = Saved(0, 3);
        s.Do("click btn_play");
        s.Do("wait 1");
        s.Do("click btn_pause");
        s.Do("wait 0.5");
        s.Do("click btn_pause_collection");
        s.Do("wait 1");
        Assert.Equal(UIController.SCREEN_SKINS, UIController.Instance.Screen);
        // The game over menu must stay hidden behind a collection opened from pause, and backing
        // out goes to the main screen, not back into the paused run.
        Assert.False(UIController.Instance.ui_menu_gameover.activeInHierarchy);
        s.Do("click btn_collection_back");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);

        // the cube's level has barriers in column 0 near its start
        s.Do("click btn_play");
        s.Do("swipe right");
        s.Do("wait 3");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
        // Opened from game over, the collection's back button returns to game over, where the
        // replay button shows, unlike the pause case above.
        s.Do("click btn_backToCollection");
        Assert.Equal(UIController.SCREEN_SKINS, UIController.Instance.Screen);
        s.Do("click btn_collection_back");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
        Assert.Contains("btn_replay", s.Block());
    }

    [Fact]
    public void SkinPagePlaysAnUnlockedSkinInFreeModeThenGoesBackToTheMainSkin()
    {
        var s = Saved(0, 3, 1);
        s.Do("click btn_collection");
        s.Do("click PlayerSunset(Clone)");
        s.Do("wait 0.6");
        // Playing from the skin page swaps the player to skin 1 but leaves MainSkinPrefab at 0, so
        // free mode does not change the main skin.
        s.Do("click btn_skinpage_play");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Equal(1, GameController.Instance.player.ID);
        Assert.Equal(0, GameSession.Instance.MainSkinPrefab.ID);

        // btn_gacha ends free mode: the player goes back to ID 0 and the main skin loop flag is
        // set.
        s.Do("click btn_gacha");
        s.Do("wait 0.6");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Equal(0, GameController.Instance.player.ID);
        Assert.True(GameSession.IsPlayingMainSkinLoop);
    }

    [Fact]
    public void SkinPageBuyIsUnpaidAndLeavesTheSkinLockedShareHandsOnTheSkinsPicture()
    {
        var s = Saved(0, 3, 1);
        s.Do("click btn_collection");
        s.Do("click PlayerMoon(Clone)");
        s.Do("wait 0.6");
        // Moon, ID 2, is locked here, so its page offers no play button.
        Assert.DoesNotContain("btn_skinpage_play", s.Block());
        // Buying registers the skin_moon product and opens one popup, but no purchase completes,
        // so skin 2 stays locked and the saved list is still just 1.
        s.Do("click btn_skinpage_buy");
        Assert.Contains("skin_moon", AndroidInAppPurchaseManager.AddedProducts);
        Assert.Single(BaseAndroidPopup.Open);
        Assert.False(GameController.Instance.skinsController.FindSkinByID(2).IsUnlocked);
        Assert.Equal(new[] { 1 }, PlayerPrefsX.GetIntArray("UnlockedSkins", -1, 0));
        // Answering closes the popup before navigating on.
        s.Do("answer yes");

        s.Do("click btn_skinpage_back");
        s.Do("wait 0.6");
        s.Do("click PlayerSunset(Clone)");
        s.Do("wait 0.6");
        // Sunset is unlocked; sharing hands exactly one picture to NativeShare, as wide as the
        // screen.
        s.Do("click btn_skinpage_share");
        var shared = Assert.Single(NativeShare.Shared);
        Assert.Equal(Screen.width, shared.width);
    }

    [Fact]
    public void SkinsMachinePicksANewMainSkinWhenTimeIsUpAndPlaysItWithAFreshTimer()
    {
        // Main skin 0 ran out a minute ago, so the roll button starts the machine.
        var s = Saved(0, -1);
        // twenty Normal drops before: the history keeps the last twenty, this one among them
        PlayerPrefsX.SetIntArray("skinsrandomizer_lastskins", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 });
        // The machine screen shows first, and three seconds later the new skin screen.
        s.Do("click btn_skinRoll");
        Assert.Equal(UIController.SCREEN_MACHINE, UIController.Instance.Screen);
        s.Do("wait 3");
        Assert.Equal(UIController.SCREEN_NEWSKIN, UIController.Instance.Screen);
        var pick = GameSession.Instance.MainSkinPrefab;
        // The pick is a locked skin other than 0, and it is saved as LastMainSkinID for the next
        // start.
        Assert.NotEqual(0, pick.ID);
        Assert.False(pick.IsUnlocked);
        Assert.Equal(pick.ID, PlayerPrefs.GetInt("LastMainSkinID"));
        // IsTimeLeft is false and more than 170 seconds remain, which shows a fresh timer was
        // started.
        Assert.False(GameSession.IsTimeLeft);
        Assert.True(GameSession.TimeLeft.TotalSeconds > 170);
        // The history stays at twenty entries and ends with the pick's rating, so the oldest entry
        // was dropped.
        var history = PlayerPrefsX.GetIntArray("skinsrandomizer_lastskins", 0, 0);
        Assert.Equal(20, history.Length);
        Assert.Equal((int)pick.Rating, history[19]);

        s.Do("click btn_newskin_play_first");
        s.Do("wait 0.6");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        Assert.Equal(pick.ID, GameController.Instance.player.ID);
    }

    [Fact]
    public void SkinsMachineHoldsBackAnExtremeSkinDroppedTooSoonAfterTheLast()
    {
        // Hard completed, Extreme not, and the last drop was Extreme: the pick Abyss (Extreme, among the locked Cube,
        // Moon and Abyss) gives way to one of the lowest rating left
        var s = Saved(1, -1, 1, 3, 5, 300);
        PlayerPrefsX.SetBool(SkinRandomizer.PLAYER_COMPLETED_HARD, true);
        PlayerPrefs.SetInt("SkinMachuneFirstSkinsIDsIndex", 1);
        PlayerPrefsX.SetIntArray("skinsrandomizer_lastskins", new[] { (int)SkinRating.Extreme });
        s.Do("click btn_skinRoll");
        s.Do("wait 3");
        // The outcome checked is that Cube, ID 0, becomes the main skin.
        Assert.Equal(0, GameSession.Instance.MainSkinPrefab.ID);
    }

    [Fact]
    public void NewPickFromTheCollectionRunsTheMachineOrSaysComingSoonWhenAllAreUnlocked()
    {
        // With the main skin expired, the collection's new pick button opens the machine, hides
        // the collection and starts the claw on a clip whose name begins with Grab.
        var s = Saved(0, -1);
        s.Do("click btn_collection");
        s.Do("click btn_collection_gacha");
        Assert.Equal(UIController.SCREEN_MACHINE, UIController.Instance.Screen);
        Assert.False(UIController.Instance.uiCollection.gameObject.activeSelf);
        Assert.StartsWith("Grab", Host.AnimatorClip(UIController.Instance.uiSkinsMachineCotrnol.claw.anim));

        // Every skin from 0 to 5, plus 300, is unlocked, so both roll buttons show the coming soon
        // popup instead, the main skin stays 0 and the popup's analytics event is logged.
        s = Saved(0, -1, 0, 1, 2, 3, 4, 5, 300);
        s.Do("click btn_skinRoll");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.True(UIController.Instance.popup_comingsoon.gameObject.activeSelf);
        s.Do("click btn_comingsoon_close");
        s.Do("click btn_collection");
        s.Do("click btn_collection_gacha");
        Assert.True(UIController.Instance.popup_comingsoon.gameObject.activeSelf);
        Assert.Equal(0, GameSession.Instance.MainSkinPrefab.ID);
        Assert.Contains(FirebaseAnalytics.LoggedEvents, e => e.Name == AnalyticsEvents.POPUP_COMING_SOON);
    }
}
