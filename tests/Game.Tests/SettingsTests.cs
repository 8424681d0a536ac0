using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The settings, language and terms popups, pause in play, the stage tutorials and the
/// back button, as the host runs them.</summary>
public class SettingsTests
{
	/// <summary>The menu, on a save whose Quick Start stage is global stage N.</summary>
	static GameHost Menu(string save = null, int stage = 1)
	{
		// Packs hold 80 stages each. For stage 85, (85-1)/80 = 1, so pack 1 is opened and
		// (85-1)%80 = 4 stages (0 to 3) of chapter 1 are cleared. Quick Start then lands on stage
		// index 4. Stage 1 opens and clears nothing.
		save = save ?? TestGame.NewSaveFolder();
		TestGame.RestartProcess(save);
		// Written before StartAtMenu so the menu starts with the terms already agreed.
		PlayerPrefs.SetInt("IsAgreeTerms", 1);
		// Pack 0 needs no opening. Packs open in ascending order because each requires the one
		// before it.
		for (int p = 1; p <= (stage - 1) / 80; p++)
			GameDataManager.GetSharedInstance().SaveOpenPack(p);
		// Stages are cleared in order because each requires the previous stage.
		for (int s = 0; s < (stage - 1) % 80; s++)
			GameDataManager.GetSharedInstance().SaveClearStage((stage - 1) / 80, s, 3);
		return TestGame.StartAtMenu(save);
	}

	/// <summary>Stage N from Quick Start, past its stage and mission popups.</summary>
	static GameHost Play(int stage)
	{
		GameHost host = Menu(stage: stage);
		Click(host, "TopMenuUI/QuickStartButton");
		TestGame.RunUntil(host, () => Active(host, "StageInfoUI"));
		Click(host, "StageInfoUI/Popup/Button");
		host.Wait(4);
		return host;
	}

	static bool Active(GameHost host, string path)
	{
		GameObject go = host.Resolve(path);
		return go != null && go.activeInHierarchy;
	}

	static void Click(GameHost host, string path)
	{
		// The click is asserted visible first, so a hidden or missing target fails with its path
		// as the message.
		Assert.True(Active(host, path), path);
		host.Execute("click " + path);
	}

	static void Back(GameHost host, double seconds = 1)
	{
		host.Execute("key Escape");
		host.Wait(seconds);
	}

	/// <summary>What the game prints while the click runs: OpenURL prints the address.</summary>
	static string Printed(GameHost host, string path)
	{
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		// The console is restored in finally so a failed click does not leave later output
		// captured.
		try { Click(host, path); }
		finally { Console.SetOut(console); }
		return printed.ToString();
	}

	static string Localized(string id)
	{
		return LocalizationManager.GetSharedInstance().GetLocalizedString(id);
	}

	static AudioSource[] Channels()
	{
		return GameObject.Find("AudioManager").GetComponents<AudioSource>();
	}

	static void OpenSettings(GameHost host)
	{
		Click(host, "BottomUI/SettingButton");
		host.Wait(0.5);
	}

	[Fact]
	public void SoundTogglesMuteTheChannelsAndTheChoiceSurvivesARestart()
	{
		string save = TestGame.NewSaveFolder();
		GameHost host = Menu(save);
		OpenSettings(host);
		Click(host, "SettingUI/Popup/SoundSetting/BGM_ON_OFF/On");
		// Channel 0 is background music and channel 1 is effects. Muting music leaves effects
		// playing.
		Assert.True(Channels()[0].mute);
		Assert.False(Channels()[1].mute);
		Click(host, "SettingUI/Popup/SoundSetting/SFX_ON_OFF/On");
		Assert.All(Channels(), channel => Assert.True(channel.mute));

		// Restarting on the same save means the mute state must come from stored preferences.
		host = Menu(save);
		Assert.False(GameData._isOnBGM || GameData._isOnSFX);
		Assert.All(Channels(), channel => Assert.True(channel.mute));
		OpenSettings(host);
		// The carriage returns are stripped so the comparison holds with either line ending.
		Assert.Equal("SoundSetting\n  BGM_ON_OFF\n    Off (button)\n  SFX_ON_OFF\n    Off (button)\n",
			host.Show("SettingUI/Popup/SoundSetting").Replace("\r", ""));
		Click(host, "SettingUI/Popup/SoundSetting/BGM_ON_OFF/Off");
		Click(host, "SettingUI/Popup/SoundSetting/SFX_ON_OFF/Off");
		Assert.True(GameData._isOnBGM && GameData._isOnSFX);
		// A sum of 0 means both stored mute flags were cleared.
		Assert.Equal(0, PlayerPrefs.GetInt("IsBgmMute") + PlayerPrefs.GetInt("IsSfxMute"));
		Assert.All(Channels(), channel => Assert.False(channel.mute));
	}

