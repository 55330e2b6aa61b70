/*
 * Scene triggers decide what happens when the player reaches a unit: each ITrigger subclass holds
 * its own data and does its work in OnTrigger. One-shot triggers set hadTrigger, which both
 * ChestsTrigger and TriggerState check so the trigger does not fire again. TriggerState polls the
 * player's horizontal distance every frame and calls OnTrigger while the player is within range.
 * BuildTrigger does its own distance polling and reports only crossings of its radius, through a
 * static callback.
 */
using System;
using UnityEngine;
using ComponentEngine;

// 场景触发器: 挂在寻路节点上, 玩家点中单位走到跟前(或走进TriggerState的半径)时触发
public abstract class ITrigger
{
	public string strModel;
	/// <summary>
	/// TriggerState.Update skips any trigger with this set, and ChestsTrigger.OnTrigger returns at
	/// once.
	/// </summary>
	public bool hadTrigger;		//一次性的触发器触发过后为true(宝箱为已开启)

	public abstract ETriggerType Type { get; }

	public abstract void OnTrigger(DomeUnitCore unit);
}

// 宝箱: 需要花费的先询问, 开启后按幸运值给出产出
public class ChestsTrigger : ITrigger
{
	public TreasureChests treasureChest;

	public ChestsTrigger(TreasureChests chest, bool had_trigger)
	{
		treasureChest = chest;
		hadTrigger = had_trigger;
	}

	public override ETriggerType Type { get { return ETriggerType.EChests; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		if (hadTrigger)
		{
			return;
		}
		// On the paid path, the question dialog gets this trigger and the unit. This method does
		// not set hadTrigger or call SceneLayout.TriggerUnit on that path.
		if (treasureChest.iComsumeValue > 0)
		{
			Control.guiManager.OpenGUI(new QuestionGUI(string.Format(S._("是否花费{0}{1}开启宝箱?"), treasureChest.iComsumeValue, CommonTexture.EconomicName[(int)treasureChest.Type]), new OpenTreasureChestQuestion(this, unit)));
			return;
		}
		OpenTreasureChest(treasureChest, unit);
		hadTrigger = true;
		SceneLayout.TriggerUnit(unit);
	}

	/// <summary>
	/// Static so it can be called with just a chest and a unit. It charges the cost first, plays
	/// the open animation, grants the unit's assigned drop, then grants one lucky bracket's output.
	/// </summary>
	public static void OpenTreasureChest(TreasureChests chest, DomeUnitCore unit)
	{
		if (chest.iComsumeValue > 0)
		{
			PropsManager.HandleUsePropsByTemplateId((int)chest.Type, chest.iComsumeValue, S._("开启宝箱"));
		}
		unit.Action.PlayAnimation("open", 0f, false, 1.0f);
		if (unit.iAssignDropId > 0)
		{
			GainProps(unit, unit.iAssignDropId, 1);
		}
		if (chest.output == null)
		{
			return;
		}
		int lucky = PlayerManager.currPlayer.Lucky;
		// Only the first bracket whose inclusive bounds hold the player's luck pays out. For
		// example, with luck 15 and brackets 0–10, 11–20 and 11–30, the second bracket gives its
		// props and the loop breaks, so the third gives nothing.
		foreach (TreasureChests.Output output in chest.output)
		{
			if (lucky < output.iMinLucky || lucky > output.iMaxLucky)
			{
				continue;
			}
			// props_list and get_props_time are parallel arrays: entry i pairs a prop id with its
			// count.
			for (int i = 0; i < output.props_list.Length; ++i)
			{
				GainProps(unit, output.props_list[i], output.get_props_time[i]);
			}
			break;
		}
	}

	private static void GainProps(DomeUnitCore unit, int id, int count)
	{
		Control.mainGUI.AppendGainProp(unit.NamePos, PropsManager.HandleGetProps(id, count, true, S._("宝箱")));
	}
}

// 符文: 靠近即拾取, 加到本次地宫的临时符文
public class RuneTrigger : ITrigger
{
	public Rune rune;

	public RuneTrigger(Rune item)
	{
		rune = item;
	}

	public override ETriggerType Type { get { return ETriggerType.ERune; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		// This is set before the unit is cleared, so TriggerState never fires this rune twice.
		hadTrigger = true;
		Control.playerManager.AddRune(rune);
		SceneLayout.ClearUnit(unit);
	}
}

// 陷阱: 由陷阱的AI放技能, 踩上去时提示
public class TrapTrigger : ITrigger
{
	public Trap trap;

	public TrapTrigger(Trap item)
	{
		trap = item;
	}

	public override ETriggerType Type { get { return ETriggerType.ETrap; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		// No state changes, so the warning shows again each time this runs.
		Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new NormalPromptMsg(S._("小心陷阱!"), Color.red, false));
	}
}

// 传送门: 进入下一层; 地牢入口: 开启并进入本层的地牢
public class TravelTrigger : ITrigger
{
	private bool isDungeon;

	public TravelTrigger(bool dungeon = false)
	{
		isDungeon = dungeon;
	}

	public override ETriggerType Type { get { return isDungeon ? ETriggerType.EOpenDungeon : ETriggerType.ETravel; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		if (isDungeon)
		{
			MySceneManager.currSceneLayout.OpenDungeon();
		}
		else
		{
			// This only records the portal unit on the scene manager; it does not travel here.
			Control.mySceneManager.gotoNextLayer = unit;
		}
	}
}

// 可拾取物(陶罐, 附魔, 金币袋): 给出道具后消失
public class ColliectionTrigger : ITrigger
{
	public int iPropsId;
	public int iCount;

