/*
 * Sweeps a sprite renderer's material colour between startColor and endColor with Mathf.PingPong.
 * Unless smoothCycle is set, it jumps at random intervals of 0.1 to 0.3 seconds.
 */
using System.Collections;
using UnityEngine;

public class WallColorCycle : MonoBehaviour
{
    public float colorChangeSpeed = 1f;   
    public Color startColor;
    public Color endColor;
    public SpriteRenderer wallSpriteRenderer;
    public bool smoothCycle;

    void Start()
    {
        StartCoroutine(ChangeWallColor());
    }

    IEnumerator ChangeWallColor()
    {
        while (true)
        {
            // Reading .material gives this renderer its own material instance, so other renderers
            // are not recoloured.
            wallSpriteRenderer.material.color = Color.Lerp(startColor, endColor, Mathf.PingPong(Time.time * colorChangeSpeed, 1));

            if (!smoothCycle)
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));

            yield return null;
        }
    }
}
