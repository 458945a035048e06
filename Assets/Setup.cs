// What the engine loads by name: the scene builders, the prefabs and assets, and where the text resources are.
// RunMode, DebuggingEnabled and CheckForUpdates are the master scene's GameSystem inspector values, set per build (host options).
using System.Linq;
using UnityEngine;

public static class Setup
{
	public const string C_FIRST_SCENE = "Loading";
	public static RunMode RunMode = RunMode.standalone;
	public static bool DebuggingEnabled;
	public static bool CheckForUpdates;
	static bool s_registered;

	public static void Register(string resourcesRoot)
	{
		Engine.ResourcesRoot = resourcesRoot;
		TextAsset strings = UnityEngine.Resources.Load("GameStrings") as TextAsset;
		Build.s_keys = strings == null ? new System.Collections.Generic.HashSet<string>() :
			strings.text.Split("\r\n").Where(l => l.Contains('=')).Select(l => l.Substring(0, l.IndexOf('='))).ToHashSet();
		if (s_registered)
		{
			return;
		}
		s_registered = true;
		Levels.Create();
		Prefabs.Create();
		Units.Register();
		Creeps.Register();
		LevelScenes.Register();
		Engine.Scenes[C_FIRST_SCENE] = Menus.Loading;
		Engine.Scenes[GameConstants.C_MASTER_SCENE_NAME] = Master.Build;
		Engine.Scenes[Levels.SplashScreen.m_id] = Menus.SplashScreen;
		Engine.Scenes[Levels.WorldMap.m_id] = Menus.WorldMap;
	}
}
