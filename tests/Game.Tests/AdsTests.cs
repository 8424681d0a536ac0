using System;
using System.IO;
using System.Reflection;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

/// <summary>The interstitial's gates and the app regaining focus, through the host's `focus`.</summary>
public class AdsTests
{
	[Theory]
	[InlineData(90, false, false, 0, false, true)]
	[InlineData(80, false, false, 0, false, false)]
	[InlineData(90, true, false, 0, false, false)]
	[InlineData(90, false, true, 290, false, false)]
	[InlineData(90, false, true, 300, false, true)]
	[InlineData(90, false, false, 0, true, false)]
	public void FocusInTheMenuShowsAnInterstitialOnlyPastItsGates(int sinceLastAd, bool storePrompt, bool firstRun, int sinceStart, bool fromAchievements, bool shown)
	{
		GameHost host = TestGame.StartAtMenu();
		AdmobManager ads = AdmobManager.GetSharedInstance();
		typeof(AdmobManager).GetField("_interstitialTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ads, DateTime.Now.AddSeconds(-sinceLastAd));
		ads.isShowIAP = storePrompt;
		GameData._isFirstRunApp = firstRun;
		GameData._startGameTime = DateTime.Now.AddSeconds(-sinceStart);
		MenuSceneUIController._sharedInstance._isShowAchievement = fromAchievements;
		GameData._isOnBGM = false;
		AudioSource[] sound = AudioManager.GetSharedInstance().gameObject.GetComponents<AudioSource>();

		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			host.Execute("focus");
			for (int i = 0; i < 60 && !log.ToString().Contains("[ads] interstitial shown"); i++)
				host.RunFrames(1);
			Assert.Equal(shown, log.ToString().Contains("[ads] interstitial shown"));
			Assert.Equal(shown, sound[0].mute && sound[1].mute);
			host.Wait(1);
		}
		finally
		{
			Console.SetOut(console);
		}
		// After the ad the music stays off, as the settings say, and the effects come back.
		Assert.Equal(shown, sound[0].mute);
		Assert.False(sound[1].mute);
		Assert.False(ads.isShowIAP);
		Assert.False(MenuSceneUIController._sharedInstance._isShowAchievement);
	}

	[Theory]
	[InlineData(null)]
	[InlineData("isShowIAP")]
	[InlineData("isWatchRewardAd")]
	[InlineData("isShowInterstitial")]
	public void FocusInPlayPausesUnlessAStorePromptOrOurOwnAdTookIt(string flag)
	{
		GameHost host = PlayTests.StartStage();
		TestGame.RunUntil(host, () => StageManager.GetInstance().IsDrawable());
		AdmobManager ads = AdmobManager.GetSharedInstance();
		if (flag != null)
			typeof(AdmobManager).GetField(flag).SetValue(ads, true);
		host.Execute("focus");
		host.Wait(1);
		Assert.Equal(flag == null, host.Show("PopupUI").Contains("PausedUI"));
		if (flag != null)
			Assert.False((bool)typeof(AdmobManager).GetField(flag).GetValue(ads));
	}

	[Fact]
	public void VideoClosedBeforeItsRewardGrantsNothingWithTheNextVideo()
	{
		GameHost host = PlayTests.StartStage();
		AdmobManager ads = AdmobManager.GetSharedInstance();
		TestGame.RunUntil(host, () => ads.IsLoadedRewardVideo());
		int first = 0, second = 0;
		ads.AdClosedRewardVideo(() => first++);
		// The player closes the first video before its reward.
		RewardBasedVideoAd video = RewardBasedVideoAd.Instance;
		((EventHandler<EventArgs>)typeof(RewardBasedVideoAd).GetField("OnAdClosed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(video))(video, EventArgs.Empty);
		TestGame.RunUntil(host, () => ads.IsLoadedRewardVideo());
		ads.AdClosedRewardVideo(() => second++);
		ads.ShowRewardVideo();
		host.Wait(1);
		Assert.Equal(0, first);
		Assert.Equal(1, second);
	}
}
