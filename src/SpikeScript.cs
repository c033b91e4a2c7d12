/*
 * Raises the spike on a random timer: after 5–10 seconds it sets Spike, and once SpikeRaise plays
 * it clears the flag and waits again.
 */
using UnityEngine;

public class SpikeScript : MonoBehaviour {
	private float timer;
	// Use this for initialization
	void Start () {
		timer = Random.Range(5.0f,10.0f);
	}
	
	// Update is called once per frame
	void Update () {
		timer -= Time.deltaTime;
		if(timer <= 0){
			if(!GetComponent<Animator>().GetBool("Spike")){
				GetComponent<Animator>().SetBool("Spike", true);
			}
		}
		if(GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("SpikeRaise")){
			GetComponent<Animator>().SetBool("Spike", false);
			// The next wait is 8–13 seconds.
			timer = Random.Range(5.0f,10.0f) + 3;
		}
	}
}
