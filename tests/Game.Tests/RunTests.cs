/*
 * Starts runs from the main screen of a later start and checks score, lanes, turns, death, replay,
 * pause and difficulty. MainWith writes the main skin to the prefs before the restart, then
 * confirms that MAIN is shown with that skin's player. Each test drives the Session with clicks,
 * waits and swipes, then reads UIController's screen, GameController's score, progress and saved
 * prefs, and the analytics events that FirebaseAnalytics records. Row lookups reuse
 * PlatformTests.Row.
 */
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using UnityStandIn;
using Xunit;

// the run: play, swipe, turn, die, play again, pause, difficulty (jobs 3 to 9)
public class RunTests
{
    /// <summary>
    /// The same skin IDs PlatformTests uses; each test picks its level by one of them.
    /// </summary>
    const int Cube = 0, Sunset = 1;

    // a later start on a device whose main skin (the claw machine's pick, its time left) is the given skin
    static Session MainWith(int skinId)
    {
        var s = Boot.WithFirstSkin();
        // Written before Boot.Again, so the restarted game picks this skin as its main skin.
        PlayerPrefs.SetInt("LastMainSkinID", skinId);
        s = Boot.Again(s);
        // Fails early if the restart did not land on MAIN with the requested skin.
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Equal(skinId, GameController.Instance.player.ID);
        return s;
    }

    static Player Runner
    {
        get { return GameController.Instance.player; }
    }

    static void WaitForDeath(Session s)
    {
        // Waits at most 200 steps of 0.05 s (10 s), then fails the test if the player still lives.
        for (int i = 0; i < 200 && !Runner.IsDead; i++)
        {
            s.Do("wait 0.05");
        }
        Assert.True(Runner.IsDead);
    }

    static string DeathCause()
    {
        // Last throws InvalidOperationException when no player-died event has been logged. The
        // latest such event is the one read.
        return FirebaseAnalytics.LoggedEvents.Last(e => e.Name == AnalyticsEvents.PLAYER_DIED).Parameters[AnalyticsParams.DIED_CAUSE];
    }

    [Fact]
    public void PlayFromMainRunsOverStreamingRowsScoringOneEveryFiveRows()
    {
        var s = MainWith(Cube);
        var game = GameController.Instance;
        s.Do("click btn_play");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);

        s.Do("wait 4.5");
        Assert.False(Runner.IsDead);
        Assert.InRange(Runner.transform.position.x, 21f, 23f);
        // The first four rows score nothing. Standing on row 27 gives 23 rows passed and 23 / 5 =
        // 4 points by integer division.
        int passed = Runner.currentRow.ID - 4;
        Assert.InRange(game.Score, 4, 5);
        Assert.Equal(passed / 5, game.Score);
        // Progress is the current row ID divided by the level length, compared to three decimals.
        Assert.Equal(Runner.currentRow.ID / (float)Runner.level.Length, game.Progress, 3);

