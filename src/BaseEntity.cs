/*
 * Base class for game entities. It keeps a static live count for each concrete type, plays spawn
 * and death sounds, and spawns a death effect. It also answers movement and sight queries with 2D
 * collider casts. Subclasses that override Awake or OnDestroy must call the base versions, or the
 * counts and cached components go wrong. Wall queries look only at the first hit and then check
 * which component it carries.
 */
using UnityEngine;

using System.Collections.Generic;


public class BaseEntity : MonoBehaviour
{
    public int pointsForKill;

    public AudioClip spawnSound;
    public AudioClip destroySound;
    public AudioClip shotHimself;

    /// <summary>
    /// One is picked at random on death; a null or empty array spawns nothing.
    /// </summary>
    public GameObject[] randomDeathPrefabs;

    protected Rigidbody2D myRigidBody;
    protected BoxCollider2D myCollider;
    protected SpriteRenderer mySprite;

    public enum Bounce { None, HorizontalWall, VerticalWall };
    /// <summary>
    /// Static and shared by every entity, keyed by concrete runtime type.
    /// </summary>
    private static Dictionary<System.Type, int> entityCounts = new Dictionary<System.Type, int>();
    /// <summary>
    /// Extra margin added to wall casts, so walkers stop short of walls.
    /// </summary>
    float wallOffset = 1f;

    public virtual void Awake()
    {
        // keep track of our entity counts
        System.Type entityType = GetType();
        // GetType returns the concrete subclass, so a TankEntity is counted under TankEntity, not
        // BaseEntity. TryGetValue leaves cnt at 0 for a new type.
        int cnt;
        entityCounts.TryGetValue(entityType, out cnt);
        entityCounts[entityType] = cnt + 1;

        myRigidBody = GetComponent<Rigidbody2D>();
        myCollider = GetComponent<BoxCollider2D>();
        mySprite = GetComponent<SpriteRenderer>();
    }

    public virtual void Start()
    {
        // The spawn sound goes through PlaySpawnSound, so it is dropped while any voice line is
        // playing.
        if (spawnSound && !GameController.supressSpawnSound)
            AudioManager.instance.PlaySpawnSound(spawnSound);
    }

    public virtual void OnDestroy()
    {
        System.Type entityType = GetType();
        int cnt;
        entityCounts.TryGetValue(entityType, out cnt);
        entityCounts[entityType] = cnt - 1;
    }

    //used by player as well as enemies
    public virtual void DoDeathEffects()
    {

        if (GameController.instance && destroySound && !GameController.supressDestroySound)
            AudioManager.instance.PlaySFXSound(destroySound);

        if (randomDeathPrefabs != null && randomDeathPrefabs.Length > 0)
        {
            // The int Range excludes its upper bound, so any index from 0 to Length-1 can be
            // chosen.
            int rand = Random.Range(0, randomDeathPrefabs.Length);
            GameObject newObj = Object.Instantiate(
                                    randomDeathPrefabs[rand], GameController.instance ? GameController.instance.roomRoot.transform : null, false);
            // Parenting with worldPositionStays false and copying localPosition places the effect
            // at this entity's local coordinates under roomRoot, or in world space when there is
            // no GameController.
            newObj.transform.localPosition = transform.localPosition;
        }
    }

    protected bool TryWalkThisWay(Vector2 v2Direction, float distance)
    {
        if (CanWalkThisWay(v2Direction, distance))
        {
            // Both the transform and the Rigidbody2D position move, so the physics body stays
            // level with the transform.
            transform.localPosition += (Vector3)v2Direction * distance;
            myRigidBody.position += v2Direction * distance;
            return true;
        }
        return false;

    }
    protected bool CanWalkThisWay(Vector2 v2Direction, float distance)
    {
        Collider2D col = GetComponent<Collider2D>();

        ContactFilter2D hitFilter;
        hitFilter = new ContactFilter2D();
        hitFilter.SetLayerMask(LayerMask.GetMask("Wall"));
        hitFilter.useTriggers = true;

        RaycastHit2D[] hits = new RaycastHit2D[1];


        // The cast reaches distance plus wallOffset, so a move of 0.5 is refused when a wall lies
        // within 1.5. Triggers count, and one result slot is enough because only a zero hit count
        // matters.
        int colHits = col.Cast(v2Direction, hitFilter, hits, distance + wallOffset);
        return colHits == 0;
    }

