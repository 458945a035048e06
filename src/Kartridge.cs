using Kongregate;

/// <summary>
/// The game's wrapper over the Kartridge SDK: the user name and stats go through the session the SDK gives at Initialize.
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

	static bool s_hasSession;

	public static void Initialize()
	{
		s_hasSession = KartridgeBindings.KongregateAPI_Initialize(GameConstants.C_KARTRIDGE_GAME_ID);
	}

	/// <summary>
	/// Pumps the SDK's events.
	/// </summary>
	public static void FrameUpdate()
	{
		if (s_hasSession)
			KartridgeBindings.KongregateAPI_Update();
	}

	/// <summary>
	/// Null without a session.
	/// </summary>
	public static string GetUsername()
	{
		return s_hasSession ? KartridgeBindings.KongregateAPI_GetUsername() : null;
	}

	public static void SubmitStat(string statName, long value)
	{
		if (s_hasSession)
			KartridgeBindings.KongregateAPI_SubmitStat(statName, value);
	}
}
