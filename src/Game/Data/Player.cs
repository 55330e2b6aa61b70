/*
 * Holds a character's look, skills, rune layers and an attribute table reached through GetAttr and
 * SetAttr. iAttack is not stored itself: it reads as min attack and writes both bounds. New-save
 * setup runs in two stages. InitPropData and InitChapterState parse config strings, and
 * CreateInitProps, CreateInitEquipment and CreateChapterState later apply the parsed data, so each
 * Init call must come before its Create call.
 */
using System.Collections.Generic;
using AssetEngine;
using ComponentEngine;

/// <summary>
/// 角色 (ti_chuangjian_juese): 外观, 技能, 符文和按等级、装备、加点计算出的属性
/// </summary>
public class Player
{
	public int iActorId;
	public string strName;
	public string strPhoto;
	public string strBaseModel;
	public string strOrigionHead;
	public string strOrigionCloth;
	public string strOrigionWeapon;
	public Dictionary<string, CharacterElement> elements = new Dictionary<string, CharacterElement>();
	public float fScale;
	public int iOrigionSkill;
	public List<SkillItem> hadSkills = new List<SkillItem>();
	public Dictionary<int, int> currRune = new Dictionary<int, int>();	// 符文id -> 层数
	public string strInitEquip;		// 新档的装备 "道具id|道具id"

	public int Level;
	public int CurExperience;
	public int UpdateExperience;

	private AwardGoods[] initProps = new AwardGoods[0];
	private List<long> initChapters = new List<long>();
	private Dictionary<EnumAttrType, int> attrs = new Dictionary<EnumAttrType, int>();

	#region 属性
	public int GetAttr(EnumAttrType type)
	{
		// Reading iAttack returns min attack.
		if (type == EnumAttrType.iAttack)
			type = EnumAttrType.iMinAttack;	// 攻击力同时加在最小、最大攻击上
		int value;
		// An attribute that was never set reads as 0.
		attrs.TryGetValue(type, out value);
		return value;
	}

	public void SetAttr(EnumAttrType type, int value)
	{
		if (type == EnumAttrType.iAttack)
		{
			// Max attack moves by the same amount as min attack, so the spread is kept. Example:
			// with min 10 and max 15, setting iAttack to 12 makes max 17 and min 12. MinAttack is
			// read before it is overwritten.
			MaxAttack += value - MinAttack;
			type = EnumAttrType.iMinAttack;
		}
		attrs[type] = value;
	}

