using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The progress rules every job rests on, through the game's own GameDataManager.</summary>
public class ProgressTests
{
	/// <summary>
	/// Each test gets a fresh save folder and a restarted process, so no progress carries over
	/// between tests. The instance is fetched after the restart so it is the one loaded from that
	/// folder.
	/// </summary>
	static GameDataManager NewPlayer()
	{
		TestGame.RestartProcess(TestGame.NewSaveFolder());
		return GameDataManager.GetSharedInstance();
	}

	[Fact]
	public void StageClearsOnlyInOpenChapterAfterThePreviousStage()
	{
		GameDataManager data = NewPlayer();
		// Stage 1 of chapter 0 is refused while stage 0 of that chapter is uncleared.
		data.SaveClearStage(0, 1, 3);
		Assert.False(data._playerStat._stageClearStateList[0][1]);
		// Chapter 1 has not been opened, so its first stage is refused.
		data.SaveClearStage(1, 0, 3);
		Assert.False(data._playerStat._stageClearStateList[1][0]);
		data.SaveClearStage(0, 0, 2);
		data.SaveClearStage(0, 1, 1);
		Assert.True(data._playerStat._stageClearStateList[0][1]);
		// Stars add up across stages: 2 from stage 0 plus 1 from stage 1 gives 3.
		Assert.Equal(3, data.GetTotalStar());
	}

	[Fact]
	public void RepeatClearOnlyRaisesStars()
	{
		GameDataManager data = NewPlayer();
		data.SaveClearStage(0, 0, 2);
		// A lower star count leaves the stored 2 in place. A higher one replaces it.
		data.SaveClearStage(0, 0, 1);
		Assert.Equal(2, data._playerStat._stageStarStateList[0][0]);
		data.SaveClearStage(0, 0, 3);
		Assert.Equal(3, data._playerStat._stageStarStateList[0][0]);
	}

	[Fact]
	public void ItemCountNeverGoesBelowZero()
	{
		GameDataManager data = NewPlayer();
		data.SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 1);
		data.SaveUseItem(PublicEnums.ITEMTYPE.VerticalPaint);
		data.SaveUseItem(PublicEnums.ITEMTYPE.VerticalPaint);
		// VerticalPaint is read at index 2. A second use with none left stays at 0.
		Assert.Equal(0, data._playerStat._items[2]);
	}

	[Fact]
	public void ChapterOpensOnlyAfterTheOneBeforeIt()
	{
		GameDataManager data = NewPlayer();
		data.SaveOpenPack(2);
		Assert.False(data._playerStat._chapterClearStateList[2]);
		data.SaveOpenPack(1);
		data.SaveOpenPack(2);
		Assert.True(data._playerStat._chapterClearStateList[2]);
	}

	[Fact]
	public void ProgressLoadsBackAfterEngineRestart()
	{
		string save = TestGame.NewSaveFolder();
		TestGame.RestartProcess(save);
		GameDataManager.GetSharedInstance().SaveClearStage(0, 0, 2);
		GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 4);

		// Restarting on the same folder means every value below must come from disk.
		TestGame.RestartProcess(save);
		GameDataManager data = GameDataManager.GetSharedInstance();
		Assert.True(data._playerStat._stageClearStateList[0][0]);
		Assert.Equal(2, data._playerStat._stageStarStateList[0][0]);
		Assert.Equal(4, data._playerStat._items[0]);
	}

	[Fact]
	public void ServerSaveAndLoadStillUnansweredAfterFiveSecondsFail()
	{
		// A server on this machine that takes the request and never answers.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		try
		{
			GameHost host = TestGame.Start();
			GameDataManager data = GameDataManager.GetSharedInstance();
			string url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
			string saved = null, loaded = null;
			// PostGameData is not public, so it is reached by reflection. The arguments are URL,
			// key, player, data, success callback and failure callback.
			typeof(GameDataManager).GetMethod("PostGameData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(data, new object[] { url, "key", "player", "data",
				(GameDataManager.VoidCallback)(() => saved = "saved"), (GameDataManager.VoidCallback)(() => saved = "failed") });
			// The load call reads its URL from this field, not from a parameter.
			typeof(GameDataManager).GetField("_serverUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, url);
			data.LoadGameDataFromServer(bytes => loaded = "loaded", () => loaded = "failed");
			// Six seconds of host time leaves one second past the five-second limit for both
			// failure callbacks to run.
			host.Wait(6);
			Assert.Equal("failed", saved);
			Assert.Equal("failed", loaded);
		}
		finally
		{
			// The listener is stopped in finally so its port is released even when an assertion
			// fails.
			server.Stop();
		}
	}
}
