// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: no platform user signs in, so authentication and reports call back false.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
		void Authenticate(Action<bool, string> callback);
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : ILocalUser
	{
		public bool authenticated => false;
		/// <summary>
		/// Unity's built-in Local platform authenticates its local user and calls back true; this
		/// stub never does.
		/// </summary>
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
		public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "No social platform user is signed in");
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.Impl.LocalUser();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
		public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
		public static void ShowAchievementsUI() => Debug.Log("Social.ShowAchievementsUI: no social platform user is signed in");
	}
}