	public int MaxHP { get { return GetAttr(EnumAttrType.iMaxHp); } set { SetAttr(EnumAttrType.iMaxHp, value); } }
	public int MaxEnergy { get { return GetAttr(EnumAttrType.iMaxEnergy); } set { SetAttr(EnumAttrType.iMaxEnergy, value); } }
	public int MinAttack { get { return GetAttr(EnumAttrType.iMinAttack); } set { SetAttr(EnumAttrType.iMinAttack, value); } }
	public int MaxAttack { get { return GetAttr(EnumAttrType.iMaxAttack); } set { SetAttr(EnumAttrType.iMaxAttack, value); } }
	public int Defense { get { return GetAttr(EnumAttrType.iDefense); } set { SetAttr(EnumAttrType.iDefense, value); } }
	public int Magic { get { return GetAttr(EnumAttrType.iMagic); } set { SetAttr(EnumAttrType.iMagic, value); } }
	public int Crit { get { return GetAttr(EnumAttrType.iCrit); } set { SetAttr(EnumAttrType.iCrit, value); } }
	public int Dodge { get { return GetAttr(EnumAttrType.iDodge); } set { SetAttr(EnumAttrType.iDodge, value); } }
	public int Penetrate { get { return GetAttr(EnumAttrType.iPenetrate); } set { SetAttr(EnumAttrType.iPenetrate, value); } }
	public int Lucky { get { return GetAttr(EnumAttrType.iLucky); } set { SetAttr(EnumAttrType.iLucky, value); } }
	public int ExtraGold { get { return GetAttr(EnumAttrType.iExtraGold); } set { SetAttr(EnumAttrType.iExtraGold, value); } }
	public int ExtraExp { get { return GetAttr(EnumAttrType.iExtraExp); } set { SetAttr(EnumAttrType.iExtraExp, value); } }
	public int RecoveryHP { get { return GetAttr(EnumAttrType.fRecoveryHp); } set { SetAttr(EnumAttrType.fRecoveryHp, value); } }
	public int RecoveryEnergy { get { return GetAttr(EnumAttrType.fRecEnergy); } set { SetAttr(EnumAttrType.fRecEnergy, value); } }
	public int MoveSpeed { get { return GetAttr(EnumAttrType.fMoveSpeed); } set { SetAttr(EnumAttrType.fMoveSpeed, value); } }
	public int AttackInterval { get { return GetAttr(EnumAttrType.fAttackInterval); } set { SetAttr(EnumAttrType.fAttackInterval, value); } }
	public int CritHurtRate { get { return GetAttr(EnumAttrType.fCritHurtRate); } set { SetAttr(EnumAttrType.fCritHurtRate, value); } }
	public int WeaknessRate { get { return GetAttr(EnumAttrType.fWeaknessRate); } set { SetAttr(EnumAttrType.fWeaknessRate, value); } }
	public int MitigationRating { get { return GetAttr(EnumAttrType.iMitigationRating); } set { SetAttr(EnumAttrType.iMitigationRating, value); } }
	public int MetallicityAttack { get { return GetAttr(EnumAttrType.iMetallicityAttack); } set { SetAttr(EnumAttrType.iMetallicityAttack, value); } }
	public int WoodAttack { get { return GetAttr(EnumAttrType.iWoodAttack); } set { SetAttr(EnumAttrType.iWoodAttack, value); } }
	public int AirresAttack { get { return GetAttr(EnumAttrType.iAirresAttack); } set { SetAttr(EnumAttrType.iAirresAttack, value); } }
	public int FireAttack { get { return GetAttr(EnumAttrType.iFireAttack); } set { SetAttr(EnumAttrType.iFireAttack, value); } }
	public int SoilAttack { get { return GetAttr(EnumAttrType.iSoilAttack); } set { SetAttr(EnumAttrType.iSoilAttack, value); } }
	public int MetallicityDefense { get { return GetAttr(EnumAttrType.iMetallicityDefense); } set { SetAttr(EnumAttrType.iMetallicityDefense, value); } }
	public int WoodDefense { get { return GetAttr(EnumAttrType.iWoodDefense); } set { SetAttr(EnumAttrType.iWoodDefense, value); } }
	public int AirresDefense { get { return GetAttr(EnumAttrType.iAirresDefense); } set { SetAttr(EnumAttrType.iAirresDefense, value); } }
	public int FireDefense { get { return GetAttr(EnumAttrType.iFireDefense); } set { SetAttr(EnumAttrType.iFireDefense, value); } }
	public int SoilDefense { get { return GetAttr(EnumAttrType.iSoilDefense); } set { SetAttr(EnumAttrType.iSoilDefense, value); } }
	#endregion

	#region 新档
	// 初始道具 "道具id,数量|道具id,数量" (金币、钻石也可)
	public void InitPropData(string str_props)
	{
		initProps = StoreData.InitGoods(str_props);
	}

	// 初始开启的章节 "章节id,模式|章节id,模式"
	public void InitChapterState(string str_chapter)
	{
		initChapters.Clear();
		// The list is cleared first, so a second call replaces the first; null or "-1" means no
		// chapters.
		if (str_chapter == null || str_chapter == "-1")
			return;
		foreach (string item in str_chapter.Split('|'))
		{
			string[] pair = item.Split(',');
			// The chapter id goes in the high 32 bits and the mode in the low bits, and a missing
			// mode is 0. Example: "3,1" becomes (3<<32)+1 = 12884901889.
			initChapters.Add(((long)int.Parse(pair[0]) << 32) + (pair.Length > 1 ? int.Parse(pair[1]) : 0));
		}
	}

	public void CreateInitProps()
	{
		for (int i = 0; i < initProps.Length; i++)
			PropsManager.HandleGetProps(initProps[i].iGoods, initProps[i].iCount, false, S._("初始道具"));
	}

	// 穿上初始装备, 外观和武器技能由 PlayerManager.CalcPlayersAttr 按装备换上
	public void CreateInitEquipment(ref Props[] equipment)
	{
		if (strInitEquip == null || strInitEquip == "-1")
			return;
		foreach (string item in strInitEquip.Split('|'))
		{
			Props prop = PropsManager.CreateProps(int.Parse(item), 1, false);
			// The slot is the prop's iSmallType. Props that fail to create or whose slot is out of
			// range are skipped, and a later item for the same slot replaces an earlier one.
			if (prop == null || prop.iSmallType < 0 || prop.iSmallType >= equipment.Length)
				continue;
			prop.hadEquipment = true;
			equipment[prop.iSmallType] = prop;
		}
	}

	public void CreateChapterState()
	{
		for (int i = 0; i < initChapters.Count; i++)
			Control.chapterManager.ModifyChapterState(initChapters[i], EChapterState.EOpen);
	}
	#endregion
}
