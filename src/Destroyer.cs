/*
 * Destroys its own GameObject DestroyAfterSeconds after Start runs.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour
{
    public float DestroyAfterSeconds;
    void Start()
    {
        Destroy(gameObject, DestroyAfterSeconds);
    }

    void Update()
    {

    }
}
