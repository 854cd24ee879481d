// The start: a console program that does the engine's part. It builds the first scene, runs the frame loop
// at about 60 frames a second, builds each scene the game loads (Scenes.cs), and is the keyboard, mouse and
// screen: it reads standard input, one action a line (see README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Each engine frame advances by this fixed step, whatever real time has passed.
	/// </summary>
	const float FrameTime = 1f / 60f;
	/// <summary>
	/// The reader thread adds lines and the main loop takes them; CompleteAdding marks that
	/// standard input has ended.
	/// </summary>
	static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
	/// <summary>
	/// These actions run at the start of the next frame. Later uses this list to count frames, and
	/// so do the releases of held keys.
	/// </summary>
	static readonly List<Action> releases = new List<Action>();
	/// <summary>
	/// This is the number of frames left in which no input is read, set by "wait".
	/// </summary>
	static int waitFrames;

	static int Main(string[] args)
	{
		Directory.SetCurrentDirectory(FindRoot());
		// The first argument is the data folder unless it starts with "+" or "-". For example,
		// "--scene Menu" alone keeps "UserData".
		string data = args.Length > 0 && !args[0].StartsWith("+") && !args[0].StartsWith("-") ? args[0] : "UserData";
		Application.persistentDataPath = Path.GetFullPath(data);
		Application.dataPath = Directory.GetCurrentDirectory();
		Directory.CreateDirectory(Application.persistentDataPath);

		// The thread runs in the background, so a ReadLine still blocked does not keep the process
		// alive after the loop ends.
		new Thread(ReadInput) { IsBackground = true }.Start();
		Engine.SceneLoader = Scenes.Build;
		int scene = Array.IndexOf(args, "--scene");
		Engine.LoadScene(scene >= 0 && scene + 1 < args.Length ? args[scene + 1] : "Boot");

		Stopwatch clock = Stopwatch.StartNew();
		long frame = 0;
		while (!Engine.QuitRequested)
		{
			// The loop stops when input has ended and no held press still waits to be released.
			if (!NextActions()) break;
			Engine.Frame(FrameTime);
			frame++;
			// The sleep is measured against the total elapsed time rather than per frame, so a
			// late frame is made up later. At frame 3 the target is about 50 ms; with 45 ms
			// elapsed, the loop sleeps about 5.
			int sleep = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
			if (sleep > 0) Thread.Sleep(sleep);
		}
		Engine.Shutdown();
		return 0;
	}

	static string FindRoot()
	{
		// This walks up from the executable's folder to the first folder holding both Default and
		// src. If none does, it falls back to the current folder.
		for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
			if (Directory.Exists(Path.Combine(dir, "Default")) && Directory.Exists(Path.Combine(dir, "src"))) return dir;
		return Directory.GetCurrentDirectory();
	}

	static void ReadInput()
	{
		string line;
		while ((line = System.Console.ReadLine()) != null) lines.Add(line);
		lines.CompleteAdding();
	}

	/// <summary>Applies the input of this frame; false when input has ended and nothing is pending.</summary>
	static bool NextActions()
	{
		// The list is copied first because the actions themselves call Later, which adds to the
		// list. Those added actions must wait for the next frame, not run in this one.
		Action[] due = releases.ToArray();
		releases.Clear();
		foreach (Action release in due) release();
		// "wait 3" uses up its own frame and sets 2, so the two frames after it read no input.
		if (waitFrames > 0) { waitFrames--; return true; }
		string line;
		while (lines.TryTake(out line))
			if (Apply(line.Trim())) return true;
		return !lines.IsCompleted || releases.Count > 0;
	}

	/// <summary>Applies one input line; true when the line takes up this frame.</summary>
	static bool Apply(string line)
	{
		if (line.Length == 0 || line.StartsWith("#")) return false;
		// Only the first space splits the line, so type and show receive the rest of the line
		// whole, spaces included.
		string[] w = line.Split(new[] { ' ' }, 2);
		string rest = w.Length > 1 ? w[1] : "";
		string[] a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (w[0])
			{
				case "wait": waitFrames = Math.Max(0, Int(a, 0, 1) - 1); return true;
				case "type":
					Input.Type(rest);
					// One frame after the text, this sends a newline and presses Return. Return is
					// released a frame after that.
					Hold(() => { Input.Type("\n"); Input.SetKey(KeyCode.Return, true); }, () => Input.SetKey(KeyCode.Return, false), 1, 1);
					return true;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), a[0], true);
					Hold(() => Input.SetKey(key, true), () => Input.SetKey(key, false), 0, Int(a, 1, 2));
					return true;
				case "button":
					string button = a[0].Replace('_', ' ');
					Hold(() => Input.SetButton(button, true), () => Input.SetButton(button, false), 0, Int(a, 1, 2));
					return true;
				case "mouse":
					int mb = Int(a, 0, 0);
					Hold(() => Input.SetMouseButton(mb, true), () => Input.SetMouseButton(mb, false), 0, Int(a, 1, 2));
					return true;
				case "axis":
					string axis = a[0].Replace('_', ' ');
					float value = float.Parse(a[1], CultureInfo.InvariantCulture);
					Hold(() => Input.SetAxis(axis, value), () => Input.SetAxis(axis, 0), 0, Int(a, 2, 1));
					return true;
				case "look":
					float dx = float.Parse(a[0], CultureInfo.InvariantCulture), dy = float.Parse(a[1], CultureInfo.InvariantCulture);
					Hold(() => { Input.SetAxis("Mouse X", dx); Input.SetAxis("Mouse Y", dy); },
						() => { Input.SetAxis("Mouse X", 0); Input.SetAxis("Mouse Y", 0); }, 0, Int(a, 2, 1));
					return true;
				case "click": Click(a[0], Int(a, 1, 1)); return true;
				case "slide": Find(a[0]).GetComponent<UISlider>().sliderValue = float.Parse(a[1], CultureInfo.InvariantCulture); return true;
				case "show": Show(rest); return false;
				case "quit": Application.Quit(); return true;
				default: System.Console.WriteLine("host: unknown input '" + line + "'"); return false;
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
		{
			System.Console.WriteLine("host: bad input '" + line + "': " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// A missing argument gives the fallback. A non-number throws FormatException, which Apply
	/// reports.
	/// </summary>
	static int Int(string[] a, int i, int fallback) { return a.Length > i ? int.Parse(a[i]) : fallback; }

	/// <summary>Presses now (after the given number of frames) and releases after the hold.</summary>
	static void Hold(Action press, Action release, int delay, int frames)
	{
		// With no delay the press happens in this frame, and the release comes after the given
		// number of frames.
		if (delay == 0) { press(); Later(frames, release); return; }
		Later(delay, () => { press(); Later(frames, release); });
	}

	static void Later(int frames, Action action)
	{
		// With frames at 3, a wrapper runs next frame and re-adds itself with 2. That one adds the
		// action, which runs on the third frame. Zero or less behaves like 1.
		if (frames <= 1) { releases.Add(action); return; }
		releases.Add(() => Later(frames - 1, action));
	}

	static GameObject Find(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) throw new ArgumentException("no active object '" + name + "'");
		return go;
	}

	/// <summary>A click on a named UI object, held for the given frames: the messages the UI library's event
	/// camera sends it as the pointer comes over it, presses and lets go.</summary>
	static void Click(string name, int frames)
	{
		GameObject go = Find(name);
		go.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Later(frames, () =>
		{
			// The object may have been destroyed while the click was held.
			if (go == null) return;
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		});
	}

	/// <summary>The screen: prints what a named UI object shows.</summary>
	static void Show(string name)
	{
		// "GUI" prints what the immediate-mode GUI drew last, rather than looking up an object of
		// that name.
		if (name == "GUI") { System.Console.WriteLine("show GUI: " + string.Join(" | ", GUI.lastPass)); return; }
		GameObject go = GameObject.Find(name);
		if (go == null) { System.Console.WriteLine("show " + name + ": not shown"); return; }
		List<string> parts = new List<string>();
		foreach (Component c in go.GetComponents<Component>())
			foreach (string member in new[] { "text", "spriteName", "sliderValue", "isChecked", "alpha", "fillAmount" })
			{
				MemberInfo[] m = c.GetType().GetMember(member);
				// Transform components are skipped.
				if (m.Length == 0 || c is Transform) continue;
				// Only a property or a field gives a value; any other kind of member prints as
				// empty.
				object v = m[0] is PropertyInfo ? ((PropertyInfo)m[0]).GetValue(c) : (m[0] as FieldInfo)?.GetValue(c);
				parts.Add(c.GetType().Name + "." + member + "=" + Convert.ToString(v, CultureInfo.InvariantCulture));
			}
		System.Console.WriteLine("show " + name + ": " + string.Join(", ", parts));
	}
}
