/*
 * Reads the skill, skill-tree and effect tables from .dat files into lookups that combat and UI
 * code query. Skill visuals are tracked per skill id with a release time, so scene-level entries
 * are dropped on leaving a scene and get requested again later. Each tree row pairs two skills: it
 * opens at a player level, activates once enough attribute points are used in its tree type, and
 * records which side was learned, -1 for none. Learned sides live in the player's skill list and
 * are saved to PlayerPrefs as text, then restored by replaying them through SetTreeSkill. Until
 * LoadSkillInfosFromDat has run, tree lists are empty and GetVisualEffect gives null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AssetEngine;
using ComponentEngine;

// 技能配置资源管理: 技能表(ti_jineng),技能树(ti_jineng_shu),特效表(ti_texiao),玩家学会的技能树(SKILL_STATE)
public class SkillManager
{
	// 技能树的一层(ti_jineng_shu): 左右两个技能选一,已用的属性点够了才能学
	private class TreeRow
	{
		public long iId;
		public byte bType;		// 0 主技能树, 1 辅助技能树
		public int iNeedLevel;	// 开启等级
		public int iNeedPoint;	// 激活所需已用属性点
		public SkillTree tree = new SkillTree();
	}

	/// <summary>
	/// Rows stay in file order, and GetSkillTreeList hands out their tree objects, so later state
	/// changes reach lists that were already returned.
	/// </summary>
	private static List<TreeRow> allTree = new List<TreeRow>();
	private static Dictionary<int, KeyValuePair<EnumAttrType, int>> skillAddition = new Dictionary<int, KeyValuePair<EnumAttrType, int>>();	// 被动技能加的属性
	private Dictionary<int, EffectBundle> allVisual = new Dictionary<int, EffectBundle>();
	/// <summary>
	/// Holds every skill already requested, with when it may be freed; FreeSkillDatas drops the
	/// scene-level ones so they load again.
	/// </summary>
	private Dictionary<int, EAssetReleaseOpportunity> loadedSkills = new Dictionary<int, EAssetReleaseOpportunity>();

	#region 静态数据
	/// <summary>
	/// Reads three tables in turn, each starting with a short row count. Fields are read in file
	/// order, so a field added to the data must be read here in the same place. A missing file is
	/// skipped. On an exception, rows read before it are kept and the rest of that table is lost.
	/// allTree is appended to and never cleared.
	/// </summary>
	public void LoadSkillInfosFromDat()
	{
		FileIO file = new FileIO("ti_jineng.dat", true);
		if(file.CheckFile())
		{
			try
			{
				int num = file.GetShort();
				Debuger.Log("ti_jineng = " + num);
				for(int i = 0; i < num; ++i)
				{
					SkillItem skill = new SkillItem();
					skill.iId = file.GetInt();
					skill.strName = file.GetString();
					skill.strIcon = Resource.GetResourceName(file.GetInt());
					skill.strDes = file.GetString();
					skill.bigType = file.GetByte();
					skill.smallType = file.GetByte();
					skill.Comsume = file.GetInt();
					skill.fColdTime = file.GetFloat();
					skill.bEffect = file.GetInt();
					EnumAttrType attr = (EnumAttrType)file.GetShort();
					int value = file.GetInt();
					// Only a nonzero bonus is kept, so CalcuSkillAddition does nothing for skills
					// without one.
					if(value != 0)
						skillAddition[skill.iId] = new KeyValuePair<EnumAttrType, int>(attr, value);
					SkillItem.allSkillItem[skill.iId] = skill;
				}
			}
			catch(Exception e)
			{
				Debuger.LogError(e.ToString());
			}
			file.Close();
		}

		file = new FileIO("ti_jineng_shu.dat", true);
		if(file.CheckFile())
		{
			try
			{
				int num = file.GetShort();
				Debuger.Log("ti_jineng_shu = " + num);
				for(int i = 0; i < num; ++i)
				{
					TreeRow row = new TreeRow();
					row.iId = file.GetInt();
					row.bType = file.GetByte();
					// Tree sides carry only the skill id; names and icons stay in
					// SkillItem.allSkillItem.
					row.tree.leflSkill = new SkillItem(file.GetInt(), 0);
					row.tree.rightSkill = new SkillItem(file.GetInt(), 0);
					row.iNeedLevel = file.GetInt();
					row.iNeedPoint = file.GetInt();
					row.tree.UISelectedSkill = -1;
					allTree.Add(row);
				}
			}
			catch(Exception e)
			{
				Debuger.LogError(e.ToString());
			}
			file.Close();
		}

		file = new FileIO("ti_texiao.dat", true);
		if(file.CheckFile())
		{
			try
			{
				int num = file.GetShort();
				Debuger.Log("ti_texiao = " + num);
				for(int i = 0; i < num; ++i)
				{
					int id = file.GetInt();
					EffectBundle bundle = new EffectBundle();
					bundle.visual = new VisualEffect();
					bundle.visual.asset = Resource.GetResourceName(file.GetInt());
					bundle.visual.binding = file.GetString();
					bundle.visual.valid_time = file.GetFloat();
					int sound = file.GetInt();
					// A sound id of 0 or less means no sound. A sound plays for as long as its
					// visual.
					if(sound > 0)
					{
						bundle.sound = new SoundEffect();
						bundle.sound.asset = Resource.GetResourceName(sound);
						bundle.sound.valid_time = bundle.visual.valid_time;
					}
					// A later row with the same id replaces the earlier one.
					allVisual[id] = bundle;
				}
			}
			catch(Exception e)
			{
				Debuger.LogError(e.ToString());
			}
			file.Close();
		}
	}

	/// <summary>
	/// Gives a new BaseSkill copied from the table row, or null for an unknown id.
	/// </summary>
	public BaseSkill GetBaseSkill(int id)
	{
		SkillItem row;
		if(!SkillItem.allSkillItem.TryGetValue(id, out row))
			return null;
		BaseSkill skill = new BaseSkill();
		skill.iId = id;
		skill.smallType = (byte)row.smallType;
		skill.fColdTime = row.fColdTime;
		return skill;
	}

	public EffectBundle GetVisualEffect(int id)
	{
		EffectBundle bundle;
		allVisual.TryGetValue(id, out bundle);
		return bundle;
	}
	#endregion

	#region 技能资源
	// 副本中通用的特效预加载
	public void LoadCommonVisual()
	{
		string[] common = { Config.EFFECT_ADD_HP, Config.EFFECT_ADD_ENERGY, Config.EFFECT_LEVEL_UP, Config.EFFECT_RELIVE };
		foreach(string name in common)
			Control.assetManager.LoadAsset(new VisualRequest(name, EAssetReleaseOpportunity.EFreeScene), Resource.EFFECT_DIR);
	}

	public void LoadSkillVisual(int skill, EAssetReleaseOpportunity level)
	{
		// Ids of 0 or less, and ids already requested, are skipped. The id is marked before the
		// request is made, so a second call made before loading finishes does not request it
		// again.
		if(skill <= 0 || loadedSkills.ContainsKey(skill))
			return;
		loadedSkills[skill] = level;
		Control.assetManager.LoadAsset(new SkillRequest(skill.ToString(), level), Resource.SKILL_DIR);
	}

	public void FinishLoadSkillResData(int skillId, Skill skill, EAssetReleaseOpportunity level)
	{
		if(skill == null)
			return;
		skill.id = skillId;
		// The release time given here overwrites the one LoadSkillVisual stored.
		loadedSkills[skillId] = level;
		FightManager.AddSkill(skill);
	}

	// 离开场景: 场景级的技能下次重新加载
	public void FreeSkillDatas()
	{
		// Keys are copied first because removing from a Dictionary while enumerating it throws.
		List<int> ids = new List<int>(loadedSkills.Keys);
		foreach(int id in ids)
		{
			if(loadedSkills[id] == EAssetReleaseOpportunity.EFreeScene)
				loadedSkills.Remove(id);
		}
	}
	#endregion

	#region 技能效果
	// 被动技能的属性加成
	public static void CalcuSkillAddition(ref Player player, int skill)
	{
		KeyValuePair<EnumAttrType, int> add;
		if(skillAddition.TryGetValue(skill, out add))
			PlayerManager.ModifyPlayerAttrByAdd(add.Key, add.Value, ref player);
	}

	// 被动技能常驻的效果
	public static void AttackPassivityElem(DomeUnitCore unit, int skill_id)
	{
		Skill skill = FightManager.GetSkill(skill_id);
		if(unit == null || skill == null || unit.CombatPart == null)
			return;
		// With no scene instance, elements are attached at frame 0.
		uint frame = DomeSceneCore.Instance != null ? (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber : 0;
		foreach(BaseElem elem in skill.elems)
			unit.CombatPart.AttachElem(elem, frame, skill_id, unit);
	}
	#endregion

	#region 技能树
	public static List<SkillTree> GetSkillTreeList(int type)
	{
		CheckSkillTreeActive();
		List<SkillTree> list = new List<SkillTree>();
		foreach(TreeRow row in allTree)
		{
			if(row.bType == type)
				list.Add(row.tree);
		}
		return list;
	}

	// 按等级与已用属性点刷新技能树的开启,激活和进度
	public static void CheckSkillTreeActive()
	{
		if(PlayerManager.currPlayer == null || PlayerManager.currRecord == null)
			return;
		foreach(TreeRow row in allTree)
		{
			// Points are counted per tree type, so the main and assist trees progress separately.
			int used = PlayerManager.currRecord.GetUseStatpoint(row.bType);
			row.tree.isOpen = PlayerManager.currPlayer.Level >= row.iNeedLevel;
			row.tree.isActive = used >= row.iNeedPoint;
			// For example, 4 used of 10 needed gives 0.4, and 15 used gives 1. A row that needs no
			// points gets -1.
			row.tree.fCurrProgress = row.iNeedPoint <= 0 ? -1f : Mathf.Clamp01((float)used / row.iNeedPoint);
		}
	}

	public static void LearnSkill(SkillTree tree, bool left)
	{
		// A side can be learned only on an open, active row that has nothing learned yet;
		// switching sides goes through SetTreeSkill.
		if(!tree.isOpen || !tree.isActive || tree.UISelectedSkill >= 0)
			return;
		tree.UISelectedSkill = left ? 0 : 1;
		Control.playerManager.LearnSkill(left ? tree.leflSkill.iId : tree.rightSkill.iId);
	}

	// 改变一层技能树已学的一边(-1未学),同步玩家的技能列表
	private static void SetTreeSkill(TreeRow row, int selected)
	{
		SkillTree tree = row.tree;
		if(tree.UISelectedSkill == selected)
			return;
		// The old side is removed through playerManager, while the new side is added straight to
		// hadSkills.
		if(tree.UISelectedSkill >= 0)
			Control.playerManager.RemoveSkill(tree.UISelectedSkill == 0 ? tree.leflSkill.iId : tree.rightSkill.iId);
		tree.UISelectedSkill = selected;
		if(selected >= 0)
			PlayerManager.currPlayer.hadSkills.Add(new SkillItem(selected == 0 ? tree.leflSkill.iId : tree.rightSkill.iId, 0));
	}

	public static void ResetSkill()
	{
		foreach(TreeRow row in allTree)
			SetTreeSkill(row, -1);
		CheckSkillTreeActive();
	}

	/// <summary>
	/// Only learned rows are written. Keys already in state for rows that are now unlearned stay as
	/// they were.
	/// </summary>
	public static void BackupCurrSkillTreeState(ref Dictionary<long, int> state)
	{
		foreach(TreeRow row in allTree)
		{
			if(row.tree.UISelectedSkill >= 0)
				state[row.iId] = row.tree.UISelectedSkill;
		}
	}

	public static void RecoverySkillTreeState(Dictionary<long, int> state)
	{
		foreach(TreeRow row in allTree)
		{
			int selected;
			// Rows absent from state are reset to unlearned.
			SetTreeSkill(row, state.TryGetValue(row.iId, out selected) ? selected : -1);
		}
	}

	// 存档: "树id,已学的一边|..."
	public static void SavePlayerSkillData()
	{
		// For example, row 3 learned left and row 7 learned right give "3,0|7,1".
		string str = string.Empty;
		foreach(TreeRow row in allTree)
		{
			if(row.tree.UISelectedSkill < 0)
				continue;
			if(str != string.Empty)
				str += "|";
			str += string.Format("{0},{1}", row.iId, row.tree.UISelectedSkill);
		}
		PlayerPrefs.SetString(RecordId.SKILL_STATE, str);
	}

	public static void LoadSkillRecord()
	{
		Dictionary<long, int> state = new Dictionary<long, int>();
		string str = PlayerPrefs.GetString(RecordId.SKILL_STATE);
		if(str != null && str != string.Empty)
		{
			// A malformed item makes Parse or the indexer throw out of this method, before any row
			// is restored.
			foreach(string item in str.Split('|'))
			{
				string[] kv = item.Split(',');
				state[long.Parse(kv[0])] = int.Parse(kv[1]);
			}
		}
		RecoverySkillTreeState(state);
		CheckSkillTreeActive();
	}
	#endregion
}
