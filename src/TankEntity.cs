/*
 * Runs an enemy tank that patrols toward the most open direction while it neither sees the player
 * nor has the power down, and otherwise fires at the player, chasing too unless the power is down.
 * Patrol state is shared through pointer, an index into quadrants and borders, and
 * remainingDistance, the length left on the current leg, both set by getNewPath. fireLaser keeps
 * at most one laser of this tank alive and starts a half-second cooldown coroutine after each
 * shot. Contact with a laser or the player's entity scores the tank and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TankEntity : BaseEntity {

    private GameObject player;
    private GameObject laser;

    public GameObject laserPrefab;

    private bool tankCanFire = true;

    public float speed = 1;
    public float speedBoost = 100;

    public int tankAnimSpeed = 5;
    private int animCount = 0;

    Vector2[] quadrants = {Vector2.left, Vector2.right, Vector2.up, Vector2.down};
    /// <summary>
    /// Border per quadrants index (left x, right x, top y, bottom y), used when no wall is found in
    /// that direction.
    /// </summary>
    int[] borders = {-930, 600, 505, -480};

    float remainingDistance = 0;
    int pointer = 0;

    public Sprite tankLeft;
    public Sprite tankRight;

    public override void Start() {
        base.Start();
        player = GameObject.Find("guyForward");
    }

    public virtual void Update() {
        if (!GameController.pauseGameplay) {
            if (!canSeePlayer(player) && !GameController.powerIsDown) {
                
                // A leg shorter than one unit, or a leg reset to zero, makes the tank plan a new
                // one.
                if (remainingDistance < 1) {
                    remainingDistance = getNewPath();
                } else {
                    float distanceMove = speed * Time.deltaTime;
                    remainingDistance -= distanceMove;
                    if (remainingDistance > 0) {
                        TryWalkThisWay(quadrants[pointer], distanceMove);
                    } else {
                        // The step that would overshoot is not walked; zero forces a re-plan next
                        // frame.
                        remainingDistance = 0;
                    }
                }
            } else {
                // Clearing the leg makes patrol re-plan once the tank loses sight of the player.
                remainingDistance = 0;
                if (!GameController.powerIsDown) {
                    moveToPlayer();
                }
                fireLaser();
            }
        }
        // Runs even while paused; with tankAnimSpeed 5, counts 1 to 5 show tankRight and 6 to 11
        // show tankLeft, then the count resets.
        animCount++;
        if (animCount > tankAnimSpeed) {
            mySprite.sprite = tankLeft;
        } else {
            mySprite.sprite = tankRight;
        }

        if (animCount > tankAnimSpeed * 2) {
            animCount = 0;
        }
    }

    private float getNewPath() {
        float bestDistance = 0;
        for (int  i = 0; i < 4; i++) {
            float distance = DistanceToWall(quadrants[i]);
            // A result of -1 from DistanceToWall is replaced by the distance to that direction's
            // border.
            if (distance == -1) {
                switch (i) {
                    case 0:
                        distance = transform.position.x - borders[i];
                        break;
                    case 1:
                        distance = borders[i] - transform.position.x;
                        break;
                    case 2:
                        distance = borders[i] - transform.position.y;
                        break;
                    case 3:
                        distance = transform.position.y - borders[i];
                        break;
                }
            }
            // Ties keep the earlier index; if no distance is positive, pointer keeps its old
            // value.
            if (distance > bestDistance) {
                bestDistance = distance;
                pointer = i;
            }
        }
        // Leaves a 40 unit margin, so a wall 300 away gives a 260 leg; a best of 40 or less gives
        // a leg under 1 and a re-plan.
        bestDistance -= 40;
        return bestDistance;
    }

    private void moveToPlayer() {
        // Each axis is stepped separately, so the tank moves diagonally when both coordinates
        // differ and skips an axis where they match.
        float distanceMove = (speed + speedBoost + GameController.tankMovementSpeedMod) * Time.deltaTime;
        if (transform.position.x < player.transform.position.x) {
            BotTryWalkThisWay(Vector2.right, distanceMove);
        }
        if (transform.position.x > player.transform.position.x) {
            BotTryWalkThisWay(Vector2.left, distanceMove);
        }
        if (transform.position.y < player.transform.position.y) {
            BotTryWalkThisWay(Vector2.up, distanceMove);
        }
        if (transform.position.y > player.transform.position.y) {
            BotTryWalkThisWay(Vector2.down, distanceMove);
        }
    }

    private void fireLaser() {
        int currentCount = GetInstanceCount(typeof(RobotLaserEntity));
        // The global cap is robotShotCountMod plus 2 RobotLaserEntity instances; laser reads as
        // null again once its object is destroyed.
        if (laser == null && (currentCount < 1f + GameController.robotShotCountMod + 1f) &&
            tankCanFire == true && GameController.instance.CanEnemyFire() == true) {
            Vector3 target = player.transform.position;
            Vector3 transformPos = transform.position;
            // Angle in degrees from the player to the tank, so 90 means the tank is directly above
            // and fires Down, and 0 means it is to the right and fires Left.
            float angle = Mathf.Atan2(transformPos.y - target.y, transformPos.x - target.x) * 180 / Mathf.PI;
            Direction dir = Direction.None;

            if (angle > 87 && angle < 93) {
                dir = Direction.Down;
            }
            if (angle < -87 && angle > -93) {
                dir = Direction.Up;
            }
            if (angle > -3 && angle < 3) {
                dir = Direction.Left;
            }
            if (angle > 177 || angle < -177) {
                dir = Direction.Right;
            }
            if (angle < -42 && angle > -48) {
                dir = Direction.UpLeft;
            }
            if (angle > 42 && angle < 48) {
                dir = Direction.DownLeft;
            }
            if (angle > 132 && angle < 138) {
                dir = Direction.DownRight;
            }
            if (angle < -132 && angle > -138) {
                dir = Direction.UpRight;
            }

            // Outside the eight 6 degree windows no shot is made and no cooldown starts.
            if (dir != Direction.None) {
                laser = Instantiate(laserPrefab, GameController.instance.roomRoot.transform);
                BaseLaserEntity laserEntity = laser.GetComponent<BaseLaserEntity>();
                laserEntity.Init(transform.position, dir, this.gameObject);

                StartCoroutine(DelayTankFire());
            }
        }
    }

    private IEnumerator DelayTankFire() {
        tankCanFire = false;
        yield return new WaitForSeconds(.5f);
        tankCanFire = true;
    }

    private void OnTriggerEnter2D(Collider2D col) {
        BaseEntity otherBase = col.GetComponent<BaseEntity>();

        if (otherBase is BaseLaserEntity) {
            DoDeathEffects();
            GameController.instance.AddToPlayersScore(this.gameObject);
            GameObject.Destroy(this.gameObject);
        }
        if (otherBase is GuyEntity) {
            DoDeathEffects();
            GameController.instance.AddToPlayersScore(this.gameObject);
            GameObject.Destroy(this.gameObject);
        }
    }
}
