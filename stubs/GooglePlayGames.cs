// Plain stand-in for the Google Play Games plugin, not the real one: there is no sign-in service
// here, so the platform answers not signed in, achievements fail and the achievements screen is
// only printed.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		static PlayGamesPlatform _instance;

		public static bool DebugLogEnabled;

		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
		{
			_instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			if (_instance == null)
				_instance = new PlayGamesPlatform();
			Social.Active = _instance;
			return _instance;
		}

		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return false; } }
		public string id { get { return ""; } }

		public void Authenticate(Action<bool> callback)
		{
			Debug.Log("[play games] sign-in: not signed in");
			callback(false);
		}

		public void SignOut()
		{
			Debug.Log("[play games] signed out");
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback(false);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("[play games] achievements screen");
		}
	}
}
