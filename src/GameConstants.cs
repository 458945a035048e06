/*
 * Holds game-wide values as static fields: the simulation rate and its derived time step, day and
 * night tints, file and folder names, mesh depth values, identifiers and key strings. Apart from
 * the two consts at the end, none is readonly, so any code can reassign them, and
 * C_FIXED_TIME_STEP is computed only once, when the class is initialised.
 */
using UnityEngine;

public class GameConstants{

	/// <summary>
	/// Must stay declared above C_FIXED_TIME_STEP, whose initialiser reads it, because static
	/// fields are initialised in the order they appear.
	/// </summary>
	public static int C_GAME_LOOPS_PER_SECOND = 16;
	/// <summary>
	/// At 16 loops a second the step is 1/16 = 0.0625 seconds; the zero check gives a step of 0
	/// instead of the float infinity that 1.0f / 0 would produce.
	/// </summary>
	public static FixedPoint C_FIXED_TIME_STEP = C_GAME_LOOPS_PER_SECOND == 0 ? (FixedPoint)0 : (FixedPoint)(1.0f / C_GAME_LOOPS_PER_SECOND);
	public static int C_GAME_PIXELS_PER_UNIT = 64;
	public static string C_MASTER_SCENE_NAME = "DefendTheCake";
	public static int C_MIN_VIC_LEVEL = 0;
	public static int C_MAX_VIC_LEVEL = 3;
	public static float C_TRANSITION_TIME = 1.5f;
	public static Color C_NIGHT_TINT_BACKGROUND = new Color(0.6f,0.6f,1.0f, 1.0f);
	public static Color C_NIGHT_TINT_STRUCTURES = new Color(0.85f,0.85f,1.0f, 1.0f);
	public static Color C_DAY_TINT = Color.white;

	public static float C_STRUCTURE_SELL_ALPHA = 0.46f;

	public static string C_SETTINGS_FILE = "settings.dat";
	public static string C_PROGRESS_FILE = "progress.dat";
	public static string C_LEADERBOARD_CACHE_FILE = "leaderboard.dat";
	public static string C_EMAILS_GATHERED_FILE = "/emails.txt";
	/// <summary>
	/// Folder names end in a slash so a file name can be appended by plain string concatenation.
	/// </summary>
	public static string C_SAVE_DIR = "SaveGames/";
	public static string C_REPLAY_SAVE_DIR = "ReplaySaves/";
	public static string C_RESUME_SAVE_DIR = "ResumeSaves/";

	/// <summary>
	/// Path inside the editor project; C_SPAWN_DATA_DIR_RESOURCES names the same folder relative to
	/// Assets/Resources and, as resource load paths do, leaves out the extension.
	/// </summary>
	public static string C_SPAWN_DATA_DIR = "Assets/Resources/SpawnData/";
	public static string C_SPAWN_DATA_EXT = ".xml";
	public static string C_SPAWN_DATA_DIR_RESOURCES = "SpawnData/";

	public static string C_BALANCE_TEST_DIR = "BalanceTests/";
	public static string C_BALANCE_TEST_OUTPUT_FILE = "BalanceTestData";
	public static string C_BALANCE_TEST_OUTPUT_EXT = ".csv";

	public static string C_SAVE_ANALYSIS_OUTPUT_FILE = "SaveAnalysis";
	public static string C_SAVE_ANALYSIS_OUTPUT_EXT = ".csv";

	public static string C_LEVEL_PREVIEW_PATH = "Assets/Sprites/LevelPreviewImages/";
	public static string C_TEST_SCREENSHOT_PATH = "Screenshots/";

	public static float C_BACKGROUND_MESH_LAYER = 100.0f;
	public static float C_GRID_LAYER = 99.0f;
	public static float C_TERRAIN_MESH_LAYER = 98.0f;
	public static float C_TERRAIN_MESH_LAYER_COCOA = 70.0f;

	public static uint C_STEAMWORKS_APP_ID = 0;
	public static uint C_KARTRIDGE_GAME_ID = 0;
	public static string C_IOS_LEADERBOARD_ID = "LDR_TOTAL_HIGH_SCORE";

	public static string C_TEMP_DIR = "PatchTemp/";
	public static string C_BUILD_ZIP_FILE = "download.zip";
	public static string C_EXTRACT_DIR = "Extract/";
	public static string C_PATCHER_EXE_FILE_WIN = "CakePatch.exe";
	public static string C_PATCHER_DEBUG_EXE_FILE_WIN = "CakePatch_DEBUG.exe";
	public static string C_PATCHER_DATA_DIR_WIN = "CakePatch_Data/";
	public static string C_PATCHER_DEBUG_DATA_DIR_WIN = "CakePatch_DEBUG_Data/";
	public static string C_PATCHER_EXE_FILE_MAC = "CakePatch.app";
	public static string C_PATCHER_EXE_FILE_MAC_NOAPP = "CakePatch";
	public static string C_PATCHER_DEBUG_EXE_FILE_MAC = "CakePatch_DEBUG.app";
	public static string C_PATCHER_DEBUG_EXE_FILE_MAC_NOAPP = "CakePatch_DEBUG";
	public static string C_PATCHER_PREFIX = "Patcher";

	public static string C_DL_PW = "YOUR_DOWNLOAD_PASSWORD";
	public static string C_SCORES_BASE_64_KEY = "yn6fEk3oqhRCal1vb2NWKA6H0qIe0fGeM7/C1FhUyTE=";
	public static string C_SAVE_SIGN_BASE_64_KEY = "kOcgy8aDmecAYDG3RabGjrt4FO3XDUWMIi4fHqlSCus=";
	public static string C_DL_BASE_64_KEY = "/brJBcWs/xst1lsxqkk1KsAimiAQseSIvGKJKpB/LbM=";

	/// <summary>
	/// These two are const, so their values are compiled into any code that reads them, unlike the
	/// static fields above.
	/// </summary>
	public const double C_MAX_SPICE_COUNT = 88.0;
	public const double C_LEVELS_PER_WORLD = 6.0;
}
