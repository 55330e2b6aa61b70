using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Jobs 38-43: chests, runes, npcs, next layer, back to town, continue, map.</summary>
public class FlowTests
{
	const string Player = "勇者_900000";

	/// <summary>A new game walks to the gate and enters chapter 101: the mystery-store layer.</summary>
	static Game EnterChapter(Game game)
	{
		game.NewGame().Walk(0, -1, 25);
		return game.Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 100");
	}

	/// <summary>Where the scene's root objects whose name starts so stand (x, z).</summary>
	static List<float[]> Find(Game game, string prefix)
	{
		List<float[]> list = new List<float[]>();
		foreach (string line in game.Tree().Split('\n'))
		{
			Match m = Regex.Match(line, @"^(\S+) .* at \(([-\d.]+), [-\d.]+, ([-\d.]+)\)");
			if (m.Success && m.Groups[1].Value.StartsWith(prefix))
			{
				int id;
				int.TryParse(m.Groups[1].Value.Substring(m.Groups[1].Value.LastIndexOf('_') + 1), out id);
				list.Add(new[] { float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture), id });
			}
		}
		return list;
	}

	/// <summary>Taps the screen where the ground point (x, z) shows, the camera pitched 40 degrees as the layers set it.</summary>
	static Game TapGround(Game game, float x, float z)
	{
		Match m = Regex.Match(game.Tree("Main Camera"), @"at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
		Func<int, double> cam = i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
		double a = 40 * Math.PI / 180, dx = x - cam(1), dy = -cam(2), dz = z - cam(3);
		double vy = Math.Cos(a) * dy + Math.Sin(a) * dz, vz = -Math.Sin(a) * dy + Math.Cos(a) * dz;
		double f = 640 / Math.Tan(Math.PI / 6);
		return game.Run(string.Format(CultureInfo.InvariantCulture, "tap {0:F0} {1:F0}", 360 + dx * f / vz, 640 + vy * f / vz));
	}

	/// <summary>Taps the unit (the newest of that name) and lets the player walk to it; a first tap on the player
	/// spends what a button's touch left behind and closes a guide's tip.</summary>
	static Game WalkTo(Game game, string prefix, int frames = 250)
	{
		float[] me = Find(game, Player)[0];
		TapGround(game, me[0], me[1]).Run("frames 3");
		List<float[]> units = Find(game, prefix);
		units.Sort((a, b) => a[2].CompareTo(b[2]));
		float[] u = units[units.Count - 1];
		return TapGround(game, u[0], u[1]).Run("frames " + frames);
	}

	/// <summary>Through the portal of this layer to the next one.</summary>
	static Game NextLayer(Game game)
	{
		return WalkTo(game, "传送门_").Run("click QuestionGUI(Clone)/Btn_queren", "frames 200");
	}

	static string Gold(Game game)
	{
		return game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_jinbishuzhi");
	}

	[Fact]
	public void TheStoreLayersNpcOpensTheMysteryStore()
	{
		using (Game game = new Game())
		{
			EnterChapter(game);
			Assert.Contains("地宫秘市", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			WalkTo(game, "OpenUITrigger::npc_shenmi_shangren");
			Assert.Contains("MysteryStoreGUI(Clone)", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void ThePortalAsksThenLoadsTheNextLayer()
	{
		using (Game game = new Game())
		{
			EnterChapter(game);
			WalkTo(game, "传送门_");
			Assert.Contains("是否进入下一层?", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 200");
			Assert.Contains("地宫1层", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			Assert.NotEmpty(Find(game, "box::"));
		}
	}

	[Fact]
	public void AChestThatCostsAsksThenPaysAndGivesItsContents()
	{
		using (Game game = new Game())
		{
			NextLayer(NextLayer(EnterChapter(game)));
			Assert.Contains("地宫2层", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			Assert.Contains(": 1203", Gold(game));
			WalkTo(game, "box::bx_tongxiang");
			Assert.Contains("是否花费200黄金开启宝箱?", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 20");
			// 200 paid, 400 given (luck 0-49)
			Assert.Contains(": 1403", Gold(game));
			Assert.DoesNotContain("QuestionGUI(Clone)", game.Tree("UIManager"));
		}
	}
}
