using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;
using static Play;

/// <summary>Attack and skills, monster AI, death and drops, and the combat rules they rest on.</summary>
public class CombatTests
{

	/// <summary>A new game, into chapter 101 from the gate, then down to its first monster layer as the portal does.</summary>
	static Game EnterMonsterLayer(Game game, params int[] learn)
	{
		game.NewGame();
		// Skills are learned before entering so that they appear on the skill bar.
		foreach (int skill in learn) Static(game, "Control", "playerManager").LearnSkill(skill);
		game.Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 60");
		// This skips the walk to the portal.
		Static(game, "Control", "chapterManager").GotoNextLayer();
		// The two taps close the two guide pages of the first layer.
		return game.Run("frames 60", "tap 700 1200", "frames 10", "tap 700 1200", "frames 10");
	}

	/// <summary>The first live unit of the scene with that name (or that object's name).</summary>
	static dynamic Unit(Game game, string name)
	{
		foreach (dynamic unit in Static(game, "MySceneManager", "sceneCore").GetAllUnitsList())
			if ((unit.strName == name || unit.BaseGameObject.name == name) && !unit.IsDead) return unit;
		return null;
	}

	static float Distance(dynamic a, dynamic b)
	{
		// Distance on the ground plane only; height is ignored.
		float x = a.Transform.position.x - b.Transform.position.x, z = a.Transform.position.z - b.Transform.position.z;
		return (float)Math.Sqrt(x * x + z * z);
	}

	static void Attack(Game game, int skill, int type)
	{
		Static(game, "MySceneManager", "sceneCore").ReceiveAttackInput(skill, type, false);
	}

	[Fact]
	public void MonstersCloseInAndHurtThePlayer()
	{
		using (Game game = new Game())
		{
			game.NewGame().Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 60");
			Static(game, "Control", "chapterManager").GotoNextLayer();
			game.Run("frames 3");
			// Three frames in, with the guide still open, the bat has not moved from where it
			// spawned.
			Assert.Contains("地宫蝙蝠_1 (Renderer, CharacterController, Animation) at (7.00, 0.00, 7.00)", game.Tree("地宫蝙蝠_1"));
			Assert.Contains("Txt_xueliangshuzhi: <color=white>585/585</color>", game.Show("FubenInfo/PlayerAttrList"));
			game.Run("frames 60", "tap 700 1200", "frames 10", "tap 700 1200", "frames 90");
			Assert.True(Distance(Unit(game, "地宫蝙蝠"), Static(game, "PlayerManager", "currPlayerUnit")) < 3f);
			Assert.DoesNotContain("585/585", game.Show("FubenInfo/PlayerAttrList/Txt_xueliangshuzhi"));
		}
	}

