/*
 * Create wires the whole tree while the root "Scene" is inactive and switches it on as its last
 * step, so EngineLoop.ActivationChanged wakes the scripts with every reference already set.
 * Templates sit under a "Prefabs" child that is itself inactive, so they never run in place;
 * EngineLoop.Clone copies them and remaps references within the copied tree. Placeholders fills
 * empty public Sprite and clip fields by reflection once an object's scripts exist. Order matters
 * in two places: gameController must be set before HighScoreDisplay adds its listener, and
 * BuildInfo before the build label reads it.
 */
using System;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Builds in code the scene that the scripts expect, as Unity would load it: everything under a
/// root that is activated once every reference is set. Sprites and clips are blank placeholders.
/// </summary>
public class Scene
{
    public GameObject root;
    public GameController gameController;
    public Camera mainCamera;
    public Button settingsButton;
    /// <summary>
    /// The order here is the order of the "screens:" line that Program prints.
    /// </summary>
    public GameObject[] screens;

    /// <summary>
    /// Parent of every template made by Prefab, Effect and Boss.
    /// </summary>
    GameObject prefabs;
    /// <summary>
    /// One Material instance is handed to the SpriteRenderer of every object made by Prefab and to
    /// the WallColors cycle as its target.
    /// </summary>
    Material wallMaterial = new Material { name = "wallMaterial" };

    public static Scene Build()
    {
        var scene = new Scene();
        scene.Create();
        return scene;
    }

