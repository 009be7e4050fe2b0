/*
 * Moves a boss laser in a straight line along the direction vector given to Init, at 400 units per
 * second plus a per-shot bonus. It removes itself when gameplay is paused, when it leaves the x
 * −960..960, y −540..540 rectangle, or when it touches anything that is not part of the boss.
 */
using UnityEngine;

public class BossClawLaserEntity : BaseEntity
{
    const float extraOffset = 1.0f;
    private float speed = 400;
    private float speedBonus = 0;
    private Vector2 laserVec2Direction;

    private GameObject spawnedBy;

    public void Init(Vector3 position, Vector2 vec2Direction, GameObject spawnedBy, float speedB)
    {
        this.transform.localPosition = position;
        this.laserVec2Direction = vec2Direction;
        this.spawnedBy = spawnedBy;
        this.speedBonus = speedB;
    }

    public override void Start()
    {
        base.Start();

        // Pointing local right along the vector makes each Translate in Update follow it.
        this.transform.right = laserVec2Direction;
    }

    public virtual void Update() //Called every frame
    {
        if (!GameController.pauseGameplay)
        {

            var moveAmount = (speed + speedBonus) * Time.deltaTime;

            this.transform.Translate(Vector3.right * moveAmount); //Move our tanky boi

            float xPos = transform.position.x;
            float yPos = transform.position.y;
            if (xPos < -960f || xPos > 960f || yPos < -540f || yPos > 540f)
            {
                Destroy(this.gameObject);
            }

        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    //When the bullet collides with anything but the boss or its lasers, kill it!
    void OnTriggerEnter2D(Collider2D col)
    {
        // A collider with no BaseEntity yields null here, so it also destroys the laser.
        BaseEntity otherBase = col.GetComponent<BaseEntity>();
        if (otherBase is BossEntity || otherBase is BossClawEntity || otherBase is BossClawLaserEntity)
        {
            return;
        }

        DoDeathEffects();

        Destroy(this.gameObject);		//This line destroys this Gameobject.
    }
}
