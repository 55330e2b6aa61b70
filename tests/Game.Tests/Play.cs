using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;

/// <summary>What several tests do alike: reach into the running game, continue an edited record, walk a layer.</summary>
public static class Play
{
	public const string Player = "勇者_900000";

	/// <summary>A type of the running game's load context (the game's own, or the player's).</summary>
	public static Type GameType(Game game, string name, string assembly = "Game")
	{
		// The game runs in its own load context, read from Game's private field. Its types differ
		// from same-named ones the tests load.
		AssemblyLoadContext context = (AssemblyLoadContext)typeof(Game).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		// First throws if no assembly of that name has been loaded there.
		return context.Assemblies.First(a => a.GetName().Name == assembly).GetType(name);
	}

	public static dynamic Static(Game game, string type, string member, string assembly = "Game")
	{
		Type t = GameType(game, type, assembly);
		FieldInfo f = t.GetField(member, BindingFlags.Public | BindingFlags.Static);
		// A field is tried first, then a property.
		return f != null ? f.GetValue(null) : t.GetProperty(member, BindingFlags.Public | BindingFlags.Static).GetValue(null);
	}

	/// <summary>A new game saved, its record changed as given ("key\tvalue"), then continued into town.</summary>
	public static Game Continue(Game game, params string[] changes)
	{
		game.NewGame().Run("quit");
		string file = Path.Combine(game.SaveDir, "playerprefs.txt");
		Dictionary<string, string> record = game.Record();
		foreach (string change in changes)
		{
			// Changes are split at tabs, so a value holding a tab would be cut short.
			string[] kv = change.Split('\t');
			record[kv[0]] = kv[1];
		}
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, string> kv in record) lines.Add(kv.Key + "\t" + kv.Value);
		File.WriteAllLines(file, lines);
		return game.Start().Run("click LoginGUI(Clone)", "frames 20");
	}

	/// <summary>Where the scene's root objects whose name starts so stand: x, z and the id after the last '_'.</summary>
	public static List<float[]> Find(Game game, string prefix)
	{
		List<float[]> list = new List<float[]>();
		foreach (string line in game.Tree().Split('\n'))
		{
			// Only unindented lines match, so only root objects, and their names cannot hold
			// spaces.
			Match m = Regex.Match(line, @"^(\S+) .* at \(([-\d.]+), [-\d.]+, ([-\d.]+)\)");
			if (m.Success && m.Groups[1].Value.StartsWith(prefix))
			{
				int id;
				// A name without a numeric tail gets id 0.
				int.TryParse(m.Groups[1].Value.Substring(m.Groups[1].Value.LastIndexOf('_') + 1), out id);
				list.Add(new[] { float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture), id });
			}
		}
		return list;
	}
	/// <summary>Taps the screen where the ground point (x, z) shows. The camera looks down at the player from behind
	/// (a 60 degree view); its pitch is read off where it stands, the look point taken 1.5 above the player.</summary>
	public static Game TapGround(Game game, float x, float z)
	{
		Match m = Regex.Match(game.Tree("Main Camera"), @"at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
		Func<int, double> cam = i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
		float[] me = Find(game, Player)[0];
		// Pitch comes from the camera's height above the look point and its distance behind the
		// player. The ground is taken at y 0 and the camera as facing +z.
		double a = Math.Atan2(cam(2) - 1.5, me[1] - cam(3)), dx = x - cam(1), dy = -cam(2), dz = z - cam(3);
		double vy = Math.Cos(a) * dy + Math.Sin(a) * dz, vz = -Math.Sin(a) * dy + Math.Cos(a) * dz;
		// Focal length in pixels for a 60 degree view over half the 1280 height: 640 / tan 30° ≈
		// 1108.
		double f = 640 / Math.Tan(Math.PI / 6);
		// The screen is 720 by 1280, centred at 360, 640.
		return game.Run(string.Format(CultureInfo.InvariantCulture, "tap {0:F0} {1:F0}", 360 + dx * f / vz, 640 + vy * f / vz));
	}
	/// <summary>Taps the unit (the newest of that name) and lets the player walk to it, or until killed; taps on the
	/// player first close a guide's tips and spend what a button's touch left behind.</summary>
	public static Game WalkTo(Game game, string prefix, int frames = 250)
	{
		float[] me = Find(game, Player)[0];
		// a hit may have thrown the player off the layer's ground, where no path starts: walk back onto it
		if (me[0] < 0 || me[1] < 0)
		{
			game.Walk(me[0] < 0 ? 1 : 0, me[1] < 0 ? 1 : 0, 30);
			me = Find(game, Player)[0];
		}
		for (int i = 0; i < 5 && game.Tree("UIManager").Contains("GuideGUI(Clone)"); i++)
			TapGround(game, me[0], me[1]).Run("frames 3");
		TapGround(game, me[0], me[1]).Run("frames 3");
		List<float[]> units = Find(game, prefix);
		if (units.Count == 0)
			return game;
		// The highest id is the newest.
		units.Sort((a, b) => a[2].CompareTo(b[2]));
		float[] u = units[units.Count - 1];
		TapGround(game, u[0], u[1]);
		// Checked every 25 frames, up to the frame budget.
		for (int i = 0; i < frames && !Dead(game); i += 25)
			game.Run("frames 25");
		return game;
	}
	/// <summary>Through the portal of this layer to the next one (unless killed on the way).</summary>
	public static Game NextLayer(Game game)
	{
		return Dead(WalkTo(game, "传送门_", 400)) ? game : game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 200");
	}
	/// <summary>True once the relive screen is up; the first death's guide is tapped through on the way.</summary>
	public static bool Dead(Game game)
	{
		string ui = game.Tree("UIManager");
		// '>0/' is an HP of 0 inside its colour tag, which marks the first death's guide.
		if (ui.Contains("GuideGUI(Clone)") && game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_xueliangshuzhi").Contains(">0/"))
		{
			game.Run("click GuideGUI(Clone)/Btn_zhiyinshouzhi", "frames 5");
			for (int i = 0; i < 5 && game.Tree("UIManager").Contains("GuideGUI(Clone)"); i++)
				game.Run("tap 700 1200", "frames 5");
			ui = game.Run("frames 100").Tree("UIManager");
		}
		return ui.Contains("ReliveGUI(Clone)");
	}
	public static Game Die(Game game)
	{
		// At most 1000 frames.
		for (int i = 0; i < 20 && !Dead(game); i++)
			game.Run("frames 50");
		return game;
	}
	/// <summary>Down the layers until the monsters kill the player, or at the boss layer to the trigger that wakes the boss, who does.</summary>
	public static Game Killed(Game game)
	{
		// At most 16 layers.
		for (int i = 0; i < 16 && !Dead(game); i++)
		{
			if (game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng").Contains("恐怖的密室"))
			{
				WalkTo(game, "BossBornTrigger::", 100);
				WalkTo(game, "BossBornTrigger::", 100);
				break;
			}
			NextLayer(game);
		}
		return Die(game);
	}
}
