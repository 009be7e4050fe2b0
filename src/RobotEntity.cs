/*
 * Basic enemy that walks toward the player's entity and fires eight-way lasers when lined up. By
 * default it closes the larger axis gap first, moving in straight lines; with
 * GameController.smarterEasyBots it steps on both axes each frame. Power going down stops its
 * movement but not its firing, and a laser or the player touching it destroys it and scores.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class RobotEntity : BaseEntity
{
    /// <summary>
    /// Private, so the inspector cannot change it; GameController.robotMovementSpeedMod adds to it.
    /// </summary>
    private float speed = 50f;
    public GameObject laserPrefab;
    GameObject laser;
    private int animCount = 0;
    public int robotAnimSpeed = 5;
    public Sprite robotLeft;
    public Sprite robotRight;
    GameObject player;

    public override void Start()
    {
        base.Start();
        player = GameObject.Find("guyForward");
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (! GameController.pauseGameplay)
        {
            if (!GameController.powerIsDown)
            {
                float xGap = Mathf.Abs(this.transform.position.x - player.transform.position.x);
                float yGap = Mathf.Abs(this.transform.position.y - player.transform.position.y);
                // (50 + mod) units per second, for example 1 unit at 0.02 s per frame with no mod.
                float moveDelta = (speed + GameController.robotMovementSpeedMod) * Time.deltaTime;

                if (!GameController.smarterEasyBots)
                {
                    // Moves along only the axis with the larger gap, vertically on a tie; from
                    // (100, 40) toward a player at (0, 0) it steps left until the gaps match.
                    if (xGap > yGap)
                    {
                        if (transform.position.x < player.transform.position.x)
                        {
                            BotTryWalkThisWay(Vector3.right, moveDelta);
                        }
                        if (transform.position.x > player.transform.position.x)
                        {
                            BotTryWalkThisWay(Vector3.left, moveDelta);
                        }
                    }
                    else
                    {
                        if (transform.position.y < player.transform.position.y)
                        {
                            BotTryWalkThisWay(Vector3.up, moveDelta);
                        }
                        if (transform.position.y > player.transform.position.y)
                        {
                            BotTryWalkThisWay(Vector3.down, moveDelta);
                        }
                    }
                }
                else {
                    // Steps on both axes; equal coordinates still step left or down because of the
                    // else branches.
                    if (transform.position.x < player.transform.position.x)
                    {
                        BotTryWalkThisWay(Vector3.right, moveDelta);
                    }
                    else
                    {
                        BotTryWalkThisWay(Vector3.left, moveDelta);
                    }

                    if (transform.position.y < player.transform.position.y)
                    {
                        BotTryWalkThisWay(Vector3.up, moveDelta);
                    }
                    else
                    {
                        BotTryWalkThisWay(Vector3.down, moveDelta);
                    }
                }
            }
            // Firing sits outside the power check, so it still shoots while the power is down.
            fireWeapon();
        }

        animateRobot();
    }

    private void animateRobot()
    {
        // Same frame-counted flip as JellyBotEntity: with robotAnimSpeed 5, five frames of
        // robotRight, then six of robotLeft.
        animCount++;
        if (animCount > robotAnimSpeed)
        {
            this.mySprite.sprite = robotLeft;
        }
        else
        {
            this.mySprite.sprite = robotRight;
        }
        if (animCount > robotAnimSpeed * 2)
        {
            animCount = 0;
        }
    }

    void fireWeapon()
    {
        // get count of robot lasers
        int laserCount = BaseEntity.GetInstanceCount(typeof(RobotLaserEntity));
        // Shots need no own laser alive, controller permission, fewer than 1 + robotShotCountMod
        // robot lasers (one fewer than JellyBotEntity allows) and GameController.ShouldFire; there
        // is no cooldown coroutine here.
        if (laser == null && GameController.instance.CanEnemyFire() && laserCount < 1 + GameController.robotShotCountMod && GameController.ShouldFire())
        {
            Vector2 pObj = player.transform.position;
            Vector2 aObj = this.transform.position;

            // Angle of the player-to-bot vector in degrees; a bot directly right of the player
            // gives 0 and fires Left, and one directly below gives -90 and fires Up.
            float AngleRad = Mathf.Atan2(aObj.y - pObj.y, aObj.x - pObj.x);
            float angle = (180 / Mathf.PI) * AngleRad;

            Direction direction = Direction.None;
            // Windows are 6 degrees wide, so a bot even slightly off a line or diagonal does not
            // fire that frame.
            if (angle > 87 && angle < 93) {
                direction = Direction.Down;
            }
            if (angle < -87 && angle > -93)
            {
                direction = Direction.Up;
            }
            if (angle > -3 && angle < 3)
            {
                direction = Direction.Left;
            }
            if (angle > 177 || angle < -177)
            {
                direction = Direction.Right;
            }
            if (angle < -42 && angle > -48)
            {
                direction = Direction.UpLeft;
            }
            if (angle > 42 && angle < 48)
            {
                direction = Direction.DownLeft;
            }
            if (angle > 132 && angle < 138)
            {
                direction = Direction.DownRight;
            }
            if (angle < -132 && angle > -138)
            {
                direction = Direction.UpRight;
            }
            if (direction != Direction.None)
            {

                // The laser field keeps this bot to one laser until that object is destroyed.
                laser = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
                BaseLaserEntity laserEntity = laser.GetComponent<BaseLaserEntity>();
                laserEntity.Init(transform.position, direction, this.gameObject);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        var otherBase = col.GetComponent<BaseEntity>();

        // Any BaseLaserEntity or the player touching it destroys it and scores.
        if (otherBase is BaseLaserEntity)
        {
            DoDeathEffects();
            GameController.instance.AddToPlayersScore(gameObject);
            Destroy(gameObject);

        }
        if (otherBase is GuyEntity)
        {
            DoDeathEffects();
            GameController.instance.AddToPlayersScore(gameObject);
            Destroy(gameObject);

        }
    }
}