	[Fact]
	public void SettingsButtonsOpenTheirPopupsPrintTheAddressesAndExitCloses()
	{
		GameHost host = Menu();
		OpenSettings(host);
		Click(host, "SettingUI/Popup/Button_LogINOUT");
		host.Wait(1);
		Assert.Contains("Text \"Sign In\"", host.Show("SettingUI/Popup/Button_LogINOUT"));
		Assert.Contains("OpenURL: mailto:support@studio.example", Printed(host, "SettingUI/Popup/Button_Support"));

		Click(host, "SettingUI/Popup/Button_Help");
		host.Wait(1);
		Click(host, "HelpUI/Popup/Button_Exit");
		host.Wait(1);
		Assert.False(Active(host, "HelpUI"));

		Click(host, "SettingUI/Popup/Text_Terms");
		host.Wait(1);
		// With no store currency set, the English terms popup opens rather than the Korean one.
		Assert.False(Active(host, "Terms_KOREAN_CHECK"));
		Assert.Contains("OpenURL: http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon_en",
			Printed(host, "Terms_ENGLISH_CHECK/Popup/PrivacyPolicy/Text_Terms"));
		Click(host, "Terms_ENGLISH_CHECK/Popup/PrivacyPolicy/Button_Agree");
		host.Wait(1);
		Assert.False(Active(host, "Terms_ENGLISH_CHECK"));

		Click(host, "SettingUI/Popup/Button_Language");
		host.Wait(1);
		Assert.Contains("Text_Language \"English\"", host.Show("Setting_Launguage"));
		Click(host, "Setting_Launguage/Popup/Button_Exit");
		Click(host, "SettingUI/Popup/Button_Exit");
		host.Wait(1);
		Assert.Equal("PopupUI\n", host.Show("PopupUI").Replace("\r", ""));
	}

	[Fact]
	public void TermsAreKoreanWhenTheStoreCurrencyIsWon()
	{
		// The currency is static and is reset in finally so it cannot leak into other tests.
		UnityPurchasing.CurrencyCode = "KRW";
		try
		{
			GameHost host = Menu();
				OpenSettings(host);
			Click(host, "SettingUI/Popup/Text_Terms");
			host.Wait(1);
			Assert.False(Active(host, "Terms_ENGLISH_CHECK"));
			Assert.Contains("OpenURL: http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon\n",
				Printed(host, "Terms_KOREAN_CHECK/Popup/Terms of Service/Text_Terms").Replace("\r", ""));
			Click(host, "Terms_KOREAN_CHECK/Popup/Terms of Service/Button_Agree");
			host.Wait(1);
			Assert.False(Active(host, "Terms_KOREAN_CHECK"));
		}
		finally
		{
			UnityPurchasing.CurrencyCode = null;
		}
	}

