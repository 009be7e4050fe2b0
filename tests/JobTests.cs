/*
 * Drives the whole game through Play: each test builds the scene, advances it by frames or
 * seconds, feeds commands such as "0.5 right" (seconds to hold, then inputs), "type godmode" or
 * "ok", and checks static GameController flags and counters, BaseEntity instance counts and
 * console output captured by Play.Output. Sounds are checked through that output as
 * channel-and-clip lines such as "guyTalk: freeGuySound". Because scores, lives and other settings
 * live in static fields, tests set them directly between commands to reach a state quickly.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test for each job the game does, through the start program's scene and frames.</summary>
public class JobTests
{
    /// <summary>
    /// Passes when actual lies within plus or minus tolerance of expected; the default 0.5 suits
    /// positions, and the mixer checks pass 0.01.
    /// </summary>
    static void Near(float expected, float actual, float tolerance = 0.5f)
    {
        Assert.InRange(actual, expected - tolerance, expected + tolerance);
    }

    /// <summary>
    /// Fails the test when GetFloat returns false, so a misspelt or missing parameter is never read
    /// as 0.
    /// </summary>
    static float MixerValue(Play p, string name)
    {
        float value;
        Assert.True(p.gc.audioManager.audioMixer.GetFloat(name, out value));
        return value;
    }

    [Fact]
    public void AttractModeLoopsHomeInstructionsHighScoresWithSavedVolumes()
    {
        var p = new Play(false);
        // The volume is saved before Build, so the mixer values read below come from prefs: 0.5
        // gives 20 log10(0.5), about -6.02 dB, on MasterVolume, and MusicVolume, never set here,
        // is expected at 0.3, about -10.46 dB.
        PlayerPrefs.SetFloat("SoundVolume", 0.5f);
        p.Build();
        p.Frames(1);
        Assert.True(p.gc.gameOverBanner.activeSelf && p.gc.copyright.activeSelf);
        Assert.False(p.gc.pressKey.activeSelf);
        Near(20f * (float)Math.Log10(0.5), MixerValue(p, "MasterVolume"), 0.01f);
        Near(20f * (float)Math.Log10(0.3), MixerValue(p, "MusicVolume"), 0.01f);
        // The attract cycle traced by these waits: the press-key prompt shows by 1.1 s,
        // instructions replace the banner by 4.1 s, the high-score table replaces them by 12.1 s,
        // and the banner is back by 20.1 s.
        p.Seconds(1.1f);
        Assert.True(p.gc.pressKey.activeSelf);
        p.Seconds(3f);
        Assert.True(p.gc.instructionsPageGameObj.activeSelf);
        Assert.False(p.gc.gameOverBanner.activeSelf);
        p.Seconds(8f);
        Assert.True(p.gc.highScoreDisplayGameObj.gameObject.activeSelf);
        Assert.False(p.gc.instructionsPageGameObj.activeSelf);
        p.Seconds(8f);
        Assert.True(p.gc.gameOverBanner.activeSelf);
        Assert.False(p.gc.highScoreDisplayGameObj.gameObject.activeSelf);
    }

    [Fact]
    public void FireStartsAGameInTheStartingRoom()
    {
        var p = new Play();
        p.Seconds(1.1f);
        // A leftover score is set first so the assertion below shows that starting a game resets
        // it to 0.
        GameController.playerScore = 1234;
        p.Command("0 fire");
        Assert.Equal(0, GameController.playerScore);
        Assert.Equal(4, GameController.playerCount);
        Assert.Equal(new Vector2Int(0, 50), p.gc.roomManager.currentRoomCoord);
        Assert.True(p.gc.player.activeSelf);
        Assert.Equal(new Vector3(-830, 0, 0), p.gc.player.transform.position);
        Assert.False(p.gc.pressKey.activeSelf || p.gc.gameOverBanner.activeSelf);
    }

    [Fact]
    public void RoomWithoutFileFallsBackToTheSampleRoomUnderItsRoot()
    {
        var p = new Play();
        var root = new GameObject("room");
        // Room (5, 5) has no file, so the load logs the failed path and the walls checked below
        // come from the sample room; every wall sits at z = -1.
        string log = Play.Output(() => p.gc.roomManager.InstantiateRoom(root, new Vector2Int(5, 5)));
        Assert.Contains("FAILED TO LOAD: Rooms/Room0505", log);
        Func<Type, float, float, bool> wallAt = (type, x, y) => root.GetComponentsInChildren<BaseEntity>()
            .Any(w => w.GetType() == type && w.transform.position == new Vector3(x, y, -1));
        Assert.True(wallAt(typeof(BrickWallEntity), -953, 533));
        Assert.True(wallAt(typeof(DestroyWallEntity), -693, 520));
        Assert.True(wallAt(typeof(ReflectWallEntity), 347, 273));
        // 533 - 25 * 13 = 208, a point 325 units lower in the same column, where no brick wall may
        // be, so a loader that filled every cell would fail here.
        Assert.False(wallAt(typeof(BrickWallEntity), -953, 533 - 25 * 13));

        p.gc.roomManager.InstantiateRoom(root, new Vector2Int(1, 50));
        Assert.True(p.gc.roomManager.currentRoomDef.info.smarterEasyBots);
        p.gc.roomManager.DestroyRoom(root);
        // One frame is run before counting children, so removals that take effect at the end of a
        // frame are included.
        p.Frames(1);
        Assert.Equal(0, root.transform.childCount);
    }

    [Fact]
    public void RoomCellsSpawnEveryKindWithDelaysAndAShield()
    {
        var p = new Play();
        p.Seconds(1.1f);
        string log = Play.Output(() => p.Command("0 fire"));
        // At the start one robot exists and the second appears only after 0.45 s, while
        // pauseGameplayForBotSpawn holds play; by about 1.95 s the spawn sound has played and the
        // shield is up, and by about 4.05 s shield and pause are both off.
        Assert.Equal(1, BaseEntity.GetInstanceCount(typeof(RobotEntity)));
        Assert.Equal(1, BaseEntity.GetInstanceCount(typeof(HealthEntity)));
        Assert.Equal(1, BaseEntity.GetInstanceCount(typeof(PowerUpEntity)));
        Assert.True(GameController.pauseGameplayForBotSpawn);
        p.Seconds(0.45f);
        Assert.Equal(2, BaseEntity.GetInstanceCount(typeof(RobotEntity)));
        log += Play.Output(() => p.Seconds(1.5f));
        Assert.Contains("spawnSounds: spawnSound", log);
        Assert.True(p.gc.shieldEffect.activeSelf);
        p.Seconds(2.1f);
        Assert.False(p.gc.shieldEffect.activeSelf || GameController.pauseGameplayForBotSpawn);

        p.gc.SetupRoom(new Vector2Int(1, 50));
        p.Seconds(0.2f);
        // Setting up room (1, 50) directly suppresses the spawn sound and, within 0.2 s, spawns
        // one of each listed kind plus two robots.
        Assert.True(GameController.supressSpawnSound);
        foreach (Type kind in new[] { typeof(TankEntity), typeof(JellyBotEntity), typeof(MachineEntity), typeof(PowerEntity), typeof(NukeEntity) })
            Assert.Equal(1, BaseEntity.GetInstanceCount(kind));
        Assert.Equal(2, BaseEntity.GetInstanceCount(typeof(RobotEntity)));
    }

    [Fact]
    public void PlayerWalksEightWaysAndStopsAtAWall()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // Walking speed traced: 0.5 s right moves x from -830 to -705, 250 units/s; 0.2 s
        // down-left moves 50 on each axis, so diagonal moves are not scaled down by the square
        // root of 2; 2 s left would reach -1255, but the wall stops him between -927 and -921.
        p.Command("0.5 right");
        Near(-705, p.gc.player.transform.position.x, 1);
        p.Command("0.2 down left");
        Near(-755, p.gc.player.transform.position.x, 1);
        Near(-50, p.gc.player.transform.position.y, 1);
        p.Command("2 left");
        Assert.InRange(p.gc.player.transform.position.x, -927, -921);
    }

    [Fact]
    public void PlayerShootsTwoLasersAtATimeThatStopAtTheWall()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // A zero-second command aims and fires without moving the player, as the unchanged (-830,
        // 0, 0) at the end shows; after 6 frames the laser is more than 80 units right and still
        // on y = 0.
        p.Command("0 right fire");
        GuyLaserEntity laser = p.All<GuyLaserEntity>().Single();
        p.Frames(6);
        Assert.True(laser.transform.position.x > -830 + 80);
        Near(0, laser.transform.position.y);
        // Forty fire commands in a row never leave more than two lasers alive, the maxLasers value
        // that leaving a room restores below, and 2 s later all have hit the wall and gone.
        for (int i = 0; i < 40; i++)
        {
            p.Command("0 right fire");
            Assert.True(BaseEntity.GetInstanceCount(typeof(GuyLaserEntity)) <= 2);
        }
        p.Seconds(2);
        Assert.Equal(0, BaseEntity.GetInstanceCount(typeof(GuyLaserEntity)));
        Assert.Equal(new Vector3(-830, 0, 0), p.gc.player.transform.position);
    }

    [Fact]
    public void RobotsWalkAtThePlayerAndFireAlongALine()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        RobotEntity robot = p.Add<RobotEntity>(p.gc.robotPrefab, -500, -200);
        // From x = -500 a robot closes on the player at -830 by 25 units in 0.5 s and stays on its
        // row; with smarterEasyBots it moves 25 on each axis, diagonally toward him.
        p.Seconds(0.5f);
        Near(-525, robot.transform.position.x, 1);
        Near(-200, robot.transform.position.y, 0.01f);
        GameController.smarterEasyBots = true;
        p.Seconds(0.5f);
        Near(-550, robot.transform.position.x, 1);
        Near(-175, robot.transform.position.y, 1);

        p.Quiet();
        p.Add<RobotEntity>(p.gc.robotPrefab, -500, 0);
        bool fired = false;
        // Placed on the player's row, the robot must fire within 600 frames; the loop stops at the
        // first RobotLaserEntity.
        for (int i = 0; i < 600 && !fired; i++)
        {
            p.Frames(1);
            fired = BaseEntity.GetInstanceCount(typeof(RobotLaserEntity)) > 0;
        }
        Assert.True(fired);
    }

    // A bot in sight of the player moves at him and fires at once; one behind a wall moves without firing.
    static void ChasesAndFiresInSightWandersOutOfSight(Func<GameController, GameObject> prefabOf)
    {
        var p = new Play();
        GameObject prefab = prefabOf(p.gc);
        p.StartGame();
        p.Quiet();
        // On the player's row the bot must fire within two frames and move more than 4 units
        // toward him.
        BaseEntity bot = p.Add<BaseEntity>(prefab, -500, 0);
        p.Frames(2);
        Assert.Equal(1, BaseEntity.GetInstanceCount(typeof(RobotLaserEntity)));
        Assert.True(bot.transform.position.x < -500 - 4);

        p.Quiet();
        p.Clear<RobotLaserEntity>();
        // A column of 21 bricks at x = -600, 13 units apart from y = -130 to 130, blocks the line
        // from the new bot at -300 to the player at -830, so over 1 s it must move yet fire
        // nothing.
        for (int y = -130; y <= 130; y += 13)
            p.Add<BrickWallEntity>(p.gc.roomManager.brickWallPrefab, -600, y);
        bot = p.Add<BaseEntity>(prefab, -300, 0);
        p.Seconds(1);
        Assert.NotEqual(new Vector3(-300, 0, 0), bot.transform.position);
        Assert.Equal(0, BaseEntity.GetInstanceCount(typeof(RobotLaserEntity)));
    }

    [Fact]
    public void TankChasesAndFiresWhenItSeesThePlayerAndWandersWhenNot()
    {
        ChasesAndFiresInSightWandersOutOfSight(gc => gc.tankPrefab);
    }

    [Fact]
    public void JellyBotChasesAndFiresWhenItSeesThePlayerAndWandersWhenNot()
    {
        ChasesAndFiresInSightWandersOutOfSight(gc => gc.jellyPrefab);
    }

    [Fact]
    public void KillsScoreWithTheRoomSpeedBonusAndAFreeLifeAt100000()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // With enemyFireRate at 0 and robotMovementSpeedMod at 10 the kill is worth 70; from 99950
        // a second kill gives 100020, crossing 100000, so lives go from 4 to 5 and the free-life
        // clip plays.
        GameController.enemyFireRate = 0;
        GameController.robotMovementSpeedMod = 10;
        p.Add<RobotEntity>(p.gc.robotPrefab, -600, 0);
        p.Command("0 right fire");
        p.Seconds(0.5f);
        Assert.Equal(70, GameController.playerScore);
        GameController.playerScore = 99950;
        p.Add<RobotEntity>(p.gc.robotPrefab, -600, 0);
        string log = Play.Output(() => { p.Command("0 right fire"); p.Seconds(0.5f); });
        Assert.Equal(100020, GameController.playerScore);
        Assert.Equal(5, GameController.playerCount);
        Assert.Contains("guyTalk: freeGuySound", log);

        // A second game gives its first free life at 100000 again.
        GameController.playerScore = 0;
        GameController.playerCount = 1;
        // One laser on the last life ends the game; after 7 s a fire command starts a new one with
        // 4 lives, and a kill from 99950 must again add a life.
        p.RobotLaser(-700, 0, Direction.Left);
        p.Seconds(7f);
        p.Command("0 fire");
        p.Seconds(5.2f);
        Assert.Equal(4, GameController.playerCount);
        p.Quiet();
        GameController.playerScore = 99950;
        p.Add<RobotEntity>(p.gc.robotPrefab, -600, 0);
        p.Command("0 right fire");
        p.Seconds(0.5f);
        Assert.Equal(5, GameController.playerCount);
    }

    [Fact]
    public void DyingCostsALifeAndTheLastOneEndsTheGame()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // Two lasers hit at once, yet lives drop only from 4 to 3, so the second hit during the
        // death costs nothing; the blood pool emits and play pauses.
        string log = Play.Output(() => { p.RobotLaser(-700, 0, Direction.Left); p.RobotLaser(-700, 0, Direction.Left); p.Seconds(0.5f); });
        Assert.Equal(3, GameController.playerCount);
        Assert.Contains("robotTalk: randomRobotTauntsGuyDead", log);
        Assert.True(GameController.pauseGameplayForGuyDeath);
        Assert.True(p.guy.bloodPool.emission.enabled);
        // By 1.2 s the player can move again under the shield, and by 3.2 s shield and pause are
        // both off.
        p.Seconds(0.7f);
        Assert.True(p.gc.shieldEffect.activeSelf && GameController.guyCanMove);
        p.Seconds(2f);
        Assert.False(p.gc.shieldEffect.activeSelf || GameController.pauseGameplayForGuyDeath);

        GameController.playerCount = 1;
        p.RobotLaser(-700, 0, Direction.Left);
        p.Seconds(0.5f);
        Assert.Equal(0, GameController.playerCount);
        // Losing the last life brings the game-over banner within 4.5 s; with the score of 0 from
        // this game, no high-score entry opens.
        p.Seconds(4f);
        Assert.True(GameController.pauseGameplayWhileGameOver);
        Assert.False(p.gc.player.activeSelf);
        Assert.True(p.gc.gameOverBanner.activeSelf);
        Assert.False(p.gc.highScoreEntryGameObj.gameObject.activeSelf);
    }

    [Fact]
    public void OttoComesAfterTheTimeoutChasesAndComesBackFasterWhenShot()
    {
        var p = new Play();
        p.StartGame();
        // God mode keeps the player alive with the robots cleared: Otto has not appeared at 3 s
        // but has by 4.2 s, and over the next second it both closes in and speeds up.
        p.Command("type godmode");
        p.Clear<RobotEntity>();
        p.Seconds(3f);
        Assert.Null(GameController.ottoObject);
        p.Seconds(1.2f);
        GameObject otto = GameController.ottoObject;
        Assert.NotNull(otto);
        float distance = Vector2.Distance(otto.transform.position, p.gc.player.transform.position);
        float speed = otto.GetComponent<OttoEntity>().speed;
        p.Seconds(1f);
        Assert.True(Vector2.Distance(otto.transform.position, p.gc.player.transform.position) < distance);
        Assert.True(otto.GetComponent<OttoEntity>().speed > speed);

        int score = GameController.playerScore;
        // Shooting Otto scores 500, removes it and sets ottoMaxSpeed to 350; another Otto is
        // present 2.2 s later.
        p.GuyLaser(otto.transform.position.x, otto.transform.position.y);
        p.Frames(2);
        Assert.Equal(score + 500, GameController.playerScore);
        Assert.Equal(350, GameController.ottoMaxSpeed);
        Assert.True(otto == null);
        p.Seconds(2.2f);
        Assert.NotNull(GameController.ottoObject);
    }

    [Fact]
    public void LeavingThroughAnOpeningScrollsToTheNextRoomWithAClearedBonus()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        int score = GameController.playerScore;
        // From (590, 150) a tenth of a second right crosses the right opening: play pauses and an
        // incomingRoom is built, and 2.2 s later the player stands at (-905, 150) in room (1, 50),
        // with 3000 added and that room's counter at 1.
        p.gc.player.transform.position = new Vector3(590, 150, 0);
        p.Command("0.1 right");
        Assert.True(GameController.pauseGameplayForRoomTransition);
        Assert.NotNull(GameObject.Find("incomingRoom"));
        p.Seconds(2.2f);
        Assert.Equal(new Vector2Int(1, 50), p.gc.roomManager.currentRoomCoord);
        Assert.Equal(new Vector3(-905, 150, 0), p.gc.player.transform.position);
        Assert.Equal(score + 3000, GameController.playerScore);
        Assert.Equal(1, p.gc.GetRoomCounter(new Vector2Int(1, 50)));
        Assert.False(GameController.pauseGameplayForRoomTransition);

        // A shot, then he leaves within the shot's delay: in the next room he walks.
        p.Seconds(2f);
        p.Quiet();
        p.Command("0 right fire");
        // At x = -931 he leaves by the left opening just after the shot; 555 is where he enters
        // the next room from its right side.
        p.gc.player.transform.position = new Vector3(-931, 150, 0);
        p.Seconds(2.2f);
        Assert.Equal(new Vector3(555, 150, 0), p.gc.player.transform.position);
        p.Command("0.2 left");
        Assert.True(p.gc.player.transform.position.x < 555);
    }

    [Fact]
    public void PickUpsGiveALifeFasterShotsAndANuke()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // A health pack on the player is taken within two frames: lives go from 4 to 5 and the
        // pack is destroyed.
        HealthEntity health = p.Add<HealthEntity>(p.gc.healthPrefab, -830, 0);
        p.Frames(2);
        Assert.Equal(5, GameController.playerCount);
        Assert.True(health == null);

        p.Add<PowerUpEntity>(p.gc.powerUpPrefab, -830, 0);
        p.Frames(2);
        // The power-up's speedBonus of 200 makes walking 250 + 200 = 450 units/s, so 0.2 s right
        // moves about 90 units.
        Assert.Equal(10, GameController.maxLasers);
        Assert.Equal(200, GameController.speedBonus);
        p.Command("0.2 right");
        Near(-830 + 0.2f * 450, p.gc.player.transform.position.x, 5);

        // The nuke on the player fires at least six lasers within 0.4 s, each with a different
        // transform.right direction.
        p.Add<NukeEntity>(p.gc.nukePrefab, p.gc.player.transform.position.x, 0);
        p.Seconds(0.4f);
        GuyLaserEntity[] lasers = p.All<GuyLaserEntity>();
        Assert.True(lasers.Length >= 6);
        Assert.Equal(lasers.Length, lasers.Select(l => l.transform.right.ToString()).Distinct().Count());

        // Leaving through the right opening resets maxLasers to 2 and speedBonus to 0, so
        // power-ups last one room.
        p.gc.player.transform.position = new Vector3(590, 150, 0);
        p.Command("0.1 right");
        Assert.Equal(2, GameController.maxLasers);
        Assert.Equal(0, GameController.speedBonus);
    }

    [Fact]
    public void SpawnerMachineMakesARobotEverySpawnTimerUntilShot()
    {
        var p = new Play();
        p.StartGame();
        p.Command("type godmode");
        p.Quiet();
        // The robot at (-600, -400) is counted too; after 5.3 s the machine has made one more,
        // with its spawn trigger set. Shooting it scores 500 and clears botSpawner, and another
        // 5.3 s adds no robot.
        p.Add<RobotEntity>(p.gc.robotPrefab, -600, -400);
        MachineEntity machine = p.Add<MachineEntity>(p.gc.machinePrefab, 300, 300);
        p.Seconds(5.3f);
        Assert.Equal(2, BaseEntity.GetInstanceCount(typeof(RobotEntity)));
        Assert.True((bool)machine.spawnAnimator.parameters["spawn"]);

        int score = GameController.playerScore;
        p.GuyLaser(300, 300);
        p.Frames(2);
        Assert.Equal(score + 500, GameController.playerScore);
        Assert.Null(machine.botSpawner);
        p.Seconds(5.3f);
        Assert.Equal(2, BaseEntity.GetInstanceCount(typeof(RobotEntity)));
    }

    [Fact]
    public void ShootingThePowerGeneratorStopsEveryRobot()
    {
        var p = new Play();
        p.StartGame();
        p.Command("type godmode");
        p.Quiet();
        RobotEntity robot = p.Add<RobotEntity>(p.gc.robotPrefab, -500, -300);
        PowerEntity power = p.Add<PowerEntity>(p.gc.powerPrefab, 0, 300);
        p.Frames(1);
        // A laser on the generator sets powerIsDown and its powerDown trigger; the robot then
        // keeps exactly the same position for a full second.
        p.GuyLaser(0, 300);
        p.Frames(2);
        Assert.True(GameController.powerIsDown);
        Assert.True((bool)power.GetComponent<Animator>().parameters["powerDown"]);
        Vector3 stopped = robot.transform.position;
        p.Seconds(1f);
        Assert.Equal(stopped, robot.transform.position);
    }

    [Fact]
    public void BossLosesItsClawsThenDiesAndANewHarderRoundStarts()
    {
        var p = new Play();
        p.StartGame();
        p.Command("type godmode");
        // findchuck jumps to room (16, 45), which holds a single boss; after 6 s all 5 claws are
        // out and firing.
        p.Command("type findchuck");
        Assert.Equal(new Vector2Int(16, 45), p.gc.roomManager.currentRoomCoord);
        BossEntity boss = p.All<BossEntity>().Single();
        p.Seconds(6f);
        Assert.Equal(5, BossClawEntity.clawCount);
        Assert.True(BaseEntity.GetInstanceCount(typeof(BossClawLaserEntity)) > 0);

        int score = GameController.playerScore;
        // Each claw takes up to 30 hits, the loop ending once it is destroyed; the five claws add
        // 5000, 1000 each, and five animators under the room root then hold a dead parameter.
        foreach (BossClawEntity claw in boss.GetComponentsInChildren<BossClawEntity>())
        {
            for (int hit = 0; hit < 30 && claw != null; hit++)
            {
                p.GuyLaser(claw.transform.position.x, claw.transform.position.y);
                p.Frames(2);
            }
            Assert.True(claw == null);
        }
        Assert.Equal(score + 5000, GameController.playerScore);
        Assert.Equal(5, p.gc.roomRoot.GetComponentsInChildren<Animator>().Count(a => a.parameters.ContainsKey("dead")));

        // The body takes up to 60 hits; at colliderHealth 12 its damage2 flag must be set, and the
        // kill brings the total to 15000, so the body is worth 10000.
        for (int hit = 0; hit < 60 && boss.colliderHealth > 0; hit++)
        {
            p.GuyLaser(boss.transform.position.x, boss.transform.position.y);
            p.Frames(2);
            if (boss.colliderHealth == 12)
                Assert.True((bool)boss.bossDamageAnimator.parameters["damage2"]);
        }
        Assert.True((bool)boss.bossDamageAnimator.parameters["dead"]);
        Assert.Equal(score + 15000, GameController.playerScore);
        // The ending runs on timers: the first game-over text by 5 s, the second by 12 s, six more
        // health packs 6.2 s after that, and 6 s later play returns to room (0, 50) with both
        // robot speed mods at 100.
        p.Seconds(5f);
        Assert.True(p.gc.gameOverOne.gameObject.activeSelf);
        p.Seconds(7f);
        Assert.True(p.gc.gameOverTwo.gameObject.activeSelf);
        int packs = p.All<HealthEntity>().Length;
        p.Seconds(6.2f);
        Assert.Equal(packs + 6, p.All<HealthEntity>().Length);
        p.Seconds(6f);
        Assert.Equal(new Vector2Int(0, 50), p.gc.roomManager.currentRoomCoord);
        Assert.Equal(100, GameController.globalRobotMoveSpeedMod);
        Assert.Equal(100, GameController.robotMovementSpeedMod);
    }

    [Fact]
    public void QualifyingScoreEntersThreeInitialsAndSavesThem()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // With one life and 50000 points, a laser ends the game, and by 4.5 s the initials entry
        // is active.
        GameController.playerCount = 1;
        GameController.playerScore = 50000;
        p.RobotLaser(-700, 0, Direction.Left);
        p.Seconds(4.5f);
        Assert.True(p.gc.highScoreEntryGameObj.isActiveAndEnabled);
        p.Seconds(0.8f);
        // The initials come out as traced: one up turns A to B and fire keeps it; fire with no up
        // keeps A; two ups turn A to C and fire keeps it, giving BAC.
        foreach (string keys in new[] { "0.1 up", "0.3", "0.3 fire", "0.4", "0.3 fire", "0.4", "0.1 up", "0.3", "0.1 up", "0.3", "0.3 fire", "0.1" })
            p.Command(keys);
        Assert.False(p.gc.highScoreEntryGameObj.gameObject.activeSelf);
        HighScorePrefs.NameAndScore best = HighScorePrefs.LoadHighScoresFromPrefs()[0];
        Assert.Equal("BAC", best.name);
        Assert.Equal(50000, best.score);
        p.Seconds(1.1f);
        Assert.True(p.gc.gameOverBanner.activeSelf);
    }

    [Fact]
    public void HighScoreTableShowsTheSavedScoresLineByLine()
    {
        var p = new Play(false);
        // The 99999 entry is saved before Build, so it heads the table above ACE's 30000; rows
        // appear over time, two by 2.1 s after the table opens and all ten by 7.1 s, ending with
        // LOL.
        HighScorePrefs.MergeEntryAndSaveToPrefs("NEW", 99999);
        p.Build();
        p.Seconds(12.1f);
        Assert.True(p.gc.highScoreDisplayGameObj.gameObject.activeSelf);
        p.Seconds(2.1f);
        Assert.Equal("NEW\nACE\n", p.gc.highScoreDisplayGameObj.topNames.text);
        Assert.Equal("99999\n30000\n", p.gc.highScoreDisplayGameObj.topScores.text);
        p.Seconds(5f);
        // Each row ends with a newline, so ten rows split into eleven parts, hence the minus one.
        Assert.Equal(10, p.gc.highScoreDisplayGameObj.topNames.text.Split('\n').Length - 1);
        Assert.EndsWith("LOL\n", p.gc.highScoreDisplayGameObj.topNames.text);
        p.Command("ok");
        Assert.False(p.gc.highScoreDisplayGameObj.gameObject.activeSelf);
        Assert.True(p.gc.gameOverBanner.activeSelf);
    }

    [Fact]
    public void SettingsPanelPausesAndSetsSavedVolumesInTenths()
    {
        var p = new Play();
        p.StartGame();
        p.Command("settings");
        Assert.True(GameController.pauseGameplay);
        // Sound starts at 40; 0.26 is rounded to the nearest tenth, 0.3, which is saved and sent
        // as 20 log10(0.3), about -10.46 dB. Music 0.04 rounds to 0, is shown as off and sent as
        // -80 dB, since log10(0) would be negative infinity.
        Assert.Equal("Sound 40", p.gc.settingsController.soundLabel.text);
        p.Command("sound 0.26");
        Assert.Equal("Sound 30", p.gc.settingsController.soundLabel.text);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("SoundVolume", 0));
        Near(20f * (float)Math.Log10(0.3), MixerValue(p, "MasterVolume"), 0.01f);
        p.Command("music 0.04");
        Assert.Equal("Music off", p.gc.settingsController.musicLabel.text);
        Near(-80, MixerValue(p, "MusicVolume"), 0.01f);
        p.Command("ok");
        Assert.False(p.gc.settingsController.gameObject.activeSelf || GameController.pauseGameplay);
    }

    [Fact]
    public void SoundPlaysThemeTauntMusicAndEffectsOnTheirChannels()
    {
        var p = new Play();
        // The theme plays on the first frame; starting a game plays a pregame taunt from either
        // voice, and while that clip plays a robot sound prints nothing. Within 1.5 s a random
        // music track and the spawn sound follow.
        string log = Play.Output(() => p.Frames(1));
        Assert.Contains("musicTrack: furyTheme", log);
        p.Seconds(1.1f);
        log = Play.Output(() => p.Command("0 fire"));
        Assert.Matches("(guyTalk: randomGuyTauntsPregame|robotTalk: randomRobotTauntsPregame)", log);
        Assert.True(p.gc.audioManager.AnyClipPlaying());
        Assert.Equal("", Play.Output(() => p.gc.audioManager.PlayRobotSound(p.gc.audioManager.chicken)));
        log = Play.Output(() => p.Seconds(1.5f));
        Assert.Contains("musicTrack: randomMusicTracks", log);
        Assert.Contains("spawnSounds: spawnSound", log);
    }

    [Fact]
    public void AnalyticsSendsEventsAndScoresWithRecordAndDeviceIds()
    {
        Play.WithEndpoint(listener =>
        {
            var p = new Play();
            p.Frames(1);
            // The first frame sends an init event to the listener whose recordID is the MD5 hash
            // of init plus its value and whose session is the saved DeviceGuid.
            System.Net.HttpListenerRequest init = p.NextRequest(listener);
            Assert.Equal("/analytics/analytics.php", init.Url.AbsolutePath);
            Assert.Equal("init", init.QueryString["varKey"]);
            Assert.Equal(AnalyticsManager.MD5Hash("init" + init.QueryString["value"]), init.QueryString["recordID"]);
            Assert.Equal(PlayerPrefs.GetString("DeviceGuid", ""), init.QueryString["session"]);

            // A score post reuses that session, and the space in the initials arrives decoded as A
            // B.
            p.gc.analyticsManager.PostScore(1234, "A B");
            System.Net.HttpListenerRequest score = p.NextRequest(listener);
            Assert.Equal("/analytics/highscore.php", score.Url.AbsolutePath);
            Assert.Equal("1234", score.QueryString["score"]);
            Assert.Equal("A B", score.QueryString["initials"]);
            Assert.Equal(init.QueryString["session"], score.QueryString["session"]);
        });
    }

    [Fact]
    public void CheatCodesTypedDuringAGame()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        // Before any cheat, l starts no room transition; after godmode the player's collider is
        // off, dudes gives 99 lives and fps shows the counter, and l then moves him to room (1,
        // 50) at x = -885.
        p.Command("0 l");
        Assert.False(GameController.pauseGameplayForRoomTransition);
        p.Command("type godmode");
        Assert.True(GameController.isGodModeEnabled);
        Assert.False(p.gc.player.GetComponent<BoxCollider2D>().enabled);
        p.Command("type dudes");
        Assert.Equal(99, GameController.playerCount);
        p.Command("type fps");
        Assert.True(p.gc.fpsLabel.gameObject.activeSelf);
        p.Command("0 l");
        Assert.True(GameController.pauseGameplayForRoomTransition);
        p.Seconds(2.2f);
        Assert.Equal(new Vector2Int(1, 50), p.gc.roomManager.currentRoomCoord);
        Assert.Equal(-885, p.gc.player.transform.position.x);
    }

    [Fact]
    public void HudShowsScoreLivesBonusFpsVersionAndBuildTime()
    {
        var p = new Play();
        p.StartGame();
        Assert.Equal("Version: 1.1A1", p.gc.versionLabel.text);
        // The label is Score, the score, a blank line and Lives; one frame after bonusScore turns
        // nonzero, a blank line, BONUS and the bonus are appended. The build time is compared with
        // DateTime's g format in the current culture, so the check holds in any culture.
        Assert.Equal("Score\n0\n\nLives: 4", p.gc.scoreLabel.text);
        Assert.Equal("FPS: 60", p.gc.fpsLabel.text);
        GameController.bonusScore = 3000;
        p.Frames(1);
        Assert.Equal("Score\n0\n\nLives: 4\n\nBONUS\n3000", p.gc.scoreLabel.text);
        p.gc.buildInfoObj.buildTimeStampDateTimeTicks = new DateTime(2024, 5, 6, 7, 8, 0).Ticks;
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0).ToString("g"), p.gc.GetFormattedBuildTimeStamp());
    }

    // The camera's rect (x, y, width, height) after the window takes that size.
    internal static float[] CameraRect(int width, int height)
    {
        var p = new Play();
        p.Command("screen " + width + " " + height);
        Rect rect = p.scene.mainCamera.rect;
        // Rounding to four places keeps float noise in the rect out of the exact comparisons.
        return new[] { rect.x, rect.y, rect.width, rect.height }.Select(v => (float)Math.Round(v, 4)).ToArray();
    }

    [Fact]
    public void CameraLetterboxesA16To10Window()
    {
        // A 1920 x 1200 window holds a 16:9 picture 1080 high: 1080 / 1200 = 0.9 of the height,
        // leaving 0.05 above and below.
        Assert.Equal(new[] { 0f, 0.05f, 1f, 0.9f }, CameraRect(1920, 1200));
    }

    [Fact]
    public void EffectsRemoveTurnCycleColoursAndStartAnimationsAtRandom()
    {
        var p = new Play();
        p.Seconds(1.1f);
        p.Command("0 fire");
        // Robots start in the walk animation; brick and reflecting wall materials change colour
        // within 0.4 s, and the reflecting colour is still changing about 4 s later.
        Assert.Equal("walk", p.All<RobotEntity>()[0].GetComponent<Animator>().playing);
        Material walls = p.gc.roomManager.brickWallPrefab.GetComponent<SpriteRenderer>().material;
        Material reflecting = p.gc.roomManager.reflectWallPrefab.GetComponent<SpriteRenderer>().material;
        Color wallColor = walls.color, reflectColor = reflecting.color;
        p.Seconds(0.4f);
        Assert.NotEqual(wallColor, walls.color);
        Assert.NotEqual(reflectColor, reflecting.color);
        p.Seconds(3.5f);
        reflectColor = reflecting.color;
        p.Seconds(0.5f);
        Assert.NotEqual(reflectColor, reflecting.color);

        p.Quiet();
        p.Add<RobotEntity>(p.gc.robotPrefab, -600, 0);
        p.Command("0 right fire");
        // A kill leaves one Destroyer 0.4 s later and none a second after that.
        p.Seconds(0.4f);
        Assert.Single(GameObject.FindObjectsOfType<Destroyer>());
        p.Seconds(1f);
        Assert.Empty(GameObject.FindObjectsOfType<Destroyer>());

        p.Command("type findchuck");
        p.Frames(2);
        // In the boss room the LookAt object's right vector must point at the player within 0.01
        // radians.
        Transform eye = p.All<LookAt>().Single().transform;
        Vector2 toPlayer = (Vector2)(p.gc.player.transform.position - eye.position);
        Near(Mathf.Atan2(toPlayer.y, toPlayer.x), Mathf.Atan2(eye.right.y, eye.right.x), 0.01f);

        // Destroying the scene root puts the brick wall material's colour back to white.
        UnityEngine.Object.DestroyImmediate(p.scene.root);
        Assert.Equal(Color.white, walls.color);
    }

    [Fact]
    public void DebugOverlayListsLiveEntityCounts()
    {
        var p = new Play();
        p.StartGame();
        p.Quiet();
        p.Add<TankEntity>(p.gc.tankPrefab, 0, 300);
        p.Add<TankEntity>(p.gc.tankPrefab, 0, -300);
        // The overlay lists counts even for types with none alive, as the RobotEntity cnt=0 line
        // shows.
        string overlay = Play.Output(BaseEntity.OnGUI_DrawEntityCounts);
        Assert.Contains("   Type=TankEntity   cnt=2", overlay);
        Assert.Contains("   Type=RobotEntity   cnt=0", overlay);
    }

    [Fact]
    public void RoomAndDirectionHelpers()
    {
        // Room names are Room plus two-digit x and y; a name one digit short gives null, x = 100
        // is out of range, and Up lowers y while Down raises it, so rows count downward.
        Assert.Equal("Room0050", RoomManager.GetRoomNameFromCoord(new Vector2Int(0, 50)));
        Assert.Equal(new Vector2Int(16, 45), RoomManager.GetRoomCoordFromName("Room1645"));
        Assert.Null(RoomManager.GetRoomCoordFromName("Room165"));
        Assert.Equal("Rooms/Room0150", RoomManager.GetRoomResourcePathFromCoord(new Vector2Int(1, 50)));
        Assert.Equal("Assets/Resources/Rooms/Room0150.asset", RoomManager.GetRoomAssetPathFromCoord(new Vector2Int(1, 50)));
        Assert.False(RoomManager.IsRoomCoordValid(new Vector2Int(100, 0)));
        Assert.Equal(new Vector2Int(0, 49), RoomManager.GetRelativeRoomCoord(new Vector2Int(0, 50), Direction.Up));
        Assert.Equal(new Vector2Int(0, 51), RoomManager.GetRelativeRoomCoord(new Vector2Int(0, 50), Direction.Down));

        var room = ScriptableObject.CreateInstance<RoomDefinition>();
        // After SetupAllWalls, cell (3, 2) has a brick left wall while (3, 4) has no left wall and
        // (6, 2) has no top wall.
        room.SetupAllWalls();
        Assert.Equal(RoomDefinition.WallType.Brick, room.GetCellFromCellXY(3, 2).leftWallType);
        Assert.Equal(RoomDefinition.WallType.None, room.GetCellFromCellXY(3, 4).leftWallType);
        Assert.Equal(RoomDefinition.WallType.None, room.GetCellFromCellXY(6, 2).topWallType);
        int x, y;
        room.GetCellXYFromIndex(16, out x, out y);
        Assert.Equal((2, 2), (x, y));

        Assert.True(Direction.UpLeft.IsDiagonal() && Direction.UpLeft.HasHorizontal() && Direction.UpLeft.HasVertical());
        Assert.True(Direction.Left.IsHorizontal() && !Direction.Left.HasVertical() && !Direction.Left.IsVertical());
        Assert.False(Direction.None.HasHorizontal());
    }
}
