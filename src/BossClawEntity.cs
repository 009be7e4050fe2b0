/*
 * One destructible claw of the boss. It fires BossClawLaserEntity shots in the patterns that
 * BossEntity's claw coroutine calls for. Each trigger contact from a player laser or the player
 * costs one of seven health points and also fires a shot back, faster as fewer claws remain. The
 * seventh hit adds to the score, spawns a powerup, plays death sounds, schedules destruction and
 * detaches the arm branch the claw hangs from.
 */
using UnityEngine;

public class BossClawEntity : BaseEntity
{
    /// <summary>
    /// Shared by all claws; BossEntity rewrites it on every pass of its claw loop with the number
    /// of claws still attached.
    /// </summary>
    public static int clawCount = 5;

    public GameObject laserPrefab;

    public GameObject damageFXPrefab;
    public AudioClip hitMe;
    public AudioClip killedMe;


    private GameObject player;
    private GuyEntity guyEntity;
    private GameObject currentLaserObj;

    private int colliderHealth = 7;

    public Animator armAnimator;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        // A GameObject named guyForward must exist when Start runs; otherwise GameObject.Find
        // returns null and the next line throws.
        player = GameObject.Find("guyForward");
        guyEntity = player.GetComponent<GuyEntity>();

    }

    // Update is called once per frame
    public virtual void Update()
    {

    }

    public void FireWeapon(float speedBonus)
    {
        if (GameController.instance.CanEnemyFire())
        {
            Vector2 v2Player = player.transform.position;
            Vector2 v2Self = transform.position;

            // Aims ahead of the player by actualMoveVector × speed × 0.5. For example, a player at
            // (−700, 0) with move vector (0, 1) and speed 200 is aimed at (−700, 100).
            Vector2 playerVector = ((v2Player + guyEntity.actualMoveVector * guyEntity.speed * 0.5f) - v2Self).normalized;

            currentLaserObj = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
            currentLaserObj.GetComponent<BossClawLaserEntity>().Init(this.transform.position, playerVector, this.gameObject, speedBonus);
        }
    }

    public void SpreadFire(int position, float offset)
    {
        if (GameController.instance.CanEnemyFire())
        {
            float yOffset = 220f;
            float back = -822f;
            // Targets a fixed column at x −822 with rows 140 units apart: positions 0 to 3 give y
            // 220, 80, −60 and −200, each shifted by offset.
            Vector2 playerBack = new Vector2(back, yOffset - (position * 140) + offset);
            Vector2 v2Self = transform.position;

            Vector2 playerVector = (playerBack - v2Self).normalized;

            currentLaserObj = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
            currentLaserObj.GetComponent<BossClawLaserEntity>().Init(this.transform.position, playerVector, this.gameObject, 200);
        }
    }

    public void TriFire(int position)
    {
        if (GameController.instance.CanEnemyFire())
        {
            Vector2 offset = new Vector2(0, 120);
            Vector2 v2Player = player.transform.position;


            // Position 0 aims 120 below the player, position 2 aims 120 above, and any other
            // position aims straight at the player.
            switch (position)
            {
                case 0: v2Player.y -= offset.y; break;
                case 2: v2Player.y += offset.y; break;
            }

            Vector2 v2Self = transform.position;

            Vector2 playerVector = (v2Player - v2Self).normalized;

            currentLaserObj = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
            currentLaserObj.GetComponent<BossClawLaserEntity>().Init(this.transform.position, playerVector, this.gameObject, 300);
        }
    }

    public void BiFire(int position, Vector2 targetSpot)
    {
        if (GameController.instance.CanEnemyFire())
        {
            Vector2 offset = new Vector2(0, 50);


            // Position 0 aims 50 below the shared target and position 1 aims 50 above, so two
            // claws bracket it.
            switch (position)
            {
                case 0: targetSpot.y -= offset.y; break;
                case 1: targetSpot.y += offset.y; break;
            }

            Vector2 v2Self = transform.position;

            Vector2 playerVector = (targetSpot - v2Self).normalized;

            currentLaserObj = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
            currentLaserObj.GetComponent<BossClawLaserEntity>().Init(this.transform.position, playerVector, this.gameObject, 400);
        }
    }


    private void TakeDamage()
    {
        // The return shot's speed bonus grows as claws are lost: 5 claws give 200, 1 claw gives
        // 600.
        FireWeapon(700 - (clawCount * 100));

        AudioManager.instance.PlaySFXSound(hitMe);
        colliderHealth--;

        Instantiate(damageFXPrefab, transform.position, damageFXPrefab.transform.rotation);

        // The test is for exactly zero, so it passes once, on the seventh hit.
        if (colliderHealth == 0)
        {
            if (GetInstanceCount(typeof(BossClawEntity)) > 1)
            {
                AudioManager.instance.PlayBossGettingHit();
            }
            else
            {
                AudioManager.instance.BossMinionsSound();
            }

            GameController.instance.SpawnRandomPowerup();


            DoDeathEffects();

            GameController.instance.AddToPlayersScore(this.gameObject);

            AudioManager.instance.PlaySFXSound(killedMe);
            // Destroy takes effect at the end of the frame, so the arm detach and animator trigger
            // below still run on the live object.
            Destroy(this.gameObject);	//This line destroys this Gameobject.

            DisconnectArm();

            armAnimator.SetTrigger("dead");
        }
    }

    /// <summary>
    /// Walks up from this claw to the ancestor whose parent is named ARMS and reparents that
    /// ancestor under roomRoot, keeping its world position. If no such ancestor exists, it logs a
    /// warning and changes nothing.
    /// </summary>
    public void DisconnectArm()
    {
        Transform curr = this.transform;
        while (curr.parent != null && curr.parent.name != "ARMS")
        {
            curr = curr.parent;
        }

        if (curr.parent == null || curr.parent.name != "ARMS")
        {
            Debug.LogWarning("Could not find root BossEntity; skipping Arm disconnect");
        }
        else
        {
            curr.SetParent(GameController.instance.roomRoot.transform, true);
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (GameController.pauseGameplay)
        {
            return;
        }

        BaseEntity otherBase = col.GetComponent<BaseEntity>();
        // Any BaseLaserEntity subclass counts. BossClawLaserEntity derives from BaseEntity
        // directly, so the boss's own shots do not hurt the claw.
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
