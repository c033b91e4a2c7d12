/*
 * Drives the game through Program's line format and checks the results in the scripts' fields, the
 * scene and the pad motors. xUnit creates a new class instance per test, and its field initializer
 * rebuilds the scene and resets time and pads, so every test starts from the same state. The
 * helpers build lines: StartMatch joins and starts pads, Tap presses items for one frame and then
 * releases them, and Output captures what one line prints.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	readonly SetupGameScript setup = Program.BuildScene();

	GameObject Player (int slot) {
		return setup.playerObjects[slot];
	}

	Vector3 Velocity (int slot) {
		return Player(slot).GetComponent<Rigidbody>().velocity;
	}

	float Facing (int slot) {
		return Player(slot).transform.GetChild(0).rotation.eulerAngles.y;
	}

	/// <summary>
	/// Pads 0 to players - 1 join and start; the players land and can dash.
	/// </summary>
	static void StartMatch (int players) {
		// For 2 players the pads are "0: 1:"; the lines become "1 0:A 1:A", "1 0:Start 1:" and
		// then 70 idle frames.
		string pads = string.Join(" ", Enumerable.Range(0, players).Select(i => i + ":"));
		Program.Play("1 " + pads.Replace(":", ":A"));
		Program.Play("1 " + pads.Replace("0:", "0:Start"));
		Program.Play("70 " + pads);
	}

	/// <summary>
	/// Holds the items for a frame, then releases them with pads 0 and 1 connected.
	/// </summary>
	static void Tap (string held) {
		Program.Play("1 " + held);
		// Only pads 0 and 1 are named, so any other pad counts as disconnected from here on.
		Program.Play("1 0: 1:");
	}

	static string Output (string line) {
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		// Restored afterwards so later output goes back to the real console.
		Console.SetOut(output);
		Program.Play(line);
		Console.SetOut(console);
		return output.ToString();
	}

	[Fact]
	public void PadsJoinWithALeaveWithBAndAreDroppedWhenDisconnected () {
		Program.Play("1 0:A 1:A 2:A");
		Assert.Equal(new[] { 0, 1, 2 }, setup.listPlayers);
		Assert.True(setup.playerPortraits[1].gameObject.activeSelf);
		Assert.False(setup.playerPortraits[3].gameObject.activeSelf);

		Program.Play("1 0: 1:B 2:");
		// Pad 2 is left out of this line, so it reads as disconnected and is dropped.
		Program.Play("1 0: 1:");
		Assert.Equal(new[] { 0 }, setup.listPlayers);
		Assert.False(setup.playerPortraits[1].gameObject.activeSelf);
	}

	[Fact]
	public void StartSpawnsAPlayerColouredByItsSlotOnlyWithTwoJoined () {
		Program.Play("1 0:A");
		Program.Play("1 0:Start");
		Assert.All(setup.playerObjects, Assert.Null);

		Program.Play("1 0: 2:A");
		// Pad 1 never joined, so slot 1 stays empty while slots 0 and 2 spawn.
		Program.Play("2 0:Start 2:");
		Assert.Null(Player(1));
		Assert.Equal(new Color(0, 255, 0), Player(0).GetComponent<MovementScript>().playerMaterial.material.color);
		Assert.Equal(new Color(0, 0, 255), Player(2).GetComponent<MovementScript>().playerMaterial.material.color);
		Assert.False(setup.readyTxt.gameObject.activeSelf);
	}

	[Fact]
	public void StickRunsUpToMaxSpeedFacingTheWayItRuns () {
		StartMatch(2);
		Program.Play("30 0:1 1:-0.5");
		Assert.Equal(7, Velocity(0).x);
		Assert.Equal(90, Facing(0), 1);
		// Half tilt, squared, gains 7.5 a second.
		Assert.Equal(-3.75, Velocity(1).x, 2);
		Assert.Equal(270, Facing(1), 1);
	}

	[Fact]
	public void LeftShoulderJumpsThenJumpsAgainInTheAirThenWaitsForTheGround () {
		StartMatch(2);
		Tap("0:LB 1:");
		Assert.Equal(15, Velocity(0).y);
		Tap("0:LB 1:");
		Assert.Equal(11.25, Velocity(0).y);
		Tap("0:LB 1:");
		Assert.True(Velocity(0).y < 11);

		// 120 idle frames, two seconds, so the player is back on the ground.
		Program.Play("120 0: 1:");
		Tap("0:LB 1:");
		Assert.Equal(15, Velocity(0).y);
	}

	[Fact]
	public void RightShoulderDashesTheWayTheStickPointsOnceASecond () {
		StartMatch(2);
		Program.Play("1 0:RB,0.5 1:");
		Program.Play("1 0:0.5 1:");
		Assert.Equal(250, Velocity(0).x);
		Program.Play("1 0:RB,0.5 1:");
		Program.Play("1 0:0.5 1:");
		Assert.Equal(7, Velocity(0).x);
	}

	[Fact]
	public void BSwapsPlacesAndSpeedsWithPlayerOneOnceTheCooldownIsOver () {
		StartMatch(2);
		Program.Play("30 0:0.5 1:-0.5");
		Tap("0:B 1:");
		Assert.True(Player(0).transform.position.x > 0);

		Program.Play("90 0: 1:");
		Assert.Equal(1, GamePad.Vibrations[0, 0]);
		Tap("0:B 1:");
		Program.Play("1 0: 1:");
		Assert.True(Player(0).transform.position.x < 0);
		Assert.True(Player(1).transform.position.x > 0);
		Assert.Equal(-3.75, Velocity(0).x, 2);
		Assert.Equal(3.75, Velocity(1).x, 2);
		Assert.True(Player(0).GetComponent<MovementScript>().fillBar.transform.localScale.x < 0.01f);
	}

	[Fact]
	public void SpikesKillAndTheLastOneStandingWins () {
		StartMatch(2);
		Program.Play("150 0: 1:1");
		Assert.Null(Player(1));
		Assert.True(setup.playerDeadPics[1].gameObject.activeSelf);
		Assert.Equal(new Color(255, 255, 255), setup.playerPortraits[1].color);
		Assert.Equal(new Color(0, 255, 0), setup.winningPic.color);
		Assert.True(setup.winningPic.GetComponent<CanvasGroup>().alpha > 0);
	}

	[Fact]
	public void StartOnTheWinScreenGoesBackToTheLobby () {
		StartMatch(2);
		Program.Play("150 0: 1:1");
		Tap("0:Start 1:");
		Assert.All(setup.playerObjects, Assert.Null);
		Assert.Empty(setup.listPlayers);
		Assert.True(setup.readyTxt.gameObject.activeSelf);
		Assert.Equal(0, setup.winningPic.GetComponent<CanvasGroup>().alpha);
		Assert.DoesNotContain(Engine.scene, g => g.GetComponent<MovementScript>() != null);
	}

	[Fact]
	public void SpikesRiseWithinTenSecondsAndNeverTwiceWithinEight () {
		// 7200 frames at 60 a second is two minutes; the current culture matches the one Program
		// formats the times with.
		float[] rises = Regex.Matches(Output("7200"), "spikes rise at (.+)").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.CurrentCulture)).ToArray();
		Assert.InRange(rises[0], 0, 10);
		Assert.All(rises.Zip(rises.Skip(1)), pair => Assert.True(pair.Second - pair.First >= 8));
	}

	[Fact]
	public void GroundTurnsThePoofRisesAndTurnsAndTheBannerGoesTwoSecondsAfterItsAnimation () {
		Assert.Contains("play Banner title", Output("60"));
		Program.Play("120");
		Assert.NotNull(GameObject.Find("Banner"));
		Program.Play("1");
		Assert.Null(GameObject.Find("Banner"));
		// 60 + 120 + 1 frames give t = 181/60, about 3.02 s, so the yaw should be about 15.1
		// degrees.
		Assert.Equal(5 * Time.time, GameObject.Find("Ground").transform.rotation.eulerAngles.y, 1);

		StartMatch(2);
		Program.Play("120 0: 1:");
		Tap("0:A 1:");
		Transform poof = GameObject.Find("Poof").transform;
		Program.Play("30 0: 1:");
		Assert.True(poof.position.y > 1.2f);
		Assert.Equal(45, poof.rotation.eulerAngles.z, 1);
	}

	[Fact]
	public void StickHasADeadZoneAndANeutralDashGoesLeft () {
		StartMatch(2);
		// 0.04 is below the dead zone, so the player does not move.
		Program.Play("30 0:0.04 1:");
		Assert.Equal(0, Velocity(0).x);
		Tap("0:RB 1:");
		Assert.Equal(-250, Velocity(0).x);
	}

	[Fact]
	public void SwapWithAnEmptySlotDoesNothingAndLeavesTheSwapReady () {
		StartMatch(2);
		Program.Play("30 0:0.5 1:-0.5");
		Program.Play("90 0: 1:");
		Tap("0:X 1:");
		// X swaps with an empty slot: the player stays where it is and no line effect is spawned.
		Assert.True(Player(0).transform.position.x > 0);
		Assert.Null(GameObject.Find("Line"));
		Tap("0:B 1:");
		Assert.True(Player(0).transform.position.x < 0);
	}

	[Fact]
	public void WithThreePlayersTheFirstDeathDoesNotEndTheMatch () {
		StartMatch(3);
		Program.Play("150 0: 1:1 2:");
		Assert.Null(Player(1));
		Assert.Equal(0, setup.winningPic.GetComponent<CanvasGroup>().alpha);
		Assert.True(Player(0).GetComponent<MovementScript>().enabled);
	}
}
