/*
 * Checks both kinds of start. A fresh boot lands on the init screen with no main skin. Booting
 * again after WithFirstSkin lands on the main screen with the tutorial skin as both player and
 * main skin, its timer and the saved best score.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartShowsTheFirstScreenWithItsPlayButton()
    {
        var s = Boot.Fresh();
        Assert.Equal(UIController.SCREEN_INIT, UIController.Instance.Screen);
        Assert.Contains("buttons: btn_first_play", s.Block());
        Assert.Null(GameSession.Instance.MainSkinPrefab);
    }

    [Fact]
    public void LaterStartShowsTheMainSkinItsTimerAndBestScore()
    {
        var s = Boot.WithFirstSkin();
        Assert.Equal(UIController.SCREEN_NEWSKIN, UIController.Instance.Screen);
        // The score is written before the restart so the main screen reads it at startup; the
        // timer label must read 03 or 04 minutes.
        PlayerPrefs.SetInt(GameController.PREFS_HIGHSCORE, 12);

        s = Boot.Again(s);
        s.Do("wait 1");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Equal(GameSession.Instance.TutorialSkinID, GameController.Instance.player.ID);
        Assert.Equal(GameSession.Instance.TutorialSkinID, GameSession.Instance.MainSkinPrefab.ID);
        var block = s.Block();
        Assert.Matches("lbl_title_time: 0[34]:[0-5][0-9]", block);
        Assert.Contains("(best 12)", block);
        Assert.Contains("btn_play", block);
    }
}
