using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Job 31, the rewarded video on the screens StoreTests leaves: bag page (116), warehouse page (130), relive (121).</summary>
public class VideoTests
{
	const string Ad = "message Control DeviceCallback_GP init_ad#0#";
	const string Paid = "message Control DeviceCallback_GP playVideoAD#1#";

	[Fact]
	public void VideoUnlocksTheThirdBagAndWarehousePagesForFree()
	{
		using (Game game = new Game())
		{
			// pages 2 open (2000 and 3000 gold); page 3 costs diamonds or a video (ti_peizhi 3,1,50#1 and 3,1,60#1)
			Continue(game, "package_count\t2", "inventory_state\t2").Run(Ad, "click MainGUI(Clone)/Btn_beibao", "frames 5",
				"click PackageItem/ToggleGroup/Page3/UnLock", "frames 2");
			Assert.Contains("Btn_quxiao/Txt_cancel: 免费开启", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_quxiao", "frames 2", "pause");
			Assert.Equal("2", game.Record()["package_count"]);
			game.Run(Paid, "frames 3");
			Assert.Contains("Page3 (Toggle)\n    UnLock [inactive]", game.Tree("PackageItem/ToggleGroup").Replace("\r", ""));
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show("PackageItem"));
			// closing the bag starts a guide, tapped through
			game.Run("click PackageGUI(Clone)/Btn_guanbi", "frames 3", "tap 700 1200", "frames 10", "tap 700 1200", "frames 10").Walk(1, 0, 25).Run("click Btn_cangkudown", "frames 5",
				"click SteryMoudle/ToggleGroup_cangku/Page3/UnLock", "frames 2", "click QuestionGUI(Clone)/Btn_quxiao", "frames 2", Paid, "frames 3");
			Assert.Contains("Page3 (Toggle)\n    UnLock [inactive]", game.Tree("SteryMoudle/ToggleGroup_cangku").Replace("\r", ""));
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show("PackageItem"));
			game.Run("pause");
			Assert.Equal("3", game.Record()["package_count"]);
			Assert.Equal("3", game.Record()["inventory_state"]);
		}
	}

	[Fact]
	public void VideoRelivesTheFirstDeathFreeAtHalfHealth()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run(Ad).Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 3", "click AdGUI(Clone)/Btn_NO", "frames 100");
			Killed(NextLayer(game));
			Assert.Contains("Btn_mianfei_fuhuo/Txt_mianfei_fuhuo: 免费复活", game.Show("ReliveGUI(Clone)"));
			game.Run("click Fuhuo_List/Btn_mianfei_fuhuo", "frames 3");
			Assert.Contains("ReliveGUI(Clone)", game.Tree("UIManager"));
			game.Run(Paid, "frames 3");
			Assert.DoesNotContain("ReliveGUI(Clone)", game.Tree("UIManager"));
			Assert.Contains(">292/585<", game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_xueliangshuzhi"));
			game.Run("quit");
			Dictionary<string, string> record = game.Record();
			Assert.Equal(100, int.Parse(record["player_curr_diamond"]) ^ int.Parse(record["player_money_random"]));
			Assert.Equal("2", record["continue_scene_state"].Split('|')[6]);
		}
	}

	/// <summary>A new game saved, its record changed as given ("key\tvalue"), then continued into town.</summary>
	static Game Continue(Game game, params string[] changes)
	{
		game.NewGame().Run("quit");
		Dictionary<string, string> record = game.Record();
		foreach (string change in changes)
		{
			string[] kv = change.Split('\t');
			record[kv[0]] = kv[1];
		}
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, string> kv in record) lines.Add(kv.Key + "\t" + kv.Value);
		File.WriteAllLines(Path.Combine(game.SaveDir, "playerprefs.txt"), lines);
		return game.Start().Run("click LoginGUI(Clone)", "frames 20");
	}

	// ---------------------------------------------------------------- death, as FlowTests plays it

	const string Player = "勇者_900000";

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

	static Game TapGround(Game game, float x, float z)
	{
		Match m = Regex.Match(game.Tree("Main Camera"), @"at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
		Func<int, double> cam = i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
		float[] me = Find(game, Player)[0];
		double a = Math.Atan2(cam(2) - 1.5, me[1] - cam(3)), dx = x - cam(1), dy = -cam(2), dz = z - cam(3);
		double vy = Math.Cos(a) * dy + Math.Sin(a) * dz, vz = -Math.Sin(a) * dy + Math.Cos(a) * dz;
		double f = 640 / Math.Tan(Math.PI / 6);
		return game.Run(string.Format(CultureInfo.InvariantCulture, "tap {0:F0} {1:F0}", 360 + dx * f / vz, 640 + vy * f / vz));
	}

	static Game WalkTo(Game game, string prefix, int frames = 250)
	{
		float[] me = Find(game, Player)[0];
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
		units.Sort((a, b) => a[2].CompareTo(b[2]));
		float[] u = units[units.Count - 1];
		TapGround(game, u[0], u[1]);
		for (int i = 0; i < frames && !Dead(game); i += 25)
			game.Run("frames 25");
		return game;
	}

	static Game NextLayer(Game game)
	{
		return Dead(WalkTo(game, "传送门_", 400)) ? game : game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 200");
	}

	static bool Dead(Game game)
	{
		string ui = game.Tree("UIManager");
		if (ui.Contains("GuideGUI(Clone)") && game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_xueliangshuzhi").Contains(">0/"))
		{
			game.Run("click GuideGUI(Clone)/Btn_zhiyinshouzhi", "frames 5");
			for (int i = 0; i < 5 && game.Tree("UIManager").Contains("GuideGUI(Clone)"); i++)
				game.Run("tap 700 1200", "frames 5");
			ui = game.Run("frames 100").Tree("UIManager");
		}
		return ui.Contains("ReliveGUI(Clone)");
	}

	static Game Killed(Game game)
	{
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
		for (int i = 0; i < 20 && !Dead(game); i++)
			game.Run("frames 50");
		return game;
	}
}