    protected bool BotTryWalkThisWay(Vector2 v2Direction, float distance)
    {
        float offset = wallOffset;
        // Tanks skip the margin, so they can move right up to walls and robots.
        if (this is TankEntity)
            offset = 0;
        // Both the Robot-layer and Wall-layer casts use the padded distance, so a non-tank step of
        // 0.2 checks 1.2 ahead. Unlike TryWalkThisWay, only the transform moves, not the
        // Rigidbody2D.
        if (BotWalkThisWay(v2Direction, distance + offset))
            if (CanWalkThisWay(v2Direction, distance + offset))
            {
                transform.localPosition += (Vector3)v2Direction * distance;
                return true;
            }
        return false;

    }
    protected bool BotWalkThisWay(Vector2 v2Direction, float distance)
    {
        Collider2D col = GetComponent<Collider2D>();

        ContactFilter2D hitFilter;
        hitFilter = new ContactFilter2D();
        hitFilter.SetLayerMask(LayerMask.GetMask("Robot"));
        hitFilter.useTriggers = true;

        RaycastHit2D[] hits = new RaycastHit2D[1];
        // Collider2D.Cast ignores the collider it is called on, so the robot does not block
        // itself.
        int colHits = col.Cast(v2Direction, hitFilter, hits, distance);
        return colHits == 0;
    }

    protected bool WillHitBrickWall(Vector2 v2Direction, float distance)
    {
        float colDistance;
        return WillHitCertainWallAndHitDistance(v2Direction, distance, typeof(BrickWallEntity), out colDistance) != null;
    }
    protected bool WillHitBrickWallAndHitDistance(Vector2 v2Direction, float distance, out float hitDistance)
    {
        return WillHitCertainWallAndHitDistance(v2Direction, distance, typeof(BrickWallEntity), out hitDistance) != null;
    }

    protected bool WillHitReflectiveWall(Vector2 v2Direction, float distance)
    {
        float colDistance;
        return WillHitCertainWallAndHitDistance(v2Direction, distance, typeof(ReflectWallEntity), out colDistance) != null;
    }
    protected bool WillHitReflectiveWallAndHitDistance(Vector2 v2Direction, float distance, out float hitDistance)
    {
        return WillHitCertainWallAndHitDistance(v2Direction, distance, typeof(ReflectWallEntity), out hitDistance) != null;
    }


    protected bool WillHitDestroyableWall(Vector2 v2Direction, float distance)
    {
        float colDistance;
        return WillHitCertainWallAndHitDistance(v2Direction, distance, typeof(DestroyWallEntity), out colDistance) != null;
    }
    protected bool WillHitDestroyableWallAndHitDistance(Vector2 v2Direction, float distance, out float hitDistance)
    {
        return WillHitCertainWallAndHitDistance(v2Direction, distance, typeof(DestroyWallEntity), out hitDistance) != null;
    }

    protected Collider2D WillHitCertainWallAndHitDistance(Vector2 v2Direction, float distance, System.Type wallEntityType, out float hitDistance)
    {
        Collider2D col = GetComponent<Collider2D>();

        ContactFilter2D hitFilter;
        hitFilter = new ContactFilter2D();
        hitFilter.SetLayerMask(LayerMask.GetMask("Wall"));
        hitFilter.useTriggers = true;

        RaycastHit2D[] hits = new RaycastHit2D[1];
        int colHits = col.Cast(v2Direction, hitFilter, hits, distance);
        if (colHits > 0)
        {
            // Only the nearest wall hit is examined. If it is another wall type, null is returned
            // even when a wall of the wanted type lies behind it.
            if (hits[0].collider.GetComponent(wallEntityType) != null)
            {
                // hitDistance is the current gap between the two colliders from
                // Collider2D.Distance, not the distance travelled along the cast.
                hitDistance = col.Distance(hits[0].collider).distance;
                return hits[0].collider;
            }
        }
        hitDistance = 0;
        return null;
    }

    protected bool WillHitDestroyableWallReturnCollider(Vector2 v2Direction, float distance, out Collider2D wallCollider)
    {
        float colDistance;
        wallCollider = WillHitCertainWallAndHitDistance(v2Direction, distance, typeof(DestroyWallEntity), out colDistance);
        return wallCollider != null;
    }