	public ColliectionTrigger(int props, int count)
	{
		iPropsId = props;
		iCount = count;
	}

	public override ETriggerType Type { get { return ETriggerType.EColliection; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		hadTrigger = true;
		Control.mainGUI.AppendGainProp(unit.NamePos, PropsManager.HandleGetProps(iPropsId, iCount, true, S._("拾取")));
		SceneLayout.ClearUnit(unit);
	}
}

// 怪物: 走到跟前进入战斗
public class MonsterTrigger : ITrigger
{
	public int iMonsterId;

	public MonsterTrigger(int monster)
	{
		iMonsterId = monster;
	}

	public override ETriggerType Type { get { return ETriggerType.EMonster; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		// This guard stops a second battle from starting while one is already running.
		if (MySceneManager.sceneCore.isInBattle)
		{
			return;
		}
		Control.mySceneManager.EnterBattle();
		Control.mainGUI.OpenFightInfo(unit);
	}
}

// Boss层: 靠近时唤醒倒地的Boss
public class BossBornTrigger : ITrigger
{
	public static DomeUnitCore boss;

	/// <summary>
	/// Reports the same type as a dungeon entrance.
	/// </summary>
	public override ETriggerType Type { get { return ETriggerType.EOpenDungeon; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		hadTrigger = true;
		// If the boss is null or dead, the trigger is only spent and cleared. Otherwise the boss
		// plays "chusheng", falls back to StandBy when that animation is not played, and then AI
		// control starts.
		if (boss != null && !boss.IsDead)
		{
			if (!boss.Action.PlaySpecifiedAnimation("chusheng", 0f, false, 1f, null))
			{
				boss.StandBy();
			}
			boss.StartAiControl();
		}
		SceneLayout.ClearUnit(unit);
	}
}

// Npc, 附魔台, 镀金台: 打开对应界面
public class OpenUITrigger : ITrigger
{
	public int iUI;

	public OpenUITrigger(int ui)
	{
		iUI = ui;
	}

	public override ETriggerType Type { get { return ETriggerType.EOpenUI; } }

	public override void OnTrigger(DomeUnitCore unit)
	{
		// Any other iUI value opens nothing.
		switch (iUI)
		{
			case GUIDef.GUI_EnchantGUI:
				Control.guiManager.OpenGUI(new EnchantGUI());
				break;
			case GUIDef.GUI_GildGUI:
				Control.guiManager.OpenGUI(new GildGUI(unit.BaseGameObject));
				break;
			case GUIDef.GUI_MysteryStoreGUI:
				Control.guiManager.OpenGUI(new MysteryStoreGUI(ChapterManager.currChapter.iRefId));
				break;
		}
	}
}

// 城镇建筑: 玩家走进半径时显示该建筑的功能按钮(iUI), 走出时隐藏; MainGUI 挂上 buildTrigger
public class BuildTrigger : MonoBehaviour
{
	/// <summary>
	/// Called with { iUI (int), inside (bool) } each time the player crosses this building's
	/// radius.
	/// </summary>
	public static Action<object[]> buildTrigger;

	public int iUI;
	public float fRadius = 3f;
	private bool isInside;

	void Update()
	{
		// With no listener or no player position, isInside is left as it was.
		if (buildTrigger == null || PlayerManager.currPlayerPos == null)
		{
			return;
		}
		Vector3 diff = PlayerManager.currPlayerPos.CurrPosition - transform.position;
		// Dropping y makes only ground distance count. Comparing squared lengths avoids a square
		// root: with radius 3, a diff of (2, 5, 2) gives 4 + 4 = 8 ≤ 9, so it counts as inside.
		diff.y = 0;
		bool inside = diff.sqrMagnitude <= fRadius * fRadius;
		// Fires only on a change. isInside starts false, so a player who starts outside causes no
		// call.
		if (inside != isInside)
		{
			isInside = inside;
			buildTrigger(new object[] { iUI, inside });
		}
	}
}

// 挂在符文, 金币袋, Boss触发器上: 玩家进入半径时触发一次
public class TriggerState : MonoBehaviour
{
	private DomeUnitCore unit;
	private ITrigger trigger;
	private float fRadius;

	/// <summary>
	/// Until this is called, trigger is null and Update does nothing.
	/// </summary>
	public void SetTrigger(DomeUnitCore unit, ITrigger trigger, float radius)
	{
		this.unit = unit;
		this.trigger = trigger;
		fRadius = radius;
	}

	void Update()
	{
		if (trigger == null || trigger.hadTrigger || Control.gameStatus != Control.STATUS_GAMELOOP
			|| PlayerManager.currPlayerUnit == null || PlayerManager.currPlayerUnit.IsDead)
		{
			return;
		}
		Vector3 diff = PlayerManager.currPlayerPos.CurrPosition - transform.position;
		diff.y = 0;
		// OnTrigger runs on every frame in range unless it sets hadTrigger. The rune, collection
		// and Boss triggers do set it.
		if (diff.sqrMagnitude <= fRadius * fRadius)
		{
			trigger.OnTrigger(unit);
		}
	}
}
