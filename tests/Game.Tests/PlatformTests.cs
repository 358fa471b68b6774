/*
 * Plays levels from a fresh start through a Session, stepping time with "wait" commands and
 * changing lanes with swipes, then checks the player and the platforms of given rows. Play and
 * Endless build the session: Play starts a chosen skin's level, and Endless starts the endless
 * skin with immortality turned on. RunTo and RunToX step time until a row ID or an x position is
 * reached. Row and In look up rows among the spawner container's children and components inside
 * those rows. Every check reads GameController.Instance and its player, so the helpers only mean
 * something once a session has started a run.
 */
using UnityEngine;
using Xunit;

// the platform kinds of the example's levels acting on the player (jobs 13 to 27); the rows are those the
// header of example/WorldLevels.cs counts (a row lies at x = row - 4 on a level's first straight)
public class PlatformTests
{
    /// <summary>
    /// Skin IDs passed to ChangeSkin or stored as LastMainSkinID; each one picks the level a test
    /// plays.
    /// </summary>
    const int Cube = 0, Sunset = 1, Moon = 2, Rain = 3, Comet = 5;

    // a skin's level from its start: the new skin screen of a first start, the skin changed as the skin page
    // does it, then the play button
    static Session Play(int skin)
    {
        var s = Boot.WithFirstSkin();
        // The skin is changed before the play button is clicked, so the run starts with this
        // skin's level rather than the first skin's.
        GameController.Instance.ChangeSkin(skin);
        s.Do("click btn_newskin_play_first");
        return s;
    }

    // the endless skin (no level) as the main skin of a later start, made immortal on the dev panel so that it runs
    // straight through the random track (Host.Reset seeds the random: the track is the same at every run)
    static Session Endless()
    {
        var s = Boot.Fresh();
        // Both prefs are written before Boot.Again, so the restarted game reads them. The expiry
        // lies three minutes ahead, so the skin still has time left when the restart checks it.
        PlayerPrefs.SetInt("LastMainSkinID", Comet);
        PlayerPrefs.SetString("SkinExpireTime", GameSession.NowTime().AddMinutes(3).ToString());
        s = Boot.Again(s);
        // The immortality checkbox only takes effect once apply is clicked, and both happen before
        // play, so the run starts immortal.
        Boot.DevPanel(s);
        s.Do("click cb_immortality");
        s.Do("click btn_dev_apply");
        s.Do("click btn_play");
        return s;
    }

    static Player P
    {
        // Reads the controller's player on every access, so it follows whichever player object the
        // controller holds at that moment.
        get { return GameController.Instance.player; }
    }

    static void RunTo(Session s, int row)
    {
        // Stops once the player is on the given row or beyond, dies, or the game is over, and
        // after at most 600 steps of 0.05 s (30 s of waits). A row the run never reaches, such as
        // 1000 in the bonus test, makes it run until the bonus rows, whose IDs lie above 1000,
        // come up.
        for (int i = 0; i < 600 && !P.IsDead && !GameController.Instance.IsGameOvered && P.currentRow.ID < row; i++)
        {
            s.Do("wait 0.05");
        }
    }

    static void RunToX(Session s, float x)
    {
        // Unlike RunTo, this loop ignores game over and stops only on death, on reaching x, or
        // after the same 600-step cap.
        for (int i = 0; i < 600 && !P.IsDead && P.transform.position.x < x; i++)
        {
            s.Do("wait 0.05");
        }
    }

    internal static PlatformsRow Row(int id)
    {
        // GetComponentsInChildren without includeInactive only returns active rows. A row that has
        // gone back to the pool, or was never spawned, gives null.
        foreach (var r in GameController.Instance.Spawn.Container.GetComponentsInChildren<PlatformsRow>())
        {
            if (r.ID == id)
            {
                return r;
            }
        }
        return null;
    }

    static T In<T>(int row) where T : Component
    {
        // Returns the first T found in the row's hierarchy. It throws NullReferenceException when
        // Row finds no active row with that ID.
        return Row(row).GetComponentInChildren<T>();
    }

