/*
 * Moves a bouncing laser shot in straight steps along its own local right axis. Init stores the
 * spawn position, heading and spawner. Start then turns the object to match the heading and pushes
 * it clear of the spawner's box collider, bouncing or dying if a wall lies inside that gap. On
 * each unpaused frame, Update checks the step ahead for a brick wall, then a destroyable wall,
 * then a reflective wall, and then translates. reflectOffWall turns the transform and rewrites
 * laserDirection, and the trigger handler removes the laser when it touches anything that is not
 * another laser.
 */
using UnityEngine;

public abstract class BaseLaserEntity : BaseEntity
{
    /// <summary>
    /// Bounces past this count are still counted but no longer turn the laser, so it keeps its
    /// heading.
    /// </summary>
    const int MaxReflections = 5;
    /// <summary>
    /// Added to the spawner-derived distance in Start, so the laser begins a little past the
    /// spawner's collider edge.
    /// </summary>
    const float extraOffset = 2.0f;
    /// <summary>
    /// Approximates √2 (1 / cos 45°), which stretches an axis half-extent into a diagonal distance.
    /// </summary>
    const float OneOverCos45 = 1.415f;

    private int numOfReflects = 0;
    private Direction laserDirection = Direction.Right;
    /// <summary>
    /// Units per second; Update adds 600 more for GuyLaserEntity lasers.
    /// </summary>
    private float speed = 400;

    private GameObject spawnedBy;

    /// <summary>
    /// Start reads the heading and spawner set here, so this must run before the object's first
    /// frame. Both transform and rigidbody are placed so that physics and transform start at the
    /// same point.
    /// </summary>
    public void Init(Vector3 position, Direction laserDirection, GameObject spawnedBy)
    {
        this.transform.localPosition = position;
        this.myRigidBody.position = position;
        this.laserDirection = laserDirection;
        this.spawnedBy = spawnedBy;
    }

    /// <summary>
    /// Returns the distance from the spawner's origin to the edge of its BoxCollider2D along the
    /// laser's heading. It returns 0 when there is no spawner or the spawner has no BoxCollider2D.
    /// Example: heading Right with collider offset.x 5 and size.x 40 gives 5 + 40/2 = 25.
    /// </summary>
    float GetInitialOffsetDistance()
    {
        if (spawnedBy == null)
        {
            return 0;
        }

        BoxCollider2D spawnedByCollider = spawnedBy.GetComponent<BoxCollider2D>();
        if(spawnedByCollider == null)
        {
            return 0;
        }

        if (laserDirection == Direction.Right)
        {
            return spawnedByCollider.offset.x + (spawnedByCollider.size.x / 2.0f);
        }
        else if(laserDirection == Direction.Left)
        {
            // The Left and Down cases negate the offset and add 1 more unit; with offset.x 5 and
            // size.x 40 this gives -5 + 1 + 20 = 16.
            return -(spawnedByCollider.offset.x) + 1f + (spawnedByCollider.size.x / 2.0f);
        }
        else if(laserDirection == Direction.Up)
        {
            return spawnedByCollider.offset.y + (spawnedByCollider.size.y / 2.0f);
        }
        else if (laserDirection == Direction.Down)
        {
            return -(spawnedByCollider.offset.y) + 1f + (spawnedByCollider.size.y / 2.0f);
        }
        else if (laserDirection == Direction.UpRight)
        {
            float offsetX = spawnedByCollider.offset.x + (spawnedByCollider.size.x / 2.0f);
            float offsetY = spawnedByCollider.offset.y + (spawnedByCollider.size.y / 2.0f);

            // Diagonals take the smaller of the two edge distances and scale it by about √2; edges
            // of 20 and 30 give 20 × 1.415 = 28.3.
            float projectedOffset = Mathf.Min(offsetX, offsetY) * OneOverCos45;

            // Only the diagonal cases add half of the laser's own smaller collider dimension; the
            // axis cases add nothing for the laser's size.
            float projectileSize = Mathf.Min(myCollider.size.x, myCollider.size.y) / 2.0f;

            return projectedOffset + projectileSize;
        }
        else if (laserDirection == Direction.DownRight)
        {
            float offsetX = spawnedByCollider.offset.x + (spawnedByCollider.size.x / 2.0f);
            float offsetY = -(spawnedByCollider.offset.y) + (spawnedByCollider.size.y / 2.0f);

            float projectedOffset = Mathf.Min(offsetX, offsetY) * OneOverCos45;

            float projectileSize = Mathf.Min(myCollider.size.x, myCollider.size.y) / 2.0f;

            return projectedOffset + projectileSize;
        }
        else if (laserDirection == Direction.DownLeft)
        {
            float offsetX = -(spawnedByCollider.offset.x) + (spawnedByCollider.size.x / 2.0f);
            float offsetY = -(spawnedByCollider.offset.y) + (spawnedByCollider.size.y / 2.0f);

            float projectedOffset = Mathf.Min(offsetX, offsetY) * OneOverCos45;

            float projectileSize = Mathf.Min(myCollider.size.x, myCollider.size.y) / 2.0f;

            return projectedOffset + projectileSize;
        }
        else if (laserDirection == Direction.UpLeft)
        {
            float offsetX = -(spawnedByCollider.offset.x) + (spawnedByCollider.size.x / 2.0f);
            float offsetY = spawnedByCollider.offset.y + (spawnedByCollider.size.y / 2.0f);

            float projectedOffset = Mathf.Min(offsetX, offsetY) * OneOverCos45;

            float projectileSize = Mathf.Min(myCollider.size.x, myCollider.size.y) / 2.0f;

            return projectedOffset + projectileSize;
        }

        // Reached only for a Direction value that none of the branches above names.
        return 0;
    }

