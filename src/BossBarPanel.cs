/*
 * Holds a boss name label and an HP bar; it has no logic of its own.
 */
using UnityEngine;

public class BossBarPanel : UIControl
{
	public UILabel m_bossNameLabel;
	public HPBar m_hpBar;
}