    [Fact]
    public void LoweredPlatformsRiseToTheTrack()
    {
        var s = Play(Cube);
        // Checked before any time passes: the second platform of row 26 still lies more than 4
        // below the track.
        Assert.True(Row(26).Platforms[1].transform.position.y < -4f);

        RunTo(s, 29);
        Assert.False(P.IsDead);
        // A precision of 2 compares the values rounded to two decimals, so the platform must have
        // risen to the track height of 0.
        Assert.Equal(0f, Row(26).Platforms[1].transform.position.y, 2);
        Assert.Equal(0f, Row(27).Platforms[2].transform.position.y, 2);
    }

    [Fact]
    public void FallingPartGivesWayUnderThePlayer()
    {
        var s = Play(Cube);
        // The lane trace: right at row 37 goes to column 0, left at row 46 goes back to column 1,
        // and right at x 47.8 goes to column 0 again. The player then dies at x 55 to 57, which
        // matches row 60 at x = row - 4.
        RunTo(s, 37);
        s.Do("swipe right");
        RunTo(s, 46);
        s.Do("swipe left");
        RunToX(s, 47.8f);
        s.Do("swipe right");
        RunTo(s, 64);

        Assert.True(P.IsDead);
        Assert.Equal(0, P.CurrentCol);
        Assert.InRange(P.transform.position.x, 55f, 57f);
        Assert.True(Row(60).Platforms[0].GetComponentInChildren<PlatformEmptyFallingPart>().IsFalling);
    }

    [Fact]
    public void FallingFloorCollapsesBehindThePlayer()
    {
        var s = Play(Sunset);
        RunTo(s, 40);
        s.Do("swipe left");
        RunTo(s, 65);

        Assert.False(P.IsDead);
        // Checks six floors, the middle column of rows 56 to 61, while the player, who swiped left
        // at row 40, runs in column 2.
        for (int row = 56; row <= 61; row++)
        {
            var floor = (PlatformFallingFloor)Row(row).Platforms[1];
            Assert.True(floor.IsFalling && floor.IsActive);
        }
    }

    [Fact]
    public void AcceleratorSpeedsUpAndBrakeSlowsDown()
    {
        var s = Play(Cube);
        RunTo(s, 30);
        var body = P.GetComponent<Rigidbody>();
        // The minimum starts at 100 so the first sample replaces it. Both extremes are taken every
        // 0.05 s, so a peak between two samples is missed.
        float fastest = 0f, slowest = 100f;
        // This loop has no step cap; it ends only on death or on reaching row 39.
        while (!P.IsDead && P.currentRow.ID < 39)
        {
            s.Do("wait 0.05");
            fastest = Mathf.Max(fastest, body.velocity.x);
            slowest = Mathf.Min(slowest, body.velocity.x);
        }

        // The speed is expected to reach 8, drop to 3, and be back at 5 when row 39 is reached,
        // each compared to one decimal.
        Assert.Equal(8f, fastest, 1);
        Assert.Equal(3f, slowest, 1);
        Assert.Equal(5f, body.velocity.x, 1);
    }

    [Fact]
    public void BouncePadThrowsThePlayerToTheLandingPad()
    {
        var s = Play(Sunset);
        RunTo(s, 13);
        float highest = 0f;
        while (!P.IsDead && P.currentRow.ID < 20)
        {
            s.Do("wait 0.05");
            // Height is sampled every 0.05 s, so the recorded peak can be lower than the true one.
            highest = Mathf.Max(highest, P.transform.position.y);
        }

        Assert.False(P.IsDead);
        Assert.True(highest > 1.5f);
        // 0.6 is the player's standing height over the track, the same value the lava and bonus
        // tests check after landing.
        Assert.Equal(0.6f, P.transform.position.y, 2);
    }

    [Fact]
    public void JumpBonusHopsThePlayerOverTheGaps()
    {
        var s = Play(Sunset);
        RunTo(s, 22);
        float highest = 0f;
        while (!P.IsDead && P.currentRow.ID < 30)
        {
            s.Do("wait 0.05");
            highest = Mathf.Max(highest, P.transform.position.y);
        }

        Assert.False(P.IsDead);
        Assert.True(highest > 2f);
    }