    public override void Start()
    {
        base.Start();

        // Rotates clockwise 45 degrees per unit of the enum's integer value. This must happen
        // before the wall probes below, because they and every later move use transform.right as
        // the heading.
        this.transform.Rotate(Vector3.forward * (-45 * (int)laserDirection));
        // Copies the new rotation to the rigidbody so physics agrees with the transform.
        myRigidBody.SetRotation(transform.rotation);

        // Example: a 25-unit spawner edge plus extraOffset 2 gives a 27-unit initial push.
        float moveAmount = GetInitialOffsetDistance() + extraOffset;

        float wallDistanceCheck;
        Bounce testBounce = BounceDirIfHitsReflectiveWall(transform.right, moveAmount, out wallDistanceCheck);

        // If a reflective wall lies within the push, the laser moves up to it, turns, then covers
        // the rest on its new heading, so the total distance is still moveAmount.
        if (testBounce != Bounce.None)
        {
            this.transform.Translate(Vector3.right * wallDistanceCheck);
            reflectOffWall(testBounce);
            this.transform.Translate(Vector3.right * (moveAmount - wallDistanceCheck));
        }
        else if (WillHitBrickWall(transform.right, moveAmount))
        {
            // A brick wall inside the push removes the laser before it ever moves.
            Destroy(this.gameObject);
        }
        else
        {
            this.transform.Translate(Vector3.right * moveAmount);
        }
    }

