/*
 * Each test builds a fresh Play, which resets the engine, game statics and prefs file, so no state
 * carries between tests. Most tests start a game, empty the room, place walls, lasers or robots
 * through Play's helpers, and step 1/60 s frames. They then assert on positions, laser headings,
 * GameController statics, console logs, saved prefs or captured HTTP requests. The three static
 * helpers build the empty room, lay wall rows and read a laser's direction of travel.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    // A started game in a room with no walls or enemies, and no Otto on the way.
    static Play EmptyRoom()
    {
        // The order matters: Quiet runs after StartGame so it removes what the start put in the
        // room, and DestroyRoom then removes the walls before one frame runs.
        var p = new Play();
        p.StartGame();
        p.Quiet();
        p.gc.roomManager.DestroyRoom(p.gc.roomRoot);
        p.Frames(1);
        return p;
    }

    static void Walls(Play p, GameObject prefab, float x0, float y0, float x1, float y1)
    {
        // The coordinate that is equal at both ends adds 0, and the other steps by 13. For
        // example, (0,-39) to (0,39) places walls at y = -39, -26, -13, 0, 13, 26 and 39. The loop
        // expects x0 <= x1 and y0 <= y1.
        for (float x = x0, y = y0; x <= x1 && y <= y1; x += x0 == x1 ? 0 : 13, y += y0 == y1 ? 0 : 13)
            p.Add<BaseEntity>(prefab, x, y);
    }

    static Vector2 Heading(BaseLaserEntity laser)
    {
        // Rounding to two decimals lets a diagonal compare as exactly 0.71 (cos 45° ≈ 0.7071) and
        // keeps float noise out of the equality checks.
        Vector3 right = laser.transform.right;
        return new Vector2((float)Math.Round(right.x, 2), (float)Math.Round(right.y, 2));
    }

    [Fact]
    public void LaserTurnsRoundOffAReflectingWallAndTurnsDiagonalsBy90Degrees()
    {
        Play p = EmptyRoom();
        GameObject reflect = p.gc.roomManager.reflectWallPrefab;
        // The seven walls stand at x = 0. After 18 frames the laser from x = -100 must be heading
        // left and must be back past its start.
        Walls(p, reflect, 0, -39, 0, 39);
        BaseLaserEntity straight = p.GuyLaser(-100, 0, Direction.Right);
        p.Seconds(0.3f);
        Assert.Equal(new Vector2(-1, 0), Heading(straight));
        Assert.True(straight.transform.position.x < -100);

        p.Clear<ReflectWallEntity>();
        // On a horizontal wall at y = 100 only the vertical part flips, so up-right becomes (0.71,
        // -0.71).
        Walls(p, reflect, -200, 100, 200, 100);
        BaseLaserEntity upRight = p.GuyLaser(0, 0, Direction.UpRight);
        p.Seconds(0.2f);
        Assert.Equal(new Vector2(0.71f, -0.71f), Heading(upRight));

        p.Clear<ReflectWallEntity>();
        // On a vertical wall at x = 100 only the horizontal part flips.
        Walls(p, reflect, 100, -200, 100, 200);
        BaseLaserEntity againstVertical = p.GuyLaser(0, 0, Direction.UpRight);
        p.Seconds(0.2f);
        Assert.Equal(new Vector2(-0.71f, 0.71f), Heading(againstVertical));

        // It meets the wall across a segment boundary.
        BaseLaserEntity acrossSegments = p.GuyLaser(0, 5, Direction.UpRight);
        // The vertical wall is still in place. Starting at y = 5 moves the hit to about y = 105,
        // between the pieces at 98 and 111. Unity's == treats a destroyed laser as null.
        p.Seconds(0.2f);
        Assert.True(acrossSegments != null);
        Assert.Equal(new Vector2(-0.71f, 0.71f), Heading(acrossSegments));
    }

    [Fact]
    public void LaserStopsTurningAfterTheFifthReflection()
    {
        Play p = EmptyRoom();
        // With two walls 200 apart, the laser bounces back and forth until it is gone.
        Walls(p, p.gc.roomManager.reflectWallPrefab, -100, -39, -100, 39);
        Walls(p, p.gc.roomManager.reflectWallPrefab, 100, -39, 100, 39);
        BaseLaserEntity laser = p.GuyLaser(0, 0, Direction.Right);
        int turns = 0;
        Vector2 heading = Heading(laser);
        // The loop allows up to 300 frames (5 s) and ends early once the laser is destroyed.
        for (int frame = 0; frame < 300 && laser != null; frame++)
        {
            p.Frames(1);
            // The null check is repeated because the frame just run may have destroyed the laser.
            if (laser != null && Heading(laser) != heading)
            {
                turns++;
                heading = Heading(laser);
            }
        }
        Assert.Equal(5, turns);
        Assert.True(laser == null);
    }

    [Fact]
    public void LaserBreaksADestroyableWallAndIsGone()
    {
        Play p = EmptyRoom();
        DestroyWallEntity wall = p.Add<DestroyWallEntity>(p.gc.roomManager.destroyWallPrefab, 0, 0);
        BaseLaserEntity laser = p.GuyLaser(-100, 0, Direction.Right);
        p.Seconds(0.3f);
        // Both objects compare equal to null through Unity's check for destroyed objects.
        Assert.True(wall == null);
        Assert.True(laser == null);
    }

    [Fact]
    public void PlayerLeavesThroughAnOpeningButNotThroughAWall()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // The player is placed at the left edge, in line with an opening. When the command
        // returns, the transition pause is already set.
        p.gc.player.transform.position = new Vector3(-830, 150, 0);
        p.Command("1 left");
        Assert.True(GameController.pauseGameplayForRoomTransition);
        p.Seconds(2.2f);
        // The start room is (0,50), so leaving left gives (-1,50), and the player comes in at x =
        // 555 on the far side.
        Assert.Equal(new Vector2Int(-1, 50), p.gc.roomManager.currentRoomCoord);
        Assert.Equal(555, p.gc.player.transform.position.x);
    }

    [Fact]
    public void RobotsStopAtWallsAndAtOtherRobotsAndKillThePlayerOnContact()
    {
        Play p = EmptyRoom();
        // Godmode keeps the player alive while the robots walk, and a fire rate of zero stops them
        // shooting.
        p.Command("type godmode");
        GameController.enemyFireRate = 0;
        Walls(p, p.gc.roomManager.brickWallPrefab, -700, -100, -700, 100);
        RobotEntity blocked = p.Add<RobotEntity>(p.gc.robotPrefab, -600, 0);
        RobotEntity behind = p.Add<RobotEntity>(p.gc.robotPrefab, -500, 0);
        p.Seconds(3f);
        // The robot halts 20–30 units short of the wall at -700, and the robot behind it keeps a
        // gap of at least 40.
        Assert.InRange(blocked.transform.position.x, -680, -670);
        Assert.True(behind.transform.position.x - blocked.transform.position.x >= 40);

        // Typing the command again turns godmode off, so the robot dropped onto the player's spot
        // costs a life within two frames.
        p.Command("type godmode");
        p.Add<RobotEntity>(p.gc.robotPrefab, -830, 0);
        int lives = GameController.playerCount;
        p.Frames(2);
        Assert.Equal(lives - 1, GameController.playerCount);
        Assert.Equal(50, GameController.playerScore);
    }

    [Fact]
    public void OttoScoreGrowsWithItsSpeedUpTo5000AndFreeLivesComeAt100000And350000()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        GameObject otto = UnityEngine.Object.Instantiate(p.gc.ottoPrefab, p.gc.roomRoot.transform);
        GameController.playerScore = 0;
        GameController.ottoMaxSpeed = 300;
        p.gc.AddToPlayersScore(otto);
        // At speed 300 Otto is worth 1000. At 2000 it adds only 5000, the cap, making 6000.
        Assert.Equal(1000, GameController.playerScore);
        GameController.ottoMaxSpeed = 2000;
        p.gc.AddToPlayersScore(otto);
        Assert.Equal(6000, GameController.playerScore);

        GameObject machine = UnityEngine.Object.Instantiate(p.gc.machinePrefab, p.gc.roomRoot.transform);
        int lives = GameController.playerCount;
        // Starting from 99500, the machine's points cross 100000 and give one life. From 349500
        // they cross 350000 and give a second. A third award above that gives none.
        GameController.playerScore = 99500;
        p.gc.AddToPlayersScore(machine);
        Assert.Equal(lives + 1, GameController.playerCount);
        GameController.playerScore = 349500;
        p.gc.AddToPlayersScore(machine);
        Assert.Equal(lives + 2, GameController.playerCount);
        p.gc.AddToPlayersScore(machine);
        Assert.Equal(lives + 2, GameController.playerCount);
    }

    [Fact]
    public void OttoTouchingThePlayerKillsHimAndTakesTheHealthPacks()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // Otto is set through the static field that the game tracks. It is placed where the test
        // expects the player to stand, so contact happens within two frames.
        GameController.ottoObject = UnityEngine.Object.Instantiate(p.gc.ottoPrefab, p.gc.roomRoot.transform);
        GameController.ottoObject.transform.position = new Vector3(-830, 0, 0);
        int lives = GameController.playerCount;
        p.Frames(2);
        Assert.Equal(lives - 1, GameController.playerCount);
        Assert.Empty(p.All<HealthEntity>());
        Assert.Null(GameController.ottoObject);
    }

    [Fact]
    public void PickUpsOnlyOnTheFirstVisitAndOttoAtOnceFromTheThird()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        var start = new Vector2Int(0, 50);
        p.gc.SetupRoom(start);
        p.Seconds(0.5f);
        // The game's start already counted one visit, so this setup makes two. A second visit
        // brings robots but no pickups.
        Assert.Equal(2, p.gc.GetRoomCounter(start));
        Assert.Empty(p.All<HealthEntity>());
        Assert.Empty(p.All<PowerUpEntity>());
        Assert.NotEmpty(p.All<RobotEntity>());

        // The third visit brings Otto within 2.2 s, at a top speed of 400.
        p.gc.SetupRoom(start);
        p.Seconds(2.2f);
        Assert.NotNull(GameController.ottoObject);
        Assert.Equal(400, GameController.ottoMaxSpeed);
    }

    [Fact]
    public void LeavingARoomWithEnemiesLeftGetsAChickenTauntAndNoBonus()
    {
        var p = new Play();
        p.StartGame();
        p.Command("type godmode");
        int score = GameController.playerScore;
        // The player stands at the right edge of a room that still has robots. Output captures the
        // console so the taunt line can be found.
        p.gc.player.transform.position = new Vector3(590, 150, 0);
        string log = Play.Output(() => p.Command("0.1 right"));
        Assert.Contains("robotTalk: chicken", log);
        Assert.Equal(0, GameController.bonusScore);
        p.Seconds(2.2f);
        Assert.Equal(score, GameController.playerScore);
    }

    [Fact]
    public void RandomListsWrapAndReshuffleAndVoicesWaitForEachOther()
    {
        var p = new Play();
        AudioManager audio = p.gc.audioManager;
        AudioClip[] clips = audio.randomGuyTauntsPregame;
        AudioClip[] before = clips.ToArray();
        // From index 0 the next index is 1, and the array is left as it was.
        Assert.Equal(1, audio.PlayRandomFromArray(clips, 0, AudioManager.sources.guy));
        Assert.Equal(before, clips);
        // Index 2 wraps to 0 and reshuffles the array in place. It holds the same clips, compared
        // by sorted name. An empty array returns the index it was given.
        Assert.Equal(0, audio.PlayRandomFromArray(clips, 2, AudioManager.sources.music));
        Assert.Equal(before.OrderBy(c => c.name), clips.OrderBy(c => c.name));
        Assert.Equal(5, audio.PlayRandomFromArray(new AudioClip[0], 5, AudioManager.sources.robot));

        Assert.True(audio.AnyClipPlaying());
        string log = Play.Output(() =>
        {
            audio.PlayBossSound(audio.beatBoss);
            audio.PlaySFXSound(audio.nuke);
            audio.PlayRandomMusicTrack();
        });
        // While a clip is playing, the boss sound and the music track log nothing, and only the
        // effect is printed. Within 1.1 s the music track line appears and no clip is left
        // playing.
        Assert.Equal("[sound] specialEffects: nuke\n", log.Replace("\r", ""));
        log = Play.Output(() => p.Seconds(1.1f));
        Assert.Contains("musicTrack: randomMusicTracks", log);
        Assert.False(audio.AnyClipPlaying());
    }

    [Fact]
    public void HighScoreInitialsWrapAroundAndLeftStepsBack()
    {
        var p = new Play();
        p.Frames(1);
        HighScoreEntryController entry = p.gc.highScoreEntryGameObj;
        entry.gameObject.SetActive(true);
        p.Seconds(0.8f);
        // Commands holding no key let time pass between presses. Down from A wraps to a space, and
        // up wraps back to A.
        p.Command("0.1 down");
        p.Command("0.3");
        Assert.Equal(" ", entry.initial1.text);
        p.Command("0.1 up");
        p.Command("0.3");
        Assert.Equal("A", entry.initial1.text);
        // Fire moves on to the second initial. Left then clears it and moves the underscore back
        // to the first.
        p.Command("0.3 fire");
        p.Command("0.4");
        Assert.Equal("A", entry.initial2.text);
        Assert.Equal("_", entry.underscore2.text);
        p.Command("0.1 left");
        p.Command("0.3");
        Assert.Equal("", entry.initial2.text);
        Assert.Equal("_", entry.underscore1.text);
        Assert.True(entry.isActiveAndEnabled);
    }

    [Fact]
    public void HighScoresDefaultWhenNoneOrCorruptAndKeepTheBestTen()
    {
        // Play(false) only points prefs at a new empty file, so the table comes from the defaults:
        // ten entries, ACE first, lowest 9000.
        new Play(false);
        HighScorePrefs.NameAndScore[] table = HighScorePrefs.LoadHighScoresFromPrefs();
        Assert.Equal(10, table.Length);
        Assert.Equal("ACE", table[0].name);
        Assert.Equal(9000, HighScorePrefs.GetLowestScoreFromPrefs());

        // 26000 lands at index 3 and the lowest entry drops out, so the lowest becomes 10000.
        HighScorePrefs.MergeEntryAndSaveToPrefs("MID", 26000);
        table = HighScorePrefs.LoadHighScoresFromPrefs();
        Assert.Equal(10, table.Length);
        Assert.Equal("MID", table[3].name);
        Assert.Equal(10000, HighScorePrefs.GetLowestScoreFromPrefs());

        // Text that is not valid JSON also falls back to the default table.
        PlayerPrefs.SetString("HighScores", "{not json");
        Assert.Equal("ACE", HighScorePrefs.LoadHighScoresFromPrefs()[0].name);
    }

    [Fact]
    public void VolumeAboveFullIsClampedToZeroDecibels()
    {
        var p = new Play();
        AudioManager audio = p.gc.audioManager;
        float value;
        // The mixer value is in decibels, and a volume of 2 is held at 0 dB.
        audio.SetMasterVolume(2f);
        audio.audioMixer.GetFloat("MasterVolume", out value);
        Assert.Equal(0f, value);
    }

    [Fact]
    public void CameraLetterboxesAWideWindowAtTheSides()
    {
        // A width of 0.75 of 2560 gives 1920 pixels, 16:9 at a height of 1080, with 0.125 margins
        // on each side.
        Assert.Equal(new[] { 0.125f, 0f, 0.75f, 1f }, JobTests.CameraRect(2560, 1080));
    }

    [Fact]
    public void AnalyticsRequestEscapesValuesAndReusesTheSavedDeviceId()
    {
        // This is the standard MD5 hex digest of "abc".
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", AnalyticsManager.MD5Hash("abc"));
        Play.WithEndpoint(listener =>
        {
            var p = new Play(false);
            // The saved id is written before Build so the analytics manager finds it at startup.
            // The first NextRequest takes the request sent at startup.
            PlayerPrefs.SetString("DeviceGuid", "saved-device");
            p.Build();
            p.NextRequest(listener);
            p.gc.analyticsManager.SubmitData("room", "a b&c");
            System.Net.HttpListenerRequest request = p.NextRequest(listener);
            // The space and the ampersand are percent-escaped. The record id is the MD5 of the key
            // joined to the unescaped value.
            Assert.Contains("&value=a%20b%26c&", request.Url.Query);
            Assert.Equal(AnalyticsManager.MD5Hash("rooma b&c"), request.QueryString["recordID"]);
            Assert.Equal("saved-device", request.QueryString["session"]);
        });
    }
}
