/*
 * Runs the whole game loop for a single scene: a home-screen attract cycle, starting and ending
 * games, building each room from its grid of spawn cells, the timed enemy that hunts a player who
 * lingers, scrolling between rooms, scoring and extra lives, and typed cheat codes. Almost all
 * shared state lives in public static fields and flags that other components read directly, and
 * the static instance set in Awake is what the pause getters use. Control mostly runs through
 * coroutines: WaitToStartGame and StartGameWhenButtonPressedCoroutine lead into StartNewGame, then
 * SetupRoom, SpawnBots and StartOttoCo; TriggerEndOfLevel and ScrollRoom lead back into SetupRoom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Random = UnityEngine.Random;


public class GameController : MonoBehaviour
{
	/// <summary>
	/// Holds the home-screen coroutine; it is non-null while no game is running, and initOtto
	/// refuses to spawn unless it is null.
	/// </summary>
	public static Coroutine endOfGame = null;
    /// <summary>
    /// The single live timed enemy, if any; destroyOtto destroys it and sets this back to null.
    /// </summary>
    public static GameObject ottoObject = null;
    //global variables
    public static int playerScore = 0;
	public static int playerCount = 0;
	public static int bonusScore = 0;
	public static int enemyFireRate = 2; 			//increase if you want more robot shots, lower for fewer
	public static int ottoMaxSpeed = 200;
	public static float newPlayerX = -830.0f; 		//player arrives at this screen position after room move
	public static float newPlayerY = 0.0f; 			//player arrives at this screen position after room move
	public static float ottoStartSpeedMod = 0;			//change in cycles for time till otto attacks
	public static float ottoTimeout = 45.0f;		//time until otto spawns
	public static float robotShotCountMod = 0;          //increase or decrease number of shots robots fire down
	public static float robotShotFrequencyMod = 0;      //increase or decrease frequency of shots
	public static float robotMovementSpeedMod = 0;      //increase or decrease speed of robots
	public static float spawnTimer = 5.0f;				//room entry spawn effect timer
    
	public static float globalRobotMoveSpeedMod = 0f;
	public static float tankMovementSpeedMod = 0.0f;	//not to exceed maximum speed of player
    public static float globalRobotShotFreqMod = 0;      //increase or decrease global frequency of shots
    public static float globalOttoSpeedMod = 0;		//increase or decrease global speed of otto
	public static float maxLasers = 2;
	public static float speedBonus = 0;

	public static bool firstSpawn = true; 			//first spawn flag
	public static bool guyCanMove = false; 			//had to use this to allow guy to spawn visibly
	public static bool restartLevel = false; 		//player died and has lives remaining
	public static bool supressSpawnSound = false; 	//can shutoff spawn sound during instantiation 
	public static bool supressDestroySound = false; 	//can shutoff destroy sound during instantiation 
	public static bool powerIsDown = false; 			//player is dead
	public static bool smarterEasyBots = false;      //triggers more intelligent basic round 1 bots

	public static bool isGodModeEnabled = false;  //debug/cheat mode
    public static bool isFPSEnabled = false;  //debug/cheat mode
    public static bool isBossRoom = false;
    public static bool cheatsEnabled = true;
    
	public TextMeshPro scoreLabel;
	public TextMeshPro fpsLabel;
	public TextMeshPro versionLabel;
	public TextMeshPro gameOverOne;
	public TextMeshPro gameOverTwo;
    public RoomManager roomManager;
	public AudioManager audioManager;
	public AnalyticsManager analyticsManager;
	public SettingsController settingsController;

	/// <summary>
	/// Grid coordinate of the first room of every new game.
	/// </summary>
	readonly Vector2Int startingRoomCoord = new Vector2Int (0, 50);
	/// <summary>
	/// Entering this room spawns the boss, skips the timed enemy in StartOttoCo, and is the target
	/// of the "findchuck" cheat.
	/// </summary>
	Vector2Int bossRoomCoord = new Vector2Int (16, 45);

	/// <summary>
	/// Counts visits per room coordinate; a key with no entry reads as 0. GameOver and
	/// KilledBossReset clear it.
	/// </summary>
	Dictionary<Vector2Int, int> roomVisitCounter = new Dictionary<Vector2Int, int>();

	/// <summary>
	/// Lives are awarded at firstFreeGuy and then every additionalFreeGuys points after it: with
	/// these values at 100000, 350000, 600000 and so on.
	/// </summary>
	public int firstFreeGuy = 100000;
	public int additionalFreeGuys = 250000;
	public int playerCountStart = 4;

	public Coroutine delayingFire;
	private Coroutine spawnOtto;

	public GameObject roomRoot;

	public Coroutine killedBossStory;

	//Assigned in the prefab via the editor
	[Header("Prefab Assignments...")]
	public GameObject robotPrefab;
	public GameObject tankPrefab;
	public GameObject jellyPrefab;
	public GameObject healthPrefab;
	public GameObject powerUpPrefab;
	public GameObject ottoPrefab;
	public GameObject machinePrefab;
	public GameObject powerPrefab;
	public GameObject bossPrefab;
	public GameObject shieldPrefab;
	public GameObject guyForward;
	public GameObject shieldEffect;
    public GameObject nukePrefab;


	[Header("Things we toggle...")]
	public GameObject gameOverBanner;
	public GameObject player;
	public GameObject pressKey;
	public GameObject copyright;
	public HighScoreEntryController highScoreEntryGameObj;
	public HighScoreDisplayController highScoreDisplayGameObj;
	public GameObject instructionsPageGameObj;
	public BuildInfo buildInfoObj;

	private string versionNumber = "1.1A1";

	/// <summary>
	/// Score threshold for the next extra life; Awake and each new game reset it to firstFreeGuy,
	/// and checkForFreeGuy moves it forward.
	/// </summary>
	private int nextFreeGuy = 0;

	public const int botMaxLaserCount = 1; //used by asigned lasers

	/// <summary>
	/// Set while the player is leaving a room, so a pending timer cannot spawn the timed enemy
	/// during the scroll.
	/// </summary>
	private bool endOfLevel = false;

	public static bool pauseGameplayWhileGameOver = false;
	public static bool pauseGameplayForGuyDeath = false;
	public static bool pauseGameplayForBotSpawn = false;
	public static bool pauseGameplayForRoomTransition = false;

	private const string SoundVolumeKey = "SoundVolume";
	private const string MusicVolumeKey = "MusicVolume";


	//getter for pauseGameplay
	public static bool pauseGameplay
	{
		get
		{
			// Reads the static instance, so this getter only works once Awake has run.
			bool isSettingsWindowActive = instance.settingsController.gameObject.activeInHierarchy;

			// Gameplay is paused if any one of these independent reasons holds, which lets each
			// system set or clear its own flag without undoing another's.
			return pauseGameplayWhileGameOver 
				|| pauseGameplayForGuyDeath 
				|| pauseGameplayForBotSpawn 
				|| pauseGameplayForRoomTransition 
				|| isSettingsWindowActive;
		}
	}

	public static bool settingsPanelShowing
	{
		get 
		{
			return instance.settingsController.gameObject.activeInHierarchy;
		}
	}

	/// <summary>
	/// Rolling window of the most recent frame durations, used by UpdateFPS.
	/// </summary>
	Queue<float> frameTimes = new Queue<float>();
    const int MAX_FPS_COUNT = 30;
    float totalFrameTimes = 0f;
    float avgFPS = 0;

	public static GameController instance { get; private set; }

    void Awake()
    {
		// The delta cap below makes a long frame advance the game by at most 0.05 seconds, so fast
		// objects move in smaller steps.
		Application.targetFrameRate = 120;
		Time.maximumDeltaTime = 0.05f; //Large time delta otherwise can cause objects to pass through lasers.
		Time.fixedDeltaTime = 0.016666668f; //60 Hz default.

        instance = this;
        nextFreeGuy = firstFreeGuy;
        // Seeds Unity's random generator from the clock; the long tick count is truncated to an
        // int.
        UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
    }

	// Use this for initialization
	void Start()
	{
        //Analytics calls
        AnalyticsManager.instance.SubmitData("init", DateTime.Now.ToString());
		versionLabel.text = "Version: " + versionNumber;
		HideHomeScreen ();
		// Starts the home-screen attract loop; StartGameWhenButtonPressedCoroutine stops it
		// through endOfGame when play begins.
		endOfGame = StartCoroutine (WaitToStartGame ());
		settingsController.gameObject.SetActive(false);
		StartCoroutine(WatchForCheatCodesCoroutine());
	}

	// Update is called once per frame
	void Update () 
	{
		// The BONUS line is shown only while BonusScore is still draining the room-clear bonus
		// into the score.
		if (bonusScore > 0)
		{
            scoreLabel.text = "Score\n" + playerScore.ToString() + "\n\nLives: " + playerCount.ToString() + "\n\nBONUS\n" + bonusScore.ToString();
		}
		else
		{
            scoreLabel.text = "Score\n" + playerScore.ToString() + "\n\nLives: " + playerCount.ToString();
		}

        UpdateFPS();
	}

	/// <summary>
	/// Enemies may fire only when no delay timer is running; delayFireTimer clears the field after
	/// 1.5 seconds.
	/// </summary>
	public bool CanEnemyFire()
	{		
		if (delayingFire == null)
		{
			return true;
		}
		return false;
	}

	public void DelayEnemyFire()
	{ 
		// Calling this again while a delay runs starts a second timer and overwrites the stored
		// one, and whichever finishes first clears the field.
		delayingFire = StartCoroutine(delayFireTimer());
	}


	private IEnumerator delayFireTimer()
	{
		yield return new WaitForSeconds(1.5f);
		delayingFire = null;
		yield return null;
	}

	//make the homescreen visible
	public void showHomeScreen()
	{
		player.SetActive(false);
		copyright.SetActive(true);
		gameOverBanner.SetActive(true);
		highScoreDisplayGameObj.gameObject.SetActive(false);
		instructionsPageGameObj.SetActive(false);
		
		// Re-applies the saved volumes, or the defaults of 0.4 and 0.3, every time the home screen
		// appears.
		SetAndSaveMasterVolumeToPrefs(GetMasterVolumeFromPrefs());
		SetAndSaveMusicVolumeToPrefs(GetMusicVolumeFromPrefs());
	}


	//hide homescreen graphics
	private void HideHomeScreen()
	{
		pressKey.SetActive(false);
		copyright.SetActive(false);
		gameOverBanner.SetActive(false);
		instructionsPageGameObj.SetActive(false);
	}

    //hide high score screen
	public void HideHighScoreScreen()
	{
		showHomeScreen();
		highScoreDisplayGameObj.gameObject.SetActive(false);
	}

	public void GameOver()
	{
		// Freezes gameplay until StartNewGame clears the flag. The difficulty boosts added by
		// FinishedLastBoss are reset here, so they last only until the player runs out of lives.
		pauseGameplayWhileGameOver = true;
		//Analytics calls
        AnalyticsManager.instance.SubmitData("score", playerScore.ToString());
		AnalyticsManager.instance.SubmitData("lastRoom", roomManager.currentRoomCoord.ToString());
		AnalyticsManager.instance.SubmitData("fps", avgFPS.ToString());

		audioManager.StopMusicTrack();
		// Restarts the attract loop; because endOfGame is now non-null, no timed enemy can spawn
		// until a new game begins.
		endOfGame = StartCoroutine (WaitToStartGame ());
		if (AudioManager.instance.gameOver != null)
		{
			AudioManager.instance.PlayRobotSound (AudioManager.instance.gameOver);
		}
		player.SetActive (false);

		globalRobotMoveSpeedMod = 0.0f;
        globalRobotShotFreqMod = 0.0f;
        globalOttoSpeedMod = 0.0f;

		cleanupRoom ();
		ResetRoomCounter ();

        // Puts the player back at the left-side entry point for the next game's first room.
        newPlayerX = -830;
        newPlayerY = 1;

		AudioManager.instance.ShuffleArrayTracks ();
		AudioManager.instance.PlayFuryTheme ();
	}

	/// <summary>
	/// Runs after the boss-kill sequence. It restarts from the starting room but keeps score and
	/// lives, and it leaves the global difficulty boosts raised.
	/// </summary>
	public void KilledBossReset()
	{
		AnalyticsManager.instance.SubmitData("killedBoss", playerCount.ToString());
		pauseGameplayWhileGameOver = true;
		audioManager.StopMusicTrack();
		player.SetActive(false);
		cleanupRoom();
		ResetRoomCounter ();
		newPlayerX = -830;
		newPlayerY = 1;

		AudioManager.instance.ShuffleArrayTracks ();
		AudioManager.instance.PlayFuryTheme ();

        StartNewGame();
	}

	public void SetupRoom(Vector2Int roomCoord)
	{
		// Clears the previous room and timed enemy first. The visit count is raised before
		// SpawnBots starts, so SpawnBots and StartOttoCo see a count that already includes this
		// visit.
		cleanupRoom();
		roomManager.InstantiateRoom (roomRoot, roomCoord);	
		IncrementRoomCounter (roomCoord);
		player.SetActive(true); 							//turns the default guy on
		player.transform.position = new Vector3(newPlayerX, newPlayerY, 0.0f); 
		// initLevelVars reads roomManager.currentRoomDef, which is why it runs after
		// InstantiateRoom.
		initLevelVars ();

		if (roomCoord == bossRoomCoord)
		{
			Debug.Log ("Bossroom");
			isBossRoom = true;
			AnalyticsManager.instance.SubmitData("enteredBossRoom", playerCount.ToString());
			SpawnBoss ();
		}
		else
		{
			audioManager.PregameTaunt ();
		}
        
		StartCoroutine(SpawnBots());
		audioManager.PlayRandomMusicTrack ();
		// The enemy timer waits up to ottoTimeout seconds while enemies remain, then 3 seconds
		// more. initLevelVars has just loaded ottoTimeout from the room definition.
		StartOttoCo (3.0f, ottoTimeout);
	}


	private void SpawnBoss()
	{
		GameObject boss = Instantiate (bossPrefab, roomRoot.transform);
		// Boss position uses the same 260-unit cell grid as SpawnBots: column 4 plus half a cell
		// gives x = 1170, and row 2 gives y = 520 with no half-cell offset.
		int x = 4 * 260 + 130;
		int y = 2 * 260;
		boss.transform.position = new Vector3(RoomManager.orgX + x, RoomManager.orgY - y, 0.0f);
		AudioManager.instance.PlayGuyTauntBossPregame ();
	}

	//for this new room, increment the room visit counter (dictionary)
	public void IncrementRoomCounter(Vector2Int roomCoord)
	{
		int counterValue;
		// TryGetValue leaves counterValue at 0 for an unseen room, so the first visit stores 1.
		roomVisitCounter.TryGetValue (roomCoord, out counterValue);
		counterValue++;
		roomVisitCounter [roomCoord] = counterValue;
	}


	public int GetRoomCounter(Vector2Int roomCoord)
	{
		int counterValue;
		roomVisitCounter.TryGetValue (roomCoord, out counterValue);
		return counterValue;
	}


	public void ResetRoomCounter()
	{
		roomVisitCounter.Clear ();
	}


	//showing the homescreen
	IEnumerator WaitToStartGame()
	{
		AudioManager.instance.PlayFuryTheme ();
		showHomeScreen();

        yield return new WaitForSeconds(1);
		pressKey.SetActive(true);
		StartCoroutine (StartGameWhenButtonPressedCoroutine());

		// Repeats roughly every 19 seconds: 3 seconds of home screen, then 8 seconds of
		// instructions and 8 of high scores. The instructions and scores are skipped while the
		// settings panel is open.
		while (true)
		{
			yield return new WaitForSeconds(3);
			if(!settingsPanelShowing)
			{
				HideHomeScreen();
				instructionsPageGameObj.SetActive(true);
				yield return new WaitForSeconds(8);
				instructionsPageGameObj.SetActive(false);
				highScoreDisplayGameObj.gameObject.SetActive(true);
				yield return new WaitForSeconds(8);
				highScoreDisplayGameObj.gameObject.SetActive(false);
			}
			showHomeScreen();
		}
	}

	IEnumerator StartGameWhenButtonPressedCoroutine()
	{
		//Waits until trigger pulled, then starts new game flow
		while (settingsPanelShowing || highScoreEntryGameObj.isActiveAndEnabled || !Input.GetButton("Fire1")) 
		{
			yield return null;
		}

		// Stops the attract loop and clears endOfGame, which is what lets initOtto spawn again.
		if (endOfGame != null){StopCoroutine(endOfGame);}
		endOfGame = null;
		playerScore = 0;
		nextFreeGuy = firstFreeGuy;

		playerCount = playerCountStart;
		StartNewGame();
	}

	private void StartNewGame()
	{
		AnalyticsManager.instance.SubmitData("gameStarted", "start");
		AudioManager.instance.StopMusicTrack();
		HideHomeScreen ();
        highScoreDisplayGameObj.gameObject.SetActive(false);
        highScoreDisplayGameObj.gameObject.SetActive(false);
		instructionsPageGameObj.SetActive(false);

		player.SetActive(true);
		firstSpawn = true;
		AudioManager.instance.resetMusicPointer ();
        SetupRoom(startingRoomCoord);
		// The pause flags are cleared after SetupRoom, but SpawnBots has already set its own pause
		// flag, so play stays frozen until spawning ends.
		pauseGameplayWhileGameOver = false;
		pauseGameplayForGuyDeath = false;
	}

	//Increase the odds of stuff after beating the last boss
	public void FinishedLastBoss()
	{
		// Each call adds to the boosts, so they stack with every boss kill until GameOver zeroes
		// them. initLevelVars folds them into each room's modifiers.
		globalRobotMoveSpeedMod = globalRobotMoveSpeedMod + 100.0f;
		globalRobotShotFreqMod = globalRobotShotFreqMod + 3.0f;
		globalOttoSpeedMod = globalOttoSpeedMod + 200.0f;
	}


	//adds to a score with bonus based on an enemy type
	public void AddToPlayersScore(GameObject killedObject)
	{
		BaseEntity entity = killedObject.GetComponent<BaseEntity>();
		if (entity is OttoEntity)
		{
			// Reward grows with the timed enemy's speed. At the base speed of 200 it is 200 * 5 -
			// 500 = 500; on a third visit initOtto raises the speed to 400, giving 1500. The 5000
			// cap is reached at speed 1100.
			int ottoSpeed = ottoMaxSpeed * 5 - 500;
			if (ottoSpeed > 5000)
			{
				ottoSpeed = 5000;
			}
			playerScore = playerScore + ottoSpeed;
		}
		else if (entity is RobotEntity)
		{
			// Robots are worth more in rooms that speed them up: a movement modifier of 100 adds
			// 200 points, and the float sum is truncated to int.
			playerScore = playerScore + (int)(entity.pointsForKill + robotMovementSpeedMod * 2);
		}
		else
		{
			playerScore = playerScore + entity.pointsForKill;
		}

		checkForFreeGuy ();
	}


	//tell the room manager to start machining the room away...
	private void cleanupRoom()
	{
		AudioManager.instance.StopMusicTrack ();
		destroyOtto ();
		// Destruction sounds are muted only while the room is torn down and are restored right
		// away, so later kills are heard again.
		GameController.supressDestroySound = true; 	//can shutoff destroy sound during instantiation 
		roomManager.DestroyRoom(roomRoot);
		GameController.supressDestroySound = false; 	//can shutoff destroy sound during instantiation 
	}


	//Resetting the room vars before a new room is made, also called when a level is replayed, mu-hahaha
	private void initLevelVars()
	{
		ottoMaxSpeed = 200;
		powerIsDown = false;
		pauseGameplayForGuyDeath = false;
		endOfLevel = false;
		isBossRoom = false;
		maxLasers = 2;
		speedBonus = 0;
		// Per-room modifiers come from the room definition plus the global boosts; only the enemy
		// speed, shot frequency and robot movement include a global term.
		ottoStartSpeedMod = roomManager.currentRoomDef.info.ottoStartSpeedModifier + globalOttoSpeedMod;
		ottoTimeout = roomManager.currentRoomDef.info.ottoTimeout;
		robotShotCountMod = roomManager.currentRoomDef.info.robotShotCountModifier;
		robotShotFrequencyMod = roomManager.currentRoomDef.info.robotShotFrequencyModifier + globalRobotShotFreqMod;
		robotMovementSpeedMod = roomManager.currentRoomDef.info.robotMovementSpeedModifier + globalRobotMoveSpeedMod;
		tankMovementSpeedMod = roomManager.currentRoomDef.info.tankMovementSpeedModifier;
		smarterEasyBots = roomManager.currentRoomDef.info.smarterEasyBots;
		spawnTimer = 5.0f;
	}
        
	IEnumerator SpawnBots()
	{
		guyCanMove = false;
		pauseGameplayForBotSpawn = true;
		if (firstSpawn == false)
		{
			supressSpawnSound = true;

        }
        // Walks a 6 by 4 grid of cells, each 260 units wide. Positions are cell * 260 + 130 to
        // reach the cell centre, and y is subtracted from orgY so rows run downward. For example,
        // cell (2,1) maps to x = 650 and y = 390.
        for (int x = 0; x < 6; x++)
		{
			for (int y = 0; y < 4; y++)
			{
				RoomDefinition.SpawnType spawn = roomManager.GetCellFromCellXY(x,y).spawnType;
				switch (spawn)
				{
					case RoomDefinition.SpawnType.Spawner:
                        GameObject instantiatedSpawner = GameObject.Instantiate(machinePrefab, roomRoot.transform);
                        int spawnerXPos = x * 260 + 130;
                        int spawnerYPos = y * 260 + 130;
                        instantiatedSpawner.transform.position = new Vector3(RoomManager.orgX + spawnerXPos, RoomManager.orgY - spawnerYPos, 0);
						break;
					case RoomDefinition.SpawnType.Power:
						GameObject instantiatedPower = GameObject.Instantiate(powerPrefab, roomRoot.transform);
						int powerXPos = x * 260 + 130;
						int powerYPos = y * 260 + 130;
						instantiatedPower.transform.position = new Vector3(RoomManager.orgX + powerXPos, RoomManager.orgY - powerYPos, 0);
						break;
					case RoomDefinition.SpawnType.Easy:
						GameObject instantiatedRobot = GameObject.Instantiate(robotPrefab, roomRoot.transform);
						// Integer Random.Range excludes its upper bound, so enemies and pickups
						// are jittered by -60 to 59 units.
						int robotXPos = x * 260 + 130 + Random.Range(-60, 60);
						int robotYPos = y * 260 + 130 + Random.Range(-60, 60);
						instantiatedRobot.transform.position = new Vector3(RoomManager.orgX + robotXPos, RoomManager.orgY - robotYPos, 0);
						if (firstSpawn == true)
						{
							// On the first spawn each enemy appears after a visible pause;
							// otherwise WaitForSeconds(0) still yields one frame per enemy.
							yield return new WaitForSeconds(0.4f);
						}
						else
						{
							yield return new WaitForSeconds(0);
						}
						break;
					case RoomDefinition.SpawnType.Tank:
						GameObject instantiatedTank = GameObject.Instantiate(tankPrefab, roomRoot.transform);
						int tankXPos = x * 260 + 130 + Random.Range(-60, 60);
						int tankYPos = y * 260 + 130 + Random.Range(-60, 60);
						instantiatedTank.transform.position = new Vector3(RoomManager.orgX + tankXPos, RoomManager.orgY - tankYPos, 0);
						if (firstSpawn == true)
						{
							yield return new WaitForSeconds(0.7f);
						}
						else
						{
							yield return new WaitForSeconds(0);
						}
						break;
					case RoomDefinition.SpawnType.Jelly:
						GameObject instantiatedJelly = GameObject.Instantiate(jellyPrefab, roomRoot.transform);
						int jellyXPos = x * 260 + 130 + Random.Range(-60, 60);
						int jellyYPos = y * 260 + 130 + Random.Range(-60, 60);
						instantiatedJelly.transform.position = new Vector3(RoomManager.orgX + jellyXPos, RoomManager.orgY - jellyYPos, 0);
						if (firstSpawn == true)
						{
							yield return new WaitForSeconds(0.7f);
						}
						else
						{
							yield return new WaitForSeconds(0);
						}
						break;
					case RoomDefinition.SpawnType.Health:
						//only spawn healthpacks for the first 2 visits of a room
						if (GetRoomCounter(roomManager.currentRoomCoord) < 2)
						{
							GameObject instantiatedHealth = GameObject.Instantiate(healthPrefab, roomRoot.transform);
							int healthXPos = x * 260 + 130 + Random.Range(-60, 60);
							int healthYPos = y * 260 + 130 + Random.Range(-60, 60);
							instantiatedHealth.transform.position = new Vector3(RoomManager.orgX + healthXPos, RoomManager.orgY - healthYPos, 0);
						}
						break;
					case RoomDefinition.SpawnType.PowerUp:
						if (GetRoomCounter(roomManager.currentRoomCoord) < 2)
						{
							GameObject instantiatedPowerUp = GameObject.Instantiate(powerUpPrefab, roomRoot.transform);
							int powerUpXPos = x * 260 + 130 + Random.Range(-60, 60);
							int powerUpYPos = y * 260 + 130 + Random.Range(-60, 60);
							instantiatedPowerUp.transform.position = new Vector3(RoomManager.orgX + powerUpXPos, RoomManager.orgY - powerUpYPos, 0);
						}
						break;
                    case RoomDefinition.SpawnType.Nuke:
                        if (GetRoomCounter(roomManager.currentRoomCoord) < 2)
                        {
                            GameObject instantiatedNuke = GameObject.Instantiate(nukePrefab, roomRoot.transform);
                            int nukeXPos = x * 260 + 130 + Random.Range(-60, 60);
                            int nukeYPos = y * 260 + 130 + Random.Range(-60, 60);
                            instantiatedNuke.transform.position = new Vector3(RoomManager.orgX + nukeXPos, RoomManager.orgY - nukeYPos, 0);
                        }
                        break;
                    case RoomDefinition.SpawnType.Shield:
						GameObject instantiatedShield = GameObject.Instantiate(shieldPrefab, roomRoot.transform);
						// Shields sit 100 units right of their cell centre, with no random jitter.
						int shieldXPos = x * 260 + 130 + 100;
						int shieldYPos = y * 260 + 130;
						instantiatedShield.transform.position = new Vector3(RoomManager.orgX + shieldXPos, RoomManager.orgY - shieldYPos, 0);
						break;
					case RoomDefinition.SpawnType.None:		//this is also the default case
						break;
					default:
						Debug.LogError(string.Format("SpawnBots does not recognize spawnType: {0}", spawn));
						break;
				}
			}
		}
		// After spawning, the shield effect shows for 2 seconds. DelayEnemyFire then adds 1.5 more
		// seconds before enemies may shoot.
		guyCanMove = true;
		shieldEffect.SetActive (true);
		yield return new WaitForSeconds (2.0f);
		shieldEffect.SetActive (false);
		DelayEnemyFire ();
		pauseGameplayForBotSpawn = false;
		firstSpawn = false;
		supressSpawnSound = false;
	}

	public void SpawnRandomPowerup()
	{
		// Only places a pickup when no powerup, health or nuke pickup exists.
		if (GetInstanceCount(typeof(PowerUpEntity)) == 0 
				&& GetInstanceCount(typeof(HealthEntity)) == 0 
				&& GetInstanceCount(typeof(NukeEntity)) == 0)
		{
			// The int overload returns 0 or 1, so the pickup lands in one of the two leftmost
			// columns.
			float x = Random.Range(0, 2); 							// X coord in the grid
			float y = 0;

			// The row is either the top row 0 or the bottom row 3.
			if (Random.Range(0,2) == 1)						// y coord in the grid	
			{
				 y = 0;
			}
			else
			{
				y = 3;
			}

			float xPixel = x * 260 + 130 + Random.Range(-60, 60);			// x coord in the universe
			float yPixel = y * 260 + 130 + Random.Range(-60, 60);			// y coord in the universe

			Debug.Log( "x,y data: " + x.ToString() + " " + y.ToString() + " " + xPixel .ToString()+ " " + yPixel .ToString()); 
			// Chooses nuke, powerup or health with equal odds.
			switch (Random.Range(0, 3))
			{
				case 0:
					GameObject presentNuke = GameObject.Instantiate(nukePrefab, roomRoot.transform);
					presentNuke.transform.position = new Vector3(RoomManager.orgX + xPixel, RoomManager.orgY - yPixel, 0);
					Debug.Log("placed nuke");
					break;
				case 1:
					GameObject presentPowerup = GameObject.Instantiate(powerUpPrefab, roomRoot.transform);
					presentPowerup.transform.position = new Vector3(RoomManager.orgX + xPixel, RoomManager.orgY - yPixel, 0);
					Debug.Log("placed flash");
					break;
				case 2:
					GameObject presentHealth = GameObject.Instantiate(healthPrefab, roomRoot.transform);
					presentHealth.transform.position = new Vector3(RoomManager.orgX + xPixel, RoomManager.orgY - yPixel, 0);
					Debug.Log("placed health");
					break;
			}

		}
		
	}	


	//Start the otto timer, right away if the room was visited more than twice
	public void StartOttoCo(float timeout, float eol)
	{
		// The boss room never gets the timed enemy. A room entered more than twice gets it after
		// about 1.5 seconds: one 0.5-second poll, then 1 second.
		if (bossRoomCoord != roomManager.currentRoomCoord)
		{
			if (GetRoomCounter (roomManager.currentRoomCoord) > 2)
			{
				if (AudioManager.instance.shouldntHaveComeBack != null)
				{
					AudioManager.instance.PlayPlayerSound (AudioManager.instance.shouldntHaveComeBack);
				}
				spawnOtto = StartCoroutine (SpawnOttoTimer (1.0f, 1.0f));
			}
			else
			{
				spawnOtto = StartCoroutine (SpawnOttoTimer (timeout, eol));
			}
		}
	}


	IEnumerator SpawnOttoTimer(float timeoutTime, float eolSpawnTime)
	{
		float timeRemain = eolSpawnTime;
		bool end = false;

		// Polls every 0.5 seconds, so an eol of 45 allows up to 90 polls. Clearing the room ends
		// the wait early, but the final timeoutTime delay always follows.
		while (timeRemain > 0.0f && end == false)
		{
			end = endOfRoom ();

			// The taunt plays only when the speed is still at its base 200, meaning initOtto has
			// not raised it for a repeat visit in this room.
			if (end == true && ottoMaxSpeed < 201)
			{
				AudioManager.instance.PlayRandomGuyTauntRobotsDead ();
			}
			yield return new WaitForSeconds(0.5f);
			timeRemain = timeRemain - 0.5f;
		}

		yield return new WaitForSeconds (timeoutTime);
		initOtto ();
	}


	public void destroyOtto()
	{
		AudioManager.instance.StopOttoSound ();
        if (ottoObject != null)
        {
            Destroy(ottoObject);
            ottoObject = null;
		}
		// Stopping the timer coroutine as well means a pending spawn cannot fire into the next
		// room.
		if (spawnOtto != null)
		{
			StopCoroutine(spawnOtto);
			spawnOtto = null;
		}

	}

	public void initOtto()
	{
		// No spawn while the player is dead, during game over or the home screen, or after the
		// player has started leaving the room.
		if (powerIsDown == false && pauseGameplayWhileGameOver == false)
		{
			if (endOfGame == null && endOfLevel == false)
			{
				GameObject guyObj = GameObject.Find("guyForward");
				int visitCount = GetRoomCounter(roomManager.currentRoomCoord);
				if (visitCount > 2)
				{
					//Making things even more difficult for the player if they refuse to kill the badguys
					ottoMaxSpeed = ottoMaxSpeed + ((visitCount - 1) * 100);
				}
				ottoObject = GameObject.Instantiate(ottoPrefab, roomRoot.transform);

				// Spawns on the side away from the player: at x = -1050 when the player is right
				// of -175, otherwise at x = 800, with a random height.
				if (guyObj.transform.position.x > -175)
				{
					ottoObject.transform.position = new Vector3(-1050, Random.Range(-540, 540), -3.0f);
				}
				else
				{
					ottoObject.transform.position = new Vector3(800, Random.Range(-540, 540), -3.0f);
				}
				
				if (AudioManager.instance.bladeFury != null)
				{
					AudioManager.instance.PlayRobotSound(AudioManager.instance.bladeFury);
					AudioManager.instance.PlayOttoSound();
				}
			}
			else
			{
				Debug.Log("Failed to sawn Otto");
			}
		}
	} 


	// Change the room of the player, update status for # of visits...
	public void TriggerEndOfLevel(Direction exitDir)
	{
		// Marks the level as ending and pauses gameplay before the scroll starts, so nothing
		// spawns or acts mid-transition.
		endOfLevel = true;
		pauseGameplayForRoomTransition = true;
		guyCanMove = false;
		destroyOtto();
		player.SetActive(false);
		StartCoroutine(ScrollRoom(exitDir));
		// Checked after destroyOtto; leaving with every enemy dead earns a 3000 bonus, otherwise
		// the chicken sound plays.
		if (endOfRoom())
		{
			bonusScore = 3000;
			StartCoroutine(BonusScore());
		}
		else
		{
			if (AudioManager.instance.chicken != null)
			{
				AudioManager.instance.PlayRobotSound(AudioManager.instance.chicken);
			}
		}
	}

	IEnumerator ScrollRoom(Direction exitDir)
	{
		float transitionDurationSec = 2.0f;

		float oneScreenHeight = RoomManager.roomHeightInPixels;
		float oneScreenWidth = RoomManager.roomWidthInPixels;

		float scrollDistance = 0;
		Vector2 scrollDir = new Vector2();
		// The view scrolls opposite to the exit. For example, exiting right moves the rooms left
		// by one screen width, bringing in the new room that starts one width to the right.
		switch (exitDir)
		{
		case Direction.Up:
			scrollDistance = oneScreenHeight;
			scrollDir = Vector2.down;
			break;
		case Direction.Down:
			scrollDistance = oneScreenHeight;
			scrollDir = Vector2.up;
			break;
		case Direction.Left:
			scrollDistance = oneScreenWidth;
			scrollDir = Vector2.right;
			break;
		case Direction.Right:
			scrollDistance = oneScreenWidth;
			scrollDir = Vector2.left;
			break;
		}

		float scrollSpeed = scrollDistance / transitionDurationSec;

		Vector2Int oldRoomCoord = roomManager.currentRoomCoord;
		Vector2Int newRoomCoord = RoomManager.GetRelativeRoomCoord(oldRoomCoord, exitDir);

		// Current room contents move under a temporary outgoing container so both rooms can slide
		// together under roomRoot.
		GameObject oldRoom = new GameObject("outgoingRoom");
		ReparentAllChildren(roomRoot.transform, oldRoom.transform);

		oldRoom.transform.parent = roomRoot.transform;

		GameObject newRoom = new GameObject("incomingRoom");
		newRoom.transform.parent = roomRoot.transform;
		roomManager.InstantiateRoom(newRoom, newRoomCoord);

		// The new room is placed one screen away on the side the player exits toward.
		Vector3 offsetScreen = scrollDir * -scrollDistance;
		newRoom.transform.localPosition += offsetScreen;

		float remainingDist = scrollDistance;
		while (remainingDist > 0.0f)
		{
			// The last frame may overshoot slightly, which is why the root is snapped back to zero
			// afterward.
			float dist = scrollSpeed * Time.deltaTime;
			roomRoot.transform.localPosition += (Vector3)scrollDir * dist;
			remainingDist -= dist;
			yield return null;
		}

		roomRoot.transform.localPosition = Vector3.zero;
		// SetupRoom tears down the scrolled rooms through cleanupRoom and rebuilds the new room at
		// the origin.
		SetupRoom(newRoomCoord);
		pauseGameplayForRoomTransition = false;

	}

	IEnumerator BonusScore()
	{
		// Drains 50 points per step: 3000 takes 60 steps, at least one frame each, about 1.2
		// seconds or more.
		while (bonusScore > 0)
		{
			int bonusScoreDec = 50;
			playerScore += bonusScoreDec;
			bonusScore -= bonusScoreDec;
			yield return new WaitForSeconds(0.02f);
		}
	}

	//Returns true if there are no enemies left in the room.
	public bool endOfRoom()
	{
		// Only these four enemy types count; spawner machines, power objects and pickups do not
		// stop the room from counting as cleared.
		return GetInstanceCount(typeof(RobotEntity)) == 0 &&
				GetInstanceCount(typeof(TankEntity)) == 0 &&
				GetInstanceCount(typeof(BossEntity)) == 0 &&
				GetInstanceCount(typeof(JellyBotEntity)) == 0;
	}

	//Every so many points you get a free guy!
	private void checkForFreeGuy()
	{
		// Same as score >= nextFreeGuy. At most one life is given per call, even if the score
		// jumps past two thresholds at once.
		if (playerScore > nextFreeGuy - 1)
		{
			playerCount++;
			nextFreeGuy += additionalFreeGuys;
			AudioManager.instance.FreeGuySound();
		}
	}

	//Reparenting -- this is hard!
	private void ReparentAllChildren(Transform oldParent, Transform newParent)
	{
		while (oldParent.childCount > 0)
		{
			// Always takes child 0 because each SetParent shrinks the list; passing true keeps
			// world positions so nothing jumps on screen.
			var child = oldParent.GetChild(0);
			child.SetParent(newParent, true);
		}
	}


	public int GetInstanceCount(System.Type entityType) 
	{
		return BaseEntity.GetInstanceCount(entityType);
	}

	public void DestroyAllHealthPacks()
	{
		// FindObjectsOfType returns only active objects, so inactive health packs are left alone.
		HealthEntity[] healthPacks = FindObjectsOfType<HealthEntity>();
		foreach (HealthEntity healthPack in healthPacks)
		{
			Destroy(healthPack.gameObject);
		}
	}

	//Robot fire signal
	public static bool ShouldFire()
	{ 
		bool returnShouldFire = false;
		// Random.Range(0, 100) gives 0 to 99, so the result is a per-call percentage chance. With
		// the default rate of 2 and no modifier, it is 2 percent.
		if (Random.Range(0, 100) < (enemyFireRate + robotShotFrequencyMod))
		{ 
			returnShouldFire = true; 
		}
		return returnShouldFire;
	}

	private void UpdateFPS()
	{
        // Keeps the last 30 frame times with a running sum, dropping the oldest first so the
        // average never rescans the queue.
        if (frameTimes.Count >= MAX_FPS_COUNT) { totalFrameTimes -= frameTimes.Dequeue(); }
        frameTimes.Enqueue(Time.unscaledDeltaTime);
        totalFrameTimes += Time.unscaledDeltaTime;

        // Average FPS is frames divided by total time; for example, 30 frames over 0.5 seconds
        // shows 60.
        avgFPS = frameTimes.Count / totalFrameTimes;
        fpsLabel.text = string.Format("FPS: {0:0}", avgFPS);
	}

    public void SetAndSaveMasterVolumeToPrefs(float newVolume)
    {
        PlayerPrefs.SetFloat(SoundVolumeKey, newVolume);
        AudioManager.instance.SetMasterVolume(newVolume);
    }

    public void SetAndSaveMusicVolumeToPrefs(float newVolume)
    {
        PlayerPrefs.SetFloat(MusicVolumeKey, newVolume);
        AudioManager.instance.SetMusicVolume(newVolume);
    }

    public float GetMasterVolumeFromPrefs()
    {
        // Falls back to 0.4 when no volume has been saved.
        return PlayerPrefs.GetFloat(SoundVolumeKey, 0.4f);
    }

    public float GetMusicVolumeFromPrefs()
    {
        return PlayerPrefs.GetFloat(MusicVolumeKey, 0.3f);
    }

	public string GetFormattedBuildTimeStamp()
	{
		if(buildInfoObj == null)
		{
			return "No BuildInfoObj file!";
		}

		// Rebuilds the build time from stored ticks and formats it with the culture's short date
		// and time pattern.
		DateTime dt = new DateTime(buildInfoObj.buildTimeStampDateTimeTicks);
		return dt.ToString("g");
	}

	IEnumerator WatchForCheatCodesCoroutine()
	{
		string recentlyTyped = "";

		while (true)
		{
			if (Input.inputString != "")
			{
				recentlyTyped += Input.inputString;

				// Keeps only the last 10 typed characters, which is enough for the longest code,
				// "findchuck", at nine.
				if (recentlyTyped.Length > 10)
				{
					recentlyTyped = recentlyTyped.Remove(0, recentlyTyped.Length - 10);
				}

				if (recentlyTyped.EndsWith("godmode"))
				{
					// Toggles invulnerability by switching off the player's collider.
					isGodModeEnabled = !isGodModeEnabled;
					player.GetComponent<BoxCollider2D>().enabled = !isGodModeEnabled;
				}

				// Jumps straight to the boss room, but only while the player has lives left.
				if (recentlyTyped.EndsWith("findchuck") && playerCount > 0)
				{
					SetupRoom(bossRoomCoord);
				}

                if (recentlyTyped.EndsWith("dudes"))
                {
                    playerCount = 99;
                }

                if (recentlyTyped.EndsWith("fps"))
                {
					isFPSEnabled = !isFPSEnabled;

                    instance.fpsLabel.gameObject.SetActive(isFPSEnabled); 
                }
            }

			yield return null;
		}
	}

	public void PlayKilledBoss()
	{
		killedBossStory = StartCoroutine(KilledBossChoreography());
	}

	IEnumerator KilledBossChoreography()
	{
		// Timed sequence: a 2-second wait, the first message for 6 seconds, a 1-second gap, the
		// second message for 6 seconds, then health packs and another 6 seconds before the next
		// round.
		yield return new WaitForSeconds(2.0f);

		instance.gameOverOne.gameObject.SetActive(true);

		yield return new WaitForSeconds(6.0f);

        instance.gameOverOne.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.0f);

        instance.gameOverTwo.gameObject.SetActive(true);
        
		yield return new WaitForSeconds(6.0f);

        instance.gameOverTwo.gameObject.SetActive(false);
        // Drops six health packs around column 3, row 2, with a wider jitter of -160 to 159 units
        // and no half-cell offset on y.
        for (int x = 0; x < 6; x++)
        {
                int x1 = 3;
                int y = 2;
                GameObject instantiatedHealth = GameObject.Instantiate(healthPrefab, roomRoot.transform);
                int healthXPos = x1 * 260 + 130 + Random.Range(-160, 160);
                int healthYPos = y * 260 + Random.Range(-160, 160);
                instantiatedHealth.transform.position = new Vector3(RoomManager.orgX + healthXPos, RoomManager.orgY - healthYPos, 0);
            
        }

        yield return new WaitForSeconds(6.0f);

		// Difficulty is raised before the reset so that KilledBossReset's new rooms pick up the
		// stronger modifiers.
		instance.FinishedLastBoss();
        instance.KilledBossReset();

        yield return null;
	}
}
