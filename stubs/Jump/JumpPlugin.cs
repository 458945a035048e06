// Stand-in for the Jump platform plugin: no subscriber ever signs in, so Initialized is never raised and userId stays null.
using System;
using UnityEngine;

public class JumpPlugin : MonoBehaviour
{
	public string userId;
#pragma warning disable CS0067
	public event EventHandler Initialized;
#pragma warning restore CS0067

	public void Exit() { Application.Quit(); }
}