	[Fact]
	public void TheSkillBarKillsMonstersForTheirGoldExpAndMission()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game);
			Assert.Contains("Txt_jinbishuzhi: 1000", game.Show("FubenInfo/PlayerAttrList"));
			Assert.Equal(new[] { 1010, -1, -1 }, Static(game, "ChapterManager", "currChapter").CurrLayerDetails.drop_props_list.ToArray());
			// The bound of 16 presses keeps a miss from looping forever; the loop stops once no
			// bat is left.
			for (int i = 0; i < 16 && Unit(game, "地宫蝙蝠") != null; i++) game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 15");
			string attrs = game.Show("FubenInfo/PlayerAttrList");
			Assert.Contains("Txt_jingyanshuzhi: 30/100", attrs);		// two bats, 15 exp each
			Assert.Contains("Txt_jinbishuzhi: 1016", attrs);		// and 8 gold each
			Assert.Null(Unit(game, "地宫蝙蝠"));
			game.Run("click Tg_gjl_renwusuohui", "frames 40");		// the mission panel, folded away meanwhile
			Assert.Contains("Txt_name: 击杀地宫蝙蝠 5只\nUIManager/MainGUI(Clone)/FubenInfo/Mission_Module/Mission_List/item(Clone)/Txt_progress: <color=red>2</color>/5", game.Show("FubenInfo/Mission_Module").Replace("\r", ""));
		}
	}

	[Fact]
	public void FastPressesChainTheSwordsStrikesAndKillTheBats()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game);
			// Presses 3 frames apart come fast enough to chain, where 15 frames apart they do not.
			for (int i = 0; i < 80 && Unit(game, "地宫蝙蝠") != null; i++) game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 3");
			Assert.Null(Unit(game, "地宫蝙蝠"));
			Assert.Contains("Txt_jingyanshuzhi: 30/100", game.Show("FubenInfo/PlayerAttrList"));
		}
	}

	[Fact]
	public void ExpPastTheLevelMarkLevelsUpWithStatPoints()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game);
			dynamic record = Static(game, "PlayerManager", "currRecord");
			int points = record.Statpoint;
			// 90 exp plus 15 from one bat is 105, past the 100 the level needs.
			Static(game, "Control", "playerManager").ModifyExp(90);
			for (int i = 0; i < 8 && Unit(game, "地宫蝙蝠") != null; i++) game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 15");
			Assert.Equal(2, (int)Static(game, "PlayerManager", "currPlayer").Level);
			Assert.True(record.Statpoint > points);
		}
	}

	[Fact]
	public void SkillCostsEnergyAndColdHoldsTheBarButton()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game, 112);
			// Split gives one more piece than there are matches, so this counts two buttons.
			Assert.Equal(2, game.Tree("FubenInfo/Skill_List").Split("Btn_click").Length - 1);
			dynamic player = Static(game, "PlayerManager", "currPlayerUnit");
			int energy = player.CombatPart.iCurrEnergy;
			game.Run("click FubenInfo/Skill_List/item(Clone)#2/Btn_click", "frames 30");		// the learned skill, second on the bar
			Assert.Equal(energy - 25, (int)player.CombatPart.iCurrEnergy);
			dynamic cold = ((dynamic)GameType(game, "Session", "Player").GetMethod("Find").Invoke(null, new object[] { "Skill_List/item(Clone)#2/Img_cold" })).GetComponent("Image");
			Assert.True(cold.enabled && cold.fillAmount < 1f && cold.fillAmount > 0.8f);		// 10 s cool-down, 1 s in
			game.Run("click FubenInfo/Skill_List/item(Clone)#2/Btn_click", "frames 30");
			Assert.Equal(energy - 25, (int)player.CombatPart.iCurrEnergy);	// still cooling: not cast again
			// 30 + 30 + 300 frames is 12 s at 30 frames a second, past the 10 s cool-down.
			game.Run("frames 300");
			Assert.False(cold.enabled);
		}
	}

	/// <summary>One hit of the basic attack: defence less penetration, element over resistance doubled on the weakness, crit, dodge.</summary>
	[Fact]
	public void HitDamageFollowsDefenceElementWeaknessCritAndDodge()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game).Run("frames 30");
			dynamic me = Static(game, "PlayerManager", "currPlayerUnit").CombatPart;
			me.iMinAttack = me.iMaxAttack = 100; me.iMitigationRating = 50; me.iPenetrate = 10; me.iCrit = 0; me.fCritHurtRate = 1500;
			me.iFireAttack = 30; me.iMetallicityAttack = me.iWoodAttack = me.iAirresAttack = me.iSoilAttack = 0; me.fWeaknessHurtRate = 2000;
			dynamic[] bats = { Unit(game, "地宫蝙蝠_1").CombatPart, Unit(game, "地宫蝙蝠_2").CombatPart };
			foreach (dynamic bat in bats)
			{
				bat.iMaxHp = bat.iCurrHp = 10000; bat.iDefense = 50; bat.iDodge = 0; bat.iFireDefense = 10; bat.iWeakness = 4;
				bat.iMetallicityDefense = bat.iWoodDefense = bat.iAirresDefense = bat.iSoilDefense = 0;
			}
			int Hit()		// what the bats lost to one swing (it reaches the one in front)
			{
				int before = bats[0].iCurrHp + bats[1].iCurrHp;
				game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 30");
				return before - (int)(bats[0].iCurrHp + bats[1].iCurrHp);
			}
			Assert.Equal(100 * 60 / 100 + 20 * 2, Hit());		// defence (50-10)/(50+50); fire 30-10 on the fire weakness
			me.iCrit = 1000;
			// (60 + 40) × 1500 / 1000 = 150: the crit rate scales the element part too.
			Assert.Equal(100 * 3 / 2, Hit());					// crit 1500 on the whole
			bats[0].iDodge = bats[1].iDodge = 1000;
			// Dodge 1000 makes every swing miss.
			Assert.Equal(0, Hit());
		}
	}

	[Fact]
	public void FreezeHoldsAUnitsActionsForItsTime()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game, 112).Run("frames 30");
			dynamic bat = Unit(game, "地宫蝙蝠");
			dynamic scene = Static(game, "MySceneManager", "sceneCore");
			// Bit 2 of the affair state is the freeze; the mask ignores the other bits.
			Assert.Equal(0u, bat.GetAffairState(scene.iCurrSelfFrameNumber) & 2u);
			Attack(game, 112, 1);
			game.Run("frames 15");
			Assert.Equal(2u, bat.GetAffairState(scene.iCurrSelfFrameNumber) & 2u);	// 2 s: no attack, no move
			game.Run("frames 45");
			// After 15 + 45 frames the bat is still frozen; 15 frames later the freeze has ended.
			Assert.Equal(2u, bat.GetAffairState(scene.iCurrSelfFrameNumber) & 2u);
			game.Run("frames 15");
			Assert.Equal(0u, bat.GetAffairState(scene.iCurrSelfFrameNumber) & 2u);
		}
	}

	/// <summary>Chests, jars and portals stand in camp 0 as the player does: a caster of another camp (a monster's) must not strike them.</summary>
	[Fact]
	public void AreaHitsStrikeFoesButNoJar()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game, 112).Run("frames 30");
			// Camp 2 makes the player a caster of another camp to the jar, which is in camp 0.
			Static(game, "PlayerManager", "currPlayerUnit").bCamp = (byte)2;
			dynamic jar = Unit(game, "ColliectionTrigger::taoguan_100003"), bat = Unit(game, "地宫蝙蝠_1");
			Assert.True(Distance(jar, Static(game, "PlayerManager", "currPlayerUnit")) < 3f);
			Attack(game, 112, 1);
			game.Run("frames 30");
			Assert.True(bat.CombatPart.iCurrHp < 160);
			Assert.False(jar.IsInBattle);
		}
	}

	/// <summary>The elite's shield bash (skill 202) freezes for 1.5 s and cools 6 s: between two bashes it swings plainly.</summary>
	[Fact]
	public void EliteWaitsOutItsShieldBashCoolDown()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game);
			dynamic pos = Activator.CreateInstance(GameType(game, "UnityEngine.Vector3", "UnityEngine"), 11f, 0f, 4f);
			Static(game, "Control", "monsterManager").LoadMonster(2101, Static(game, "MySceneManager", "currSceneLayout").GetNavNodeInPos(pos), -1);
			dynamic scene = Static(game, "MySceneManager", "sceneCore");
			dynamic player = Static(game, "PlayerManager", "currPlayerUnit");
			string frozen = "";
			for (int i = 0; i < 300; i++)
			{
				game.Run("frames 1");
				frozen += (player.GetAffairState(scene.iCurrSelfFrameNumber) & 2u) != 0 ? "F" : ".";
			}
			// This records one character per frame, F while frozen. Splitting on '.' must leave
			// exactly two runs, which is two bashes. 180 frames between their starts is 6 s at 30
			// frames a second.
			int first = frozen.IndexOf("F"), second = frozen.IndexOf(".F", first) + 1;
			Assert.Equal(2, frozen.Split('.', StringSplitOptions.RemoveEmptyEntries).Length);
			Assert.True(second - first >= 180, frozen);
		}
	}

	/// <summary>A spike trap (skill 206, 8% of the target's max HP, no armour) strikes the player who stands by it, through its AI.</summary>
	[Fact]
	public void TrapStrikesThePlayerBesideIt()
	{
		using (Game game = new Game())
		{
			game.NewGame().Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 60");	// the store layer: no monsters
			dynamic pos = Activator.CreateInstance(GameType(game, "UnityEngine.Vector3", "UnityEngine"), 11f, 0f, 3f);
			GameType(game, "ChapterManager").GetMethod("LoadTrap").Invoke(null, new object[] { 1, Static(game, "MySceneManager", "currSceneLayout").GetNavNodeInPos(pos) });
			game.Run("frames 20");
			// 585 × 8% = 46.8, taken as 47, so 538 is left.
			Assert.Contains("Txt_xueliangshuzhi: <color=white>538/585</color>", game.Show("FubenInfo/PlayerAttrList"));
		}
	}

	/// <summary>An elite drops an equipment of the chapter's list for its quality: plain on the second kill of the record (the first and every third ask gold quality).</summary>
	[Fact]
	public void AnEliteDropsAnEquipmentOfTheChapter()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game);
			dynamic pos = Activator.CreateInstance(GameType(game, "UnityEngine.Vector3", "UnityEngine"), 11f, 0f, 4f);
			Static(game, "Control", "monsterManager").LoadMonster(2101, Static(game, "MySceneManager", "currSceneLayout").GetNavNodeInPos(pos), -1);
			// Set to 1, this kill is the record's second, which asks for plain quality.
			Static(game, "PlayerManager", "currRecord").iKillEliteTime = 1;
			// 100000 attack kills in one hit, so the loop ends fast.
			Static(game, "PlayerManager", "currPlayerUnit").CombatPart.iMinAttack = Static(game, "PlayerManager", "currPlayerUnit").CombatPart.iMaxAttack = 100000;
			game.Run("frames 30");
			for (int i = 0; i < 6 && Unit(game, "骷髅队长") != null; i++) game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 15");
			Assert.Null(Unit(game, "骷髅队长"));
			Assert.Contains(((System.Collections.IEnumerable)Static(game, "PropsManager", "AllProps")).Cast<dynamic>(), p => new[] { 1101, 1103, 1105 }.Contains((int)p.iTempleteId));
		}
	}

	/// <summary>A boss drops from its table (ti_guaiwu_diaoluo 1): the main list at (rate 400 + luck) per mille, so always with luck 1000.</summary>
	[Fact]
	public void ABossDropsFromItsMainListWhenLuckCoversTheRate()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game);
			dynamic pos = Activator.CreateInstance(GameType(game, "UnityEngine.Vector3", "UnityEngine"), 11f, 0f, 4f);
			Static(game, "Control", "monsterManager").LoadMonster(2201, Static(game, "MySceneManager", "currSceneLayout").GetNavNodeInPos(pos), -1);
			game.Run("frames 3");
			dynamic boss = Static(game, "BossBornTrigger", "boss");
			boss.StandBy(); boss.StartAiControl(15f, null);		// as the boss trigger wakes it
			Static(game, "PlayerManager", "currPlayerUnit").CombatPart.iMinAttack = Static(game, "PlayerManager", "currPlayerUnit").CombatPart.iMaxAttack = 100000;
			// Luck 1000 puts 400 + 1000 per mille past certain.
			Static(game, "PlayerManager", "currPlayer").Lucky = 1000;
			game.Run("frames 30").Walk(0, 1, 8);
			for (int i = 0; i < 8 && Unit(game, "骷髅王") != null; i++) game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 15");
			Assert.True(boss.IsDead);
			Assert.Contains(((System.Collections.IEnumerable)Static(game, "PropsManager", "AllProps")).Cast<dynamic>(), p => new[] { 1104, 1106, 1111, 1113 }.Contains((int)p.iTempleteId));
		}
	}

	[Fact]
	public void KnockBackShiftsTheUnitAway()
	{
		using (Game game = new Game())
		{
			EnterMonsterLayer(game, 110).Run("frames 30");
			dynamic bat = Unit(game, "地宫蝙蝠");
			// The raised HP keeps the bat alive through the hit, so it can still be measured.
			bat.CombatPart.iMaxHp = bat.CombatPart.iCurrHp = 10000;
			dynamic player = Static(game, "PlayerManager", "currPlayerUnit");
			float before = Distance(bat, player);
			Attack(game, 110, 1);
			game.Run("frames 34");
			Assert.True(Distance(bat, player) > before + 1.5f, before + " -> " + Distance(bat, player));
		}
	}
}
