/*
 * Builds a fixed column of m_entryCount leaderboard rows and fills them from LeaderboardCache for
 * the level given to SetLevel. While a query is pending, the rows are hidden behind a loading
 * label and FrameUpdate keeps polling. An error shows the error label and, if enabled, a retry
 * button. Fake scores from the inspector are merged into the top rows by score. When the local
 * player ranks below the visible rows, the bottom rows become a break row plus a window around the
 * player's rank.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILeaderboard : UIControl {

	public int m_entryCount = 14;
	public int m_entriesReservedForPlayerScore = 3;
	public int m_entrySpacing = 34;
	public LeaderboardEntry m_entryPrefab;
	public Vector2 m_entryOffset;

	public string m_leaderboardDefaultName;
	public string m_fakeLeaderboardNamePath;
	public List<int> m_fakeLeaderboardScores;

	public UILabel m_loadingLabel;
	public UILabel m_errorLabel;
	public UIButton m_retryButton;

	public bool m_useRetryButton = true;

	private List<LeaderboardEntry> m_leaderboardEntries = new List<LeaderboardEntry>();
	private string m_level = "";

	private bool m_waitingOnQuery = false;

	protected override void Awake() {
		base.Awake();
		SetUpLeaderboard();
	}

	public void FrameUpdate() {
		if ( !m_visible ) return;
		if ( m_level == "" ) return;
		// Polling only starts after UpdateLeaderboard has seen a pending query, so it must be
		// called once directly after SetLevel.
		if ( !m_waitingOnQuery ) return;
		
		UpdateLeaderboard();
	}

	public void SetUpLeaderboard() {
		// Rows are rebuilt only when the count differs, so a second call with the same
		// m_entryCount keeps the existing rows.
		if ( m_leaderboardEntries.Count != m_entryCount ) {
			for ( int i = 0; i < m_leaderboardEntries.Count; ++i ) {
				Destroy(m_leaderboardEntries[i].gameObject);
			}
			m_leaderboardEntries.Clear();

			for( int i = 0; i < m_entryCount; ++i ) {
				GameObject newEntryObject = (GameObject)Instantiate(m_entryPrefab.gameObject);
				newEntryObject.transform.SetParent(transform);
				
				// SetParent keeps world scale by default, which can change the local scale;
				// forcing 1 keeps the prefab's size under this parent.
				newEntryObject.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

				RectTransform newEntryTransform = newEntryObject.GetComponent<RectTransform>();
				// Rows stack downward from m_entryOffset. With offset y 0 and spacing 34, row 2
				// sits at y -68.
				newEntryTransform.anchoredPosition = new Vector2(m_entryOffset.x, m_entryOffset.y - ( m_entrySpacing * i ) );

				LeaderboardEntry newEntry = newEntryObject.GetComponent<LeaderboardEntry>();
				newEntry.SetBlank();

				m_leaderboardEntries.Add(newEntry);
			}
		}
	}

	public void SetLevel( string level ) {
		m_level = level;
	}

	public void UpdateLeaderboard() {
		if ( m_level == "" ) return;

		ProtoClasses.LeaderboardDataProto leaderboard = LeaderboardCache.GetDataForLevel(m_level);
		// The cache state picks one of three layouts: loading, error, or filled rows; only the
		// last one goes on to fill the rows.
		if ( leaderboard.waitingOnQuery ) {
			m_waitingOnQuery = true;
			m_loadingLabel.SetVisible(true);
			m_errorLabel.SetVisible(false);
			m_retryButton.SetVisible(false);
			for ( int i = 0; i < m_leaderboardEntries.Count; ++i ) {
				m_leaderboardEntries[i].SetVisible(false);
			}
			return;
		} else if ( leaderboard.queryError ) {
			m_waitingOnQuery = false;
			m_loadingLabel.SetVisible(false);
			m_errorLabel.SetVisible(true);
			if ( m_useRetryButton ) {
				m_retryButton.SetVisible(true);
			}
			for ( int i = 0; i < m_leaderboardEntries.Count; ++i ) {
				m_leaderboardEntries[i].SetVisible(false);
			}
			return;
		} else {
			m_waitingOnQuery = false;
			m_loadingLabel.SetVisible(false);
			m_errorLabel.SetVisible(false);
			m_retryButton.SetVisible(false);
			for ( int i = 0; i < m_entryCount; ++i ) {
				m_leaderboardEntries[i].SetVisible(true);
			}
		}

		int entryCount = m_entryCount;

		// This applies when the zero-based player rank is past the visible rows, some rows are
		// reserved, and at least 3 unreserved rows remain. With 14 rows and 3 reserved: the break
		// goes at row 10, one score above the player at 11, the player at 12, one below at 13, and
		// the main loop then fills rows 0 to 9.
		if ( leaderboard.localPlayerRank + 1 > m_entryCount && m_entriesReservedForPlayerScore > 0 && m_entryCount - m_entriesReservedForPlayerScore > 2 ) {
			int entryIndex = m_entryCount - m_entriesReservedForPlayerScore - 1;

			m_leaderboardEntries[entryIndex].SetAsBreak();
			entryIndex += 1;

			int readIndex, halfCount;
			string playerName;

			//Entries above the player...
			 halfCount = ( m_entriesReservedForPlayerScore - 1 ) / 2;
			int remainingSlots = m_entriesReservedForPlayerScore - halfCount - 1;
			for ( int i = 0; i < halfCount; ++i ) {
				readIndex = leaderboard.localPlayerRank - ( halfCount - i );
				playerName = LeaderboardName(leaderboard.names[readIndex]);
				m_leaderboardEntries[entryIndex].SetEntryValues(readIndex + 1, playerName, leaderboard.scores[readIndex], false);
				entryIndex += 1;
			}

			readIndex = leaderboard.localPlayerRank;
			playerName = LeaderboardName(leaderboard.names[readIndex]);
			m_leaderboardEntries[entryIndex].SetEntryValues(readIndex + 1, playerName, leaderboard.scores[readIndex], true);
			entryIndex += 1;

			//Entries below the player... Fill the rest of the reserved slots below the player. Scroll up if there are not enough scores below the player.
			for ( int i = 0; i < remainingSlots; ++i ) {
				readIndex = leaderboard.localPlayerRank + i + 1;

				// A reserved row past the end of the scores is left blank.
				if ( readIndex >= leaderboard.scores.Count ) {
					m_leaderboardEntries[entryIndex].SetBlank();
				} else {
					playerName = LeaderboardName(leaderboard.names[readIndex]);
					m_leaderboardEntries[entryIndex].SetEntryValues(readIndex + 1, playerName, leaderboard.scores[readIndex], false);
				}
				entryIndex += 1;
			}

			//update the leaderboard entry count to reflect that we have less slots
			entryCount -= m_entriesReservedForPlayerScore + 1;
		}

		int fakeScoreIndex = 0;
		int dataScoreIndex = 0;
		for (int i = 0; i < entryCount; ++i) {
			// A fake score takes the row only outside eventDemo mode, while fakes remain, and when
			// real scores are used up or the next fake is strictly higher, so ties go to the real
			// score. With fakes [500, 100] and real [300], the rows are 500, 300, 100.
			if ( GameSystem.Get().m_runMode != RunMode.eventDemo && fakeScoreIndex < m_fakeLeaderboardScores.Count && ( dataScoreIndex >= leaderboard.scores.Count || m_fakeLeaderboardScores[fakeScoreIndex] > leaderboard.scores[dataScoreIndex] ) ) {
				// Fake names come from the path with the fake index appended, so the first uses
				// the path followed by "0".
				m_leaderboardEntries[i].SetEntryValues(i + 1, GameStrings.String(m_fakeLeaderboardNamePath + fakeScoreIndex), m_fakeLeaderboardScores[fakeScoreIndex], false);
				++fakeScoreIndex;
			} else {
				if ( dataScoreIndex < leaderboard.scores.Count ) {
					string plusAdmin = LeaderboardName(leaderboard.names[dataScoreIndex]);
					// The shown rank is the row position i + 1, so each fake placed above a real
					// score pushes that score's shown rank down by one.
					m_leaderboardEntries[i].SetEntryValues(i + 1, plusAdmin, leaderboard.scores[dataScoreIndex], dataScoreIndex == leaderboard.localPlayerRank ? true : false);
					++dataScoreIndex;
				} else {
					m_leaderboardEntries[i].SetBlank();
				}
			}
		}
	}

	private string LeaderboardName( string name ) {
		// An empty name falls back to the localized default name.
		if ( name == "" ) {
			name = GameStrings.String(m_leaderboardDefaultName);
		}
		return name;
	}

	/// <summary>
	/// Unlike the pending branch in UpdateLeaderboard, this leaves m_waitingOnQuery alone, so
	/// FrameUpdate does not poll until UpdateLeaderboard runs.
	/// </summary>
	public void PutLeaderboardInLoadingState() {
		m_loadingLabel.SetVisible(true);
		m_errorLabel.SetVisible(false);
		m_retryButton.SetVisible(false);
		for ( int i = 0; i < m_leaderboardEntries.Count; ++i ) {
			m_leaderboardEntries[i].SetVisible(false);
		}
	}

	public void RetryButtonClicked() {
		LeaderboardCache.RetryLastQuery();
		// If the cache then reports a pending query, the waiting flag is set and FrameUpdate takes
		// over polling.
		UpdateLeaderboard();
	}
}
