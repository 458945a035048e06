using System.IO;
using UnityEngine.SceneManagement;
using Xunit;

// Job 24: each platform's start runs up to its stand-in's answer.
public class PlatformTests
{
	static HostRunner Boot(string runMode, string data)
	{
		HostRunner host = new HostRunner(data, runMode: runMode);
		host.Start();
		host.Run("wait 3");
		return host;
	}

	[Fact]
	public void PlatformsStartAsFarAsTheirServicesAnswer()
	{
		string data = Path.Combine(Path.GetTempPath(), "platform-" + Path.GetRandomFileName());
		try
		{
			// No Steam client: the game logs it and goes on to the splash screen.
			using (HostRunner host = Boot("steam", data))
			{
				Assert.Contains(host.Errors, e => e.Contains("SteamAPI_Init() failed"));
				Assert.Equal("SplashScreen", SceneManager.GetActiveScene().name);
			}
			// Kartridge asks for a restart through its launcher: the game quits.
			using (HostRunner host = Boot("kartridge", data))
				Assert.True(host.Done);
			// Jump never signs a subscriber in: the game waits on the loading screen.
			using (HostRunner host = Boot("jump", data))
			{
				Assert.False(host.Done);
				Assert.Contains("Loading/LoadingPanel", host.Run("screen"));
			}
		}
		finally
		{
			Directory.Delete(data, true);
		}
	}
}
