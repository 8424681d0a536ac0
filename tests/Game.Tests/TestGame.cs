using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the program does, on a fresh save folder, with the game's static
/// state as a new process would have it.</summary>
public static class TestGame
{
	public static readonly string ProjectRoot = FindProjectRoot();

	public static string NewSaveFolder()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	/// <summary>The host, unpaced, after the start-up scene has run for the given time.</summary>
	public static GameHost Start(string saveFolder = null, double seconds = 3)
	{
		RestartProcess(saveFolder ?? NewSaveFolder());
		GameHost host = new GameHost(ProjectRoot, Application.persistentDataPath, false);
		host.Output = TextWriter.Null;
		host.Start();
		host.Wait(seconds);
		return host;
	}

	/// <summary>The host once the menu has started (its buttons are wired in Start).</summary>
	public static GameHost StartAtMenu(string saveFolder = null)
	{
		GameHost host = Start(saveFolder);
		RunUntil(host, () => MenuSceneUIController._sharedInstance != null);
		host.Wait(1);
		return host;
	}

	/// <summary>Runs frames until the condition holds, for at most ten seconds of real time: a web
	/// request (the unreachable servers) ends in real time, not in frames.</summary>
	public static void RunUntil(GameHost host, Func<bool> condition)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition() && clock.Elapsed.TotalSeconds < 10)
		{
			host.RunFrames(1);
			System.Threading.Thread.Sleep(1);
		}
		Assert.True(condition(), "timed out " + host.Show("PopupUI") + host.Show("TopUI") + (GameData.currScene == PublicEnums.SCENESTATE.GameScene ? StageManager.GetInstance().GetState() + " drop=" + BoardController.GetInstance().IsDroppingBlock() + " special=" + BoardController.GetInstance()._isActiveSpecialProcess : ""));
	}

	/// <summary>An engine restart: every object gone, PlayerPrefs read again from the save folder,
	/// and the game's statics back to their initial values.</summary>
	public static void RestartProcess(string saveFolder)
	{
		Player.Reset();
		Player.ProjectRoot = ProjectRoot;
		Application.persistentDataPath = saveFolder;
		foreach (Type type in typeof(GameData).Assembly.GetTypes())
		{
			if (type.ContainsGenericParameters)
				continue;
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (!field.IsLiteral && !field.IsInitOnly)
					field.SetValue(null, null);
			// The static constructor is called again through its code pointer: reflection would
			// skip a type already initialized.
			if (type.TypeInitializer != null)
				unsafe { ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())(); }
		}
	}

	static string FindProjectRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "Assets")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}
}