    [Fact]
    public void BridgeCarriesThePlayerOverItsGap()
    {
        var s = Play(Sunset);
        RunTo(s, 39);

        Assert.False(P.IsDead);
        Assert.Equal(1, P.CurrentCol);
        // The middle platform of row 36 is a gap, yet the player got past it in column 1, carried
        // by the bridge component in that row.
        Assert.IsType<PlatformEmpty>(Row(36).Platforms[1]);
        Assert.NotNull(In<PlatformBridge>(36));
    }

    [Fact]
    public void DiscreteBridgeCarriesThePlayerWhoStepsOnIt()
    {
        var s = Play(Sunset);
        RunTo(s, 40);
        s.Do("swipe left");
        RunTo(s, 46);

        Assert.False(P.IsDead);
        Assert.Equal(2, P.CurrentCol);
        Assert.IsType<PlatformEmpty>(Row(43).Platforms[1]);
    }

    [Fact]
    public void ButtonDisarmsThePairedGap()
    {
        var s = Play(Rain);
        RunTo(s, 28);
        // Checked at row 28, before the swipe: the gap in column 2 of row 30 is already inactive,
        // so swiping left into it at row 32 is survived.
        Assert.False(((PlatformEmpty)Row(30).Platforms[2]).IsActive);
        s.Do("swipe left");
        RunTo(s, 32);

        Assert.False(P.IsDead);
        Assert.Equal(2, P.CurrentCol);
    }

    [Fact]
    public void LavaSinksThePlayer()
    {
        var s = Play(Moon);
        RunTo(s, 31);
        // The lowest height starts at 1, above the 0.6 standing height, so any sinking below 0.45
        // shows up.
        float lowest = 1f;
        while (!P.IsDead && P.currentRow.ID < 36)
        {
            s.Do("wait 0.05");
            lowest = Mathf.Min(lowest, P.transform.position.y);
        }

        Assert.False(P.IsDead);
        Assert.True(lowest < 0.45f);
        Assert.Equal(0.6f, P.transform.position.y, 2);
    }

    [Fact]
    public void FerryCarriesThePlayerOverTheGaps()
    {
        var s = Play(Moon);
        RunTo(s, 48);

        Assert.False(P.IsDead);
        Assert.True(In<PlatformFerry>(42).transform.position.x > 41f);
    }

    [Fact]
    public void HammerStopsThePlayerInItsColumn()
    {
        var s = Play(Moon);
        RunTo(s, 20);
        // The marker on column 0 of row 24 must grow by more than 0.2 in x while the player goes
        // from row 20 to row 22. The swipe right then moves him into that column, and he dies at x
        // 19 to 20, just short of row 24 at x 20.
        var marker = Row(24).Platforms[0].distanceMarker.transform;
        float before = marker.localScale.x;
        RunTo(s, 22);
        Assert.True(marker.localScale.x > before + 0.2f);
        s.Do("swipe right");
        RunTo(s, 26);

        Assert.True(P.IsDead);
        Assert.Equal(0, P.CurrentCol);
        Assert.InRange(P.transform.position.x, 19f, 20f);
    }

    [Fact]
    public void SpikesStopThePlayerInTheirColumn()
    {
        var s = Play(Moon);
        // The swipe happens at once, moving the player into column 0; he stops at x 9 to 10, short
        // of the spikes.
        s.Do("swipe right");
        RunTo(s, 16);

        Assert.True(P.IsDead);
        Assert.Equal(0, P.CurrentCol);
        Assert.InRange(P.transform.position.x, 9f, 10f);
    }

    [Fact]
    public void MovingObstacleSweepsItsRow()
    {
        var s = Play(Moon);
        RunTo(s, 62);
        var obstacle = Row(66).GetComponentInChildren<PlatformMoving>();
        float farthest = 0f;
        while (!P.IsDead && P.currentRow.ID < 68)
        {
            s.Do("wait 0.05");
            // The absolute z is taken because the obstacle sweeps to either side of the middle
            // lane at z 0.
            farthest = Mathf.Max(farthest, Mathf.Abs(obstacle.transform.position.z));
        }

        Assert.True(P.IsDead);
        Assert.InRange(P.transform.position.x, 60.5f, 62f);
        Assert.True(farthest > 0.8f);
    }

