using UnityEngine;
using Xunit;

/// <summary>The menu and stage select through the host, on saves made through the game's own
/// GameDataManager.</summary>
public class MenuTests
{
	/// <summary>The menu's stage select on a save with the first STAGES stages of chapter 1
	/// cleared with STARS stars each.</summary>
	static GameHost StageSelect(int stages, int stars)
	{
		string save = TestGame.NewSaveFolder();
		TestGame.RestartProcess(save);
		for (int i = 0; i < stages; i++)
			GameDataManager.GetSharedInstance().SaveClearStage(0, i, stars);
		GameHost host = TestGame.StartAtMenu(save);
		host.Execute("click TopMenuUI/StartButton");
		host.Wait(1);
		return host;
	}

	const string FirstRow = "StageSelectScrollView0/Viewport/Content/StageUIAnchor/Anchor0/";
	const string ThirdRow = "StageSelectScrollView0/Viewport/Content/StageUIAnchor/Anchor2/";

	[Fact]
	public void StageSelectShowsClearedCurrentAndLockedButtonsWithStarsAndTotals()
	{
		GameHost host = StageSelect(12, 2);
		Assert.Contains("StageButton0 [stageButtonSprite0] (button)", host.Show(FirstRow + "StageButton0"));
		Assert.Contains("Image1 [stageButtonStarSprite1]", host.Show(FirstRow + "StageButton0"));
		Assert.Contains("Image2 [stageButtonStarSprite0]", host.Show(FirstRow + "StageButton0"));
		Assert.Contains("Text \"13\"", host.Show(ThirdRow + "StageButton2"));
		Assert.Contains("[stageButtonSprite1] (button)", host.Show(ThirdRow + "StageButton2"));
		Assert.Contains("fx_StageButton", host.Show(ThirdRow + "StageButton2"));
		Assert.Contains("[stageButtonSprite2] (button, off)", host.Show(ThirdRow + "StageButton3"));
		Assert.Contains("Text \"24/240\"", host.Show("PackUI/Image"));
	}

	[Fact]
	public void ScrollingDownRecyclesTheRowsForLaterStages()
	{
		GameHost host = StageSelect(0, 0);
		host.Execute("swipe StageSelectScrollView0 0 2000");
		host.Wait(1);
		Assert.Contains("Text \"76\"", host.Show("StageSelectScrollView0/Viewport/Content"));
		Assert.DoesNotContain("Text \"1\"\n", host.Show("StageSelectScrollView0/Viewport/Content"));
		StageUIController._sharedInstance.RefreshStageSelectUI(0);
		Assert.Contains("Text \"76\"", host.Show("StageSelectScrollView0/Viewport/Content"));
		Assert.DoesNotContain("Text \"1\"\n", host.Show("StageSelectScrollView0/Viewport/Content"));
	}

	[Fact]
	public void SwipingLeftMovesToTheNextChapterAndItsBackgroundAct()
	{
		GameHost host = StageSelect(0, 0);
		host.Execute("swipe StageSelectScrollView0 -300 0");
		host.Wait(2);
		Assert.Equal(1, StageUIController._sharedInstance._currPageIndex);
		Assert.Contains("Image_Pack2 [pagecontrolSprite0]", host.Show("PackUI/PageControl"));
		Assert.StartsWith("Act1", host.Show("MenuBackground/Act1"));
		Assert.Contains("Collect 240 stars to unlock!", host.Show("StageSelectScrollView1/PACK_LOCKED"));
	}

	[Fact]
	public void LockedChapterStaysShutWithoutTheStarsOrUnpaidAndOpensWithThem()
	{
		GameHost host = StageSelect(3, 3);
		host.Execute("click PackUI/Button_Cheat");
		host.Wait(1);
		host.Execute("click StageSelectScrollView1/PACK_LOCKED/Button_Unlock_now");
		host.Wait(1);
		Assert.False(GameDataManager.GetSharedInstance()._playerStat._chapterClearStateList[1]);

		host.Execute("click StageSelectScrollView2/PACK_LOCKED/Button_Play");
		host.Wait(1);
		Assert.False(GameDataManager.GetSharedInstance()._playerStat._chapterClearStateList[2]);
		host.Execute("click StageSelectScrollView1/PACK_LOCKED/Button_Play");
		host.Wait(1);
		Assert.True(GameDataManager.GetSharedInstance()._playerStat._chapterClearStateList[1]);
		Assert.DoesNotContain("PACK_LOCKED", host.Show("StageSelectScrollView1"));
	}
}
