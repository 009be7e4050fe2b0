/*
 * Drives the boss body. Start launches a side-to-side movement coroutine and a claw coroutine that
 * picks an attack pattern from how many BossClawEntity children remain. Once no claws exist, the
 * body can be damaged, fires its own aimed shots and keeps a robot on the field. Thirty hits step
 * its damage animator through three stages and then start a death sequence. That sequence stops
 * movement and firing, ends the claw loop, and hands over to the victory music and GameController.
 */
using UnityEngine;
using System.Collections;

public class BossEntity : BaseEntity
{
    GameObject player;
    public GameObject laserPrefab;

    Coroutine bossFire;
    public Coroutine TestMovement;
    GameObject currentLaserObj;

    public GameObject damageFXPrefab;

    public float bossBaseXPosition;

    public int colliderHealth = 30;
    private GuyEntity guyEntity;
    public AudioClip hitMe;

    Coroutine waitBossDie;

    public Animator bossDamageAnimator;

    bool dead = false;

    public CircleCollider2D bossCollider;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        player = GameObject.Find("guyForward");
        bossBaseXPosition = transform.position.x;

        player = GameObject.Find("guyForward");
        guyEntity = player.GetComponent<GuyEntity>();

        // Both coroutines belong to this object and are stopped by OnDestroy.
        this.StartCoroutine(StupidXMovement());
        this.StartCoroutine(ClawManagementCoroutine());
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();
    }

    // Update is called once per frame
    public virtual void Update()
    {
        // Random.Range with int arguments excludes the maximum, so this is a 1-in-10000 chance per
        // frame.
        if (Random.Range(0, 10000) == 99)
        {
            GameController.instance.SpawnRandomPowerup();
        }
    }

    /// <summary>
    /// Runs until the death sequence sets waitBossDie. Each pass takes a snapshot of the current
    /// claws, so a claw destroyed mid-pattern shows up as null and is skipped.
    /// </summary>
    IEnumerator ClawManagementCoroutine()
    {
        while (waitBossDie == null)
        {
            var myClaws = this.GetComponentsInChildren<BossClawEntity>();


            // Written before the pause check, so BossClawEntity shots always see the current
            // count.
            BossClawEntity.clawCount = myClaws.Length;

            if (!GameController.pauseGameplay)
            {

                // Five or more claws fire one after another, 0.75 seconds apart.
                if (myClaws.Length >= 5)
                {
                    foreach (var c in myClaws)
                    {
                        if (c != null)
                        {
                            c.FireWeapon(0);
                        }
                        yield return new WaitForSeconds(0.75f);
                    }
                }
                else if (myClaws.Length == 4)
                {
                    int clawIndex = 0;
                    int curYOffset = Random.Range(-100, 100);

                    foreach (var c in myClaws)
                    {
                        if (c != null)
                        {
                            c.SpreadFire(clawIndex, curYOffset);
                            clawIndex = clawIndex + 1;
                        }

                        yield return new WaitForSeconds(0.5f);
                    }

                    // The first sweep leaves clawIndex one past the last claw (4 with four claws).
                    // Stepping back gives 3, 2, 1, 0, so the second sweep runs in reverse with a
                    // new offset.
                    clawIndex = clawIndex - 1;
                    curYOffset = Random.Range(-100, 100);

                    foreach (var c in myClaws)
                    {
                        if (c != null)
                        {
                            c.SpreadFire(clawIndex, curYOffset);
                            clawIndex = clawIndex - 1;
                        }
                        yield return new WaitForSeconds(0.5f);
                    }

                    yield return new WaitForSeconds(1.5f);

                }
                else if (myClaws.Length == 3)
                {
                    int clawIndex = 0;

                    // There are no waits inside this loop, so all three claws fire in the same
                    // frame, at below, at and above the player.
                    foreach (var c in myClaws)
                    {
                        if (c != null)
                        {
                            c.TriFire(clawIndex);
                            clawIndex++;
                        }
                    }

                    yield return new WaitForSeconds(2.0f);
                }
                else if (myClaws.Length == 2)
                {
                    int clawIndex = 0;

                    // Both claws share one target on x −822 and fire together.
                    Vector2 targetSpot = new Vector2(-822, Random.Range(222, -232));
                    foreach (var c in myClaws)
                    {
                        if (c != null)
                        {
                            c.BiFire(clawIndex, targetSpot);
                            clawIndex++;
                        }
                    }

                    yield return new WaitForSeconds(2.0f);
                }
                else if (myClaws.Length == 1)
                {
                    int shotCount = 0;

                    // A single claw fires a burst of five shots 0.1 seconds apart, then rests for
                    // one second.
                    while (shotCount < 5)
                    {
                        if (myClaws[0] != null)
                        {
                            myClaws[0].FireWeapon(200);
                        }

                        yield return new WaitForSeconds(0.1f);
                        shotCount++;
                    }

                    yield return new WaitForSeconds(1.0f);
                }
                else if (myClaws.Length == 0)
                {
                    // Checked on every pass, so another robot is spawned whenever the count reads
                    // zero.
                    var numRobots = GetInstanceCount(typeof(RobotEntity));
                    if (numRobots == 0)
                    {
                        StartCoroutine(SpawnEasy(1));
                    }

                    // bossFire is kept so that the firing coroutine is started only once.
                    if (bossFire == null)
                    {
                        bossFire = StartCoroutine(BossFire());
                    }
                }
            }

            // Yields one frame between passes; this is the only wait when no claws remain.
            yield return null;
        }
    }

    /// <summary>
    /// Flashes the sprite ten times, 0.02 seconds per colour, about 0.4 seconds in all.
    /// </summary>
    IEnumerator ShowDamage()
    {
        for (int i = 0; i < 10; i++)
        {
            mySprite.color = new Color(255.0f, 0, 255.0f, 1);
            yield return new WaitForSeconds(0.02f);

            mySprite.color = new Color(255.0f, 255.0f, 255.0f, 1);
            yield return new WaitForSeconds(0.02f);
        }
    }

    IEnumerator SpawnEasy(int num)
    {
        for (int i = 0; i < num; i++)
        {
            GameObject robot = Instantiate(GameController.instance.robotPrefab, GameController.instance.roomRoot.transform);

            int xAdd = Random.Range(100, 200);
            int yPos = Random.Range(400, -400);

            // xAdd is 100..199, so robots appear at x −300..−201.
            robot.transform.position = new Vector3(xAdd - 400, yPos);

            // Waits between spawns only when more than one robot is requested.
            if (num > 1)
            {
                yield return new WaitForSeconds(0.3f);
            }
        }
        yield return null;

    }


    public void BossFireWeapon(float speedBonus)
    {
        if (GameController.instance.CanEnemyFire())
        {
            Vector2 v2Player = player.transform.position;
            Vector2 v2Self = transform.position;

            // Uses the same lead aim as BossClawEntity.FireWeapon.
            Vector2 playerVector = ((v2Player + guyEntity.actualMoveVector * guyEntity.speed * 0.5f) - v2Self).normalized;

            currentLaserObj = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
            currentLaserObj.GetComponent<BossClawLaserEntity>().Init(this.transform.position, playerVector, this.gameObject, speedBonus);
        }
    }


    IEnumerator BossFire()
    {
        // Fires every 1.3 seconds with bonus 150 until the boss is dead or this object is
        // destroyed.
        while (this != null && !dead)
        {
            BossFireWeapon(150);
            yield return new WaitForSeconds(1.3f);
        }
        yield return null;
    }

    IEnumerator StupidXMovement()
    {
        int xOff = 0;
        int xVel = -1;
        Debug.Log("movement should start");
        while (true)
        {
            if (!GameController.pauseGameplay && !dead)
            {

                //do da ping pong x shit
                xOff = xOff + xVel;
                // Flips direction once xOff leaves −20..20. From the start, the boss moves right
                // for 20 steps of 4 units and then alternates 42-step sweeps, swinging between 80
                // units right and 88 units left of where it began.
                if (xOff < -20 || xOff > 20)
                {
                    xVel = xVel * -1;
                }

                int constVel = 4;

                // xVel −1 moves the boss right.
                if (xVel == -1)
                {
                    this.transform.Translate(Vector3.right * constVel);
                }
                else
                {
                    this.transform.Translate(Vector3.left * constVel);
                }
            }

            // Steps run at most every 0.01 seconds, so lower frame rates make the swing slower.
            yield return new WaitForSeconds(0.01f);
        }
    }

    private void TakeDamage()
    {
        // The body ignores hits while GetInstanceCount reports any BossClawEntity.
        if (GetInstanceCount(typeof(BossClawEntity)) < 1)
        {
            this.StartCoroutine(ShowDamage());

            AudioManager.instance.PlaySFXSound(hitMe);
            colliderHealth--;

            Instantiate(damageFXPrefab, transform.position, damageFXPrefab.transform.rotation);
            // Starting from 30 health, these thresholds trip after 8, 18 and 26 hits, and death
            // comes on the 30th.
            if (colliderHealth < 23)
            {
                bossDamageAnimator.SetBool("damage1", true);
            }

            if (colliderHealth < 13)
            {
                bossDamageAnimator.SetBool("damage2", true);
            }

            if (colliderHealth < 5)
            {
                bossDamageAnimator.SetBool("damage3", true);
            }

            if (colliderHealth < 1)
            {
                GameController.instance.AddToPlayersScore(this.gameObject);
                // Disabling the collider stops further triggers, so TakeDamage cannot run again
                // after death.
                bossCollider.enabled = false;
                bossDamageAnimator.SetBool("dead", true);

                // Setting dead halts StupidXMovement and BossFire.
                dead = true;
                DoDeathEffects();

                // Assigning waitBossDie ends ClawManagementCoroutine at its next check.
                waitBossDie = StartCoroutine(WaitForBossToDie());
            }
        }
    }

    IEnumerator WaitForBossToDie()
    {

        AudioManager.instance.BossDiedAlert();

        yield return new WaitForSeconds(0.5f);

        // Polls every 0.1 seconds until AudioManager's bossDiedSoundPlaying is null.
        while (AudioManager.instance.bossDiedSoundPlaying != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        AudioManager.instance.PlayBeatBossTheme();
        GameController.instance.PlayKilledBoss();

        waitBossDie = null;
        yield return null;       
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (GameController.pauseGameplay)
        {
            return;
        }

        BaseEntity otherBase = col.GetComponent<BaseEntity>();
        // BossClawLaserEntity is not a BaseLaserEntity, so the boss's own shots never damage it.
        if (otherBase is BaseLaserEntity)
        {
            TakeDamage();
        }

        if (otherBase is GuyEntity)
        {
            TakeDamage();
        }
    }
}
