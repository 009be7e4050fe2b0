/*
 * Drives the player character: each frame it turns axis input into walking, aims and spawns
 * lasers, and checks whether the player has left the room through an edge. Update sets per-frame
 * direction flags that didGuyFire reads in the same frame to pick a shot direction, and the
 * DelayGuyShooting cooldown suspends both input reading and shooting. Trigger contacts collect
 * pickups, which start timed coroutines that raise shared GameController limits, or start the
 * guyDied sequence, which costs a life and either respawns with a shield or runs game over. Much
 * state is shared through static GameController fields such as guyCanMove, speedBonus, maxLasers
 * and playerCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class GuyEntity : BaseEntity
{
    public float speed = 1f;

    /// <summary>
    /// Pressed direction per axis (-1, 0 or 1), set even when a wall blocks the step and used to
    /// face the animator; actualMoveVector keeps only the axes where TryWalkThisWay reported
    /// success.
    /// </summary>
    [System.NonSerialized]
    public Vector2 desiredMoveVector = Vector2.zero;
    [System.NonSerialized]
    public Vector2 actualMoveVector = Vector2.zero;

    public GameObject laserPrefab;
    /// <summary>
    /// Non-null while the post-shot cooldown runs; Update skips all input reading then.
    /// </summary>
    public Coroutine delayShooting;
    Coroutine bloodyCo;
    /// <summary>
    /// Non-null from the moment a death starts until guyDied finishes; OnTriggerEnter2D ignores
    /// lethal hits while it is set.
    /// </summary>
    Coroutine guyDeathCoroutine = null;

    /// <summary>
    /// Handles of the running powerup coroutines, kept so DestroyPowerups can stop them.
    /// </summary>
    Coroutine guyPowerupNuke;
    Coroutine guyPowerupFlash;
    public Animator playerAnimatorController;

    /// <summary>
    /// Directions held this frame, rebuilt by Update and read by didGuyFire to choose a shot
    /// direction.
    /// </summary>
    private Boolean keyUp = false;
    private Boolean keyDown = false;
    private Boolean keyLeft = false;
    private Boolean keyRight = false;
    private GameObject laser;
    public GameObject playerDamageFX;
    public ParticleSystem bloodPool;
    public ParticleSystem bloodyFootPrints;

    public override void Start()
    {
        base.Start();
        guyDeathCoroutine = null;
    }

    // Deactivation stops DelayGuyShooting and guyDied, so the shot delay and the death end here too.
    void OnDisable()
    {
        delayShooting = null;
        guyDeathCoroutine = null;
    }

    // Update is called once per frame
    public virtual void Update()
    {
        // Cleared every frame so a direction from an earlier frame can never aim a shot.
        keyUp = false;
        keyDown = false;
        keyLeft = false;
        keyRight = false;


        if (GameController.guyCanMove && !GameController.settingsPanelShowing)
        {
            // During the cooldown the flags stay false, so didGuyFire finds no direction and
            // cannot fire again until DelayGuyShooting clears delayShooting.
            if (delayShooting == null) { 
                // Distance per frame: with speed 1 and no bonus at 0.02 s per frame this is 0.02
                // units, and during the speed powerup (speedBonus 200) it is 4.02.
                float moveDelta = (speed + GameController.speedBonus) * Time.deltaTime;

                desiredMoveVector = Vector2.zero;
                actualMoveVector = Vector2.zero;
                
                // Holding Fire1 skips the step, so the player stands still and the direction only
                // aims; a single raw axis value means left and right cannot both be set.
                if (Input.GetAxisRaw("Horizontal") < 0f)
                {
                    keyLeft = true;
                    if (Input.GetButton("Fire1") == false && TryWalkThisWay(Vector2.left, moveDelta))
                    {
                        actualMoveVector.x = -1f;
                    }
                    desiredMoveVector.x = -1f;
                }
                if (Input.GetAxisRaw("Horizontal") > 0f)
                {
                    keyRight = true;
                    if (Input.GetButton("Fire1") == false && TryWalkThisWay(Vector2.right, moveDelta))
                    {
                        actualMoveVector.x = 1f;
                    }
                    desiredMoveVector.x = 1f;
                }
                if (Input.GetAxisRaw("Vertical") > 0f)
                {
                    keyUp = true;
                    if (Input.GetButton("Fire1") == false && TryWalkThisWay(Vector2.up, moveDelta))
                    {
                        actualMoveVector.y = 1f;
                    }
                    desiredMoveVector.y = 1f;
                }
                if (Input.GetAxisRaw("Vertical") < 0f)
                {
                    keyDown = true;
                    if (Input.GetButton("Fire1") == false && TryWalkThisWay(Vector2.down, moveDelta))
                    {
                        actualMoveVector.y = -1f;
                    }
                    desiredMoveVector.y = -1f;
                }

                
                // The animator gets the desired direction, so the sprite still turns toward input
                // that a wall or firing blocked.
                this.playerAnimatorController.SetFloat("Horizontal", desiredMoveVector.x);
                this.playerAnimatorController.SetFloat("Vertical", desiredMoveVector.y);
            }

            // Both run even during the shot cooldown; the edge checks use the current position.
            checkExitRoom();
            didGuyFire();
        }
    }

    public void didGuyFire()
    {
        // Needs Fire1 held and gameplay unpaused; holding the button fires again on the first
        // frame after the cooldown ends if a direction is held.
        if (Input.GetButton("Fire1") && !GameController.pauseGameplay) { 
            // Live player lasers are capped by GameController.maxLasers, which is 2 after
            // DestroyPowerups and 10 while a powerup runs.
            int laserCount = BaseEntity.GetInstanceCount(typeof(GuyLaserEntity));
            if (!GameController.pauseGameplay && laserCount < GameController.maxLasers)
            {
                Direction direction = Direction.None;
                // Diagonals are tested before single directions, so up plus right fires UpRight
                // rather than Up.
                if (keyUp && keyRight) 
                {
                    direction = Direction.UpRight;
                }
                else if (keyUp && keyLeft)
                {
                    direction = Direction.UpLeft;
                }
                else if (keyDown && keyRight)
                {
                    direction = Direction.DownRight;
                }
                else if (keyDown && keyLeft)
                {
                    direction = Direction.DownLeft;
                }
                else if (keyDown)
                {
                    direction = Direction.Down;
                }
                else if (keyUp)
                {
                    direction = Direction.Up;
                }
                else if (keyLeft)
                {
                    direction = Direction.Left;
                }
                else if (keyRight)
                {
                    direction = Direction.Right;
                } 


                // With no direction held there is no shot and no cooldown.
                if (direction != Direction.None)
                {
                    this.playerAnimatorController.SetBool("Firing", true);
                    laser = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
                    BaseLaserEntity laserEntity = laser.GetComponent<BaseLaserEntity>();
                    laserEntity.Init(this.transform.position, direction, this.gameObject);

                    // Starting the cooldown here is what blocks input and further shots for the
                    // next 0.15 s.
                    delayShooting = StartCoroutine(DelayGuyShooting());
                }
            }
        }
    }

    private IEnumerator DelayGuyShooting()
    {
        yield return new UnityEngine.WaitForSeconds(.15f);
        delayShooting = null;
        this.playerAnimatorController.SetBool("Firing", false);
    }

    /// <summary>
    /// Debug keys only count while god mode is on; checkExitRoom also requires cheatsEnabled.
    /// </summary>
    private bool IsDebugKeyDown(KeyCode keycode)
    {
        return GameController.isGodModeEnabled && Input.GetKeyDown(keycode);
    }

    private void checkExitRoom()
    {
        // && binds tighter than ||, so this means crossing x 600 or (debug key with cheats on);
        // the else-if chain handles at most one edge per frame.
        if (transform.position.x > 600 || IsDebugKeyDown(KeyCode.L) && GameController.cheatsEnabled )
        {
            GameController.instance.TriggerEndOfLevel(Direction.Right);
            // The player re-enters on the opposite side: leaving past x 600 places them at x -905
            // with y kept, and each other edge maps the same way to the side facing it.
            GameController.newPlayerY = transform.position.y;
            GameController.newPlayerX = -905;
            // Bleeding effects and powerups end with the room.
            killBloodyPrints();
            DestroyPowerups();

            // A debug warp starts 20 units further in, at x -885.
            if ( IsDebugKeyDown(KeyCode.L) )
            {
                GameController.newPlayerX += 20f;
            }
        } 
        else if (transform.position.x < -930 || IsDebugKeyDown(KeyCode.J) && GameController.cheatsEnabled)
        {
            GameController.instance.TriggerEndOfLevel(Direction.Left);
            GameController.newPlayerY = transform.position.y;
            GameController.newPlayerX = 555;
            killBloodyPrints();
            DestroyPowerups();

            if (IsDebugKeyDown(KeyCode.J))
            {
                GameController.newPlayerX -= 20f;
            }
        } 
        else if (transform.position.y < -480 || IsDebugKeyDown(KeyCode.K) && GameController.cheatsEnabled)
        {
            GameController.instance.TriggerEndOfLevel(Direction.Down);
            GameController.newPlayerX = transform.position.x;
            GameController.newPlayerY = 480;
            killBloodyPrints();
            DestroyPowerups();

            if (IsDebugKeyDown(KeyCode.K))
            {
                // A debug warp down starts at y 445 instead of 480.
                GameController.newPlayerY -= 35f;
            }
        } 
        else if (transform.position.y > 505 || IsDebugKeyDown(KeyCode.I) && GameController.cheatsEnabled)
        {
            GameController.instance.TriggerEndOfLevel(Direction.Up);
            GameController.newPlayerX = transform.position.x;
            GameController.newPlayerY = -455;
            killBloodyPrints();
            DestroyPowerups();

            if (IsDebugKeyDown(KeyCode.I))
            {
                GameController.newPlayerY += 35f;
            }
        }
    }
    /// <summary>
    /// Reacts to whatever BaseEntity touched the player; the touched object's own trigger handler
    /// runs separately.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
        var colGameObj = col.gameObject;
        var otherBase = colGameObj.GetComponent<BaseEntity>();

        // Pickups are handled before the death guard, so they still take effect during a death
        // sequence.
        if (otherBase is NukeEntity)
        { 
            PowerUpPlayerNuke();        
        }

        if (otherBase is PowerUpEntity)
        {
            PowerUpPlayerShots();
        }

        // One death at a time: hits during the death sequence cost no more lives.
        if (guyDeathCoroutine != null)
        {
            return;
        }

        // Touching Otto also clears the shared Otto reference and calls DestroyAllHealthPacks
        // before dying.
        if (otherBase is OttoEntity)
        {
            GameController.ottoObject = null;
            GameController.instance.DestroyAllHealthPacks();
            guyDeathCoroutine = StartCoroutine(guyDied());
        }

        // Ordinary enemies and robot lasers kill with a taunt; guyDied then plays a further taunt
        // of its own.
        if ((otherBase is RobotLaserEntity)
            || (otherBase is RobotEntity)
            || (otherBase is TankEntity)
            || (otherBase is JellyBotEntity))
        {
            AudioManager.instance.PlayRandomPlayerDiedTaunt();
            guyDeathCoroutine = StartCoroutine(guyDied());
        }

        // Boss parts only kill while gameplay is unpaused.
        if (!GameController.pauseGameplay)
        { 
            if (otherBase is BossEntity
                || otherBase is BossClawEntity
                || otherBase is BossClawLaserEntity)
            {
                AudioManager.instance.PlayRandomPlayerDiedBossTaunt();
                guyDeathCoroutine = StartCoroutine(guyDied());
            }
        }

        // Touching the player's own laser is fatal too; the self-shot clip plays only if one is
        // assigned.
        if (otherBase is GuyLaserEntity)
        {
            if (AudioManager.instance.shotHimself != null)
            {
                AudioManager.instance.PlayRobotSound(AudioManager.instance.shotHimself);
            }
            guyDeathCoroutine = StartCoroutine(guyDied());
        }
    }

    public void PowerUpPlayerNuke()
    {
        AudioManager.instance.PlayNuke();
        this.guyPowerupNuke = StartCoroutine(this.PowerUpTimer());
    }

    public void PowerUpPlayerShots()
    {
        AudioManager.instance.PlaySpeed();
        this.guyPowerupFlash = StartCoroutine(this.GuyFlashTimer());
    }

    /// <summary>
    /// Stops both powerup coroutines and puts the shared limits back to their base values, speed
    /// bonus 0 and 2 lasers; called on death and on every room exit.
    /// </summary>
    public void DestroyPowerups()
    {
        if (this.guyPowerupNuke != null)
        {
            StopCoroutine(this.guyPowerupNuke);
            this.guyPowerupNuke = null;
        }
        if (this.guyPowerupFlash != null)
        {
            StopCoroutine(this.guyPowerupFlash);
            this.guyPowerupFlash = null;
        }

        GameController.speedBonus = 0;
        GameController.maxLasers = 2;
    }

    /// <summary>
    /// Nuke burst: fires one laser in every Direction value except None, one per 0.05 s, for 15
    /// passes, from wherever the player stands at each shot; the burst itself ignores the laser
    /// cap, which it raises to 10 so manual shots stay possible meanwhile.
    /// </summary>
    IEnumerator PowerUpTimer()
    {
        GameController.maxLasers = 10;

        for (int i = 0; i < 15; i++)
        { 
            foreach (Direction direction in Enum.GetValues(typeof(Direction)))
            {
                if (direction != Direction.None)
                {
                    laser = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
                    BaseLaserEntity laserEntity = laser.GetComponent<BaseLaserEntity>();
                    laserEntity.Init(transform.position, direction, this.gameObject);

                    yield return new WaitForSeconds(.05f);
                }
            }
        }

        GameController.maxLasers = 2;

        guyPowerupNuke = null;
        yield return null;
    }

    /// <summary>
    /// Speed powerup: adds 200 to walking speed and allows 10 lasers, polling every 0.05 s until a
    /// room transition pause begins, then restores the base values.
    /// </summary>
    IEnumerator GuyFlashTimer()
    {
        GameController.maxLasers = 10;
        GameController.speedBonus = 200f;
        while (GameController.pauseGameplayForRoomTransition == false)
        { 
            yield return new WaitForSeconds(.05f);
        }

        GameController.speedBonus = 0f;
        GameController.maxLasers = 2;
    }

    /// <summary>
    /// Death sequence: removes powerups and one life (never below 0), pauses gameplay and freezes
    /// the player in the hit pose, then branches on whether any lives remain.
    /// </summary>
    private IEnumerator guyDied()
    {
        DestroyPowerups();

        if (GameController.playerCount > 0)
        {
            GameController.playerCount--;
        }

        GameController.pauseGameplayForGuyDeath = true;
        GameController.guyCanMove = false;

        this.playerAnimatorController.SetFloat("Horizontal", 0);
        this.playerAnimatorController.SetFloat("Vertical", 0);
        this.playerAnimatorController.SetBool("Hit", true);

        AudioManager.instance.PlayRandomPlayerDiedTaunt();

        // No lives left: after 4 s the blood effects stop, a high score entry shows if the score
        // beats the lowest saved one, and GameController.GameOver ends the run.
        if (GameController.playerCount < 1)
        {
            GameController.instance.destroyOtto();
            yield return new WaitForSeconds(4);

            if (bloodyCo != null)
            {
                StopCoroutine(bloodyCo);
                killBloodyPrints();
                bloodyCo = null;
            }

            if ( GameController.playerScore > HighScorePrefs.GetLowestScoreFromPrefs()) {
                GameController.instance.highScoreEntryGameObj.gameObject.SetActive(true);
                // Resumes only once the high score entry object is no longer active and enabled.
                while (GameController.instance.highScoreEntryGameObj.isActiveAndEnabled)
                {
                    // Stop running the game over code while we add the high score
                    guyDeathCoroutine = null;
                    yield return null;
                }
                yield return new WaitForSeconds(1);
            }

            GameController.instance.GameOver();

            guyDeathCoroutine = null;
            yield break;
        }
        else
        {
            // Lives remain: the blood effects run alongside the respawn timing below.
            bloodyCo = StartCoroutine(bloodyPrints());
        }

        // Ten waits of 0.07 s give about 0.7 s, the same delay after which bloodyPrints clears the
        // Hit pose.
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(.07f);
        }

        // Movement returns, but guyDeathCoroutine stays set through the 2 s shield, so hits in
        // that window are ignored.
        GameController.guyCanMove = true;
        GameController.instance.shieldEffect.SetActive(true);

        yield return new WaitForSeconds(2);

        GameController.instance.shieldEffect.SetActive(false);
        GameController.pauseGameplayForGuyDeath = false;
        GameController.instance.DelayEnemyFire();

        // Clearing the guard last re-arms death detection.
        guyDeathCoroutine = null;
    }

    /// <summary>
    /// Turns on the damage object and both emissions, clears the Hit pose after 0.7 s, and switches
    /// everything off 3 s later, 3.7 s in all.
    /// </summary>
    private IEnumerator bloodyPrints()
    {
        playerDamageFX.SetActive(true);

        // EmissionModule is a struct view onto the particle system, so setting enabled on these
        // locals changes the systems themselves.
        ParticleSystem.EmissionModule em = bloodPool.emission;
        ParticleSystem.EmissionModule em2 = bloodyFootPrints.emission;

        em.enabled = true;
        em2.enabled = true;

        yield return new WaitForSeconds(.7f);

        this.playerAnimatorController.SetBool("Hit", false);

        yield return new WaitForSeconds(3f);
        em.enabled = false;
        em2.enabled = false;
        playerDamageFX.SetActive(false);
    }

    /// <summary>
    /// Switches the same effects off at once and forgets the bloodyCo handle; guyDied stops that
    /// coroutine itself before calling this.
    /// </summary>
    public void killBloodyPrints()
    {
        ParticleSystem.EmissionModule em = bloodPool.emission;
        ParticleSystem.EmissionModule em2 = bloodyFootPrints.emission;

        em.enabled = false;
        em2.enabled = false;
        this.playerAnimatorController.SetBool("Hit", false);
        playerDamageFX.SetActive(false);
        bloodyCo = null;
    }
}
