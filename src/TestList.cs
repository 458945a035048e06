/*
 * Passes the text of a clicked list entry to the balance test panel.
 */
using UnityEngine;

public class TestList : UIList {
	public BalanceTestEditorPanel m_balanceTestPanel;

	public override void ListButtonClicked(string buttonText) {
		m_balanceTestPanel.TestSelected(buttonText);
	}
}
