using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The start-up scene to the menu, as the host runs it.</summary>
public class StartTests
{
	[Fact]
	public void FirstRunReachesTheMenu()
	{
		GameHost host = TestGame.StartAtMenu();
		Assert.Equal(1, PlayerPrefs.GetInt("IsAgreeTerms"));
		Assert.Contains("StageIndexText \"1-1\"", host.Show("TopMenuUI"));
	}

	[Fact]
	public void KoreanPhoneShowsTermsWithQuitOnBackAndBothAgreesReachTheMenu()
	{
		// A first run on a Korean phone: the store answers in won and the script is Korean.
		UnityPurchasing.CurrencyCode = "KRW";
		CultureInfo machine = CultureInfo.CurrentUICulture;
		CultureInfo.CurrentUICulture = new CultureInfo("ko-KR");
		try
		{
			GameHost host = TestGame.Start(seconds: 1);
			Assert.Null(MenuSceneUIController._sharedInstance);
			Assert.Contains("Terms of Service", host.Show("Terms_KOREAN"));
			// The back button offers the quit popup in Korean; No leaves the terms up.
			host.Execute("key Escape");
			host.Wait(1);
			Assert.Contains("Text_Title \"게임 종료\"", host.Show("Popup_OK"));
			host.Execute("click Popup_OK/Popup/Button_Exit");
			host.Wait(1);
			Assert.Null(GameObject.Find("Popup_OK"));
			Assert.Contains("Terms of Service", host.Show("Terms_KOREAN"));

			host.Execute("click Terms_KOREAN/Popup/PrivacyPolicy/Button_Agree");
			host.Wait(1);
			Assert.Null(MenuSceneUIController._sharedInstance);
			host.Execute("click Terms_KOREAN/Popup/Terms of Service/Button_Agree");
			host.Wait(1);
			Assert.NotNull(MenuSceneUIController._sharedInstance);
			Assert.Equal(1, PlayerPrefs.GetInt("IsAgreeTerms"));
		}
		finally
		{
			UnityPurchasing.CurrencyCode = null;
			CultureInfo.CurrentUICulture = machine;
		}
	}
}
