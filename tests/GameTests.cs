using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	readonly SetupGameScript setup = Program.BuildScene();

	[Fact]
	public void PadsJoinWithALeaveWithBAndAreDroppedWhenDisconnected () {
		Program.Play("1 0:A 1:A 2:A");
		Assert.Equal(new[] { 0, 1, 2 }, setup.listPlayers);
		Assert.True(setup.playerPortraits[1].gameObject.activeSelf);
		Assert.False(setup.playerPortraits[3].gameObject.activeSelf);

		Program.Play("1 0: 1:B 2:");
		Program.Play("1 0: 1:");
		Assert.Equal(new[] { 0 }, setup.listPlayers);
		Assert.False(setup.playerPortraits[1].gameObject.activeSelf);
	}
}
