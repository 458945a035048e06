/*
 * Shows one creep type in an upcoming-wave preview as a button with a count label and a "new"
 * marker. SetCreep must run before SetTooltip, because the tooltip reads the almanac page from
 * m_creep. Clicking the button opens the almanac at that creep and hides the marker.
 */
using UnityEngine;

public class SpawnPreviewWave : MonoBehaviour {

	public string m_almanacTooltipHint;
	public string m_newCreepTooltipHint;

	public UIButton m_spawnButton;
	public UILabel m_countLabel;
	public UIImage m_newCreepImage;

	public EnemyUnit m_creep {
		get;
		private set;
	}
	public int m_count {
		get;
		private set;
	}

	/// <summary>
	/// The page is unlocked first, so it can be unlocked and still unviewed at the same moment. The
	/// marker is only ever shown here; only a click hides it.
	/// </summary>
	public void SetCreep( EnemyUnit creep ) {
		m_creep = creep;
		if (m_creep.m_almanacPage) {
			PlayerProgress.UnlockCreepPage(m_creep.m_almanacPage.name);
		}

		if (m_creep.m_almanacPage && !PlayerProgress.HasCreepPageBeenViewed(m_creep.m_almanacPage.name)) {
			m_newCreepImage.SetVisible(true);
		}
	}

	public void SetImage( Sprite image ) {
		m_spawnButton.SetImage(image);
	}

	public void SetCount( int count ) {
		m_count = count;
		// The "N0" format groups thousands and shows no decimals in the game's culture, so 12345
		// appears with a group separator, as in "12,345".
		m_countLabel.SetText(count.ToString("N0", GameStrings.m_cultureInfo));
	}

	public void SetTooltip( string tooltipText ) {
		if (m_creep.m_almanacPage && !PlayerProgress.HasCreepPageBeenViewed(m_creep.m_almanacPage.name)) {
			tooltipText += GameStrings.String(m_newCreepTooltipHint);
		}
		tooltipText += GameStrings.String(m_almanacTooltipHint);
		m_spawnButton.SetTooltipText(tooltipText);
	}

	public void SetCountVisible( bool visible ) {
		m_countLabel.SetVisible(visible);
	}

	public void SpawnPreviewWaveButtonClick() {
		AlmanacPanel almanac = UISystem.Get().m_almanacPanel;
		almanac.SetVisible(true);
		almanac.JumpToCreep(m_creep);
		m_newCreepImage.SetVisible(false);
	}
}
