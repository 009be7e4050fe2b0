/*
 * Pursuer that homes on the player with a vertical wobble, spinning and accelerating up to a
 * shared cap. Being shot by the player or touching the player removes it, clears
 * GameController.ottoObject, scores and may call GameController.StartOttoCo.
 */
using System;
using UnityEngine;

public class OttoEntity : BaseEntity
{
    GameObject player;
    public Sprite ottoSprite;
    public float speed = 1f;
    private float ottoVelocity = .5f;
    public float rotateSpeed;
    public float rotateVelocity = .001f;


    public override void Start()
    {
        base.Start();
        player = GameObject.Find("guyForward");
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (GameController.pauseGameplay == false)
        {
            float moveDelta = speed * Time.deltaTime;

            Vector2 newPos = player.transform.position - transform.position;
            newPos.Normalize();
            // Adds a sine bob of up to 1.12 to the unit direction at four radians per second, so
            // the path weaves up and down.
            newPos += Vector2.up * 1.12f * Mathf.Sin(Time.time * 4);
            this.transform.localPosition += (Vector3)newPos * moveDelta;
        }
        animateOtto();
    }

    private void animateOtto()
    {
        // Spin rate grows by rotateVelocity per frame until it passes 50 degrees per frame.
        if (rotateSpeed < 50)
        {
            rotateSpeed += rotateVelocity;
        }

        // Acceleration itself grows by 0.5 each frame: from speed 1 it goes 2, 3.5, 5.5, 8 until
        // it reaches ottoMaxSpeed + ottoStartSpeedMod.
        if ( speed < GameController.ottoMaxSpeed + GameController.ottoStartSpeedMod )
        {
            ottoVelocity += 0.5f;
            speed += ottoVelocity;
        }

        transform.Rotate(Vector3.forward * rotateSpeed);   
    }


    private void OnTriggerEnter2D(Collider2D col)
    {
        var otherBase = col.GetComponent<BaseEntity>();
        var laserEntity = otherBase as BaseLaserEntity;

        if (laserEntity is GuyLaserEntity)
        {
            GameController.instance.StartOttoCo(2, 0);
            AudioManager.instance.StopOttoSound();
            DoDeathEffects();
            GameController.instance.AddToPlayersScore(gameObject);
            GameController.ottoObject = null;
            // Each Otto shot down raises the cap by 150 for later ones.
            GameController.ottoMaxSpeed = GameController.ottoMaxSpeed + 150;
            Destroy(gameObject);

        }

        if (otherBase is GuyEntity)
        {
            AudioManager.instance.StopOttoSound();

            // On reaching the player, StartOttoCo runs only if the current room's counter is above
            // 2; the player's death is handled in GuyEntity.
            if (GameController.instance.GetRoomCounter(GameController.instance.roomManager.currentRoomCoord) > 2)
            {
                GameController.instance.StartOttoCo(2, 0);
            }

            DoDeathEffects();
            GameController.instance.AddToPlayersScore(gameObject);
            Destroy(gameObject);
            GameController.ottoObject = null;
        }
    }
}
