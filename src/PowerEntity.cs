/*
 * Power generator target: the first laser hit sets the shared GameController.powerIsDown flag,
 * which stops RobotEntity and JellyBotEntity movement and MachineEntity spawning, then plays its
 * powerDown animation and scores.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class PowerEntity : BaseEntity
{
    Animator powerAnimator;

    public override void Start()
    {
        base.Start();
        powerAnimator = GetComponent<Animator>();
    }


    // Update is called once per frame
    public virtual void Update()
    {
      
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void setpowerIsDown()
    {
        GameController.powerIsDown = true;
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        var otherBase = col.GetComponent<BaseEntity>();
        var laserEntity = otherBase as BaseLaserEntity;

        if (laserEntity != null)
        {
            setpowerIsDown();
            powerAnimator.SetTrigger("powerDown");

            if ( destroySound != null)
            { 
                AudioManager.instance.PlaySFXSound(destroySound);
            }

            GameController.instance.AddToPlayersScore(gameObject);
            // Disabling the collider makes the hit count once; the object stays in the room.
            myCollider.enabled = false;

        }
    }
}
