/*
 * Caches the Transform and Renderer in Awake so subclasses read them through properties; a
 * subclass that overrides Awake must call base.Awake or both stay unset.
 */
using UnityEngine;




public class SOmobileFX_Abstract : MonoBehaviour {


	private Transform  _singleTransform;
	private Renderer   _singleRenderer;


	public Transform singleTransform {
		get{ return this._singleTransform;}
		protected set{this._singleTransform = value;}
	}

	public Renderer singleRenderer {
		get{ return this._singleRenderer;}
		protected set{this._singleRenderer = value;}
	}

	public virtual void Awake(){
		
		this.singleTransform = this.transform;
		this.singleRenderer = GetComponent<Renderer> ();
		
	}
	
}
