/*
 * Turns on debug overlays, unlimited resources and cake invulnerability while this level runs,
 * then restores the earlier values. Initialize saves the three current flags from the game's debug
 * settings and switches each one on through the debug panel's checkbox handlers. Cleanup sends the
 * saved values back through the same handlers, so Initialize must run before Cleanup.
 */
using UnityEngine;

public class BalanceTest : MonoBehaviour, ILevelScript
{
	/// <summary>
	/// Holds the three debug flags as they were before Initialize changed them; it is only read
	/// back in Cleanup.
	/// </summary>
	DebugSettings m_previousDebugSettingsState = new DebugSettings();

	public void Initialize()
	{
		GameSystem gameSystem = GameSystem.Get();
		m_previousDebugSettingsState.m_debugOverlaysEnabled = gameSystem.m_debugSettings.m_debugOverlaysEnabled;
		m_previousDebugSettingsState.m_unlimitedResources = gameSystem.m_debugSettings.m_unlimitedResources;
		m_previousDebugSettingsState.m_cakeInvulnerable = gameSystem.m_debugSettings.m_cakeInvulnerable;

		UISystem uiSystem = UISystem.Get();
		// The snapshot above is taken before these calls, so it keeps the values that were in
		// place when the level started.
		uiSystem.m_debugPanel.DebugOverlaysCheckboxValueChanged(true);
		uiSystem.m_debugPanel.UnlimitedResourcesCheckboxValueChanged(true);
		uiSystem.m_debugPanel.CakeInvulnerableCheckboxValueChanged(true);
	}

	public void Think()
	{
	}

	public void FrameUpdate()
	{
	}

	public void TransitionToDay()
	{
	}

	public void Cleanup()
	{
		UISystem uiSystem = UISystem.Get();
		uiSystem.m_debugPanel.DebugOverlaysCheckboxValueChanged(m_previousDebugSettingsState.m_debugOverlaysEnabled);
		uiSystem.m_debugPanel.UnlimitedResourcesCheckboxValueChanged(m_previousDebugSettingsState.m_unlimitedResources);
		uiSystem.m_debugPanel.CakeInvulnerableCheckboxValueChanged(m_previousDebugSettingsState.m_cakeInvulnerable);
	}

	public void SpecialMessage(string msg, object obj)
	{
	}
}
