/*
 * Runs a four-pad match: while GetPlayerCount is set, Update polls XInput pads so players join
 * with A, leave with B and begin with Start, which spawns one Player prefab per joined pad.
 * playerObjects, playerPortraits and playerDeadPics are indexed by pad number, which is what
 * KillPlayer takes. KillPlayer counts survivors down and, at one left, sets GameOver, which fades
 * in the win screen until Start calls ResetVariables to reopen joining.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using XInputDotNetPure;

public class SetupGameScript : MonoBehaviour {
	public Text readyTxt;
	public Text winningTxt;
	public Image winningPic;
	public Image bgImage;
	public AudioClip acceptDing;
	public AudioClip goBackDing;
	public AudioClip startDing;
	public AudioClip winDing;
	public List<int> listPlayers = new List<int>();
	public List<Image> playerPortraits = new List<Image>();
	public List<Image> playerDeadPics = new List<Image>();
	/// <summary>
	/// Set to the joined count at start and lowered by KillPlayer.
	/// </summary>
	private int remainingPlayers;
	public GameObject[] playerObjects = new GameObject[4];
	public bool GetPlayerCount = true;
	private bool GameOver;
	private float fadeIn;
	// Use this for initialization
	void Start () {
		ResetVariables();
	}
	/// <summary>
	/// Returns to the joining state: hides portraits and death marks, restores each slot's colour,
	/// destroys spawned players and replaces the list and array with empty ones.
	/// </summary>
	void ResetVariables(){
		readyTxt.gameObject.SetActive(true);
		GameOver = false;
		GetPlayerCount = true;
		remainingPlayers = 0;
		fadeIn = 0f;
		bgImage.transform.GetComponent<CanvasGroup>().alpha = 0f;
		winningPic.transform.GetComponent<CanvasGroup>().alpha = 0;
		winningTxt.transform.GetComponent<CanvasGroup>().alpha = 0;
		for(int i = 0; i < 4; i++){
			playerPortraits[i].gameObject.SetActive(false);
			switch(i){
			case 0:
				playerPortraits[i].color = new Color(0.0f,255,0.0f);
				break;
			case 1:
				playerPortraits[i].color = new Color(255,0,0);
				break;
			case 2:
				playerPortraits[i].color = new Color(0,0,255);
				break;
			case 3:
				playerPortraits[i].color = new Color(255,255,0);
				break;
			}
		}
		for(int i = 0; i < 4; i++){
			playerDeadPics[i].gameObject.SetActive(false);
		}
		for(int i = 3; i >=0; i--){
			Destroy(playerObjects[i]);
		}
		listPlayers.Clear();
		listPlayers = new List<int>();
		playerObjects = new GameObject[4];
	}
	// Update is called once per frame
	void Update () {
		if(GetPlayerCount){
			GetPlayers();
		}
		if(GameOver){
			// Grows by elapsed seconds, so the three overlays reach full alpha after about one
			// second.
			fadeIn += 1.0f * Time.deltaTime;
			bgImage.transform.GetComponent<CanvasGroup>().alpha = fadeIn;
			winningPic.transform.GetComponent<CanvasGroup>().alpha = fadeIn;
			winningTxt.transform.GetComponent<CanvasGroup>().alpha = fadeIn;
			for(int i = 0; i < 4; i++){
				PlayerIndex playerIndex = (PlayerIndex)i;
				GamePadState state = GamePad.GetState(playerIndex);
				if(state.IsConnected){
					if(state.Buttons.Start == ButtonState.Pressed){
						GetComponent<AudioSource>().clip = startDing;
						GetComponent<AudioSource>().Play();
						GameOver = false;
						// ResetVariables sets GetPlayerCount again, so the next frame polls for
						// joins.
						ResetVariables();
					}
				}
			}
		}
	}
	public void KillPlayer(int deadPlayer){
		Destroy(playerObjects[deadPlayer]);
		// The win check below treats the only non-null slot as the winner, so the slot must be
		// cleared.
		playerObjects[deadPlayer] = null;
		playerDeadPics[deadPlayer].gameObject.SetActive(true);
		playerPortraits[deadPlayer].color = new Color(255,255,255);
		remainingPlayers -=1;
		Debug.Log("Remaining: " + remainingPlayers);
		// With three joined, remainingPlayers starts at 3 and the second kill brings it to 1,
		// ending the round.
		if(remainingPlayers == 1){
			GameOver = true;
			GetComponent<AudioSource>().clip = winDing;
			GetComponent<AudioSource>().Play();
			for(int i = 0; i < 4; i++){
				if(playerObjects[i] != null){
					// The winner is frozen too: its child animator gets Dead, its MovementScript
					// stops, and winningPic takes its slot colour.
					playerObjects[i].transform.GetChild(0).GetComponent<Animator>().SetBool("Dead", true);
					playerObjects[i].GetComponent<MovementScript>().enabled = false;
					switch(i){
					case 0:
						winningPic.color = new Color(0.0f,255,0.0f);
						break;
					case 1:
						winningPic.color = new Color(255,0,0);
						break;
					case 2:
						winningPic.color = new Color(0,0,255);
						break;
					case 3:
						winningPic.color = new Color(255,255,0);
						break;
					}
				}
			}
		}
	}
	public void GetPlayers(){
		for(int i = 0; i < 4; i++){
			PlayerIndex playerIndex = (PlayerIndex)i;
			GamePadState state = GamePad.GetState(playerIndex);
			if(state.IsConnected){
				if(state.Buttons.A == ButtonState.Pressed && !listPlayers.Contains(i)){
					GetComponent<AudioSource>().clip = acceptDing;
					GetComponent<AudioSource>().Play();
					listPlayers.Add(i);
					playerPortraits[i].gameObject.SetActive(true);
				}
				else if(state.Buttons.B == ButtonState.Pressed && listPlayers.Contains(i)){
					GetComponent<AudioSource>().clip = goBackDing;
					GetComponent<AudioSource>().Play();
					listPlayers.Remove(i);
					playerPortraits[i].gameObject.SetActive(false);
				}
				// Starting needs at least two joined players and nothing spawned yet in slot 0.
				if(state.Buttons.Start == ButtonState.Pressed && listPlayers.Count > 1 && playerObjects[0] == null){
					GetComponent<AudioSource>().clip = startDing;
					GetComponent<AudioSource>().Play();
					remainingPlayers = listPlayers.Count;
					Debug.Log("Remaining Start: " + remainingPlayers);
					readyTxt.gameObject.SetActive(false);
					GetPlayerCount = false;
					for(int f = 0; f < listPlayers.Count; f++){
						GameObject playerObject = (GameObject)Instantiate(Resources.Load("Prefab/Player"));
						playerObject.GetComponent<MovementScript>().playerIndexInt = listPlayers[f];
						// Stored at the pad's own slot, so KillPlayer(n) and the portrait arrays
						// refer to the same player.
						playerObjects[listPlayers[f]] = playerObject;
					}
					// Stops polling the remaining pads this frame once the match has begun.
					break;
				}
			}
			else{
				// A disconnected pad leaves the joined list, so it is not spawned at start.
				listPlayers.Remove(i);
			}
		}
	}
}
