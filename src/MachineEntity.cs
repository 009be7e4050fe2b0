/*
 * Enemy spawner that, until the room ends or power goes down, plays a spawn animation, waits
 * GameController.spawnTimer and then emits a robot that slides down out of it. The spawner
 * coroutine handle is kept so killBotSpawner can stop it on a laser hit or on destruction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class MachineEntity : BaseEntity
{
    public Coroutine botSpawner;
    public Animator spawnAnimator;

    public override void Start()
    {
        base.Start();
        botSpawner = StartCoroutine(spawnEasyBots());
    }

    // Update is called once per frame
    public virtual void Update()
    {

    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        killBotSpawner();
    }

    private IEnumerator spawnEasyBots()
    {
        while ( !GameController.instance.endOfRoom() && !GameController.powerIsDown)
        {
            spawnAnimator.SetTrigger("spawn");
            yield return new UnityEngine.WaitForSeconds(GameController.spawnTimer);
        
            if ( ! GameController.powerIsDown && !GameController.instance.endOfRoom())
            {
                // Spawning holds while gameplay is paused, checking every 0.8 s.
                while ( GameController.pauseGameplay)
                {
                    yield return new UnityEngine.WaitForSeconds(.8f);
                }
      
                float posX = this.transform.position.x;
                // The robot appears 130 units below the machine's position.
                float posY = this.transform.position.y - 100 - 30;

                GameObject robotObject = Instantiate(GameController.instance.robotPrefab, GameController.instance.roomRoot.transform);
                robotObject.transform.position = new Vector3(posX, posY);
       
                // Twenty steps of 5 units slide it 95 units further down, each step waiting at
                // least a frame; the null check covers a robot destroyed mid-slide.
                for (int i = 0; i < 100; i += 5)
                {
                    yield return new UnityEngine.WaitForSeconds(.005f);
                                    
                    if (robotObject != null)
                    {
                        robotObject.transform.position = new Vector3(posX, posY - i);
                    }
                }
            }
        }
        // Cleared when the loop ends so killBotSpawner does nothing afterwards.
        botSpawner = null;
        yield return null;
    }

    public void killBotSpawner()
    {
        if (botSpawner != null)
        {
            // Returns the animator to idle before stopping the loop.
            spawnAnimator.Play("spawneridle");
            StopCoroutine(botSpawner);
            botSpawner = null;
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        var otherBase = col.GetComponent<BaseEntity>();
        var laserEntity = otherBase as BaseLaserEntity;
        
        if (laserEntity != null)
        {
            killBotSpawner();

            if (destroySound != null)
            {
                AudioManager.instance.PlaySFXSound(destroySound);
            }

            GameController.instance.AddToPlayersScore(gameObject);
            // The machine is not destroyed; disabling its collider stops further hits from scoring
            // again.
            myCollider.enabled = false;

        }
    }

}
