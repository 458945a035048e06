/*
 * Holds one balance test's results under a test name: integer lists of damage, hits, and damage
 * per gold, cast or worker spent, plus a float list of average targets hit per volley. Every list
 * starts empty, never null.
 */
using System.Collections.Generic;

public class BalanceTestData
{
	public string m_testName = "";
	public List<int> m_normalDamage = new List<int>();
	public List<int> m_abilDamage = new List<int>();
	public List<int> m_totalDamage = new List<int>();
	public List<int> m_normalDamagePerGold = new List<int>();
	public List<int> m_abilDamagePerGold = new List<int>();
	public List<int> m_abilDamagePerCast = new List<int>();
	public List<int> m_totalDamagePerGold = new List<int>();
	public List<int> m_totalDamagePerWorkerSpent = new List<int>();
	public List<int> m_normalHits = new List<int>();
	public List<int> m_abilHits = new List<int>();
	public List<int> m_totalHits = new List<int>();
	public List<float> m_averageTargetsHitPerVolley = new List<float>();
}