    [Fact]
    public void ObstacleRunsAtThePlayerInItsColumn()
    {
        var s = Play(Moon);
        RunTo(s, 59);
        s.Do("swipe left");
        RunTo(s, 65);

        Assert.True(P.IsDead);
        // Row 64 would sit at x 60, so an obstacle below x 59.5 and a death before x 59 show the
        // obstacle came back toward the player.
        Assert.True(P.transform.position.x < 59f);
        Assert.True(In<PlatformMovingForward>(64).transform.position.x < 59.5f);
    }

    [Fact]
    public void SlowMotionHalvesTheTimeScaleForItsDuration()
    {
        var s = Play(Moon);
        // After 0.6 s the time scale is halved; three more seconds bring it back to 1.
        s.Do("wait 0.6");
        Assert.Equal(0.5f, Time.timeScale);

        s.Do("wait 3");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(P.IsDead);
    }

    [Fact]
    public void WaveRisesToABarrierInFrontOfThePlayer()
    {
        var s = Play(Moon);
        RunTo(s, 50);
        s.Do("swipe right");
        RunTo(s, 59);

        Assert.True(P.IsDead);
        Assert.InRange(P.transform.position.x, 51.5f, 53f);
        // Death at x 51.5 to 53 is just short of row 57 at x 53, where the wave in column 0 has
        // risen above 0.1 as a barrier.
        var wave = (PlatformWave)Row(57).Platforms[0];
        Assert.True(wave.IsBarrier && wave.transform.position.y > 0.1f);
    }

    [Fact]
    public void TeleportMovesThePlayerToItsExit()
    {
        var s = Play(Rain);
        s.Do("wait 0.5");

        Assert.False(P.IsDead);
        // Half a second into the Rain level the player is already past x 6.9 and still in the
        // middle column.
        Assert.True(P.transform.position.x > 6.9f);
        Assert.Equal(1, P.CurrentCol);
    }

    [Fact]
    public void CloneExitSendsClonesAfterThePlayer()
    {
        var s = Play(Rain);
        RunTo(s, 22);
        // ToArray copies the clone list, so the later checks keep the same two objects even if the
        // controller's list changes.
        var clones = GameController.Instance.playerClones.ToArray();
        float[] from = new float[clones.Length];
        for (int i = 0; i < clones.Length; i++)
        {
            from[i] = clones[i].transform.position.x;
        }
        s.Do("wait 0.5");

        Assert.Equal(2, clones.Length);
        for (int i = 0; i < clones.Length; i++)
        {
            Assert.True(clones[i].gameObject.activeSelf && !clones[i].IsDead);
            // Each clone must have moved more than 2 along x during the 0.5 s wait.
            Assert.True(clones[i].transform.position.x > from[i] + 2f);
        }

        // they die with him in the spawner teleport's lane; the settings opened from the game over hide them with the
        // track, and bring them back with it
        RunTo(s, 33);
        // Column 2 is the spawner teleport's lane; 3.5 s later the game-over screen is up, and
        // settings is opened from it.
        s.Do("swipe left");
        s.Do("wait 3.5");
        s.Do("click btn_settings");
        Assert.False(clones[0].gameObject.activeSelf);
        s.Do("click btn_settings_back");
        Assert.True(clones[0].gameObject.activeSelf && clones[1].gameObject.activeSelf);
    }

    [Fact]
    public void SpawnerTeleportSendsObstaclesAtThePlayer()
    {
        var s = Play(Rain);
        RunTo(s, 33);
        s.Do("swipe left");
        s.Do("wait 2.5");

        Assert.Equal(UIController.SCREEN_GAMEOVER, UIController.Instance.Screen);
        var obstacle = In<PlatformMovingForward>(41);
        // Row 41 would sit at x 37; an obstacle below x 36.5 has moved back toward the player.
        Assert.True(obstacle.transform.position.x < 36.5f);
    }

    [Fact]
    public void ArrowsSlideIntoPlace()
    {
        var s = Play(Sunset);
        // The child named "Visual" starts offset below -1 in local z and must be back at 0 within
        // one second.
        var arrow = In<PlatformArrow>(6).transform.Find("Visual");
        Assert.True(arrow.localPosition.z < -1f);

        s.Do("wait 1");
        Assert.Equal(0f, arrow.localPosition.z);
    }

