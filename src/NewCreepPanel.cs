/*
 * Popup introducing a level's new enemy, with its image pulsing between two scales and a click
 * that opens the almanac at that creep.
 */
using UnityEngine;

public class NewCreepPanel : UIControl {
	public Vector3  m_pulseScale;
	public float    m_pulseTime;
	public UIImage  m_creepImage;
	
	
	
	public Vector3  m_defaultScale = new Vector3(1, 1, 1);
	private float   m_pulseTimer   = 0.0f;
	private bool    m_pulseForward = true;
	
	public EnemyUnit m_newCreep { get; private set; }
	

	public void FrameUpdate() {
		if (!GetVisibleInHierarchy()) {
			return;
		}
		
		m_pulseTimer += Time.deltaTime;
		// The timer wraps by subtracting the period and flips direction, so scale ping-pongs: with
		// m_pulseTime 0.5 and timer 0.2, forward gives 0.4 and backward gives 0.6.
		if (m_pulseTimer > m_pulseTime) {
			m_pulseTimer -= m_pulseTime;
			m_pulseForward = !m_pulseForward;
		}
		
		float scalePos;
		if (m_pulseForward) {
			scalePos = m_pulseTimer / m_pulseTime;
		}
		else {
			scalePos = (m_pulseTime - m_pulseTimer) / m_pulseTime;
		}
		m_creepImage.m_rectTransform.localScale = Vector3.Lerp(m_defaultScale, m_pulseScale, scalePos);
	}
	
	public void ShowNewCreepPanel(LevelData levelData) {
		if (GameSystem.Get().m_runMode == RunMode.eventDemo) {
			return;
		}
		
		if (levelData == null || levelData.m_newCreep == null) {
			return;
		}
		
		EnemyUnit newCreep = levelData.m_newCreep.m_creep;
		
		// Skipped once the level has been won or the creep's almanac page viewed, and always in
		// the event demo.
		if (PlayerProgress.GetVictoryLevelForLevel(levelData.m_id) > 0 ||
			PlayerProgress.HasCreepPageBeenViewed(newCreep.m_almanacPage.name)) {
			return;
		}
		
		// Kept so the click handler can jump to this creep.
		m_newCreep = newCreep;
		
		m_creepImage.SetImage(levelData.m_newCreep.m_image);
		
		SetVisible(true);
	}
	
	public void NewCreepPanelOnClick() {
		SetVisible(false);
		
		UISystem.Get().m_almanacPanel.SetVisible(true);
		UISystem.Get().m_almanacPanel.JumpToCreep(m_newCreep);
	}
}
