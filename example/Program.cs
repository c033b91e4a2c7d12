/*
 * Stands in for the Unity editor and player loop for the game scripts. BuildScene creates the
 * camera holding SetupGameScript and its UI, registers the player and effect prefabs, and places
 * the ground, spikes and banner. Play then parses one typed line into four pad states and holds
 * them while stepping Engine frame by frame, logging spike rises and sending the banner's
 * animation event. State prints one summary line. BuildScene must run before Play or State,
 * because both read the static fields it sets.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XInputDotNetPure;

/// <summary>
/// Does the engine's part: builds the scene that the editor would hold, then plays the pads from
/// typed lines, "FRAMES PAD:ITEMS ...", one frame after another.
/// </summary>
public static class Program {
	static SetupGameScript setup;
	static GameObject ground;
	static Animator spikes;
	static SOMobileFXFlyOutGUI banner;
	/// <summary>
	/// Set once FlyOutEnded has been sent, so the banner event fires only once per scene.
	/// </summary>
	static bool flownOut;

	public static void Main () {
		// State formats numbers with the current culture, so this keeps decimal points in the
		// output whatever the machine's locale.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		BuildScene();
		string line;
		// Reads until end of input; a line that Play skips prints no state.
		while ((line = Console.ReadLine()) != null) {
			if (Play(line)) {
				Console.WriteLine(State());
			}
		}
	}

	/// <summary>
	/// Clears the engine and the pads, then builds the lobby, the player and effect prefabs, the
	/// ground, the spikes and the fly-out banner.
	/// </summary>
	public static SetupGameScript BuildScene () {
		// Engine.Clear also resets Time.time to 0, and the pads are static, so each call starts
		// from an empty scene with every pad disconnected.
		Engine.Clear();
		Array.Clear(GamePad.States);
		Array.Clear(GamePad.Vibrations);
		flownOut = false;

		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<AudioSource>();
		setup = camera.AddComponent<SetupGameScript>();
		setup.acceptDing = Clip("acceptDing");
		setup.goBackDing = Clip("goBackDing");
		setup.startDing = Clip("startDing");
		setup.winDing = Clip("winDing");
		setup.readyTxt = Ui<Text>("Ready", false);
		setup.winningTxt = Ui<Text>("Winning text", true);
		setup.winningPic = Ui<Image>("Winning picture", true);
		setup.bgImage = Ui<Image>("Background", true);
		// One portrait and one dead picture per slot, indexed like the pads 0 to 3.
		for (int i = 0; i < 4; i++) {
			setup.playerPortraits.Add(Ui<Image>("Portrait " + i, false));
			setup.playerDeadPics.Add(Ui<Image>("Dead picture " + i, false));
		}

		GameObject player = new GameObject("Player");
		// Starts above the ground so that it falls: the ground's top is at y 0.5 and the player's
		// half height is 0.4, so it comes to rest at y 0.9.
		player.transform.position = new Vector3(0, 3, 0);
		player.AddComponent<Rigidbody>();
		player.AddComponent<Collider>().size = new Vector3(0.6f, 0.8f, 0.6f);
		player.AddComponent<AudioSource>();
		MovementScript movement = player.AddComponent<MovementScript>();
		GameObject model = Child(player, "Model");
		// The model's animator plays state "Jump" while the bool "Jump" is true.
		model.AddComponent<Animator>().controller = new[] { ("Jump", "Jump") };
		movement.playerMaterial = model.AddComponent<Renderer>();
		movement.fillBar = Child(player, "Fill bar");
		movement.fillBar.AddComponent<Renderer>();
		movement.teleportEffect = Clip("teleport");
		movement.jumpEffect = Clip("jump");
		movement.deadEffect = Clip("dead");
		movement.dashEffect = Clip("dash");
		GameObject poof = new GameObject("Poof");
		poof.AddComponent<SOmobileFX_MoveBy>().moveby = new Vector3(0, 1, 0);
		poof.AddComponent<SOmobileFX_Rotate>().rotation = new Vector3(0, 0, 90);
		// Prefab takes the object out of the scene, so the poof only appears as a copy.
		movement.poofEffect = Engine.Prefab(poof);
		GameObject death = new GameObject("Death");
		// The death effect's FXBlock points at the poof prefab, and Copy keeps that reference
		// because the poof is outside the copied tree.
		death.AddComponent<FXBlock>().particlePrefabs = new[] { movement.poofEffect };
		death.AddComponent<SOmobileFX_Rotate>().rotation = new Vector3(0, 180, 0);
		movement.deathEffect = Engine.Prefab(death);
		// Removes the player and its Model and Fill bar children from the scene and serves them to
		// Resources.Load under this path.
		Engine.Prefab(player, "Prefab/Player");
		GameObject line = new GameObject("Line");
		line.AddComponent<LineRenderer>();
		Engine.Prefab(line, "Effect/LineRenderer");

		ground = new GameObject("Ground") { tag = "Ground" };
		// Centred on the origin, 30 wide, so it spans x from -15 to 15.
		ground.AddComponent<Collider>().size = new Vector3(30, 1, 4);
		ground.AddComponent<GroundRotate>();
		GameObject spike = new GameObject("Spikes") { tag = "Death" };
		// Spans x 11 to 13 with its top at y 1.5; the "Death" tag is what marks it as deadly.
		spike.transform.position = new Vector3(12, 1, 0);
		spike.AddComponent<Collider>().size = new Vector3(2, 1, 4);
		spikes = spike.AddComponent<Animator>();
		// Play watches for this state to report when the spikes rise.
		spikes.controller = new[] { ("Spike", "SpikeRaise") };
		spike.AddComponent<SpikeScript>();

		banner = new GameObject("Banner").AddComponent<SOMobileFXFlyOutGUI>();
		banner.animatedObject = Child(banner.gameObject, "Banner title");
		banner.animatedObject.AddComponent<Animation>();
		return setup;
	}

	static AudioClip Clip (string name) {
		return new AudioClip { name = name };
	}

	static T Ui<T> (string name, bool faded) where T : Component, new() {
		GameObject ui = new GameObject(name);
		if (faded) {
			// Only faded elements get a CanvasGroup, and State reads winningPic's, so winningPic
			// has to be faded.
			ui.AddComponent<CanvasGroup>();
		}
		return ui.AddComponent<T>();
	}

	/// <summary>
	/// Only records the child in the parent's list; its position stays in world space.
	/// </summary>
	static GameObject Child (GameObject parent, string name) {
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		return child;
	}

	/// <summary>
	/// Holds the named pads with their items for FRAMES frames; false when the line is skipped.
	/// </summary>
	public static bool Play (string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with # are skipped silently.
		if (words.Length == 0 || words[0].StartsWith("#")) {
			return false;
		}
		// Built fresh for each line, so a pad the line does not name is disconnected with nothing
		// pressed, and the items persist for every frame of the line.
		GamePadState[] pads = new GamePadState[4];
		string error = Parse(words, pads, out int frames);
		if (error != null) {
			Console.Error.WriteLine("skipped \"" + line + "\": " + error);
			return false;
		}
		pads.CopyTo(GamePad.States, 0);
		int raise = Animator.StringToHash("SpikeRaise");
		for (int i = 0; i < frames; i++) {
			// The state and the time are taken before the frame, so a rise is logged once, at the
			// time of the frame in which it began.
			bool raised = spikes.GetCurrentAnimatorStateInfo(0).shortNameHash == raise;
			float time = Time.time;
			Engine.Frame();
			if (!raised && spikes.GetCurrentAnimatorStateInfo(0).shortNameHash == raise) {
				Console.WriteLine("spikes rise at " + time.ToString("0.00"));
			}
			// The fly-out clip ends one second in; its event calls FlyOutEnded.
			if (!flownOut && Time.time >= 1) {
				flownOut = true;
				banner.FlyOutEnded();
			}
		}
		return true;
	}

	static string Parse (string[] words, GamePadState[] pads, out int frames) {
		// NumberStyles.None rejects signs, so "-5" fails; "0" passes and plays no frames but still
		// prints the state.
		if (!int.TryParse(words[0], NumberStyles.None, CultureInfo.InvariantCulture, out frames)) {
			return "no frame count";
		}
		foreach (string word in words.Skip(1)) {
			string[] parts = word.Split(':');
			// NumberStyles.None also rules out negative pads, so only 0 to 3 pass; "4:A" or "0"
			// without a colon is rejected.
			if (parts.Length != 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int pad) || pad > 3) {
				return "no pad 0 to 3: " + word;
			}
			// Naming a pad connects it even with no items, as in "0:".
			pads[pad].IsConnected = true;
			bool stickSet = false;
			foreach (string item in parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				// A ref is needed because the buttons struct sits inside the array element; a copy
				// would lose the presses.
				ref GamePadButtons buttons = ref pads[pad].Buttons;
				switch (item) {
				case "A": buttons.A = ButtonState.Pressed; break;
				case "B": buttons.B = ButtonState.Pressed; break;
				case "X": buttons.X = ButtonState.Pressed; break;
				case "Y": buttons.Y = ButtonState.Pressed; break;
				case "Start": buttons.Start = ButtonState.Pressed; break;
				case "LB": buttons.LeftShoulder = ButtonState.Pressed; break;
				case "RB": buttons.RightShoulder = ButtonState.Pressed; break;
				default:
					// Any other item must be the one stick value for this pad, between -1 and 1;
					// the negated comparison also rejects NaN, so "1.5", "NaN" or a second number
					// fails.
					if (stickSet || !float.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out float x) || !(Math.Abs(x) <= 1)) {
						return "unknown item: " + item;
					}
					pads[pad].ThumbSticks.Left.X = x;
					stickSet = true;
					break;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// One line: time, lobby, live players, dead pictures, rumbling pads, ground, effects, banner
	/// and, once it fades in, the win screen.
	/// </summary>
	public static string State () {
		string state = $"t={Time.time:0.00} ready={(setup.readyTxt.gameObject.activeSelf ? "shown" : "hidden")} joined=[{string.Join(",", setup.listPlayers)}]";
		// Slots that are empty or were cleared are null and skipped.
		foreach (GameObject player in setup.playerObjects.Where(p => p != null)) {
			MovementScript movement = player.GetComponent<MovementScript>();
			// Facing comes from the first child, the Model.
			state += $" | P{movement.playerIndexInt} colour={Show(movement.playerMaterial.material.color)} pos={Show(player.transform.position)}"
				+ $" vel={Show(player.GetComponent<Rigidbody>().velocity)} facing={player.transform.GetChild(0).rotation.eulerAngles.y:0} bar={movement.fillBar.transform.localScale.x:0.00}";
		}
		// Lists slot numbers, for example "dead=[1]" when only slot 1's dead picture is shown.
		state += " | dead=[" + string.Join(",", Enumerable.Range(0, 4).Where(i => setup.playerDeadPics[i].gameObject.activeSelf)) + "]";
		state += " rumble=[" + string.Join(",", Enumerable.Range(0, 4).Where(i => GamePad.Vibrations[i, 0] > 0 || GamePad.Vibrations[i, 1] > 0)) + "]";
		state += $" ground={ground.transform.rotation.eulerAngles.y:0.0}";
		// Effects are found by their SOmobileFX_Rotate; the prefabs are outside the scene, so only
		// spawned copies appear.
		foreach (GameObject effect in Engine.scene.Where(g => g.GetComponent<SOmobileFX_Rotate>() != null)) {
			state += $" | {effect.name} {Show(effect.transform.position)} angles={Show(effect.transform.rotation.eulerAngles)}";
		}
		foreach (LineRenderer line in Engine.scene.Select(g => g.GetComponent<LineRenderer>()).Where(l => l != null)) {
			state += $" | line {Show(line.GetPosition(0))}-{Show(line.GetPosition(1))}";
		}
		// "flying" before FlyOutEnded is sent, "playing" while the banner object is still in the
		// scene, "gone" after it is removed.
		state += " | banner=" + (!flownOut ? "flying" : Engine.scene.Contains(banner.gameObject) ? "playing" : "gone");
		float alpha = setup.winningPic.GetComponent<CanvasGroup>().alpha;
		if (alpha > 0) {
			state += $" | win colour={Show(setup.winningPic.color)} alpha={alpha:0.00}";
		}
		return state;
	}

	static string Show (Vector3 v) {
		// "0.##" drops trailing zeros, so (0, 0.9, 3) prints as "(0,0.9,3)".
		return $"({v.x:0.##},{v.y:0.##},{v.z:0.##})";
	}

	static string Show (Color c) {
		// Prints the raw channel values, such as "(0,255,0)".
		return $"({c.r},{c.g},{c.b})";
	}
}
