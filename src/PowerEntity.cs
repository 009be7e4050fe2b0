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
        var BaseEntity = col.GetComponent<BaseEntity>();
        var robotLaserEntity = BaseEntity as BaseLaserEntity;

        if (robotLaserEntity != null)
        {
            setpowerIsDown();
            powerAnimator.SetTrigger("powerDown");

            if ( destroySound != null)
            { 
                AudioManager.instance.PlaySFXSound(destroySound);
            }

            GameController.instance.AddToPlayersScore(gameObject);
            myCollider.enabled = false;

        }
    }
}