	[Fact]
	public void EachLanguageButtonReloadsTheMenuInItsLanguage()
	{
		GameHost host = Menu();
		HashSet<string> menus = new HashSet<string>();
		int current = 0;
		// Language 0 comes last, so the menu ends in it for the final "Pack 1" check. The 14
		// values match the 14 buttons.
		foreach (int language in new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 0 })
		{
			OpenSettings(host);
			Click(host, "SettingUI/Popup/Button_Language");
			host.Wait(0.5);
			string buttons = host.Show("Setting_Launguage/Popup/Scroll View/Viewport/Content");
			Assert.Equal(14, buttons.Split("(button").Length - 1);
			// The button of the language in use is shown off.
			Assert.Contains("Button_" + current + " (button, off)", buttons);
			Click(host, "Setting_Launguage/Popup/Scroll View/Viewport/Content/Button_" + language);
			// Choosing a language reloads the menu scene, so the test waits for the new
			// controller.
			TestGame.RunUntil(host, () => MenuSceneUIController._sharedInstance != null);
			host.Wait(0.5);
			current = language;
			Assert.Equal(language, PlayerPrefs.GetInt("LocalizationIndex"));
			Assert.False(Active(host, "SettingUI"));
			OpenSettings(host);
			// Add must return true, so every language yields a distinct menu text.
			Assert.True(menus.Add(host.Show("StartButton") + host.Show("SettingUI/Popup/Button_LogINOUT")));
			Click(host, "SettingUI/Popup/Button_Exit");
			host.Wait(0.5);
		}
		Assert.Contains("Text (1) \"Pack 1\"", host.Show("StartButton"));
	}

	[Fact]
	public void PauseOpensFromItsButtonTheBackKeyAndRegainedFocusWithContinueRetryAndExit()
	{
		GameHost host = Play(7);
		Click(host, "TopUI/Button_Pause");
		host.Wait(1);
		// Menu(stage: 7) cleared six stages of chapter 0, so play is at index 6, shown as "1-7".
		Assert.Contains("Text (1) \"1-7\"", host.Show("PausedUI"));
		Assert.Equal(0f, Time.timeScale);
		Click(host, "PausedUI/Popup/Button_Continue");
		host.Wait(1);
		Assert.False(Active(host, "PausedUI"));
		Assert.Equal(1f, Time.timeScale);

		Back(host);
		Click(host, "PausedUI/Popup/Button_Continue");
		host.Wait(1);
		// Regaining focus opens the pause popup again, which is why Retry is clickable next.
		host.Execute("focus");
		host.Wait(1);
		Click(host, "PausedUI/Popup/Button_Retry");
		TestGame.RunUntil(host, () => Active(host, "StageInfoUI"));
		Assert.Equal(1f, Time.timeScale);

		Click(host, "StageInfoUI/Popup/Button");
		host.Wait(4);
		Click(host, "TopUI/Button_Pause");
		host.Wait(1);
		Click(host, "PausedUI/Popup/Button_Exit");
		TestGame.RunUntil(host, () => MenuSceneUIController._sharedInstance != null);
		host.Wait(1);
		Assert.True(Active(host, "StageUIAnchor/BackButton"));
	}

	[Fact]
	public void TutorialOfALaterStageShowsItsPagesWithOkAfterEachAnimation()
	{
		GameHost host = Play(5);
		Transform tutorial = GameObject.Find("TutorialUI").transform;
		Assert.Equal(Vector3.zero, tutorial.localPosition);
		Assert.Contains("Text \"" + Localized("TUTORIAL_19_0") + "\"", host.Show("TutorialUI"));
		Click(host, "TutorialUI/Popup/Button_OK");
		host.Wait(0.1);
		// OK is hidden while a page animates and returns afterward.
		Assert.False(Active(host, "TutorialUI/Popup/Button_OK"));
		host.Wait(0.5);
		Assert.Contains("Text \"" + Localized("TUTORIAL_19_1") + "\"", host.Show("TutorialUI"));
		Click(host, "TutorialUI/Popup/Button_OK");
		// After the last page the panel moves off zero and the tutorial clone is destroyed.
		Assert.NotEqual(Vector3.zero, tutorial.localPosition);
		Assert.Null(host.Resolve("TutorialUI/Popup/Tutorial19(Clone)"));
	}

	[Fact]
	public void EveryStageInTheTutorialTableShowsItsPagesAndOtherStagesNone()
	{
		// Stage 7 has no tutorial, so the panel starts away from zero and each tutorial is started
		// directly.
		GameHost host = Play(7);
		Transform tutorial = GameObject.Find("TutorialUI").transform;
		Assert.NotEqual(Vector3.zero, tutorial.localPosition);
		Text text = tutorial.Find("Popup/TutorialText/Text").GetComponent<Text>();
		HashSet<string> pages = new HashSet<string>();
		// Each key is a stage and each value its page count. Stages not listed have no tutorial.
		Dictionary<int, int> table = new Dictionary<int, int> { { 1, 3 }, { 2, 1 }, { 3, 1 }, { 4, 1 }, { 5, 2 }, { 6, 1 },
			{ 8, 1 }, { 17, 1 }, { 34, 1 }, { 55, 1 }, { 81, 1 }, { 120, 2 }, { 161, 1 }, { 200, 2 } };
		foreach (KeyValuePair<int, int> stage in table)
		{
			Assert.True(TutorialManager.GetSharedInstance().InitTutorial(stage.Key));
			for (int page = 0; page < stage.Value; page++)
			{
				Assert.False(Active(host, "TutorialUI/Popup/Button_OK"));
				host.Wait(0.5);
				// Every page text must be new across all stages.
				Assert.True(pages.Add(text.text), stage.Key + ": " + text.text);
				Assert.Equal(Vector3.zero, tutorial.localPosition);
				Click(host, "TutorialUI/Popup/Button_OK");
			}
			Assert.NotEqual(Vector3.zero, tutorial.localPosition);
		}
		Assert.False(TutorialManager.GetSharedInstance().InitTutorial(7));
	}

	[Fact]
	public void BackOnTheTopMenuOffersTheQuitPopupEveryTime()
	{
		GameHost host = Menu();
		Back(host);
		Assert.Contains("Text_Message \"" + Localized("End_Quit") + "\"", host.Show("Popup_OK"));
		Back(host);
		Assert.False(Active(host, "Popup_OK"));
		Back(host);
		Assert.True(Active(host, "Popup_OK"));
		// After Exit closes the popup, the next back press opens it again.
		Click(host, "Popup_OK/Popup/Button_Exit");
		host.Wait(1);
		Back(host);
		Assert.True(Active(host, "Popup_OK"));
	}

	[Fact]
	public void OkAndYesNoPopupsShownAgainRunTheirCallbackOncePerClick()
	{
		GameHost host = Menu();
		int yes = 0, ok = 0;
		for (int i = 0; i < 2; i++)
		{
			PopupController.YesNoInstance("End_Title", "End_Quit", () => yes++);
			host.Wait(1);
			Click(host, "Popup_YesNo/Popup/Button_Yes");
			host.Wait(1);
			PopupController.OkInstance("End_Title", "End_Quit", false, () => ok++, null, null);
			host.Wait(1);
			Click(host, "Popup_OK/Popup/Button_OK");
			host.Wait(1);
		}
		Assert.Equal(new[] { 2, 2 }, new[] { yes, ok });
	}

	[Fact]
	public void BackInStageSelectReturnsToTheTopMenu()
	{
		GameHost host = Menu();
		Click(host, "TopMenuUI/StartButton");
		host.Wait(1);
		Back(host);
		Assert.True(Active(host, "TopMenuUI/QuickStartButton"));
		Assert.False(Active(host, "StageUIAnchor"));
		Assert.False(Active(host, "Popup_OK"));
		Back(host);
		Assert.True(Active(host, "Popup_OK"));
	}

	[Fact]
	public void BackOverPopupsClosesTheTopmostFirst()
	{
		GameHost host = Menu();
		OpenSettings(host);
		Click(host, "SettingUI/Popup/Button_Help");
		host.Wait(1);
		Back(host);
		Assert.False(Active(host, "HelpUI"));
		Assert.True(Active(host, "SettingUI"));
		Click(host, "SettingUI/Popup/Button_Language");
		host.Wait(1);
		Back(host);
		Assert.False(Active(host, "Setting_Launguage"));
		Back(host);
		Assert.False(Active(host, "SettingUI"));
		Assert.False(Active(host, "Popup_OK"));
		Back(host);
		Assert.True(Active(host, "Popup_OK"));
	}

	[Fact]
	public void BackOverATutorialOffersTheSkipPopupThenPausesPlay()
	{
		GameHost host = Play(1);
		Back(host);
		Assert.Contains("Text_Title \"" + Localized("Skip_Title") + "\"", host.Show("Popup_OK"));
		// The skip popup hides the tutorial, and a second back press restores it.
		Assert.False(Active(host, "Tutorial01(Clone)"));
		Back(host);
		Assert.False(Active(host, "Popup_OK"));
		Assert.True(Active(host, "Tutorial01(Clone)"));
		Back(host);
		Click(host, "Popup_OK/Popup/Button_OK");
		host.Wait(1);
		Assert.NotEqual(Vector3.zero, GameObject.Find("TutorialUI").transform.localPosition);
		Assert.Null(host.Resolve("Tutorial01(Clone)"));
		Assert.False(Active(host, "PausedUI"));
		// Once the tutorial is skipped, back toggles the pause popup.
		Back(host);
		Assert.True(Active(host, "PausedUI"));
		Back(host);
		Assert.False(Active(host, "PausedUI"));
		Back(host);
		Assert.True(Active(host, "PausedUI"));
	}

	[Fact]
	public void BackRunsTheLastHandlerAndDropsItKeepsTheOnlyOneAndIsIgnoredWhileDisabled()
	{
		GameHost host = Menu();
		AndroidBackButtonManager back = AndroidBackButtonManager.GetSharedInstance();
		List<string> ran = new List<string>();
		AndroidBackButtonManager.VoidCallback second = () => ran.Add("second");
		// The menu's own handlers are cleared so only the three below can run.
		back.ClearBackButtonEvent();
		back.SetBackButtonEvent(() => ran.Add("first"));
		back.SetBackButtonEvent(second);
		back.SetBackButtonEvent(() => ran.Add("third"));
		Back(host, 0);
		// Third has already run and been dropped, so removing second leaves only first.
		back.RemoveBackButtonEvent(second);
		Back(host, 0);
		// First is the only handler left, so it is kept and runs on both presses.
		Back(host, 0);
		back._isEnabled = false;
		// While disabled, the press runs nothing, which leaves the list at third, first, first.
		Back(host, 0);
		Assert.Equal(new[] { "third", "first", "first" }, ran);
	}
}
