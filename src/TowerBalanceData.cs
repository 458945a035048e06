/// <summary>
/// Per-tower sums uploaded with the play-session data.
/// </summary>
public class TowerBalanceData
{
	public int normalDamage;
	public int abilityDamage;
	public int goldSpend;
	public int singleUpgradeCount;
	public int doubleUpgradeCount;
}
