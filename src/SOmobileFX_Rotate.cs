/*
 * Rotates the cached transform by rotation, in degrees per second.
 */
using UnityEngine;


public class SOmobileFX_Rotate : SOmobileFX_Abstract {
	
	public Vector3 rotation;
	
	void Update(){
		this.singleTransform.Rotate (this.rotation * Time.deltaTime);
	}
}
