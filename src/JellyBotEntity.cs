/*
 * Enemy that wanders in random straight legs until it can see the player, then chases on both axes
 * and shoots along eight-way lines. Update chooses between the two modes each frame; getNewPath
 * picks a leg's direction and length from DistanceToWall or fixed room borders, and fireLaser
 * turns the angle to the player into a Direction. While the power is down it never moves but still
 * tries to fire. A laser or the player touching it destroys it and scores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class JellyBotEntity : BaseEntity
{
    public float speed = 50f;
    public GameObject laserPrefab;
    GameObject laser;
    private int animCount = 0;
    public int robotAnimSpeed = 5;
    public Sprite robotLeft;
    public Sprite robotRight;
    GameObject player;
    /// <summary>
    /// Added to speed while chasing, so by default the chase runs at 250 against 50 when wandering.
    /// </summary>
    public float speedBoost = 200f;
    bool jellyCanFire = true;
    /// <summary>
    /// Directions indexed 0 to 3 in step with borders: left edge x -930, right x 600, top y 505,
    /// bottom y -480.
    /// </summary>
    private Vector2[] quadrants = new Vector2[] {
        Vector2.left,
        Vector2.right,
        Vector2.up, 
        Vector2.down
    };
    private int[] borders = new int[] { -930, 600, 505, -480 };
    /// <summary>
    /// Distance left on the current wander leg; under 1 means a new leg is chosen.
    /// </summary>
    private float remainingDistance = 0;
    /// <summary>
    /// Index into quadrants for the current leg.
    /// </summary>
    private int pointer;
    
    public override void Start()
    {
        base.Start();
        player = GameObject.Find("guyForward");
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (!GameController.pauseGameplay) {
            // Power being down forces the else branch, where it stands still but keeps trying to
            // fire.
            if (!canSeePlayer(player) && !GameController.powerIsDown)
            {
                if (remainingDistance < 1)
                {
                    // The frame that picks a path does not move.
                    remainingDistance = getNewPath();
                } else
                {
                    float moveDelta = speed * Time.deltaTime;
                    remainingDistance -= moveDelta;

                    if (remainingDistance > 0)
                    {
                        // The distance is consumed whether or not the step succeeds.
                        TryWalkThisWay(quadrants[pointer], moveDelta);
                    } else
                    {
                        remainingDistance = 0;
                    }

                }
            }
            else
            {
                if (!GameController.powerIsDown)
                {
                    moveToPlayer();
                }
                fireLaser();
            }
        }
        animateRobot();
    }

    private float getNewPath()
    {
        float newDistance = 0;
        // Integer Random.Range excludes its maximum, so this picks 0 to 3.
        int randNumQuad = UnityEngine.Random.Range(0, 4);

        float distToWall = DistanceToWall(quadrants[randNumQuad]);
        // A result of -1 is treated as no wall found, and the distance to the room border in that
        // direction is used instead.
        if (distToWall == -1)
        {
            switch (randNumQuad)
            {
                case 0:
                    distToWall = transform.position.x - borders[randNumQuad];
                    break;
                case 1:
                    distToWall = borders[randNumQuad] - transform.position.x;
                    break;
                case 2:
                    distToWall = borders[randNumQuad] - transform.position.y;
                    break;
                case 3:
                    distToWall = transform.position.y - borders[randNumQuad];
                    break;
                default:
                    break;
            }
        }
        pointer = randNumQuad;
        // Legs are capped at 260 and otherwise stop 10 short: at x -800 heading left with no wall,
        // the border gives 130 and the leg is 120; a result below 1 makes Update choose again next
        // frame.
        if ( distToWall > 260)
        {
            newDistance = 260;
        } else
        {
            newDistance = distToWall - 10f;
        }
        return newDistance;
    }

    /// <summary>
    /// Steps separately on each axis toward the player, so it moves diagonally; an axis whose
    /// coordinates are equal gets no step.
    /// </summary>
    private void moveToPlayer()
    {
        float moveDelta = (speed + speedBoost) * Time.deltaTime;

        if (transform.position.x < player.transform.position.x)
        {
            BotTryWalkThisWay(Vector2.right, moveDelta);
        }
        if (transform.position.x > player.transform.position.x)
        {
            BotTryWalkThisWay(Vector2.left, moveDelta);
        }

        if (transform.position.y < player.transform.position.y)
        {
            BotTryWalkThisWay(Vector2.up, moveDelta);
        }
        if (transform.position.y > player.transform.position.y)
        {
            BotTryWalkThisWay(Vector2.down, moveDelta);
        }
    }

    private void fireLaser()
    {

        int laserCount = BaseEntity.GetInstanceCount(typeof(RobotLaserEntity));
        // Fires only with no earlier laser of its own alive, fewer than robotShotCountMod + 2
        // robot lasers in the room, its 0.5 s cooldown over and the controller allowing enemy
        // fire.
        if (laser == null && laserCount < 1 + GameController.robotShotCountMod + 1  && jellyCanFire && GameController.instance.CanEnemyFire())
        {
            Vector3 pObj = player.transform.position;
            Vector3 aObj = transform.position;
            // Angle of the vector from the player to this bot, in degrees from -180 to 180; 90
            // means the bot is straight above, so it fires Down.
            float AngleRad = Mathf.Atan2(aObj.y - pObj.y, aObj.x - pObj.x);
            float angle = (180 / Mathf.PI) * AngleRad;
            Direction direction = Direction.None;
            // Each of the eight directions has a 6 degree window and anything outside fires
            // nothing, so it only shoots when lined up; a bot at (100, 100) from a player at (0,
            // 0) gives 45 and DownLeft.
            if (angle > 87 && angle < 93)
            {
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
            // This window spans the seam at plus or minus 180 degrees, hence the ||.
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
                laser = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
                BaseLaserEntity laserEntity = laser.GetComponent<BaseLaserEntity>();
                laserEntity.Init(transform.position, direction, this.gameObject);

                StartCoroutine(DelayJellyFire());
            }
        }
    }

    private IEnumerator DelayJellyFire()
    {
        jellyCanFire = false;
        yield return new UnityEngine.WaitForSeconds(.5f);
        jellyCanFire = true;
    }


    /// <summary>
    /// Frame-counted flip: with robotAnimSpeed 5, counts 1 to 5 show robotRight and 6 to 11
    /// robotLeft, then the count resets; it runs even while paused.
    /// </summary>
    private void animateRobot()
    {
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

    private void OnTriggerEnter2D(Collider2D col)
    {
        var otherBase = col.GetComponent<BaseEntity>();

        // Any BaseLaserEntity kills it, whoever fired it, and so does touching the player; both
        // score.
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
