/*
 * Tests that play the tutorial level with the first skin and check its hints, crystals and
 * level-complete flow. They drive a Session through timed commands and then assert on the game's
 * singletons, the saved PlayerPrefs values and the text block the session prints. Each test starts
 * from Boot.WithFirstSkin, so it begins on the new-skin screen of a fresh save. Boot.Again
 * restarts on the same save folder to check what a later launch reads back. The waits add up along
 * each test, so changing one shifts every later check.
 */
using UnityEngine;
using UnityStandIn;
using Xunit;

// jobs 10-12: the tutorial level, its crystals and the level complete, played as the first skin after a fresh start
public class LevelTests
{
    // from NEW_SKIN: the swipe each hint of the tutorial level shows, then on to the finish
    static void PlayTutorialToTheFinish(Session s)
    {
        // The hint appears about 1.2 s after play starts; each swipe matches the hint shown at
        // that moment, and the last wait lets the run reach the finish line.
        s.Do("click btn_newskin_play_first");
        s.Do("wait 1.2");
        s.Do("swipe left");
        s.Do("wait 2");
        s.Do("swipe right");
        s.Do("wait 4.5");
    }

    /// <summary>
    /// A crystal counts as lit only when its sprite is the panel's own spr_crystal reference.
    /// </summary>
    static int LitCrystals(UIPanelCrystals panel)
    {
        int lit = 0;
        foreach (var c in panel.Crystals)
        {
            // Reference equality with spr_crystal, so a different Sprite asset that looks the same
            // would not count.
            if (c.sprite == panel.spr_crystal) lit++;
        }
        return lit;
    }

    [Fact]
    public void TutorialHintsWaitForTheSwipeTheyShowAndAreNotShownOnceCompleted()
    {
        var s = Boot.WithFirstSkin();
        var ui = UIController.Instance;
        var player = GameController.Instance.player;
        s.Do("click btn_newskin_play_first");
        s.Do("wait 1.2");
        Assert.True(ui.IsTutorialShown);
        Assert.True(GameController.Instance.IsGamePaused);
        // While the hint waits for its swipe, the whole game is frozen through timeScale 0, not
        // only the player.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("TutorialSwipeLeft", Host.AnimatorClip(ui.ui_tutorial.GetComponent<Animator>()));
        Assert.Contains("lbl_tutorial: Swipe to change lane", s.Block());

        // The wrong swipe leaves the hint up, yet the player still changes lane (column 1).
        s.Do("swipe right");
        Assert.True(ui.IsTutorialShown);
        Assert.Equal(1, player.CurrentCol);

        // Only the swipe the hint shows closes it and unpauses the game; here the player moves
        // from column 1 to column 2.
        s.Do("swipe left");
        Assert.False(ui.IsTutorialShown);
        Assert.False(ui.ui_tutorial.activeSelf);
        Assert.False(GameController.Instance.IsGamePaused);
        Assert.Equal(2, player.CurrentCol);

        s.Do("wait 2");
        Assert.Equal("TutorialSwipeRight", Host.AnimatorClip(ui.ui_tutorial.GetComponent<Animator>()));
        s.Do("swipe right");
        Assert.Equal(1, player.CurrentCol);
        // The completion flag is saved only when the level ends, not when the last hint is
        // answered.
        Assert.False(PlayerPrefsX.GetBool("IsTutorialCompleted"));
        s.Do("wait 4.5");
        Assert.True(PlayerPrefsX.GetBool("IsTutorialCompleted"));

        s = Boot.Again(s);
        // On a later launch with the same save, the tutorial is not offered and control is not
        // disabled.
        Assert.False(GameController.Instance.CanTutorialBeShown);
        Assert.False(GameController.Instance.player.DisableControl);
    }

