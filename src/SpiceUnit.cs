/*
 * A clickable spice pickup that gets a night tint and flashes when created. Its first click plays
 * a sound, shows a text pop, credits the collection and removes the unit.
 */
using UnityEngine;

public class SpiceUnit : Unit 
{
	public AudioData m_collectSpiceSound = null;

	private bool m_clicked = false;

	protected override void Awake()
	{
		base.Awake();
		SetTintColor(GameConstants.C_NIGHT_TINT_STRUCTURES, "NightTint");
		StartFlashing();
	}

	public override void OnClick()
	{
		// Later clicks are ignored, so one spice cannot be collected twice before it is removed.
		if (m_clicked)
		{
			return;
		}

		m_clicked = true;

		base.OnClick();

		if (!PlayerProgress.HasClickedOnFirstSpice())
		{
			UISystem.Get().m_resourcesPanel.HideSpiceTutorial1();
			PlayerProgress.SetClickedOnFirstSpice();
		}

		AudioEngine.Play(m_collectSpiceSound);

		// Endless mode raises the score multiplier; otherwise the player gains one upgradium and
		// the spice count goes up by one.
		if (GameSystem.Get().m_endlessMode) 
		{
			ScoreSystem ss = ScoreSystem.Get();

			TextKicker.Create(UISystem.Get().m_spiceTextKicker, "+" + ss.m_multiplierPerSpice + "x", transform.position);

			ss.IncrementSpiceCollected();
		}
		else
		{
			TextKicker.Create(UISystem.Get().m_spiceTextKicker, "+1", transform.position);
			Player.Get().ModifyUpgradium(1);
			GameSystem.Get().IncrementSpiceCollected(1);
		}

		Remove(true);
	}
}
