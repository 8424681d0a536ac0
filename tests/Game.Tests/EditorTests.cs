using System;
using System.IO;
using Xunit;

/// <summary>The map editor (key A in the menu), as the host runs it: a map built there is saved,
/// loaded back and played with MapTest.</summary>
public class EditorTests
{
	static readonly string MissionTable = Path.Combine(TestGame.ProjectRoot, "Assets", "Resources", "Data", "mission.json");

	static string SavedMap(string name)
	{
		return Path.Combine(TestGame.ProjectRoot, "Assets", "StreamingAssets", name + ".json");
	}

	/// <summary>Opens the editor from the menu, builds and saves a 3x3 map NAME (a hole in the
	/// middle, a blue balloon at 0,2, main mission 1) and runs the test; then puts back what the
	/// editor writes: mission.json, rewritten at every start by its path from the working
	/// directory, and the saved map.</summary>
	static void InEditor(string name, Action<GameHost> test)
	{
		string folder = Directory.GetCurrentDirectory();
		string missions = File.ReadAllText(MissionTable);
		try
		{
			Directory.SetCurrentDirectory(TestGame.ProjectRoot);
			GameHost host = TestGame.Start();
			TestGame.RunUntil(host, () => MenuSceneUIController._sharedInstance != null);
			host.Execute("key A");
			host.Wait(0.5);
			Assert.Contains("Text \"Board\"", host.Show("EditerState"));
			Assert.Equal(missions, File.ReadAllText(MissionTable));

			host.Execute("type InputX 3");
			host.Execute("type InputY 3");
			host.Execute("click ChangeButton");
			host.Execute("click Canvas/Boards/Board11");
			foreach (string field in new[] { "boardType", "blockType" })
			{
				host.Execute("click EditerState");
				for (int y = 0; y < 3; y++)
					for (int x = 0; x < 3; x++)
						host.Execute("type Board" + x + y + "/board/" + field + (field == "boardType" ? " 0" : x == 0 && y == 2 ? " 1" : " -2"));
			}
			Assert.Contains("blockType (input \"1\")", host.Show("Canvas/Boards/Board02"));
			for (int i = 0; i < 17; i++)
				host.Execute("type InputMission" + i + (i == 1 ? " 3" : " 0"));
			for (int i = 0; i < 7; i++)
				host.Execute("type InputRatio" + i + (i >= 1 && i <= 3 ? " 25" : " 0"));
			for (int i = 1; i <= 3; i++)
				host.Execute("type Star" + i + "/InputPercent " + i * 100);
			host.Execute("type InputMoveCount 12");
			host.Execute("type InputDropCards 1|2|3");
			host.Execute("type InputDropBoxs 2|12,23,1,2,3,2");
			host.Execute("toggle InputMission1/Toggle");
			host.Execute("type InputField " + name);
			host.Execute("click SaveButton");
			test(host);
		}
		finally
		{
			File.WriteAllText(MissionTable, missions);
			File.Delete(SavedMap(name));
			Directory.SetCurrentDirectory(folder);
		}
	}

	[Fact]
	public void SavedMapLoadsBackWithTheSameFieldsAndCells()
	{
		InEditor("EditorTestMap", host => {
			string saved = File.ReadAllText(SavedMap("EditorTestMap"));
			Assert.Contains("{\"x\":1,\"y\":1,\"board_type\":\"-1\",\"block_type\":\"-1\"}", saved);
			Assert.Contains("\"drop_boxs\":[{\"appeared_max\":2},{\"min\":12,\"max\":23,\"boxList\":[\"1|2\",\"3|2\"]}]", saved);
			Assert.EndsWith("\"star3\":300,\"main_mission\":1}", saved);

			host.Execute("click MenuSceneButton");
			host.Wait(1);
			Assert.Contains("StartButton", host.Show("TopMenuUI"));
			host.Execute("key A");
			host.Wait(0.5);
			host.Execute("type InputField EditorTestMap");
			host.Execute("click LoadButton");
			Assert.Contains("(input \"3\")", host.Show("InputY"));
			Assert.Contains("InputMission1 (input \"3\")\n  Toggle (on)", host.Show("InputMission1"));
			Assert.Contains("(input \"1|2|3\")", host.Show("InputDropCards"));
			Assert.Contains("(input \"2|12,23,1,2,3,2\")", host.Show("InputDropBoxs"));
			Assert.Equal("Board11\n", host.Show("Canvas/Boards/Board11"));
			Assert.Contains("nothing active", host.Show("Canvas/Boards/Board30"));
			host.Execute("click EditerState");
			host.Execute("click EditerState");
			Assert.Contains("blockType (input \"1\")", host.Show("Canvas/Boards/Board02"));

			host.Execute("click SaveButton");
			Assert.Equal(saved, File.ReadAllText(SavedMap("EditorTestMap")));
		});
	}

	[Fact]
	public void MapTestPlaysTheSavedMapAndExitReturnsToTheEditor()
	{
		InEditor("map7", host => {
			host.Execute("type InputMapIdx 7");
			host.Execute("click MapTestButton");
			host.Wait(2);
			string board = MinimalJson.JsonObject.readFrom(File.ReadAllText(SavedMap("map7"))).get("board").ToString();
			Assert.Equal(board, StageManager.GetInstance().GetStageData().ToString());
			Assert.Null(BoardController.GetInstance().GetBoard(1, 1));
			Assert.NotNull(BoardController.GetInstance().GetBoard(2, 2));
			Assert.Contains("Text_Count \"3\"", host.Show("TopUI/MISSION"));
			Assert.Contains("Text \"12\"", host.Show("TopUI/Move"));

			host.Execute("click StageInfoUI/Popup/Button");
			host.Wait(1);
			host.Execute("click TopUI/Button_Pause");
			host.Wait(1);
			host.Execute("click PausedUI/Popup/Button_Exit");
			host.Wait(1);
			Assert.Contains("Text \"Board\"", host.Show("EditerState"));
		});
	}
}
