// Stand-in for the Jump plugin's PlayFab wrapper: login never succeeds; player data is kept as key/value pairs, "empty" for a missing key.
using System.Collections.Generic;
using UnityEngine;

public class PlayFabManager : MonoBehaviour
{
	readonly Dictionary<string, string> m_data = new Dictionary<string, string>();

	public void LoginToPlayFab(string userId) { }

	public string GetDataValueForKey(string key) => m_data.TryGetValue(key, out string value) ? value : "empty";

	public void UpdatePlayerData(string key, string value) { m_data[key] = value; }
}
