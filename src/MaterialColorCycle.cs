/*
 * Sweeps the referenced material's colour back and forth between startColor and endColor using
 * Mathf.PingPong on time, and restores the material's original colour when destroyed.
 */
using System.Collections;
using UnityEngine;

public class MaterialColorCycle : MonoBehaviour
{
    public float colorChangeSpeed = 1f;   
    public Color startColor;
    public Color endColor;
    public Material targetMaterial;
    public bool smoothCycle;

    Color origColor;

    void Start()
    {
        origColor = targetMaterial.color;
        StartCoroutine(ChangeWallColor());
    }

    IEnumerator ChangeWallColor()
    {
        while (true)
        {
            targetMaterial.color = Color.Lerp(startColor, endColor, Mathf.PingPong(Time.time * colorChangeSpeed, 1f));

            // With smoothCycle off, the colour updates only every 0.1 to 0.3 seconds at random,
            // giving a flicker instead of a fade.
            if (!smoothCycle)
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));

            yield return null;
        }
    }

    void OnDestroy()
    {
        targetMaterial.color = origColor;
    }
}
