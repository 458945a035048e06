// Stand-in for UnityEngine.SceneManagement: LoadScene is carried out by Engine at the end of the frame from the builders in Engine.Scenes.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name) { this.name = name; }
		public string name { get; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => new Scene(Engine.s_scene);
		public static void LoadScene(string sceneName) { Engine.s_pendingScene = sceneName; }
	}
}