    void Create()
    {
        root = new GameObject("Scene");
        root.SetActive(false);
        prefabs = Child(root, "Prefabs");
        prefabs.SetActive(false);

        mainCamera = Child(root, "Main Camera").AddComponent<Camera>();
        mainCamera.gameObject.AddComponent<CameraAspectRatio>();
        var wallColors = Child(root, "WallColors").AddComponent<MaterialColorCycle>();
        wallColors.targetMaterial = wallMaterial;
        wallColors.startColor = new Color(0.2f, 0.2f, 1f);
        wallColors.endColor = new Color(0.6f, 0.1f, 0.9f);

        var gc = Child(root, "GameController").AddComponent<GameController>();
        gameController = gc;
        gc.scoreLabel = Label<TextMeshPro>(root, "score", "");
        gc.fpsLabel = Label<TextMeshPro>(root, "fps", "");
        gc.fpsLabel.gameObject.SetActive(false);
        gc.versionLabel = Label<TextMeshPro>(root, "version", "");
        gc.gameOverOne = Label<TextMeshPro>(root, "ending one", "The boss is beaten.\nThe robots fall silent.");
        gc.gameOverOne.gameObject.SetActive(false);
        gc.gameOverTwo = Label<TextMeshPro>(root, "ending two", "But more are coming.\nGet ready for the next round!");
        gc.gameOverTwo.gameObject.SetActive(false);

        gc.roomManager = Child(root, "RoomManager").AddComponent<RoomManager>();
        gc.roomManager.brickWallPrefab = Wall("BrickWall", typeof(BrickWallEntity));
        gc.roomManager.destroyWallPrefab = Wall("DestroyWall", typeof(DestroyWallEntity));
        gc.roomManager.reflectWallPrefab = Wall("ReflectWall", typeof(ReflectWallEntity));
        var reflectSprite = gc.roomManager.reflectWallPrefab.GetComponent<SpriteRenderer>();
        reflectSprite.material = new Material { name = "reflectMaterial" };
        var cycle = gc.roomManager.reflectWallPrefab.AddComponent<WallColorCycle>();
        // This points at the template's own SpriteRenderer; when the wall is cloned, Remap swaps
        // it for the clone's renderer, because both sit in the copied tree.
        cycle.wallSpriteRenderer = reflectSprite;
        cycle.startColor = Color.white;
        cycle.endColor = new Color(1f, 0.5f, 0f);

        gc.audioManager = AudioManagerObject();
        gc.analyticsManager = Child(root, "AnalyticsManager").AddComponent<AnalyticsManager>();
        gc.settingsController = SettingsPanel();
        gc.roomRoot = Child(root, "GameArena");

        gc.gameOverBanner = Label<TextMeshPro>(root, "banner", "GAME OVER").gameObject;
        gc.copyright = Label<TextMeshPro>(root, "copyright", "(c) the game's authors").gameObject;
        gc.pressKey = Label<TextMeshPro>(root, "press key", "PRESS FIRE TO START").gameObject;
        gc.instructionsPageGameObj = Label<TextMeshPro>(root, "instructions",
            "Arrows move, fire shoots, arrows with fire aim.\nShoot the robots and leave through an opening.\nDon't linger.").gameObject;
        gc.instructionsPageGameObj.SetActive(false);
        gc.shieldEffect = Child(root, "shield effect");
        gc.shieldEffect.SetActive(false);
        gc.highScoreEntryGameObj = HighScoreEntry();
        gc.highScoreDisplayGameObj = HighScoreDisplay();
        gc.buildInfoObj = ScriptableObject.CreateInstance<BuildInfo>();
        // The ticks come from the last write time of the assembly that holds Scene. They must be
        // set before the build label below asks for the formatted time stamp.
        gc.buildInfoObj.buildTimeStampDateTimeTicks = File.GetLastWriteTime(typeof(Scene).Assembly.Location).Ticks;
        // The build label is kept in no field; PrintScreen still lists it because it looks up
        // TMP_Text objects rather than reading fields.
        Label<TextMeshPro>(root, "build", "Built " + gc.GetFormattedBuildTimeStamp());

        settingsButton = Child(root, "settings button").AddComponent<Button>();
        // The "settings" command invokes this click, which activates the panel built by
        // SettingsPanel.
        settingsButton.onClick.AddListener(() => gc.settingsController.gameObject.SetActive(true));

        gc.player = Player();
        gc.guyForward = gc.player;
        BuildPrefabs(gc);
        screens = new[] { gc.gameOverBanner, gc.copyright, gc.pressKey, gc.instructionsPageGameObj,
            gc.highScoreDisplayGameObj.gameObject, gc.highScoreEntryGameObj.gameObject, gc.settingsController.gameObject };

        root.SetActive(true);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Label<T>(GameObject parent, string name, string text) where T : TMP_Text
    {
        var label = Child(parent, name).AddComponent<T>();
        label.text = text;
        return label;
    }

    static AudioClip Clip(string name, float seconds)
    {
        // Mono at 44100 Hz with the sample count truncated: 1 s gives 44100 samples and 20 s gives
        // 882000, which AudioClip.length turns back into 1 and 20.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    // Gives every empty Sprite and AudioClip field of the object's scripts a blank placeholder.
    static void Placeholders(GameObject go)
    {
        foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
        {
            foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // The name test is case-sensitive: a field named "bossMusic" or "mainTheme", or
                // exactly "beatBoss", gets 20 s clips, while "music" or "hit" gets 1 s.
                float seconds = f.Name.Contains("Music") || f.Name.Contains("Theme") || f.Name == "beatBoss" ? 20f : 1f;
                // Fields that are already set are kept; an empty AudioClip[] field such as "hits"
                // gets three clips named "hits1", "hits2" and "hits3".
                if (f.FieldType == typeof(Sprite) && f.GetValue(mb) == null)
                    f.SetValue(mb, new Sprite { name = f.Name });
                else if (f.FieldType == typeof(AudioClip) && f.GetValue(mb) == null)
                    f.SetValue(mb, Clip(f.Name, seconds));
                else if (f.FieldType == typeof(AudioClip[]) && f.GetValue(mb) == null)
                    f.SetValue(mb, new[] { Clip(f.Name + "1", seconds), Clip(f.Name + "2", seconds), Clip(f.Name + "3", seconds) });
            }
        }
    }

    /// <summary>
    /// Every template made here has a trigger BoxCollider2D and a SpriteRenderer on wallMaterial,
    /// and is parented under Prefabs; the layer, Rigidbody2D and entity script are optional.
    /// </summary>
    GameObject Prefab(string name, Type entity, Vector2 size, string layer = null, bool body = false)
    {
        var go = Child(prefabs, name);
        if (layer != null)
            go.layer = LayerMask.NameToLayer(layer);
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = true;
        if (body)
            go.AddComponent<Rigidbody2D>();
        go.AddComponent<SpriteRenderer>().material = wallMaterial;
        if (entity != null)
            go.AddComponent(entity);
        return go;
    }

    GameObject Wall(string name, Type entity)
    {
        return Prefab(name, entity, new Vector2(RoomManager.WallPrefabWidth, RoomManager.WallPrefabHeight), "Wall");
    }

    GameObject Effect(string name, float seconds)
    {
        var go = Child(prefabs, name);
        go.AddComponent<SpriteRenderer>();
        // Effects have no collider or entity; Destroyer gets the lifetime, e.g. 1 s for an
        // entity's explosion and 0.5 s for BossDamage.
        go.AddComponent<Destroyer>().DestroyAfterSeconds = seconds;
        return go;
    }

    T Entity<T>(string name, Vector2 size, int points, string layer = null, bool body = false) where T : BaseEntity
    {
        // Placeholders runs last, so the entity script already added by Prefab gets its empty
        // Sprite and clip fields filled; its one death effect is named after it, e.g.
        // "RobotExplosion".
        var entity = Prefab(name, typeof(T), size, layer, body).GetComponent<T>();
        entity.pointsForKill = points;
        entity.randomDeathPrefabs = new[] { Effect(name + "Explosion", 1f) };
        Placeholders(entity.gameObject);
        return entity;
    }

    GameObject Laser(string name, Type entity)
    {
        var laser = Prefab(name, entity, new Vector2(3, 3), null, true);
        Placeholders(laser);
        return laser;
    }

    AudioManager AudioManagerObject()
    {
        var go = Child(root, "AudioManager");
        var am = go.AddComponent<AudioManager>();
        // The mixer starts with no stored values, so reads of MasterVolume or MusicVolume fail
        // until something sets them.
        am.audioMixer = new AudioMixer { name = "Mixer" };
        am.guyTalk = Child(go, "guyTalk").AddComponent<AudioSource>();
        am.specialEffects = Child(go, "specialEffects").AddComponent<AudioSource>();
        am.laserSounds = Child(go, "laserSounds").AddComponent<AudioSource>();
        am.robotTalk = Child(go, "robotTalk").AddComponent<AudioSource>();
        am.musicTrack = Child(go, "musicTrack").AddComponent<AudioSource>();
        am.spawnSounds = Child(go, "spawnSounds").AddComponent<AudioSource>();
        am.bossTalk = Child(go, "bossTalk").AddComponent<AudioSource>();
        // AudioSource derives from Behaviour, not MonoBehaviour, so only AudioManager's own Sprite
        // and clip fields are filled here; the sources keep a null clip.
        Placeholders(go);
        return am;
    }

    SettingsController SettingsPanel()
    {
        var go = Child(root, "settings");
        var settings = go.AddComponent<SettingsController>();
        settings.soundLabel = Label<TextMeshProUGUI>(go, "sound label", "Sound");
        settings.musicLabel = Label<TextMeshProUGUI>(go, "music label", "Music");
        settings.soundSlider = Child(go, "sound slider").AddComponent<Slider>();
        settings.musicSlider = Child(go, "music slider").AddComponent<Slider>();
        settings.okayButton = Child(go, "ok").AddComponent<Button>();
        return settings;
    }

    HighScoreEntryController HighScoreEntry()
    {
        var go = Child(root, "high-score entry");
        // The entry panel starts inactive, so its controller does not wake when the root turns on.
        go.SetActive(false);
        var entry = go.AddComponent<HighScoreEntryController>();
        entry.initial1 = Label<TextMeshProUGUI>(go, "initial 1", "");
        entry.initial2 = Label<TextMeshProUGUI>(go, "initial 2", "");
        entry.initial3 = Label<TextMeshProUGUI>(go, "initial 3", "");
        entry.underscore1 = Label<TextMeshProUGUI>(go, "underscore 1", "");
        entry.underscore2 = Label<TextMeshProUGUI>(go, "underscore 2", "");
        entry.underscore3 = Label<TextMeshProUGUI>(go, "underscore 3", "");
        entry.okayButton = Child(go, "ok").AddComponent<Button>();
        return entry;
    }

    HighScoreDisplayController HighScoreDisplay()
    {
        var go = Child(root, "high-score table");
        go.SetActive(false);
        var display = go.AddComponent<HighScoreDisplayController>();
        display.topNames = Label<TextMeshProUGUI>(go, "names", "");
        display.topScores = Label<TextMeshProUGUI>(go, "scores", "");
        display.okayButton = Child(go, "ok").AddComponent<Button>();
        // This needs gameController to be set already, which Create does before calling this
        // method; the "ok" command clicks this button while the table is active.
        display.okayButton.onClick.AddListener(gameController.HideHighScoreScreen);
        return display;
    }

    GameObject Player()
    {
        var go = Child(root, "guyForward");
        go.tag = "Player";
        go.AddComponent<BoxCollider2D>().size = new Vector2(40, 60);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<SpriteRenderer>();
        var guy = go.AddComponent<GuyEntity>();
        guy.speed = 250;
        guy.laserPrefab = Laser("GuyLaser", typeof(GuyLaserEntity));
        guy.playerAnimatorController = go.AddComponent<Animator>();
        guy.playerDamageFX = Child(go, "damage");
        guy.playerDamageFX.SetActive(false);
        guy.bloodPool = Child(go, "blood pool").AddComponent<ParticleSystem>();
        guy.bloodyFootPrints = Child(go, "bloody footprints").AddComponent<ParticleSystem>();
        // The player gets an empty array rather than the single explosion that Entity gives, so it
        // has no death effect.
        guy.randomDeathPrefabs = new GameObject[0];
        Placeholders(go);
        return go;
    }

    void BuildPrefabs(GameController gc)
    {
        // One robot laser template is shared by the robot, the tank and the jelly bot.
        GameObject robotLaser = Laser("RobotLaser", typeof(RobotLaserEntity));

        // Kill points are 50 for the robot, 200 for the tank and 150 for the jelly bot; all three
        // are on the Robot layer with a Rigidbody2D.
        var robot = Entity<RobotEntity>("Robot", new Vector2(40, 60), 50, "Robot", true);
        robot.laserPrefab = robotLaser;
        var randomStart = robot.gameObject.AddComponent<RandomAnimationStartFrame>();
        randomStart.animator = robot.gameObject.AddComponent<Animator>();
        randomStart.clipNameToRandomize = "walk";
        gc.robotPrefab = robot.gameObject;

        var tank = Entity<TankEntity>("Tank", new Vector2(60, 60), 200, "Robot", true);
        tank.laserPrefab = robotLaser;
        tank.speed = 60;
        gc.tankPrefab = tank.gameObject;

        var jelly = Entity<JellyBotEntity>("JellyBot", new Vector2(50, 50), 150, "Robot", true);
        jelly.laserPrefab = robotLaser;
        gc.jellyPrefab = jelly.gameObject;

        // Pickups give no points and have no body or layer; Otto, also worth 0 points, does get a
        // Rigidbody2D.
        gc.healthPrefab = Entity<HealthEntity>("Health", new Vector2(30, 30), 0).gameObject;
        gc.powerUpPrefab = Entity<PowerUpEntity>("PowerUp", new Vector2(30, 30), 0).gameObject;
        gc.nukePrefab = Entity<NukeEntity>("Nuke", new Vector2(30, 30), 0).gameObject;
        gc.ottoPrefab = Entity<OttoEntity>("Otto", new Vector2(50, 50), 0, null, true).gameObject;

        // The spawner machine (500 points) and the power generator (1000) are 80 by 80 triggers
        // with no body or layer; the generator's Animator is stored in no field.
        var machine = Entity<MachineEntity>("SpawnerMachine", new Vector2(80, 80), 500);
        machine.spawnAnimator = machine.gameObject.AddComponent<Animator>();
        gc.machinePrefab = machine.gameObject;

        var power = Entity<PowerEntity>("PowerGenerator", new Vector2(80, 80), 1000);
        power.gameObject.AddComponent<Animator>();
        gc.powerPrefab = power.gameObject;

        // The shield reuses BrickWallEntity on the Wall layer at 13 by 130 and, unlike Entity,
        // gets no death effect, points or placeholders.
        gc.shieldPrefab = Prefab("Shield", typeof(BrickWallEntity), new Vector2(13, 130), "Wall");
        gc.bossPrefab = Boss();
    }

    GameObject Boss()
    {
        // The boss and all five claws share this laser template and this 0.5 s damage effect.
        GameObject bossLaser = Laser("BossLaser", typeof(BossClawLaserEntity));
        GameObject damage = Effect("BossDamage", 0.5f);

        var go = Child(prefabs, "Boss");
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<SpriteRenderer>();
        var boss = go.AddComponent<BossEntity>();
        boss.bossCollider = go.AddComponent<CircleCollider2D>();
        boss.bossCollider.radius = 80;
        boss.bossCollider.isTrigger = true;
        boss.bossDamageAnimator = go.AddComponent<Animator>();
        boss.laserPrefab = bossLaser;
        boss.damageFXPrefab = damage;
        boss.pointsForKill = 10000;
        boss.randomDeathPrefabs = new[] { Effect("BossExplosion", 2f) };
        Child(go, "Eye").AddComponent<LookAt>().resetLocalPosEachFrame = true;

        var arms = Child(go, "ARMS");
        for (int i = 0; i < 5; i++)
        {
            var arm = Child(arms, "Arm" + (i + 1));
            // The arms stack at x -120, with y at 160, 80, 0, -80 and -160 for i from 0 to 4.
            arm.transform.localPosition = new Vector3(-120, 160 - i * 80, 0);
            // Each claw is made under Prefabs by Prefab, then moved under its arm with
            // worldPositionStays false, so its local position is kept relative to the arm; it gets
            // the shared wallMaterial and no layer or body.
            var claw = Prefab("Claw", typeof(BossClawEntity), new Vector2(40, 40));
            claw.transform.SetParent(arm.transform, false);
            var clawEntity = claw.GetComponent<BossClawEntity>();
            clawEntity.laserPrefab = bossLaser;
            clawEntity.damageFXPrefab = damage;
            // The Animator sits on the arm, not on the claw, and the claw holds a reference to it.
            clawEntity.armAnimator = arm.AddComponent<Animator>();
            clawEntity.pointsForKill = 1000;
        }
        // Runs after the arm loop, so the claw scripts already exist when it looks through the
        // children.
        Placeholders(go);
        return go;
    }
}
