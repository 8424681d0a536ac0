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
	public void KoreanCurrencyShowsTermsAndBothAgreesReachTheMenu()
	{
		UnityPurchasing.CurrencyCode = "KRW";
		try
		{
			GameHost host = TestGame.Start(seconds: 1);
			Assert.Null(MenuSceneUIController._sharedInstance);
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
		}
	}
}
