/*
 * Drives one player's character from an XInput gamepad: stick movement with a speed cap, a jump
 * and one mid-air jump, a dash, and a body swap with another player. Every button acts on release,
 * found by comparing the previous frame's pad state with the current one. Swaps share one
 * cooldown, shown by scaling a fill bar and marked by a half-second rumble when it ends. Other
 * players are reached through the SetupGameScript on the "Main Camera" object. Touching a
 * "Death"-tagged object reports this player to that script and disables this one.
 */
using UnityEngine;

using XInputDotNetPure;

public class MovementScript : MonoBehaviour {
	/// <summary>
	/// Swap cooldown in seconds, and also the divisor that turns remaining time into fill-bar
	/// width.
	/// </summary>
	const float MAX_TIMER = 3.0f;

	public const float SPEED = 30.0f;
	public const float MAX_SPEED = 7.0f;
	public const float DASH_SPEED = 250.0f;
	public const float JUMP_POWER = 15.0f;

	/// <summary>
	/// Update retries the pad lookup while this is false or the last read state showed no
	/// connection.
	/// </summary>
	bool playerIndexSet = false;
	public PlayerIndex playerIndex;
	GamePadState state;
	GamePadState prevState;

	GameObject model;
	bool jumping = false;
	bool doubleJump = false;
	
	/// <summary>
	/// Seconds of rumble left; once it reaches zero, Update stops the motors every frame.
	/// </summary>
	float vibrationTimer = 0.5f;
	/// <summary>
	/// Starts full, so no swap is possible during the first three seconds.
	/// </summary>
	float teleportTimer = MAX_TIMER;
	/// <summary>
	/// Last frame's cooldown value, used to find the single frame it reaches zero.
	/// </summary>
	float prevTeleTimer = MAX_TIMER;

	float dashTimer = 1.0f;

	/// <summary>
	/// Picks the pad slot and the colour, and is the id passed to KillPlayer.
	/// </summary>
	public int playerIndexInt = 1;

	/// <summary>
	/// Set on the first Death contact so later contacts do not report the player again.
	/// </summary>
	bool deadFlag = false;

	public GameObject fillBar;

	public AudioClip teleportEffect;
	public AudioClip jumpEffect;
	public AudioClip deadEffect;
	public AudioClip dashEffect;

	public Renderer playerMaterial;

	public SetupGameScript environmentScript;

	public GameObject poofEffect;
	public GameObject deathEffect;

	// Use this for initialization
	void Start () {
		// The first child must carry the Animator used for the jump and run states, so child order
		// matters.
		model = this.transform.GetChild (0).gameObject;

		// Gravity is global, so every instance writes the same scene-wide value.
		Physics.gravity = new Vector3 (0, -18.6f, 0);

		// Indices 0 to 3 colour both body and fill bar; any other value leaves both materials
		// unchanged.
		switch (playerIndexInt)
		{
		case 0:
			playerMaterial.material.color = new Color(0, 255, 0);
			fillBar.GetComponent<Renderer>().material.color = new Color(0, 255, 0);
			break;
		case 1:
			playerMaterial.material.color = new Color(255, 0, 0);
			fillBar.GetComponent<Renderer>().material.color = new Color(255, 0, 0);
			break;
		case 2:
			playerMaterial.material.color = new Color(0, 0, 255);
			fillBar.GetComponent<Renderer>().material.color = new Color(0, 0, 255);
			break;
		case 3:
			playerMaterial.material.color = new Color(255, 255, 0);
			fillBar.GetComponent<Renderer>().material.color = new Color(255, 255, 0);
			break;
		}

		// Replaces any inspector value and needs an object named "Main Camera" carrying
		// SetupGameScript.
		environmentScript = GameObject.Find("Main Camera").GetComponent<SetupGameScript>();
	}
	