    public virtual void Update()
    {
        // While gameplay is paused, every laser is destroyed on its next frame instead of being
        // frozen.
        if (!GameController.pauseGameplay)
        {
            float speedBonus = 0;
            // Tests the concrete type of this object's BaseEntity component; GuyLaserEntity lasers
            // travel at 400 + 600 = 1000 units per second.
            if (GetComponent<BaseEntity>() is GuyLaserEntity)
            {
                speedBonus = 600;
            }

            // Frame-rate independent step: at 60 frames per second, 1000 × 1/60 ≈ 16.7 units.
            float moveAmount = (speed + speedBonus) * Time.deltaTime;

            float wallDistanceCheck;
            // The checks run in a fixed order (brick, destroyable, reflective), so only the first
            // kind found in this step is handled.
            if (WillHitBrickWallAndHitDistance(transform.right, moveAmount, out wallDistanceCheck))
            {
                // Moves 3 units past the reported hit distance and calls no Destroy on this path.
                this.transform.Translate(Vector3.right * (wallDistanceCheck + 3));
            }
            else
            {
                Collider2D destroyableWall;
                // The laser does not move on this frame.
                if (WillHitDestroyableWallReturnCollider(transform.right, moveAmount, out destroyableWall))
                {
                    //delete the walls manually, because since we are using translate its going to take like 50 frames to actually destroy these bricks,
                    //so for some amount of frames we will have an overlap of laser and destroyable walls, which isn't what we want at all.
                    //but i don't feel like changing this game to not be translate every update..
                    //so for that reason, i need to do this shitty thing where we say "hey destroy wall, try really hard to destroy, 
                    //and if that doesn't work, call myself next update"

                    destroyableWall.SendMessage("OnTriggerEnter2D", this.myCollider);
                    // Sending the wall collider to the laser's own handler destroys the laser too,
                    // since the wall is not another laser. If the wall carries DestroyWallEntity,
                    // its handler destroys the wall in the same way.
                    this.myCollider.SendMessage("OnTriggerEnter2D", destroyableWall);
                }
                else
                {

                    float wallDistanceCheck2;
                    Bounce testBounce = BounceDirIfHitsReflectiveWall(transform.right, moveAmount, out wallDistanceCheck2);

                    // Same move-to-wall, turn, move-remainder sequence as in Start; a 10-unit hit
                    // inside a 16.7-unit step leaves 6.7 units on the new heading.
                    if (testBounce != Bounce.None)
                    {
                        this.transform.Translate(Vector3.right * wallDistanceCheck2);
                        reflectOffWall(testBounce);
                        this.transform.Translate(Vector3.right * (moveAmount - wallDistanceCheck2));
                    }
                    else
                    {
                        this.transform.Translate(Vector3.right * moveAmount);
                    }


                    float xPos = transform.position.x;
                    float yPos = transform.position.y;
                    // Removes the laser once its world position leaves the rectangle x −960..960,
                    // y −540..540. This check runs only on the branch with no brick or destroyable
                    // wall ahead.
                    if (xPos < -960f || xPos > 960f || yPos < -540f || yPos > 540f)
                    {
                        Destroy(this.gameObject);
                    }
                }
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// The counter rises on every call, so the sixth and later bounces leave the heading unchanged,
    /// and the caller's remaining move carries on the same way.
    /// </summary>
    void reflectOffWall(Bounce orientation)
    {
        numOfReflects++;

        if (numOfReflects <= MaxReflections) // max number of reflects
        {

            // Axis-aligned headings simply reverse. laserDirection keeps its value, and any later
            // bounce reverses by 180 again.
            if (laserDirection == Direction.Left || laserDirection == Direction.Right || laserDirection == Direction.Up || laserDirection == Direction.Down)
            {
                transform.Rotate(Vector3.forward * 180);
            }
            else
            {
                // On Bounce.HorizontalWall the vertical part of a diagonal flips (UpRight becomes
                // DownRight), each by a 90-degree turn in the matching sense.
                if (orientation == Bounce.HorizontalWall)   //flying into a horizontal wall. how awkward
                {

                    if (laserDirection == Direction.UpRight)
                    {
                        laserDirection = Direction.DownRight;
                        transform.Rotate(Vector3.forward * -90);
                    }
                    else if (laserDirection == Direction.UpLeft)
                    {
                        laserDirection = Direction.DownLeft;
                        transform.Rotate(Vector3.forward * 90);
                    }
                    else if (laserDirection == Direction.DownLeft)
                    {
                        laserDirection = Direction.UpLeft;
                        transform.Rotate(Vector3.forward * -90);
                    }
                    else if (laserDirection == Direction.DownRight)
                    {
                        laserDirection = Direction.UpRight;
                        transform.Rotate(Vector3.forward * 90);
                    }
                }
                else
                {
                    // Any other non-None bounce flips the horizontal part instead, so UpRight
                    // becomes UpLeft, DownLeft becomes DownRight, and so on.
                    if (laserDirection == Direction.UpRight)
                    {
                        laserDirection = Direction.UpLeft;
                        transform.Rotate(Vector3.forward * 90);
                    }
                    else if (laserDirection == Direction.UpLeft)
                    {
                        laserDirection = Direction.UpRight;
                        transform.Rotate(Vector3.forward * -90);
                    }
                    else if (laserDirection == Direction.DownLeft)
                    {
                        laserDirection = Direction.DownRight;
                        transform.Rotate(Vector3.forward * 90);
                    }
                    else if (laserDirection == Direction.DownRight)
                    {
                        laserDirection = Direction.DownLeft;
                        transform.Rotate(Vector3.forward * -90);
                    }
                }
            }
        }
    }

    //When the bullet collides with anything but another laser, kill it!
    void OnTriggerEnter2D(Collider2D col)
    {
        // A collider without a BaseEntity gives null here, which matches neither laser type, so
        // the laser is destroyed.
        BaseEntity otherBase = col.GetComponent<BaseEntity>();
        if (otherBase is GuyLaserEntity || otherBase is RobotLaserEntity)
        {
            return;
        }

        DoDeathEffects();

        Destroy(this.gameObject);		//This line destroys this Gameobject.
    }
}