    [Fact]
    public void DirectionChangeTurnsTheTrackAsTheLevelSays()
    {
        var s = Play(Rain);
        RunTo(s, 48);

        Assert.False(P.IsDead);
        Assert.Equal(Vector3.forward, P.MovingDirection);
        // Lanes sit at z -1, 0 and 1, so z above 1 means the player has moved along the new +z
        // direction rather than only changed lanes.
        Assert.True(P.transform.position.z > 1f);
    }

    [Fact]
    public void FinishCompletesTheLevel()
    {
        var s = Play(Rain);
        RunTo(s, 65);
        s.Do("wait 0.5");

        Assert.True(GameController.Instance.IsGameOvered);
        // A progress of 1 with game over and no death means the level was completed, not failed.
        Assert.Equal(1f, GameController.Instance.Progress);
        Assert.False(P.IsDead);
    }

    [Fact]
    public void BonusTeleportTakesThePlayerUpToTheBonusLevelAndBack()
    {
        var s = Endless();
        var spawn = GameController.Instance.Spawn;
        // the bonus teleport lies in the left lane of row 191, on the track that runs along a wall (x = 75.6)
        RunTo(s, 186);
        s.Do("swipe left");
        // 1000 is never reached on the main track, so this runs until the player stands on a bonus
        // row, whose IDs lie above 1000.
        RunTo(s, 1000);
        Assert.Equal(spawn.BonusContainer, P.currentRow.transform.parent.gameObject);
        Assert.False(spawn.Container.activeSelf);
        Assert.Equal(70f, P.transform.position.x, 1); // five above the wall

        // the exit let him go: he swipes by the bonus level's barriers (rows 1196 to 1204) and back to the lane
        // of its return teleport
        s.Do("wait 0.1");
        Assert.False(P.IsTeleporting);
        RunTo(s, 1198);
        s.Do("swipe right");
        // The swipe left before the teleport put him in column 2, and he kept that lane through
        // it, so this swipe right lands in column 1.
        Assert.Equal(1, P.CurrentCol);
        RunTo(s, 1202);
        s.Do("swipe left");
        RunTo(s, 1205);
        s.Do("swipe right");
        // Waits at most 200 steps (10 s) for the current row ID to drop back to 1000 or below,
        // which means the return teleport has taken him home.
        for (int i = 0; i < 200 && P.currentRow.ID > 1000; i++)
        {
            s.Do("wait 0.05");
        }
        Assert.False(P.IsDead);
        Assert.Equal(spawn.Container, P.currentRow.transform.parent.gameObject);
        Assert.True(spawn.Container.activeSelf && !spawn.BonusContainer.activeSelf);
        // back on row 199, he turns the corner at row 200 and runs on the track again
        s.Do("wait 0.3");
        // The height is measured in the row's own space, so after the corner the 0.6 standing
        // height holds whatever way the track now faces.
        Assert.Equal(0.6f, P.currentRow.transform.InverseTransformPoint(P.transform.position).y, 1);
        Assert.False(P.IsTeleporting);
        s.Do("swipe right");
        // He was back in column 1 after the last bonus swipe, so this swipe right puts him in
        // column 0.
        Assert.Equal(0, P.CurrentCol);
    }

    [Fact]
    public void PlatformsBeyondTheNarrowedTrackSink()
    {
        var s = Endless();
        // a second side runs beside the track after its first turn, right of rows 44 to 65
        RunTo(s, 45);
        Assert.NotNull(Row(50).RightRow);
        // The rows link both ways: the side row's LeftRow is the track row again.
        Assert.Equal(Row(50), Row(50).RightRow.LeftRow);

        // the track narrows where it turns up the wall
        RunTo(s, 75);
        Assert.Equal(4, Row(83).ColsCount);
        Assert.Equal(3, Row(84).ColsCount);
        // The fourth platform of row 84 lies outside its three columns. It is still level at 0
        // before the player arrives and has sunk below -2 once he reaches row 84.
        var beyond = Row(84).GetComponentsInChildren<Platform>()[3];
        Assert.Equal(0f, beyond.transform.localPosition.y, 2);

        RunTo(s, 84);
        Assert.False(P.IsDead);
        Assert.True(beyond.transform.localPosition.y < -2f);
    }
}
