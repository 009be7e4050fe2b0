using UnityEngine;

public class RandomAnimationStartFrame : MonoBehaviour
{
    public Animator animator;               // animator whose clip we need to randomize
    public string clipNameToRandomize;      // name of clip to randomize ("" == any)

	void Start ()
    {
        animator.Play(clipNameToRandomize, 0, Random.Range(0f, 1f));
	}

	void Update ()
    {
	}
}
