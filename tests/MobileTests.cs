using System;
using Xunit;

// The mobile side through the host's --platform: a tap is a touch, began one frame and ended the next.
public class MobileTests : HostTests
{
	[Fact]
	public void OnAndroidTouchesContinueTheTutorialTipsAndPlaceTheCakeOnLift()
	{
		HostRunner game = Boot(m_dir, null, false, platform: "Android");
		Array.ForEach(new[] { "click SplashScreenPanel/PlayButton", "wait 3", "wait 1.1", "tap 2.5 2.5", "wait 1.1", "tap 2.5 2.5",
			"mouse 13.5 7.5", "click BuildingPanel/CakeButton", "mouse 9 4", "tap 9 4" }, line => Assert.DoesNotContain("error:", game.Run(line)));
		Assert.Contains("Cake #3 (9, 4)", game.Run("units"));
		NoErrors();
	}
}
