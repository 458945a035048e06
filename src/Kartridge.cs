using UnityEngine;

/// <summary>
/// The game's wrapper over the Kartridge SDK. No Kartridge user is ever signed in here, so there is
/// no session: no user name, and stats are logged but not sent.
/// </summary>
public static class Kartridge
{
	public const string C_STAT_SPICE_COLLECTED = "spice_collected";
	public const string C_STAT_STRAWBERRY_FIELD_MASTERY = "strawberry_field_mastery";
	public const string C_STAT_CARROT_FARM_MASTERY = "carrot_farm_mastery";
	public const string C_STAT_PINEAPPLE_PARADISE_MASTERY = "pineapple_paradise_mastery";
	public const string C_STAT_LEVELS_COMPLETED = "levels_completed";
	public const string C_STAT_TOTAL_HIGH_SCORE = "total_high_score";
	public const string C_BUGS_KILLED = "bugs_killed";

	public static void Initialize()
	{
		Debug.Log("Kartridge: no user signed in");
	}

	/// <summary>
	/// Pumps the SDK's events; without a session there are none.
	/// </summary>
	public static void FrameUpdate()
	{
	}

	/// <summary>
	/// Null when no user is signed in.
	/// </summary>
	public static string GetUsername()
	{
		return null;
	}

	public static void SubmitStat(string statName, long value)
	{
		Debug.Log("Kartridge: stat " + statName + " = " + value + " not sent, no user signed in");
	}
}
