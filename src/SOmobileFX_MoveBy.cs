using UnityEngine;


// Similar to iTween moveBy
public class SOmobileFX_MoveBy : SOmobileFX_Abstract {

	public Vector3 moveby;

	void Update(){
		// Moves by moveby units per second in local space, independent of frame rate.
		this.singleTransform.Translate (this.moveby * Time.deltaTime);
	}
}
