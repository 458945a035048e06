using Xunit;

// Each platform's start runs up to its stand-in's answer.
public class PlatformTests : HostTests
{
	[Fact]
	public void PlatformsStartAsFarAsTheirServicesAnswer()
	{
		// Steam and Kartridge ask for a relaunch through their clients: the game quits.
		Assert.True(Boot(m_dir, "steam", false).Done);
		Assert.True(Boot(m_dir, "kartridge", false).Done);
		// Jump never signs a subscriber in: the game waits on the loading screen.
		HostRunner jump = Boot(m_dir, "jump", false);
		Assert.False(jump.Done);
		Assert.Contains("Loading/LoadingPanel", jump.Run("screen"));
	}
}
