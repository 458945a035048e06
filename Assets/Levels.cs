// The levels (LevelData assets): id = scene name, display name = gamestring path "Levels/<id>", a blank preview image.
// The splash screen and the world map are scenes of their own; the play levels' scenes are built by their own builders.
using System.Collections.Generic;
using UnityEngine;

public static class Levels
{
	public static LevelData SplashScreen, WorldMap, Tutorial02, Level01, Level04, Level05Demo, Level06, Level07, Level08, BalanceTest;
	public static List<LevelData> All;

	internal static void Create()
	{
		All = new List<LevelData>
		{
			(SplashScreen = Make("SplashScreen")), (WorldMap = Make("WorldMap")), (Tutorial02 = Make("Tutorial02")), (Level01 = Make("Level01")),
			(Level04 = Make("Level04")), (Level05Demo = Make("Level05Demo")), (Level06 = Make("Level06")), (Level07 = Make("Level07")),
			(Level08 = Make("Level08")), (BalanceTest = Make("BalanceTest")),
		};
		foreach (LevelData level in new[] { Level01, Level04, Level06, Level07, Level08 })
		{
			level.m_countsTowardsLevelsCompletedBadge = level.m_countsTowardsSpiceAchievement = true;
		}
	}

	static LevelData Make(string id)
	{
		LevelData level = ScriptableObject.CreateInstance<LevelData>();
		level.name = level.m_id = id;
		level.m_displayName = "Levels/" + id;
		level.m_levelPreviewImage = Art.Sprite(id + "Preview");
		level.m_versionNumber = level.m_layoutVersionNumber = 1;
		return level;
	}
}