    [Fact]
    public void LevelCrystalsAreCollectedKeptForTheSkinAndShownInItsPanels()
    {
        var s = Boot.WithFirstSkin();
        PlayTutorialToTheFinish(s);
        var skin = GameSession.Instance.CurrentSkinPrefab;
        // The tutorial run picks up exactly 3 crystals, and the save stores them as the entry
        // "300:7" (skin ID 300 paired with the position value).
        Assert.Equal(3u, GameController.Instance.coinsCollectCounterCnt);
        Assert.Equal(3u, skin.CollectedCrystalsMax);
        Assert.Equal(7u, skin.CollectedCrystalsPos);
        Assert.Contains("300:7", PlayerPrefsX.GetStringArray("SkinsCrystals", "", 0));

        var panel = UIController.Instance.uiLevelComplete.uiCrystals;
        s.Do("wait 1.2");
        // 1.2 s after the finish, the panel shows none lit and has 3 unlocks queued; 1.8 s later
        // all three are lit and the particle effect plays.
        Assert.Equal(0, LitCrystals(panel));
        Assert.Equal(3, panel.WaitingUnlocks);
        s.Do("wait 1.8");
        Assert.Equal(3, LitCrystals(panel));
        Assert.True(panel.psCrystal.isPlaying);

        s.Do("wait 1");
        var inCollection = UIController.Instance.uiCollection.Container.GetComponentInChildren<UIPanelCrystals>();
        Assert.Equal(3, LitCrystals(inCollection));

        s = Boot.Again(s);
        skin = GameController.Instance.skinsController.FindSkinByID(300);
        Assert.Equal(3u, skin.CollectedCrystalsMax);

        // a replay that takes none keeps them
        GameController.Instance.skinsController.SetSkinCrystals(skin, 0, 0);
        // A later result with no crystals does not lower the stored maximum or change the saved
        // entry.
        Assert.Equal(3u, skin.CollectedCrystalsMax);
        Assert.Contains("300:7", PlayerPrefsX.GetStringArray("SkinsCrystals", "", 0));
    }

    [Fact]
    public void LevelCompleteOfTheMainSkinShowsTheCollectionUnlockingIt()
    {
        var s = Boot.WithFirstSkin();
        PlayTutorialToTheFinish(s);
        var ui = UIController.Instance;
        Assert.Equal(UIController.SCREEN_LEVELCOMPLETE, ui.Screen);
        // Pausing and resuming the app must not move the UI off the level-complete screen.
        s.Do("app pause");
        s.Do("app resume");
        Assert.Equal(UIController.SCREEN_LEVELCOMPLETE, ui.Screen);
        Assert.Equal(new[] { 300 }, PlayerPrefsX.GetIntArray("UnlockedSkins", -1, 0));
        Assert.Equal(1, GameController.Instance.LevelsCompletedCount);

        s.Do("wait 1.5");
        Assert.True(ui.uiLevelComplete.gameObject.activeInHierarchy);
        Assert.Contains("lbl_complete_skinname: Tutor", s.Block());

        // The timings add up along this test: 1.5 s until the level-complete panel, 2.5 s more
        // until the skins screen, and 4.5 s more until the counter reaches "01".
        s.Do("wait 2.5");
        Assert.Equal(UIController.SCREEN_SKINS, ui.Screen);
        Assert.False(ui.uiLevelComplete.gameObject.activeInHierarchy);
        Assert.False(ui.uiCollection.btn_back.gameObject.activeSelf);
        Assert.Equal("00", ui.uiCollection.lbl_unlockedCount.text);

        s.Do("wait 4.5");
        Assert.Equal("01", ui.uiCollection.lbl_unlockedCount.text);
        Assert.Contains("btn_collection_gacha", s.Block());

        // the next pick is still locked: its icon in the collection gets no crystals panel
        s.Do("click btn_collection_gacha");
        s.Do("wait 5");
        s.Do("click btn_newskin_collection");
        // Selects the collection icon whose ID matches the new main skin chosen by the gacha.
        var pick = System.Array.Find(ui.uiCollection.Container.GetComponentsInChildren<Player>(), p => p.ID == GameSession.Instance.MainSkinPrefab.ID);
        Assert.Null(pick.GetComponentInChildren<UIPanelCrystals>());
    }

    [Fact]
    public void LevelCompleteOfAnotherSkinShowsItsSkinPageAndIsNotCounted()
    {
        var s = Boot.WithFirstSkin();
        PlayTutorialToTheFinish(s);
        // The 8.5 s equals the 1.5 + 2.5 + 4.5 s of the previous test, which is enough for the
        // collection's gacha button to appear.
        s.Do("wait 8.5");
        s.Do("click btn_collection_gacha");
        s.Do("wait 5");
        Assert.NotEqual(300, GameSession.Instance.MainSkinPrefab.ID);
        s.Do("click btn_newskin_collection");
        s.Do("click PlayerTutor(Clone)");
        s.Do("wait 1");
        s.Do("click btn_skinpage_play");
        s.Do("click btn_play");
        s.Do("wait 0.8");
        s.Do("swipe left");
        s.Do("wait 1.2");
        s.Do("swipe right");
        s.Do("wait 5");

        Assert.Equal(UIController.SCREEN_SKINPAGE, UIController.Instance.Screen);
        Assert.Contains("lbl_skinpage_title: Tutor", s.Block());
        // Replaying an already unlocked skin ends on its skin page, and the completed-level count
        // stays at 1.
        Assert.Equal(1, GameController.Instance.LevelsCompletedCount);
    }
}