        // rows behind went back to the pool and came out again ahead
        var rows = game.Spawn.Container.GetComponentsInChildren<PlatformsRow>();
        // The container always holds exactly the prespawned number of rows. A lowest ID above 0
        // shows that row 0 was recycled, and a highest ID above the count shows that new rows were
        // spawned.
        Assert.Equal(game.Spawn.PrespawnRowsCount, rows.Length);
        Assert.True(rows.Min(r => r.ID) > 0);
        Assert.True(rows.Max(r => r.ID) > game.Spawn.PrespawnRowsCount);
        // The scene may hold up to two row objects more than the container.
        Assert.InRange(Host.SceneObjects().Count(g => g.GetComponent<PlatformsRow>() != null), rows.Length, rows.Length + 2);
    }

    [Fact]
    public void SwipesChangeTheLaneAndStopAtTheEdge()
    {
        var s = MainWith(Cube);
        s.Do("click btn_play");
        s.Do("wait 0.2");
        s.Do("swipe left");
        Assert.Equal(2, Runner.CurrentCol);
        // Swiping left gives column 2 at z 1, and a second left swipe stays at that edge. Swiping
        // right returns to column 1 at z 0.
        Assert.Equal(1f, Runner.transform.position.z, 2);

        s.Do("swipe left");
        Assert.Equal(2, Runner.CurrentCol);
        Assert.Equal(1f, Runner.transform.position.z, 2);

        s.Do("swipe right");
        Assert.Equal(1, Runner.CurrentCol);
        Assert.Equal(0f, Runner.transform.position.z, 2);
        Assert.False(Runner.IsDead);
    }

    [Fact]
    public void TheTrackTurnsAndThePlayerAndCameraTurnWithIt()
    {
        // Level_Sunset turns right (the track runs -z), then back (+x); its discrete bridge wants a swipe left
        var s = MainWith(Sunset);
        var game = GameController.Instance;
        s.Do("click btn_play");
        // The swipe left comes 10.5 s in, in time for the discrete bridge; 0.85 s later the track
        // still runs along +x.
        s.Do("wait 10.5");
        s.Do("swipe left");
        s.Do("wait 0.85");
        Assert.Equal(Vector3.right, Runner.MovingDirection);
        var offset = game.mainCamera.offset;

        s.Do("wait 2");
        Assert.False(Runner.IsDead);
        Assert.Equal(Vector3.back, Runner.MovingDirection);
        // Running toward -z means the player is turned 90 degrees about y.
        Assert.Equal(90f, Runner.transform.rotation.eulerAngles.y, 1);
        Assert.Equal(Vector3.back, Runner.currentRow.Direction);
        Assert.True(Runner.transform.position.z < -2f);
        Assert.NotEqual(offset, game.mainCamera.offset);
        // The camera's offset has changed with the turn, and the camera keeps within 5 units of
        // the player plus that new offset.
        Assert.True(Vector3.Distance(game.mainCamera.transform.position, Runner.transform.position + game.mainCamera.offset) < 5f);

        s.Do("wait 2.5");
        Assert.Equal(Vector3.right, Runner.MovingDirection);
        // Two turns so far: the one to -z and the one back to +x.
        Assert.Equal(2, Runner.DirChanged);
    }

    [Fact]
    public void DeathOnABarrierEndsInGameOverAndSavesBestScoreAndDistanceForTheNextStart()
    {
        var s = MainWith(Cube);
        s.Do("click btn_play");
        WaitForDeath(s);
        Assert.Equal("Crashed", DeathCause());
        // stopped in front of the wall of row 42, risen from the track
        Assert.InRange(Runner.transform.position.x, 37f, 38f);
        var wall = PlatformTests.Row(42).Platforms[1];
        Assert.True(wall.IsBarrier && wall.transform.position.y > 0.1f);
        // The game-over screen is not up 0.42 s after death but is by 0.52 s.
        s.Do("wait 0.42");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        s.Do("wait 0.1");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);

        // the wall of Level_Cube stands in row 42: 37 rows after the four safe ones, 7 points
        Assert.Equal(7, PlayerPrefs.GetInt(GameController.PREFS_HIGHSCORE));
        Assert.Equal(37, GameController.Instance.TotalRowsPassedCount);

        // After a restart, the distance total is read back from storage and MAIN shows "(best 7)".
        s = Boot.Again(s);
        Assert.Equal(37, GameController.Instance.TotalRowsPassedCount);
        Assert.Contains("(best 7)", s.Block());
    }

    [Fact]
    public void AGapDropsThePlayerWhoDiesFallingAndCannotPauseAnymore()
    {
        // past the wall of Level_Cube in column 0, its gap in column 0
        var s = MainWith(Cube);
        s.Do("click btn_play");
        s.Do("wait 6.5");
        // At 6.5 s the swipe right into column 0 clears the wall but leads into the gap of that
        // column.
        s.Do("swipe right");
        WaitForDeath(s);
        Assert.Equal(0, Runner.CurrentCol);
        Assert.InRange(Runner.transform.position.x, 45f, 49f);
        float y = Runner.transform.position.y;
        // Once the player is dead, the pause button no longer opens PAUSE; the screen stays GAME
        // while he keeps falling by more than 1.
        s.Do("click btn_pause");
        s.Do("wait 1.1");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        Assert.True(Runner.transform.position.y < y - 1f);
        Assert.Equal("Fell", DeathCause());
        s.Do("wait 0.25");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
    }

    [Fact]
    public void BestScoreKeepsTheBestRunAndTheDistanceAddsUp()
    {
        var s = MainWith(Cube);
        s.Do("click btn_play");
        s.Do("wait 9");
        Assert.Equal(7, PlayerPrefs.GetInt(GameController.PREFS_HIGHSCORE));
        // The first run died at the wall for 7 points. The second run, quit after 2 s, adds 10
        // rows to the total without lowering the best score.
        s.Do("click btn_replay");
        s.Do("wait 2");
        s.Do("click btn_pause");
        s.Do("wait 0.5");
        s.Do("click btn_pause_menu");
        Assert.Equal(7, PlayerPrefs.GetInt(GameController.PREFS_HIGHSCORE));
        Assert.Equal(37 + 10, GameController.Instance.TotalRowsPassedCount);
    }

    [Fact]
    public void GameOverLeadsToAnotherRunOrBackToMain()
    {
        var s = MainWith(Cube);
        s.Do("click btn_play");
        // Swiping right at once puts the player in a lane that kills him within 2 s.
        s.Do("swipe right");
        s.Do("wait 2");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
        Assert.Contains("lbl_gameover_hint: Complete the level to keep Cube", s.Block());

        s.Do("click btn_replay");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        Assert.Equal(0, GameController.Instance.Score);
        // Replay resets the score and puts the player back at the start position in the middle
        // column.
        Assert.Equal(GameController.Instance.playerPos, Runner.transform.position);
        Assert.Equal(1, Runner.CurrentCol);
        s.Do("wait 1");
        Assert.False(Runner.IsDead);
        Assert.InRange(Runner.transform.position.x, 4f, 6f);

        s.Do("swipe right");
        s.Do("wait 2");
        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
        // the hint follows a language changed from the game over
        s.Do("click btn_settings");
        s.Do("click btn_languages");
        s.Do("click btn_ru");
        s.Do("click btn_languages_close");
        s.Do("click btn_settings_back");
        Assert.Contains("lbl_gameover_hint: Пройди уровень, чтобы оставить Cube [font Cyrillic]", s.Block());
        s.Do("click btn_menu");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Contains("btn_play", s.Block());
        // Going back to the menu leaves the player alive again.
        Assert.False(Runner.IsDead);
    }

    [Fact]
    public void PauseStopsTheRunAndResumeGoesOnAfterTheCalldown()
    {
        var s = MainWith(Cube);
        s.Do("click btn_play");
        s.Do("wait 0.5");
        s.Do("click btn_pause");
        Assert.Equal(UIController.SCREEN_PAUSE, UIController.Instance.Screen);
        Vector3 at = Runner.transform.position;
        s.Do("wait 1");
        s.Do("swipe left");
        // While paused, the swipe changes neither the position nor the lane.
        Assert.Equal(at, Runner.transform.position);
        Assert.Equal(1, Runner.CurrentCol);

        s.Do("click btn_resume");
        // Resume starts a countdown: 3.2 s later the game is still paused and the player has not
        // moved. By 3.7 s the run goes on at a time scale of 1.
        s.Do("wait 3.2");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        Assert.True(GameController.Instance.IsGamePaused);
        Assert.Equal(at, Runner.transform.position);
        s.Do("wait 0.5");
        Assert.False(GameController.Instance.IsGamePaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Runner.transform.position.x > at.x + 1f);
    }

    [Fact]
    public void TheAppGoingAwayPausesTheRunWhenItComesBack()
    {
        // the back key's pause is in SettingsTests.BackKeyOnEachScreenAndPopup
        var s = MainWith(Cube);
        s.Do("click btn_play");
        s.Do("wait 0.5");
        // Losing focus keeps the GAME screen; only coming back opens PAUSE.
        s.Do("app pause");
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        s.Do("app resume");
        Assert.Equal(UIController.SCREEN_PAUSE, UIController.Instance.Screen);
        Assert.True(GameController.Instance.IsGamePaused);
    }

    [Fact]
    public void PauseLeadsToMain()
    {
        var s = MainWith(Cube);
        s.Do("click btn_play");
        s.Do("wait 1");
        s.Do("click btn_pause");
        s.Do("wait 0.5");
        s.Do("click btn_pause_menu");
        s.Do("wait 1.5");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        // The short run's single point is saved as the best score when it is left through the
        // pause menu, and the player is back at the start position.
        Assert.Equal(1, PlayerPrefs.GetInt(GameController.PREFS_HIGHSCORE));
        Assert.Equal(GameController.Instance.playerPos, Runner.transform.position);
    }

    [Fact]
    public void SpeedAndBarrierProbabilityRiseEveryDelayAndANewRunStartsFromTheBase()
    {
        var s = MainWith(Sunset);
        var game = GameController.Instance;
        // The base values are taken before play. At 9.8 s nothing has risen yet; by 10.2 s speed
        // and barrier probability have each risen once by their increment.
        float speed = game.skinsController.StartSpeed, probability = (float)SettingsStorage._["spawn_prob"];
        s.Do("click btn_play");
        s.Do("wait 9.8");
        Assert.Equal(speed, Runner.Speed);
        Assert.Equal(probability, game.Spawn.Generator.BarrierProbability);
        s.Do("wait 0.4");
        Assert.Equal(speed + game.incPlayerSpeed, Runner.Speed);
        Assert.Equal(probability + game.incSpawnProb, game.Spawn.Generator.BarrierProbability, 5);

        s.Do("click btn_pause");
        s.Do("wait 0.5");
        s.Do("click btn_pause_menu");
        s.Do("wait 1.5");
        // A new run from MAIN starts again from the base speed and probability.
        s.Do("click btn_play");
        Assert.Equal(speed, Runner.Speed);
        Assert.Equal(probability, game.Spawn.Generator.BarrierProbability);
    }
}
