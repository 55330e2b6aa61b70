using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

/// <summary>
/// Starts the game as the player program does, each start in a fresh load context (a new process's
/// statics), and plays typed commands (stubs/Player) in process. The record lives in a temporary folder.
/// </summary>
public sealed class Game : IDisposable
{
	/// <summary>
	/// Each Game has its own folder, so tests running in parallel never share a record. Dispose
	/// deletes it.
	/// </summary>
	public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	AssemblyLoadContext context;
	object session;
	MethodInfo execute;
	StringWriter output;

	sealed class Context : AssemblyLoadContext
	{
		/// <summary>
		/// true makes the context collectible, so Unload in Stop can release the previous start's
		/// assemblies and statics.
		/// </summary>
		public Context() : base(true) { }
		protected override Assembly Load(AssemblyName name)
		{
			// Only these four are loaded anew per context. Returning null leaves every other
			// assembly to the default context, shared with the tests.
			bool ours = Array.IndexOf(new[] { "Game", "Player", "UnityEngine", "Plugins" }, name.Name) >= 0;
			return ours ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
		}
	}

	/// <summary>Starts the game (again) on the same record and runs its first frames.</summary>
	public Game Start(int frames = 10)
	{
		// The previous context is unloaded but SaveDir stays, so a restart sees what was saved
		// before.
		Stop();
		context = new Context();
		Type type = context.LoadFromAssemblyName(new AssemblyName("Player")).GetType("Session");
		output = new StringWriter();
		session = Activator.CreateInstance(type, SaveDir, 0, output);
		execute = type.GetMethod("Execute");
		return Run("frames " + frames);
	}

	/// <summary>False once the game has quit.</summary>
	public bool Running = true;

	/// <summary>Plays commands; what they print is in Output.</summary>
	public Game Run(params string[] commands)
	{
		// Running reflects only the last command run.
		foreach (string c in commands) Running = (bool)execute.Invoke(session, new object[] { c });
		return this;
	}

	/// <summary>What `show PATH` prints.</summary>
	public string Show(string path)
	{
		// Earlier prints are discarded first, so the result holds only what show printed.
		Output();
		Run("show " + path);
		return Output();
	}

	/// <summary>What `tree PATH` prints.</summary>
	public string Tree(string path = "")
	{
		Output();
		Run("tree " + path);
		return Output();
	}

	/// <summary>A new game from the start: the login screen, the story, the town and its two first guides.</summary>
	public Game NewGame()
	{
		return Start().Run("click LoginGUI(Clone)", "frames 20", "tap 360 640", "frames 20", "tap 700 1200", "frames 10", "tap 700 1200", "frames 10");
	}

	/// <summary>Walks with the joystick for some frames, then lets go.</summary>
	public Game Walk(float x, float y, int frames)
	{
		return Run("joystick " + x + " " + y, "frames " + frames, "joystick 0 0", "frames 3");
	}

	/// <summary>What the commands printed since the last call.</summary>
	public string Output()
	{
		string s = output.ToString();
		output.GetStringBuilder().Clear();
		return s;
	}

	/// <summary>The record's keys as the game saved them.</summary>
	public Dictionary<string, string> Record()
	{
		Dictionary<string, string> record = new Dictionary<string, string>();
		string file = Path.Combine(SaveDir, "playerprefs.txt");
		if (File.Exists(file))
			foreach (string line in File.ReadAllLines(file))
			{
				int i = line.IndexOf('\t');
				// Splits at the first tab. Lines without a tab, or starting with one, are skipped,
				// and a repeated key keeps its last value.
				if (i > 0) record[line.Substring(0, i)] = line.Substring(i + 1);
			}
		return record;
	}

	void Stop()
	{
		if (context == null) return;
		context.Unload();
		context = null;
	}

	public void Dispose()
	{
		Stop();
		if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
	}
}
