/*
 * Checks that ScreenUtils sizes the window from a table of desktop resolutions and that fullscreen
 * takes the desktop size, and that RuntimeStatsData.delta subtracts field by field. Tests in the
 * assembly run one at a time because they share static engine state.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptsTests {
	[Fact]
	public void windowedWidthFollowsTheDesktopAndFullscreenTakesIt(){
		// Each row holds the desktop width and height, then the expected window width and height.
		// For example, a 1920x1080 desktop gives a 1680x945 window, while a 1024x600 desktop still
		// gets 1024x720.
		int[,] cases = { { 2560, 1600, 1920, 1200 }, { 1920, 1080, 1680, 945 }, { 1680, 1050, 1440, 900 }, { 1440, 900, 1280, 800 }, { 1024, 600, 1024, 720 } };
		for(int i = 0; i < cases.GetLength(0); i++){
			Screen.currentResolution = new Resolution { width = cases[i, 0], height = cases[i, 1] };
			ScreenUtils.setWindowed();
			Assert.Equal((cases[i, 2], cases[i, 3], false), (Screen.width, Screen.height, Screen.fullScreen));
		}
		ScreenUtils.setFullscreen();
		Assert.Equal((1024, 600, true), (Screen.width, Screen.height, Screen.fullScreen));
		// The desktop goes back to 1920x1080, the size SimTests' fullscreen test expects.
		Screen.currentResolution = new Resolution { width = 1920, height = 1080 };
	}

	[Fact]
	public void statsDeltaIsTheDifference(){
		RuntimeStatsData before = new RuntimeStatsData { switchedLeader = 1, openedDoors = 2, walkedDistance = 1.5f, npcKills = 3 };
		RuntimeStatsData after = new RuntimeStatsData { switchedLeader = 4, openedDoors = 2, walkedDistance = 4f, npcKills = 10 };
		RuntimeStatsData delta = RuntimeStatsData.delta(before, after);
		Assert.Equal((3, 0, 2.5f, 7), (delta.switchedLeader, delta.openedDoors, delta.walkedDistance, delta.npcKills));
	}
}
