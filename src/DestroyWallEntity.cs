using UnityEngine;

public class DestroyWallEntity : BaseEntity {

    void OnTriggerEnter2D(Collider2D col)
    {
        DoDeathEffects();

        Destroy(this.gameObject);		//This line destroys this Gameobject.
    }
}
