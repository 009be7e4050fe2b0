/*
 * Turns the object about the Z axis each frame so its local X axis points at the object tagged
 * Player. Optionally, it pins the object to its parent's origin.
 */
using UnityEngine;

public class LookAt : MonoBehaviour 
{
	public bool resetLocalPosEachFrame = false;

	Transform target;
	
	void Start()
	{
		target = GameObject.FindGameObjectWithTag("Player").GetComponent<Transform>();
	}
	
	void Update ()
	{
		Vector3 diff = target.position - transform.position;
		float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
		transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		if (resetLocalPosEachFrame) transform.localPosition = Vector3.zero;
	}
}
