using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One contributor in the credits.
/// </summary>
public class CreditsPersonData : ScriptableObject
{
	public string personName = "";
	public string bioString = "";
	public Sprite image;
	public List<WebLink> webLinks = new List<WebLink>();
}