	// Update is called once per frame
	void Update () {
		// If the pad never reports connected, playerIndex keeps its inspector value and the lookup
		// repeats every frame.
		if (!playerIndexSet || !prevState.IsConnected) {
			PlayerIndex testPlayerIndex = (PlayerIndex)playerIndexInt;
			GamePadState testState = GamePad.GetState(testPlayerIndex);
			if (testState.IsConnected) {
				playerIndex = testPlayerIndex;
				playerIndexSet = true;
			}

		}

		// Each timer counts down by frame time and clamps at zero, so a long frame cannot push it
		// negative.
		prevTeleTimer = teleportTimer;
		teleportTimer = (teleportTimer > 0.0f) ? teleportTimer - Time.deltaTime : 0.0f;
		vibrationTimer = (vibrationTimer > 0.0f) ? vibrationTimer - Time.deltaTime : 0.0f;
		dashTimer = (dashTimer > 0.0f) ? dashTimer - Time.deltaTime : 0.0f;



		// Bar width grows from 0 to 0.2 as the cooldown runs out; with 1.5 s of 3 left, (1 - 0.5)
		// * 0.2 = 0.1.
		fillBar.transform.localScale = new Vector3((1.0f - (teleportTimer / MAX_TIMER)) * 0.2f, 1, 0.05f);

		// Shifting state before the read lets each button test see pressed last frame and released
		// now.
		prevState = state;
		state = GamePad.GetState(playerIndex);

		// This stop runs before the ready rumble below, so the rumble started there survives the
		// frame.
		if (vibrationTimer <= 0.0f)
		{
			GamePad.SetVibration(playerIndex, 0, 0);
		}

		if ((prevTeleTimer > 0.0f) && (teleportTimer <= 0.0f))
		{
			GamePad.SetVibration(playerIndex, 1.0f, 1.0f);
			vibrationTimer = 0.5f;
		}

		// Face buttons map to fixed slots: A to 0, B to 1, X to 2, Y to 3.
		if (teleportTimer <= 0.0f)
		{
			// The target's position, rotation and velocity are read first so they survive being
			// overwritten by this player's.
			if ((prevState.Buttons.A == ButtonState.Pressed) && (state.Buttons.A == ButtonState.Released))
			{
				// A missing slot, Rigidbody or resource throws and is swallowed; the cooldown
				// resets only when every step completes.
				try {
					Vector3 prevPos = environmentScript.playerObjects[0].transform.position;
					Quaternion prevRotation = environmentScript.playerObjects[0].transform.rotation;
					Vector3 prevVelocity = environmentScript.playerObjects[0].GetComponent<Rigidbody>().velocity;
					


					GameObject temp = (GameObject)Instantiate(Resources.Load("Effect/LineRenderer"));

					// The line joins the two players' positions before the swap.
					temp.GetComponent<LineRenderer>().SetPosition(0, this.transform.position);
					temp.GetComponent<LineRenderer>().SetPosition(1, prevPos);



					environmentScript.playerObjects[0].transform.position = transform.position;
					environmentScript.playerObjects[0].transform.rotation = transform.rotation;
					environmentScript.playerObjects[0].GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;

					// The puff appears where this player stood before moving.
					Instantiate(poofEffect, this.transform.position, this.transform.rotation);

					transform.position = prevPos;
					transform.rotation = prevRotation;
					GetComponent<Rigidbody>().velocity = prevVelocity;
					
					GetComponent<AudioSource>().clip = teleportEffect;
					GetComponent<AudioSource>().Play();
					
					teleportTimer = MAX_TIMER;
				}
				catch {}
			}
			
			// Same swap as the A button, with slot 2.
			if ((prevState.Buttons.X == ButtonState.Pressed) && (state.Buttons.X == ButtonState.Released))
			{
				try {
					Vector3 prevPos = environmentScript.playerObjects[2].transform.position;
					Quaternion prevRotation = environmentScript.playerObjects[2].transform.rotation;
					Vector3 prevVelocity = environmentScript.playerObjects[2].GetComponent<Rigidbody>().velocity;

					GameObject temp = (GameObject)Instantiate(Resources.Load("Effect/LineRenderer"));
					
					temp.GetComponent<LineRenderer>().SetPosition(0, this.transform.position);
					temp.GetComponent<LineRenderer>().SetPosition(1, prevPos);


					environmentScript.playerObjects[2].transform.position = transform.position;
					environmentScript.playerObjects[2].transform.rotation = transform.rotation;
					environmentScript.playerObjects[2].GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;

					Instantiate(poofEffect, this.transform.position, this.transform.rotation);

					transform.position = prevPos;
					transform.rotation = prevRotation;
					GetComponent<Rigidbody>().velocity = prevVelocity;
					
					GetComponent<AudioSource>().clip = teleportEffect;
					GetComponent<AudioSource>().Play();
					
					teleportTimer = MAX_TIMER;
				}
				catch {}
			}
			
			// Same swap as the A button, with slot 3.
			if ((prevState.Buttons.Y == ButtonState.Pressed) && (state.Buttons.Y == ButtonState.Released))
			{
				try {
					Vector3 prevPos = environmentScript.playerObjects[3].transform.position;
					Quaternion prevRotation = environmentScript.playerObjects[3].transform.rotation;
					Vector3 prevVelocity = environmentScript.playerObjects[3].GetComponent<Rigidbody>().velocity;

					GameObject temp = (GameObject)Instantiate(Resources.Load("Effect/LineRenderer"));
					
					temp.GetComponent<LineRenderer>().SetPosition(0, this.transform.position);
					temp.GetComponent<LineRenderer>().SetPosition(1, prevPos);




					environmentScript.playerObjects[3].transform.position = transform.position;
					environmentScript.playerObjects[3].transform.rotation = transform.rotation;
					environmentScript.playerObjects[3].GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;

					Instantiate(poofEffect, this.transform.position, this.transform.rotation);

					transform.position = prevPos;
					transform.rotation = prevRotation;
					GetComponent<Rigidbody>().velocity = prevVelocity;
					
					GetComponent<AudioSource>().clip = teleportEffect;
					GetComponent<AudioSource>().Play();
					
					teleportTimer = MAX_TIMER;
				}
				catch {}
			}
			
			// Same swap as the A button, with slot 1.
			if ((prevState.Buttons.B == ButtonState.Pressed) && (state.Buttons.B == ButtonState.Released))
			{
				try {
					Vector3 prevPos = environmentScript.playerObjects[1].transform.position;
					Quaternion prevRotation = environmentScript.playerObjects[1].transform.rotation;
					Vector3 prevVelocity = environmentScript.playerObjects[1].GetComponent<Rigidbody>().velocity;

					GameObject temp = (GameObject)Instantiate(Resources.Load("Effect/LineRenderer"));
					
					temp.GetComponent<LineRenderer>().SetPosition(0, this.transform.position);
					temp.GetComponent<LineRenderer>().SetPosition(1, prevPos);




					environmentScript.playerObjects[1].transform.position = transform.position;
					environmentScript.playerObjects[1].transform.rotation = transform.rotation;
					environmentScript.playerObjects[1].GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;

					Instantiate(poofEffect, this.transform.position, this.transform.rotation);

					transform.position = prevPos;
					transform.rotation = prevRotation;
					GetComponent<Rigidbody>().velocity = prevVelocity;
					
					GetComponent<AudioSource>().clip = teleportEffect;
					GetComponent<AudioSource>().Play();
					
					teleportTimer = MAX_TIMER;
				}
				catch {}
			}
		}

		// Landing is tested only while the Animator is in Jump: a 0.5-unit downward ray must hit a
		// "Ground"-tagged object to clear both jump flags.
		if (model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Jump"))
		{
			RaycastHit hit;
			
			if (Physics.Raycast(this.transform.position, -transform.up, out hit, 0.5f)) {
				if (hit.transform.tag == "Ground")
				{
					jumping = false;
					doubleJump = false;
					model.GetComponent<Animator>().SetBool("Jump", false);
				}
			}
		}

		// Every change below edits this copy, written back once at the end of the frame.
		Vector3 tempVelocity = GetComponent<Rigidbody>().velocity;
		
		// The first release sets upward speed to 15 and the second to 11.25, replacing the current
		// vertical speed; further releases do nothing until landing.
		if ((prevState.Buttons.LeftShoulder == ButtonState.Pressed) && (state.Buttons.LeftShoulder == ButtonState.Released) && (!doubleJump)) 
		{
			if (!jumping)
			{
				jumping = true;
				tempVelocity.y = JUMP_POWER;
				model.GetComponent<Animator>().SetBool("Jump", true);
				
				GetComponent<AudioSource>().clip = jumpEffect;
				GetComponent<AudioSource>().Play();
			}
			else
			{
				doubleJump = true;
				tempVelocity.y = 11.25f;
				
				GetComponent<AudioSource>().clip = jumpEffect;
				GetComponent<AudioSource>().Play();
			}
		}
		
		float newAxis = state.ThumbSticks.Left.X;
		
		// Squares the stick value for finer control near centre, with a 0.05 dead zone; 0.5 gives
		// 0.25 and -0.5 gives -0.25 once the sign is restored.
		float newFixAxis = (Mathf.Abs(newAxis) < 0.05f) ? 0 : newAxis * newAxis;
		newFixAxis = (newAxis > 0) ? newFixAxis : -newFixAxis;
		
		// At full tilt speed rises by 30 per second, then is clamped to ±7.
		tempVelocity.x += SPEED * newFixAxis * Time.deltaTime;
		
		tempVelocity.x = ((tempVelocity.x > MAX_SPEED)) ? MAX_SPEED : tempVelocity.x;
		tempVelocity.x = ((tempVelocity.x < -MAX_SPEED)) ? -MAX_SPEED : tempVelocity.x;
		
		
		// Facing follows the clamped speed, not raw stick input, and is set before any dash this
		// frame.
		ChangeDirection(tempVelocity.x);
		
		if (dashTimer <= 0.0f)
		{
			if ((prevState.Buttons.RightShoulder == ButtonState.Pressed) && (state.Buttons.RightShoulder == ButtonState.Released))
			{
				dashTimer = 1.0f;
				
				// A stick at zero or pushed left dashes left. The 250 skips this frame's clamp;
				// the next Update reads it back from the Rigidbody and clamps it to 7.
				tempVelocity.x = ((newAxis > 0) ? 1 : -1) * DASH_SPEED;
				
				GetComponent<AudioSource>().clip = dashEffect;
				GetComponent<AudioSource>().Play();
			}
		}
								
		GetComponent<Rigidbody>().velocity = tempVelocity;
	}
	
	/// <summary>
	/// Faces +x (90°) or -x (270°) and sets Input X to speed over MAX_SPEED; 3.5 gives 0.5. Within
	/// ±0.05 the facing is kept and Input X is 0.
	/// </summary>
	public void ChangeDirection(float tempXSpeed)
	{
		if (tempXSpeed > 0.05f)
		{
			model.transform.rotation = Quaternion.Euler (new Vector3(0, 90, 0));
			model.GetComponent<Animator>().SetFloat("Input X", Mathf.Abs(tempXSpeed) / MAX_SPEED);
		}
		else if (tempXSpeed < -0.05f)
		{
			model.transform.rotation = Quaternion.Euler (new Vector3(0, 270, 0));
			model.GetComponent<Animator>().SetFloat("Input X", Mathf.Abs(tempXSpeed) / MAX_SPEED);
		}
		else
		{
			model.GetComponent<Animator>().SetFloat("Input X", 0);
		}
	}
	
	/// <summary>
	/// On the first Death contact, stops rumble, disables the collider, plays the effect and sound,
	/// reports playerIndexInt to KillPlayer and disables this script.
	/// </summary>
	public void OnCollisionEnter(Collision collider)
	{
		if ((collider.transform.tag == "Death") && (!deadFlag))
		{
			deadFlag = true;
			
			GamePad.SetVibration(playerIndex, 0, 0);
			GetComponent<Collider>().enabled = false;

			Instantiate(deathEffect, this.transform.position, this.transform.rotation);
			
			GetComponent<AudioSource>().clip = deadEffect;
			GetComponent<AudioSource>().Play();

			Debug.Log("player id:" + playerIndexInt);
			environmentScript.KillPlayer(playerIndexInt);

			GetComponent<MovementScript>().enabled = false;
		}
	}
}
