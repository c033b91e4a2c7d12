/*
 * Spins its object about its own up axis at five degrees per second.
 */
using UnityEngine;

public class GroundRotate : MonoBehaviour {

	private Transform localTransform;

	void Start () 
	{
		localTransform = transform;
	}
	
	void Update ()
	{
		localTransform.Rotate(5 * Vector3.up * Time.deltaTime);
	}
}
