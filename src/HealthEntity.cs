/*
 * Extra life pickup: when the player's entity touches it, playerCount rises by one, the freeGuy
 * clip plays and the pickup destroys itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class HealthEntity : BaseEntity
{
    public AudioClip freeGuy;

    public override void Start()
    {
        base.Start();
    }


    // Update is called once per frame
    public virtual void Update()
    {
      
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
    private void OnTriggerEnter2D(Collider2D col)
    {
        var otherBase = col.GetComponent<BaseEntity>();

        // Only the player collects it; other entities leave it in place.
        if (otherBase is GuyEntity)
        {
            GameController.playerCount++;

            AudioManager.instance.PlayPlayerSound(freeGuy);

            Destroy(gameObject);
        }
    }

}