    /// <summary>
    /// Sorts a ReflectWallEntity hit by where this entity's centre lies in the wall's local space
    /// when the cast touches the wall: relPos (2, 0.5) gives VerticalWall, (0.5, 2) HorizontalWall.
    /// colDistance is 0 unless a reflect wall is hit.
    /// </summary>
    protected Bounce BounceDirIfHitsReflectiveWall(Vector2 v2Direction, float distance, out float colDistance)
    {
        Collider2D col = GetComponent<Collider2D>();

        ContactFilter2D hitFilter;
        hitFilter = new ContactFilter2D();
        hitFilter.SetLayerMask(LayerMask.GetMask("Wall"));
        hitFilter.useTriggers = true;

        RaycastHit2D[] hits = new RaycastHit2D[1];
        int colHits = col.Cast(v2Direction, hitFilter, hits, distance);
        if (colHits > 0)
        {
            Collider2D wallCol = hits[0].collider;
            colDistance = col.Distance(wallCol).distance;
            if (wallCol.GetComponent<ReflectWallEntity>() != null)
            {
                // this is a reflect barrier
                Vector2 closestPt = wallCol.ClosestPoint((Vector2)transform.position + v2Direction * hits[0].distance);
                Vector3 relPos = wallCol.transform.InverseTransformPoint(closestPt);
                // The comparison is made in the wall's local space, so the wall's scale and
                // rotation shape the result. An exact tie, where |x| equals |y|, counts as
                // HorizontalWall.
                if (Mathf.Abs(relPos.x) > Mathf.Abs(relPos.y))
                {
                    return Bounce.VerticalWall;
                }
                else
                {
                    return Bounce.HorizontalWall;
                }
            }
        }
        colDistance = 0;
        return Bounce.None;
    }


    protected float DistanceToWall(Vector2 v2Direction)
    {
        Collider2D col = GetComponent<Collider2D>();

        ContactFilter2D hitFilter;
        hitFilter = new ContactFilter2D();
        hitFilter.SetLayerMask(LayerMask.GetMask("Wall"));
        hitFilter.useTriggers = true;

        RaycastHit2D[] hits = new RaycastHit2D[1];
        // With no distance limit, the cast runs until it meets the first Wall-layer collider.
        int colHits = col.Cast(v2Direction, hitFilter, hits);
        if (colHits > 0)
        {
            Collider2D wallCol = hits[0].collider;
            if (wallCol.GetComponent<BaseEntity>() != null)
            {
                Vector2 closestPt = wallCol.ClosestPoint(transform.position);
                // Measured from this entity's centre, not from its collider edge. The -1 result
                // means no wall was hit, or the first wall hit has no BaseEntity.
                float hitDistance = Vector2.Distance(transform.position, closestPt);
                return hitDistance;
            }
        }
        return -1;
    }

    protected bool canSeePlayer(GameObject player)
    {
        Collider2D col = GetComponent<Collider2D>();
        ContactFilter2D hitFilter;
        hitFilter = new ContactFilter2D();
        hitFilter.SetLayerMask(LayerMask.GetMask("Wall"));
        hitFilter.useTriggers = true;

        RaycastHit2D[] hits = new RaycastHit2D[1];

        Vector2 v2Direction = player.transform.position - transform.position;
        // Collider2D.Raycast starts from this collider and ignores it; the ray is not limited to
        // the player's distance.
        int colHits = col.Raycast(v2Direction, hitFilter, hits);
        if (colHits > 0)
        {
            Collider2D wallCol = hits[0].collider;
            if (wallCol.GetComponent<BaseEntity>() != null)
            {
                Vector2 closestPt = wallCol.ClosestPoint(transform.position);
                // This is the distance from this entity to the wall's nearest point, not the
                // distance along the ray. Example: with the player 5 away, a point 3 away gives
                // false and a point 6 away gives true.
                float hitDistance = Vector2.Distance(transform.position, closestPt);

                if (Vector2.Distance(player.transform.position, transform.position) < hitDistance)
                    return true;
                else
                    return false;
            }
        }
        // No wall hit, or a first hit without a BaseEntity, counts as visible.
        return true;
    }

    public static int GetInstanceCount(System.Type entityType)
    {
        int cnt;
        entityCounts.TryGetValue(entityType, out cnt);
        return cnt;
    }

    /// <summary>
    /// Uses GUILayout, so it must be called from inside an OnGUI handler.
    /// </summary>
    public static void OnGUI_DrawEntityCounts()
    {
        {
            foreach (var kv in BaseEntity.entityCounts)
            {
                GUILayout.Label(string.Format("   Type={0}   cnt={1}", kv.Key.ToString(), kv.Value));
            }
        }
    }

    static Vector2 upRight = new Vector2(1, 1);
    static Vector2 upLeft = new Vector2(-1, 1);
    static Vector2 downRight = new Vector2(1, -1);
    static Vector2 downLeft = new Vector2(-1, -1);

}
