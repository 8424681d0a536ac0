// The host: does the Unity player's part for the game's scripts on the engine stand-in. It sets
// the paths, builds the start-up scene and each scene SceneManager asks for (Scenes.cs), runs
// frames (paced in real time, 60 a second, as on a phone; unpaced in tests) and carries out the
// typed commands between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameHost
{
	const int FramesPerSecond = 60;

	readonly string _projectRoot;
	readonly string _saveFolder;
	readonly bool _isPaced;
	readonly Stopwatch _clock = new Stopwatch();
	long _framesRun;

	public TextWriter Output = Console.Out;

	public GameHost(string projectRoot, string saveFolder, bool isPaced)
	{
		_projectRoot = projectRoot;
		_saveFolder = saveFolder ?? Path.Combine(projectRoot, "Saves");
		_isPaced = isPaced;
	}

	public void Start()
	{
		Player.Reset();
		Player.ProjectRoot = _projectRoot;
		Application.persistentDataPath = _saveFolder;
		Directory.CreateDirectory(_saveFolder);
		Player.SceneBuilder = Scenes.Build;
		Player.PlaceholderComponents = Scenes.PlaceholderComponents;
		_clock.Restart();
		_framesRun = 0;
		SceneManager.LoadScene("CIScene");
		RunFrames(1);
	}

	public void RunFrames(int count)
	{
		for (int i = 0; i < count && !Player.QuitRequested; i++)
		{
			Player.Step();
			_framesRun++;
			if (_isPaced)
			{
				long due = _framesRun * 1000 / FramesPerSecond - _clock.ElapsedMilliseconds;
				if (due > 0)
					Thread.Sleep((int)due);
			}
		}
	}

	public void Wait(double seconds)
	{
		RunFrames((int)Math.Round(seconds * FramesPerSecond));
	}

	/// <summary>Reads commands on a second thread and runs frames while none is waiting, until
	/// the input ends or quit.</summary>
	public void RunCommands(TextReader input)
	{
		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = input.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();
		while (!Player.QuitRequested)
		{
			string line;
			if (lines.TryTake(out line))
			{
				// As on a phone, an exception thrown from what a command sets off is logged and play goes on.
				try
				{
					if (!Execute(line))
						return;
				}
				catch (Exception e)
				{
					Output.WriteLine("Exception: " + e);
				}
			}
			else if (lines.IsCompleted)
				return;
			else
				RunFrames(1);
		}
	}

	/// <summary>Carries out one command; false for quit.</summary>
	public bool Execute(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
			return true;
		Output.WriteLine("> " + line.Trim());
		// A path may hold spaces: it runs to the end of the line, or up to the numbers after it.
		string rest = line.Trim().Substring(words[0].Length).Trim();
		switch (words[0])
		{
			case "quit":
				return false;
			case "wait":
				Wait(double.Parse(words[1], CultureInfo.InvariantCulture));
				return true;
			case "show":
				Output.Write(Show(rest.Length > 0 ? rest : null));
				return true;
			case "click":
				Click(Resolve(rest), rest);
				break;
			case "type":
				Type(words[1], rest.Substring(words[1].Length).Trim());
				break;
			case "toggle":
				Toggle toggle = Get<Toggle>(rest);
				if (toggle != null)
					toggle.isOn = !toggle.isOn;
				break;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
				break;
			case "drag":
				Drag(words);
				break;
			case "swipe":
				Swipe(string.Join(" ", words, 1, words.Length - 3), float.Parse(words[words.Length - 2], CultureInfo.InvariantCulture),
					float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
				break;
			case "focus":
				Player.Focus(false);
				RunFrames(1);
				Player.Focus(true);
				break;
			default:
				Output.WriteLine("unknown command: " + words[0]);
				return true;
		}
		RunFrames(1);
		return true;
	}

	/// <summary>Finds a scene object by name or "A/B/C" path without creating anything: the first
	/// part is any object of that name, active ones first; the rest follow its children.</summary>
	public GameObject Resolve(string path)
	{
		string[] parts = path.Trim('/').Split('/');
		GameObject found = null;
		foreach (GameObject go in AllObjects())
		{
			if (go.name != parts[0])
				continue;
			Transform current = go.transform;
			for (int i = 1; i < parts.Length && current != null; i++)
				current = Child(current, parts[i]);
			if (current == null)
				continue;
			if (current.gameObject.activeInHierarchy)
				return current.gameObject;
			if (found == null)
				found = current.gameObject;
		}
		return found;
	}

	/// <summary>The component of type T that the object already has: unlike GetComponent on a
	/// placeholder, this adds none.</summary>
	static T Has<T>(GameObject go) where T : class
	{
		foreach (Component c in go.GetComponents<Component>())
			if (c is T)
				return (T)(object)c;
		return null;
	}

	T Get<T>(string path) where T : Component
	{
		GameObject go = Resolve(path);
		T component = go == null ? null : Has<T>(go);
		if (component == null)
			Output.WriteLine("no " + typeof(T).Name + " at " + path);
		return component;
	}

	static Transform Child(Transform parent, string name)
	{
		Transform inactive = null;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name != name)
				continue;
			if (child.gameObject.activeSelf)
				return child;
			inactive = inactive ?? child;
		}
		return inactive;
	}

	static IEnumerable<GameObject> AllObjects()
	{
		Stack<Transform> stack = new Stack<Transform>();
		List<GameObject> roots = new List<GameObject>(Player.Roots);
		for (int i = roots.Count - 1; i >= 0; i--)
			stack.Push(roots[i].transform);
		while (stack.Count > 0)
		{
			Transform t = stack.Pop();
			yield return t.gameObject;
			for (int i = t.childCount - 1; i >= 0; i--)
				stack.Push(t.GetChild(i));
		}
	}

	void Click(GameObject go, string path)
	{
		if (go == null || !go.activeInHierarchy)
		{
			Output.WriteLine("nothing active at " + path);
			return;
		}
		Button button = Has<Button>(go);
		Toggle toggle = Has<Toggle>(go);
		EventTrigger trigger = Has<EventTrigger>(go);
		if (button != null)
		{
			if (button.enabled && button.interactable)
				button.onClick.Invoke();
			else
				Output.WriteLine(path + " is not interactable");
		}
		else if (toggle != null)
			toggle.isOn = !toggle.isOn;
		else if (trigger != null)
		{
			Fire(go, EventTriggerType.PointerDown, null);
			Fire(go, EventTriggerType.PointerUp, null);
			Fire(go, EventTriggerType.PointerClick, null);
		}
		else
			Output.WriteLine("nothing to click at " + path);
	}

	void Type(string path, string text)
	{
		InputField field = Get<InputField>(path);
		if (field != null)
			field.text = text;
	}

	static void Fire(GameObject go, EventTriggerType type, BaseEventData data)
	{
		EventTrigger trigger = Has<EventTrigger>(go);
		if (trigger == null)
			return;
		foreach (EventTrigger.Entry entry in new List<EventTrigger.Entry>(trigger.triggers))
			if (entry.eventID == type)
				entry.callback.Invoke(data ?? new PointerEventData());
	}

	/// <summary>A finger over board cells "x,y": down on the first cell's block, entering each
	/// next one, up on the last.</summary>
	void Drag(string[] words)
	{
		List<GameObject> blocks = new List<GameObject>();
		for (int i = 1; i < words.Length; i++)
		{
			string[] xy = words[i].Split(',');
			GameObject cell = BoardController.GetInstance().GetBoard(int.Parse(xy[0]), int.Parse(xy[1]));
			Block block = cell == null ? null : cell.GetComponent<Board>().GetBlock();
			if (block == null)
			{
				Output.WriteLine("no block at " + words[i]);
				return;
			}
			blocks.Add(block.gameObject);
		}
		Input.mousePosition = blocks[0].transform.position;
		Input.PressMouseButton(0, true);
		Fire(blocks[0], EventTriggerType.PointerDown, null);
		RunFrames(1);
		for (int i = 1; i < blocks.Count; i++)
		{
			Input.mousePosition = blocks[i].transform.position;
			Fire(blocks[i], EventTriggerType.PointerEnter, null);
			RunFrames(1);
		}
		Input.PressMouseButton(0, false);
		Fire(blocks[blocks.Count - 1], EventTriggerType.PointerUp, null);
	}

	/// <summary>A swipe over PATH by DX, DY over ten frames: the drag handlers on it hear begin,
	/// each move and end.</summary>
	void Swipe(string path, float dx, float dy)
	{
		const int Steps = 10;
		GameObject go = Resolve(path);
		if (go == null)
		{
			Output.WriteLine("nothing at " + path);
			return;
		}
		PointerEventData data = new PointerEventData();
		data.delta = new Vector2(dx / Steps, dy / Steps);
		foreach (Component c in go.GetComponents<Component>())
			if (c is IBeginDragHandler)
				((IBeginDragHandler)c).OnBeginDrag(data);
		for (int i = 0; i < Steps; i++)
		{
			RunFrames(1);
			foreach (Component c in go.GetComponents<Component>())
				if (c is IDragHandler)
					((IDragHandler)c).OnDrag(data);
		}
		RunFrames(1);
		foreach (Component c in go.GetComponents<Component>())
			if (c is IEndDragHandler)
				((IEndDragHandler)c).OnEndDrag(data);
	}

	/// <summary>The screen: the active objects under PATH (all by default), one a line, with
	/// their text, sprite and control state.</summary>
	public string Show(string path)
	{
		StringBuilder text = new StringBuilder();
		if (path == null)
		{
			foreach (GameObject root in Player.Roots)
				ShowTree(root.transform, 0, text);
		}
		else
		{
			GameObject go = Resolve(path);
			if (go == null || !go.activeInHierarchy)
				text.AppendLine("nothing active at " + path);
			else
				ShowTree(go.transform, 0, text);
		}
		return text.ToString();
	}

	static void ShowTree(Transform t, int depth, StringBuilder text)
	{
		if (!t.gameObject.activeSelf)
			return;
		text.Append(' ', depth * 2).Append(t.name);
		Text label = Has<Text>(t.gameObject);
		if (label != null && !string.IsNullOrEmpty(label.text))
			text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		Image image = Has<Image>(t.gameObject);
		if (image != null && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name))
			text.Append(" [").Append(image.sprite.name).Append(']');
		if (image != null && !image.enabled)
			text.Append(" (image off)");
		Button button = Has<Button>(t.gameObject);
		if (button != null)
			text.Append(button.enabled && button.interactable ? " (button)" : " (button, off)");
		Toggle toggle = Has<Toggle>(t.gameObject);
		if (toggle != null)
			text.Append(toggle.isOn ? " (on)" : " (off)");
		InputField field = Has<InputField>(t.gameObject);
		if (field != null)
			text.Append(" (input \"").Append(field.text).Append("\")");
		text.AppendLine();
		for (int i = 0; i < t.childCount; i++)
			ShowTree(t.GetChild(i), depth + 1, text);
	}
}
