/*
 * Keeps the current player's data in static fields and rebuilds its attributes from several
 * sources. LoadPlayerData reads four binary tables: actor templates, per-level stats, stat points
 * and attribute-to-real bands. CreateRecord or LoadRecordData must run after it, because both take
 * the player from allCreatePlayer[0] and read playerLevelData. CalcPlayersAttr resets the stats
 * from the level row and then layers equipment, runes, stat points and skills on top before
 * pushing them into the fight component. While IsInFuben is set, gains are also tracked in
 * TempRecord, and BackToTown either commits them or restores the snapshot taken in
 * LoadScenePlayers. All persistence goes through PlayerPrefs strings split by '|' and ','.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using ComponentEngine;
using AssetEngine;

/// <summary>
/// The methods are instance methods but read and write static fields, so every instance shares the
/// same player state. The onSpecialMedicine delegate is the one exception.
/// </summary>
public class PlayerManager
{
	/// <summary>
	/// Size of the equipment array. An item's slot index is its iSmallType, so valid iSmallType
	/// values run from 0 to 7.
	/// </summary>
	public const int MAX_EQUIPMENT_COUNT = 8;
	/// <summary>
	/// These scene-bound references are assigned outside this class and set to null by FreeeScene.
	/// Several methods check them for null before use, and CopyAttrToFightAttr does nothing while
	/// currPlayerFightAttr is null.
	/// </summary>
	public static GameObject	 currPlayerGameObject;
	public static PositionComponent currPlayerPos;
	public static DomeUnitCore currPlayerUnit;
	public static CombatPartComponent currPlayerFightAttr;
	/// <summary>
	/// CreateRecord and LoadRecordData read this from currRecord.currPlayer, which is set from
	/// allCreatePlayer[0].
	/// </summary>
	public static Player		 currPlayer;
	public static Record		 currRecord;
	
	/// <summary>
	/// Changes behaviour in several places. CopyAttrToFightAttr clamps HP instead of refilling it,
	/// ModifyExp and LoadScenePlayers record into TempRecord, and LearnSkill updates the in-run
	/// quick bar. CreateRecord sets it back to false.
	/// </summary>
	private static bool			isInFuben = false;
	
	/// <summary>
	/// Highest iLevel seen in the level table. ModifyExp stops levelling here, and
	/// ReadPlayerLevelAttr marks this level by setting UpdateExperience to -1.
	/// </summary>
	private static int 			iMaxPlayerLevel;
	/// <summary>
	/// Templates read from ti_chuangjian_juese.dat. The code here only ever reads element 0, for
	/// the starting player and for the default head, cloth, weapon and skill.
	/// </summary>
	private static Player[] 	allCreatePlayer;
	/// <summary>
	/// Level rows keyed by LevelUpData.iLevel. ReadPlayerLevelAttr, ModifyExp, CreateRecord and
	/// CalcPlayerLevelUpAttr look levels up here.
	/// </summary>
	private static Dictionary<int, LevelUpData> playerLevelData;
	/// <summary>
	/// Stat point definitions, with CurrLevel restored from PlayerPrefs when a save exists.
	/// </summary>
	private static List<StatPoint> allStatPoint;
	/// <summary>
	/// Bands grouped by attribute type. CalcPlayersAttr uses them only when real is true, and only
	/// for iDodge and iCrit.
	/// </summary>
	private static Dictionary<EnumAttrType, List<AttrToReal>> allAttrToReal;
		
	/// <summary>
	/// At most one active potion per sundries type, because Dictionary.Add throws on a repeated
	/// key. BackToTown empties it.
	/// </summary>
	private static Dictionary<ESundriesType, Props> currPotion = new Dictionary<ESundriesType, Props>();
	/// <summary>
	/// Indexed by Props.iSmallType, with a null entry for an empty slot. LoadEquipmentRecord
	/// replaces the whole array.
	/// </summary>
	private static Props[]			currEquipment = new Props[MAX_EQUIPMENT_COUNT];
	
	public static List<StatPoint>	AllStatpoint { get{ return allStatPoint;} }
	
	/// <summary>
	/// Returns the live array, not a copy, so writes through it change the equipped set. A
	/// reference cached before LoadEquipmentRecord runs points at the old array.
	/// </summary>
	public static Props[] Equipment { get { return currEquipment;} }
	
	/// <summary>
	/// Fills the icon field of each occupied slot from Resource.GetIcon, keyed by strIcon.
	/// FreeEquipmentIcon releases the same keys.
	/// </summary>
	public static void LoadEquipmentIcon()
	{
		for(int i=0;i<Equipment.Length;++i)
		{
			if(Equipment[i] == null)
				continue;
			Equipment[i].icon = Resource.GetIcon(Equipment[i].strIcon);
		}
	}
	
	/// <summary>
	/// Releases icons through Resource.FreeIcon by strIcon for each occupied slot. It does not
	/// clear the icon field on the Props.
	/// </summary>
	public static void FreeEquipmentIcon()
	{
		for(int i=0;i<Equipment.Length;++i)
		{
			if(Equipment[i]== null)
				continue;
			Resource.FreeIcon(Equipment[i].strIcon);
		}
	}
	
	public static bool	IsInFuben { get { return isInFuben; } set { isInFuben = value; } }
	
	#region	角色管理
	/// <summary>
	/// Starts a new game from the first template. It gives the initial props, equipment and chapter
	/// state, and sets the starting stat points from the level row. Skill tree activation is
	/// checked before InitPlayersData, so that attributes see the active skills. Reward tasks are
	/// set up last.
	/// </summary>
	public void CreateRecord()
	{
		isInFuben = false;
		currRecord = new Record();
		currRecord.currPlayer = allCreatePlayer[0];
		currPlayer = currRecord.currPlayer;
		
		currPlayer.CreateInitProps();
		// currEquipment is passed by ref, so CreateInitEquipment may fill the slots or replace the
		// array.
		currPlayer.CreateInitEquipment(ref currEquipment);

		currPlayer.CreateChapterState();
		
		// Falls back to 1 point when the starting level has no row. For example, a level-1 start
		// with a row of iStatpoint 3 gives 3.
		currRecord.Statpoint = 1;
		if(playerLevelData.ContainsKey(currPlayer.Level))
			currRecord.Statpoint = playerLevelData[currPlayer.Level].iStatpoint;
		SkillManager.CheckSkillTreeActive();
		InitPlayersData();
		RewardManager.InitRecordTask();
	}
	
	/// <summary>
	/// Returns currPlayer's own hadSkills list, so callers that change it change the player's
	/// skills.
	/// </summary>
	public static List<SkillItem> CurrSkillList{ get{ return currPlayer.hadSkills;}}

	/// <summary>
	/// Sends an add notification for each active potion. It does nothing when no listener is
	/// attached or no potion is active.
	/// </summary>
	public void CheckCurrPotition()
	{
		if(currPotion != null && onSpecialMedicine != null)
		{
			foreach(KeyValuePair<ESundriesType, Props> pair in currPotion)
			{
				onSpecialMedicine(true, pair.Value);
			}
		}
	}
	
	/// <summary>
	/// The reset potion does not take effect here. It opens a confirmation dialog carrying
	/// comsumeType and price, and returns false. Any other type is stored and announced to
	/// listeners, then charged through PropsManager, and the method returns true. The label passed
	/// for the charge depends only on whether the type is EExtraExp.
	/// </summary>
	public bool BuySpecialMedicine(Props prop, int comsumeType, int price)
	{
		ESundriesType type = (ESundriesType)prop.iSmallType;
		if(type == ESundriesType.EResetStation)
		{
			Control.guiManager.OpenGUI(new QuestionGUI(
				S._("技能重置药水将重置技能属性点\n是否确定饮用？"),
				new ResetStatpointQuestion(comsumeType, price)));
			return false;
		}
		else
		{
			// If a potion of this type is already active, Add throws before the listener call and
			// before the charge.
			currPotion.Add(type, prop);
			if(onSpecialMedicine != null)
				onSpecialMedicine(true, prop);
			PropsManager.HandleUsePropsByTemplateId(comsumeType, price, 
				type == ESundriesType.EExtraExp? S._("经验加成药水"):S._("黄金加成药水"));
			return true;
		}
	}
	/// <summary>
	/// iFirParm is in thousandths. For example, 500 gives 0.5, and a type with no active potion
	/// gives 0.
	/// </summary>
	public float SpecilMedicineEffect(ESundriesType func)
	{
		if(currPotion != null && currPotion.ContainsKey(func))
		{
			return currPotion[func].iFirParm *0.001f;
		}
		return 0;
	}
	public bool ExistSpecialMedicine(ESundriesType func)
	{
		if(currPotion != null && currPotion.ContainsKey(func))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Appends the skill to hadSkills and registers matching SkillData on currPlayerUnit, so the
	/// unit must already exist. It then loads the skill visuals and recomputes attributes, so that
	/// passive skill bonuses count. Inside a run, a bigType 0 skill with smallType 2 goes to the
	/// consumable bar, and any other bigType attaches its passive element to the unit.
	/// </summary>
	public void LearnSkill(int skill)
	{
		SkillItem item = new SkillItem(skill, 0);
		currPlayer.hadSkills.Add(item);
		
		SkillData skill_data = new SkillData();
		skill_data.iBaseSkillId = skill;
		skill_data.iCostEnergy = item.Comsume;
		// The position equals the skill's index in hadSkills, which is the same rule
		// InitFightSkillData uses when it rebuilds the list.
		skill_data.iPos = currPlayer.hadSkills.Count - 1;
		skill_data.fColdTime = item.fColdTime;
		skill_data.skillType = item.smallType;
		FightManager.Instance.GetSkillRange(skill_data.iBaseSkillId, ref skill_data.fMinAttackRange, ref skill_data.fMaxAttackRange);
		currPlayerUnit.AddSkillData(skill_data);
		
		Control.skillManager.LoadSkillVisual(skill, EAssetReleaseOpportunity.EFreeScene);
		CalcPlayersAttr(ref currPlayer);
		
		if(IsInFuben)
		{
			if(item.bigType == 0)
			{
				if(item.smallType == 2)
					UIFubenInfoItem.canEquipPropsItem.AddNewConsume(new UICanEquipPropsItem.Consumable(item));	
			}
			else
			{
				SkillManager.AttackPassivityElem(currPlayerUnit, skill_data.iBaseSkillId);
			}
		}
	}
	
	/// <summary>
	/// Removes only the first entry with a matching iId. It does not touch the unit's SkillData or
	/// recompute attributes.
	/// </summary>
	public void RemoveSkill(int skill)
	{
		if(currPlayer.hadSkills.Count >0)
		{
			for(int i=0;i<currPlayer.hadSkills.Count;++i)
			{
				if(currPlayer.hadSkills[i].iId == skill)
				{
					currPlayer.hadSkills.RemoveAt(i);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the unit's skill data from hadSkills. Skills with a negative iState are skipped,
	/// but iPos still uses the list index, so positions can have gaps: a skipped skill at index 1
	/// leaves positions 0 and 2. Skills with a nonzero bigType also attach their passive element.
	/// </summary>
	public void InitFightSkillData()
	{
		if(currPlayerUnit == null)
			return;
		currPlayerUnit.ResetSkillData();
		for(int i=0;i<currPlayer.hadSkills.Count;++i)
		{
			if(currPlayer.hadSkills[i].iState < 0)
				continue;
			SkillData skill_data = new SkillData();
			skill_data.iBaseSkillId = currPlayer.hadSkills[i].iId;
			skill_data.iPos = i;
			skill_data.skillType = currPlayer.hadSkills[i].smallType;
			skill_data.iCostEnergy = currPlayer.hadSkills[i].Comsume;
			skill_data.fColdTime = currPlayer.hadSkills[i].fColdTime;
			FightManager.Instance.GetSkillRange(skill_data.iBaseSkillId, ref skill_data.fMinAttackRange, ref skill_data.fMaxAttackRange);
			currPlayerUnit.AddSkillData(skill_data);
			
			if(currPlayer.hadSkills[i].bigType == 0)
				continue;
			SkillManager.AttackPassivityElem(currPlayerUnit, skill_data.iBaseSkillId);
		}
	}
	
	// 计算玩家属性(包括技能天赋所有东西)	
	public bool InitPlayersData()
	{
		// Recomputes without the real-value bands and always reports success.
		CalcPlayersAttr(ref currPlayer);
		return true;
	}
	
	/// <summary>
	/// Runs the same first stages as CalcPlayersAttr: the level base, then equipment, then runes.
	/// It adds no stat points, skill bonuses or bands, and does not copy to the fight component.
	/// </summary>
	public void CalcPlayerAttrWithoutAddition(ref Player target_player)
	{
		ReadPlayerLevelAttr(ref target_player);
		Dictionary<EnumAttrType, int> final_attr = new Dictionary<EnumAttrType,int>();
		CalcuAllEquipmentAttribute(ref final_attr, ref target_player);
		CalcuRuneAttribute(ref final_attr, target_player);
		
		foreach(var pair in final_attr)
			ModifyPlayerAttrByAdd(pair.Key, pair.Value, ref target_player);
	}
	
	/// <summary>
	/// The order matters. ReadPlayerLevelAttr first overwrites the stats with the level row, so
	/// repeated calls do not compound. Flat equipment and rune totals are added next. Stat point
	/// ratios then scale the flat totals, and skill bonuses come after that. With real set, Dodge
	/// and Crit are scaled by their bands. The result is finally pushed to the fight component.
	/// </summary>
	public void CalcPlayersAttr(ref Player target_player, bool real = false)
	{
		ReadPlayerLevelAttr(ref target_player);
		
		// Equipment and runes are summed per type before being applied. For example, a weapon
		// giving iAttack +10 and a rune giving iAttack +5 produce one entry of 15.
		Dictionary<EnumAttrType, int> final_attr = new Dictionary<EnumAttrType,int>();
		CalcuAllEquipmentAttribute(ref final_attr, ref target_player);
		CalcuRuneAttribute(ref final_attr, target_player);
		
		foreach(var pair in final_attr)
			ModifyPlayerAttrByAdd(pair.Key, pair.Value, ref target_player);
		
		CalcuStarPointAddition(ref target_player);
		CalcuSkillAddition(ref target_player, target_player.hadSkills);
		
		// Both band bounds are exclusive, and only the first matching band applies. With a band of
		// min 100, max 200 and addition 200, Dodge 150 becomes (int)(150*1.2) = 180. Dodge exactly
		// 100 or 200 matches no band.
		if(real && allAttrToReal != null)
		{
			foreach(var pair in allAttrToReal)
			{
				switch(pair.Key)
				{
				case EnumAttrType.iDodge:
					for(int i=0;i<pair.Value.Count;i++)
					{
						if(pair.Value[i].iMinValue < target_player.Dodge && pair.Value[i].iMaxValue > target_player.Dodge)
						{
							target_player.Dodge = (int)(target_player.Dodge * (1 + pair.Value[i].iAdditionValue *0.001f));
							break;
						}
					}
					break;
				case EnumAttrType.iCrit:
					for(int i=0;i<pair.Value.Count;i++)
					{
						if(pair.Value[i].iMinValue < target_player.Crit && pair.Value[i].iMaxValue > target_player.Crit)
						{
							target_player.Crit = (int)(target_player.Crit * (1 + pair.Value[i].iAdditionValue *0.001f));
							break;
						}
					}
					break;
				}
			}
		}
		
		CopyAttrToFightAttr();
	}
	
	/// <summary>
	/// Skills with bigType 0 add nothing here. Each other skill's bonus comes from
	/// SkillManager.CalcuSkillAddition.
	/// </summary>
	public void CalcuSkillAddition(ref Player player, List<SkillItem> hadSkills)
	{
		if(hadSkills != null)
		{
			for(int i=0;i<hadSkills.Count;++i)
			{
				if(hadSkills[i].bigType == 0)
					continue;
				SkillManager.CalcuSkillAddition(ref player, hadSkills[i].iId);
			}
		}
	}
	
	/// <summary>
	/// Stat points with a positive CurrLevel apply in list order, EAdd as a flat amount and ERatio
	/// in thousandths. Order therefore matters. A ratio of 100 applied to Defense 50 gives 55, and
	/// a later flat +10 makes 65, whereas applying the +10 first would give 66.
	/// </summary>
	public void CalcuStarPointAddition(ref Player player)
	{
		if(allStatPoint != null)
		{
			for(int i=0;i<allStatPoint.Count;++i)
			{
				if(allStatPoint[i].CurrLevel <= 0)
					continue;
				switch(allStatPoint[i].affectFlag)
				{
				case EAffectType.EAdd:
					ModifyPlayerAttrByAdd(allStatPoint[i].affectAttr,allStatPoint[i].CurrAffectValue, ref  player);
					break;
				case EAffectType.ERatio:
					ModifyPlayerAttrByRatio(allStatPoint[i].affectAttr,allStatPoint[i].CurrAffectValue, ref  player);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Counts the runes already kept in currRune plus the ones gathered in the current run in
	/// TempRecord.toAddRune. BackToTown merges the second set into the first when saving.
	/// </summary>
	private void CalcuRuneAttribute(ref Dictionary<EnumAttrType, int> attrs, Player player)
	{
		if(player.currRune != null && player.currRune.Count > 0)
		{
			foreach(var pair in player.currRune)
				ChapterManager.CalcRuneAffectAttr(ref attrs, pair.Key, pair.Value);
		}
		if(TempRecord.toAddRune.Count > 0)
		{
			foreach(var pair in TempRecord.toAddRune)
				ChapterManager.CalcRuneAffectAttr(ref attrs, pair.Key, pair.Value);
		}
	}
	
	/// <summary>
	/// Raises the stat point by one level, charges one point against its skill type, and recomputes
	/// with the real-value bands.
	/// </summary>
	public void AddStatpont(StatPoint statpoint)
	{
		statpoint.CurrLevel ++;
		currRecord.HandleUseStatpoint(statpoint.affectSkillType, 1);
		CalcPlayersAttr(ref currPlayer, true);
		CopyAttrToFightAttr();
	}
	/// <summary>
	/// Applies the rune's flat values to currPlayer at once and shows them in a tip. It also counts
	/// the rune in TempRecord.toAddRune, so the next full recalculation reproduces the bonus
	/// through CalcuRuneAttribute. affactValue is read at the same index as affactAttr.
	/// </summary>
	public void AddRune(Rune rune)
	{
		string add = string.Empty;
		for(int i=0;i<rune.affactAttr.Length;++i)
		{
			add += string.Format("{0} +{1}"
				, Attr.AttrName(rune.affactAttr[i])
				, rune.affactValue[i]);
			ModifyPlayerAttrByAdd(rune.affactAttr[i], rune.affactValue[i], ref currPlayer);
		}
		Control.guiManager.OpenGUI(new TipsInfoGUI(2, add));
		CopyAttrToFightAttr();
		if(TempRecord.toAddRune.ContainsKey(rune.iId))
		{
			TempRecord.toAddRune[rune.iId] ++;
		}
		else
			TempRecord.toAddRune.Add(rune.iId, 1);
	}

	/// <summary>
	/// First restores the default cloth, head and weapon models and puts the template's original
	/// skill in hadSkills[0]. Each occupied slot then adds its attributes, and weapon, headwear and
	/// clothes swap their model. An unequipped weapon therefore falls back to the defaults, and
	/// removed items leave nothing behind.
	/// </summary>
	private void CalcuAllEquipmentAttribute(ref Dictionary<EnumAttrType, int> attrs, ref Player target)
	{
		if(currEquipment == null)
			return;
		
		// 装备基础配置
		CharacterDownloader.ModifyCharacterElement(ref target.elements, allCreatePlayer[0].strOrigionCloth,
			Color.white, string.Empty);
		CharacterDownloader.ModifyCharacterElement(ref target.elements, allCreatePlayer[0].strOrigionHead,
			Color.white, string.Empty);
		CharacterDownloader.ModifyCharacterElement(ref target.elements, allCreatePlayer[0].strOrigionWeapon,
			Color.white, string.Empty);

		if(target.hadSkills != null && target.hadSkills.Count > 0)
			target.hadSkills[0] = new SkillItem(allCreatePlayer[0].iOrigionSkill, 0);
		else
			target.hadSkills.Add(new SkillItem(allCreatePlayer[0].iOrigionSkill, 0));
		
		// 装备当前配置
		for(int i=0;i<currEquipment.Length;++i)
		{
			if(currEquipment[i] == null) continue;
			
			CalcuEquipmentAttributeChange(ref attrs, currEquipment[i], true);
			switch((EEquipmentType)currEquipment[i].iSmallType)
			{
			case EEquipmentType.EWeapon:
			case EEquipmentType.EHeadwear:
			case EEquipmentType.EClothes:
				CharacterDownloader.ModifyCharacterElement(ref target.elements, currEquipment[i].strModel,
					Color.white, string.Empty);

				// For slot 0, the item's iFirParm is a skill id that replaces hadSkills[0], the
				// same slot that holds the template's original skill.
				if(currEquipment[i].iSmallType == 0)
					target.hadSkills[0] = new SkillItem(currEquipment[i].iFirParm, 0);
				break;
			}
		}
	}
	
	/// <summary>
	/// Adds, or subtracts when add is false, every main and assist attribute and the single enchant
	/// attribute of one item into attrs. A null group is skipped.
	/// </summary>
	public void CalcuEquipmentAttributeChange(ref Dictionary<EnumAttrType, int> attrs,Props equip, bool add = true)
	{
		if(equip.mainAttr != null)
		{
			for(int i=0;i<equip.mainAttr.Length;++i)
			{
				CalcuEquipmentAttributeChange(ref attrs, equip.mainAttr[i].Type, equip.mainAttr[i].iValue, add);
			}
		}
		if(equip.assistAttr !=null)
		{
			for(int i=0;i<equip.assistAttr.Length;++i)
			{
				CalcuEquipmentAttributeChange(ref attrs, equip.assistAttr[i].Type, equip.assistAttr[i].iValue, add);
			}
		}
		if(equip.enchantAttr != null)
		{
			CalcuEquipmentAttributeChange(ref attrs, equip.enchantAttr.Type, equip.enchantAttr.iValue, add);
		}
	}
	/// <summary>
	/// Accumulates one value per type. For example, attrs with iDefense 20 plus a value of 5 and
	/// add=false gives 15, and a new type starts at +value or -value.
	/// </summary>
	private void CalcuEquipmentAttributeChange(ref Dictionary<EnumAttrType, int> attrs,EnumAttrType Type, int value, bool add = true)
	{
		if(attrs.ContainsKey(Type))
		{
			attrs[Type] = attrs[Type] + (add?value:-value);
		}
		else
			attrs.Add(Type, add ? value:-value);
	}
	
	/// <summary>
	/// Overwrites the base stats with the row for pl.Level. When the level has no row, pl is left
	/// unchanged.
	/// </summary>
	private void ReadPlayerLevelAttr(ref Player pl, bool fuben = false)
	{
		if(playerLevelData != null && playerLevelData.ContainsKey(pl.Level))
		{
			LevelUpData data = playerLevelData[pl.Level];
			pl.UpdateExperience = data.iUpdateExperience;
			// At or beyond the top level, -1 tells ModifyExp and the experience listener that no
			// further level exists.
			if(pl.Level >= iMaxPlayerLevel)
				pl.UpdateExperience = -1;
			pl.MaxHP = data.iMaxHp;
			pl.MaxEnergy = data.iMaxEnergy;
			pl.MinAttack = data.iMinAttack;
			pl.MaxAttack = data.iMaxAttack;
			pl.Defense = data.iDefense;
			pl.Magic = data.iMagic;
			pl.Crit = data.iCrit;
			pl.Dodge = data.iDodge;
			pl.RecoveryHP = data.fRecoveryHp;
			pl.RecoveryEnergy = data.fRecoveryEnergy;
			pl.ExtraGold = data.iExtraGold;
			pl.ExtraExp = data.iExtraExp;
			pl.Penetrate = data.iPenetrate;
			pl.Lucky = data.iLucky;
			pl.CritHurtRate = data.fCritHurtRate;
			pl.MoveSpeed = data.fMoveSpeed;
			
			pl.MitigationRating = data.iMitigationRating;
			pl.MetallicityAttack = data.iMetallicityAttack;
			pl.FireAttack = data.iFireAttack;
			pl.AirresAttack = data.iAirresAttack;
			pl.WoodAttack = data.iWoodAttack;
			pl.SoilAttack = data.iSoilAttack;
			pl.MetallicityDefense = data.iMetallicityDefense;
			pl.FireDefense = data.iFireDefense;
			pl.AirresDefense = data.iAirresDefense;
			pl.WoodDefense = data.iWoodDefense;
			pl.SoilDefense = data.iSoilDefense;

			// These two are not taken from the table. Every recalculation starts them at 2000 and
			// 0.
			pl.WeaknessRate = 2000;
			pl.AttackInterval = 0;
		}
	}

	// 加载玩家数据
	public void LoadPlayerData(bool had_record)
	{
		// Actors are read first, then level rows, then stat points, then real-value bands.
		// had_record decides whether saved stat point levels are applied.
		LoadAllActorDataFromDat();
		LoadActorLevelDataFromDat();
		LoadStatPointDataFromDat(had_record);
		LoadActorRealAttrDataFromDat();
	}
	
	// 读取玩家档案
	public void LoadRecordData()
	{
		// Rebuilds the record from the first template and then lets Record.LoadRecord restore its
		// own data. PLAYER_ATTR_DATA holds "actorId,level,experience" as written by
		// SavePlayerAttrData. Only the level and experience fields are read back.
		currRecord = new Record();
		currRecord.currPlayer = allCreatePlayer[0];
		currPlayer = currRecord.currPlayer;
		currRecord.LoadRecord();
		string attr = PlayerPrefs.GetString(RecordId.PLAYER_ATTR_DATA);
		if(attr != null && attr != string.Empty)
		{
			string[] details = attr.Split(new char[]{','});
			if(details != null)
			{
				currPlayer.Level = int.Parse(details[1]);
				currPlayer.CurExperience = int.Parse(details[2]);
			}
		}
		// Resume mode is on only when the key exists and holds 1. It then loads TempRecord and
		// takes equipment from the temporary key instead of the normal one.
		Control.isHadExistFuben = PlayerPrefs.HasKey(RecordId.EXIST_CONTINUE_CHAPTER)
			 && PlayerPrefs.GetInt(RecordId.EXIST_CONTINUE_CHAPTER) == 1;
	
		if(Control.isHadExistFuben)
			TempRecord.Load();
		
		LoadEquipmentRecord(Control.isHadExistFuben);
		LoadPotionRecord();
		LoadRuneRecord();
		PropsManager.InitHadProps();
		InventoryGUI.LoadRecord();
		SkillManager.LoadSkillRecord();
	}
	
	#region		dat加载管理	
	
	/// <summary>
	/// Reads a short count followed by records whose field order must match the file exactly. An
	/// exception is logged and leaves allCreatePlayer as it was, because the array is assigned only
	/// after the loop. The file is closed either way.
	/// </summary>
	void LoadAllActorDataFromDat()
	{
		FileIO file = new FileIO("ti_chuangjian_juese.dat", true);
		if(file.CheckFile())
		{
			try
			{
				List<Player> list = new List<Player>();
				int num = file.GetShort();
				Debug.Log("ti_chuangjian_juese = "+num);
				for(int i = 0;i < num; ++i)
				{
					Player tempPlayer = new Player();
					tempPlayer.iActorId = file.GetInt();
					// This short is read and discarded to keep the stream aligned.
					file.GetShort();
					tempPlayer.strName = file.GetString();
					tempPlayer.strPhoto = Resource.GetResourceName(file.GetInt());
					tempPlayer.strBaseModel = Resource.GetResourceName(file.GetInt());
					tempPlayer.elements = new Dictionary<string, CharacterElement>();
					tempPlayer.strOrigionHead = Resource.GetResourceName(file.GetInt());
					tempPlayer.strOrigionCloth = Resource.GetResourceName(file.GetInt());
					tempPlayer.strOrigionWeapon = Resource.GetResourceName(file.GetInt());
					
					CharacterDownloader.ModifyCharacterElement(ref tempPlayer.elements, tempPlayer.strOrigionHead,
						Color.white, string.Empty);
					CharacterDownloader.ModifyCharacterElement(ref tempPlayer.elements, tempPlayer.strOrigionCloth,
						Color.white, string.Empty);
					CharacterDownloader.ModifyCharacterElement(ref tempPlayer.elements, tempPlayer.strOrigionWeapon,
						Color.white, string.Empty);
					tempPlayer.Level = file.GetByte();
					tempPlayer.fScale = file.GetFloat();
					tempPlayer.iOrigionSkill = file.GetInt();
					
					// Seeds hadSkills[0] with the original skill, the slot that weapon handling
					// later replaces.
					tempPlayer.hadSkills.Add(new SkillItem(tempPlayer.iOrigionSkill, 0));
					tempPlayer.InitPropData(file.GetString());
					tempPlayer.strInitEquip = file.GetString();
					tempPlayer.InitChapterState(file.GetString());
					
					// The spawn position and camera setting are written to Control once per
					// record, so with several records the last one's values remain.
					Control.InitBornPos = Utils.Str2Vector3(file.GetString());
					Control.InitCameraInfo = Chapter.GeneralCameralSetting(file.GetString());
					// Three strings are read and dropped to move past the rest of the record.
					file.GetString();
					file.GetString();
					file.GetString();		
					list.Add(tempPlayer);
				}
				allCreatePlayer = list.ToArray();
			}
			catch(Exception e)
			{
				Debug.Log(e.ToString());
			}
			file.Close();
		}
	}
	
	/// <summary>
	/// Reads a short count followed by one row of ints per level, in file column order. Wood is
	/// read before airres and fire, so reordering these reads would shift every later field. A
	/// repeated iLevel makes Add throw, and the catch then stops the load, leaving the rows read so
	/// far.
	/// </summary>
	void LoadActorLevelDataFromDat()
	{
		FileIO file = new FileIO("ti_juese_dengji.dat", true);
		if(file.CheckFile())
		{
			try
			{
				playerLevelData = new Dictionary<int, LevelUpData>();
				int num = file.GetShort();
				Debug.Log("ti_juese_dengji = "+num);
				for(int i = 0;i < num; ++i)
				{
					LevelUpData newlevel = new LevelUpData();
					newlevel.iLevel = file.GetInt();              
				    newlevel.iMaxHp = file.GetInt();               
				    newlevel.iMaxEnergy = file.GetInt();          
				    newlevel.iMinAttack = file.GetInt();           
				    newlevel.iMaxAttack = file.GetInt();          
				    newlevel.iDefense = file.GetInt();             
				    newlevel.iMagic = file.GetInt();               
				    newlevel.iCrit = file.GetInt();                
				    newlevel.iDodge = file.GetInt();                
				    newlevel.fRecoveryHp = file.GetInt();        
				    newlevel.fRecoveryEnergy = file.GetInt();     
				    newlevel.iExtraGold = file.GetInt();           
				    newlevel.iExtraExp = file.GetInt();             
				    newlevel.iPenetrate = file.GetInt();            
				    newlevel.iLucky = file.GetInt();                
				    newlevel.fCritHurtRate = file.GetInt();       
				    newlevel.fMoveSpeed = file.GetInt();          
					
					newlevel.iMitigationRating = file.GetInt();     
				    newlevel.iMetallicityAttack = file.GetInt(); 
				    newlevel.iWoodAttack = file.GetInt();        
				    newlevel.iAirresAttack = file.GetInt();   
				    newlevel.iFireAttack = file.GetInt();     
				    newlevel.iSoilAttack = file.GetInt();     
				    newlevel.iMetallicityDefense = file.GetInt();
				    newlevel.iWoodDefense = file.GetInt();    
				    newlevel.iAirresDefense = file.GetInt();  
				    newlevel.iFireDefense = file.GetInt();    
				    newlevel.iSoilDefense = file.GetInt();    
					
					newlevel.iStatpoint = file.GetInt();
				    newlevel.iUpdateExperience = file.GetInt();     
					playerLevelData.Add(newlevel.iLevel, newlevel);
					
					// Keeps the running maximum. The field is never reset, so a later reload
					// cannot lower it.
					if(iMaxPlayerLevel <= newlevel.iLevel)
						iMaxPlayerLevel = newlevel.iLevel;
				}
			}
			catch(Exception e)
			{
				Debug.LogError(e.ToString());
			}
			file.Close();
		}
	}
	
	/// <summary>
	/// Restores saved levels from "id,level|id,level" as written by SaveStatPointData, then reads
	/// the stat point table. An entry that fails to parse, or repeats an id, is skipped by its own
	/// catch, so one bad entry does not drop the others.
	/// </summary>
	void LoadStatPointDataFromDat(bool had_record)
	{
		Dictionary<int, int> record_data = new Dictionary<int,int>();
		if(had_record)
		{
			string str = PlayerPrefs.GetString(RecordId.STATPOINT_STATE);
			// When the key is missing, GetString returns an empty string. Split then gives a
			// single empty entry, whose int.Parse fails inside the per-entry catch.
			if(str != null)
			{
				string[] array = str.Split(new char[]{'|'});
				string[] result = null;
				if(array != null && array.Length >0)
				{
					int id, level;
					foreach(string element in array)
					{
						try
						{
							result = element.Split(new char[]{','});
							id = int.Parse(result[0]);
							level = int.Parse(result[1]);
							record_data.Add(id, level);
						}
						catch(Exception e){
						}
					}
				}
			}
		}
		
		FileIO file = new FileIO("ti_juese_jiacheng.dat", true);
		if(file.CheckFile())
		{
			try
			{
				allStatPoint = new List<StatPoint>();
				int num = file.GetShort();
				Debug.Log("ti_juese_jiacheng = "+num);
				for(int i = 0;i < num; ++i)
				{
					StatPoint stat = new StatPoint();
					stat.iId = file.GetInt();
					stat.strName = file.GetString();
					stat.iStartLevel = file.GetShort();
					stat.iMaxLevel = file.GetShort();
					stat.affectAttr = (EnumAttrType)file.GetShort();
					stat.affectFlag = (EAffectType)file.GetByte();
					stat.InitAffectValue(file.GetString());
					
					stat.affectSkillType = file.GetByte();
					stat.iAddPoint = file.GetInt();
					stat.strDes = file.GetString();
					
					// A stat point with no saved entry keeps the CurrLevel that StatPoint starts
					// with.
					if(record_data.ContainsKey(stat.iId))
						stat.CurrLevel = record_data[stat.iId];
					
					allStatPoint.Add(stat);
				}
			}
			catch(Exception e)
			{
				Debug.LogError(e.ToString());
			}
			file.Close();
		}
	}
	
	/// <summary>
	/// Each row gives a type and a min/max band with an addition in thousandths. Rows of the same
	/// type are appended to one list in file order, and CalcPlayersAttr uses the first matching
	/// band.
	/// </summary>
	void LoadActorRealAttrDataFromDat()
	{
		FileIO file = new FileIO("ti_shiji_shuxing.dat", true);
		if(file.CheckFile())
		{
			try
			{
				allAttrToReal = new Dictionary<EnumAttrType, List<AttrToReal>>();
				int num = file.GetShort();
				Debug.Log("ti_shiji_shuxing = "+num);
				for(int i = 0;i < num; ++i)
				{
					AttrToReal att = new AttrToReal();
					att.Type = (EnumAttrType)file.GetShort();
					att.iMinValue = file.GetInt();
					att.iMaxValue = file.GetInt();
					att.iAdditionValue = file.GetInt();
					
					if(!allAttrToReal.ContainsKey(att.Type))
						allAttrToReal.Add(att.Type, new List<AttrToReal>());
					allAttrToReal[att.Type].Add(att);
				}
			}
			catch(Exception e)
			{
				Debug.LogError(e.ToString());
			}
			file.Close();
		}
	}
	#endregion
	// 保存游戏
	public bool	SaveAllPlayerData()
	{
		// With no record nothing is written, but true is still returned.
		if(!Control.isHadRecord)
		{
			Debuger.Log("SaveAllPlayerData ====== NOT record");
			return true;
		}
		Debuger.Log("SaveAllPlayerData");
		
		#region	玩家属性
			// Each subsystem writes its own keys first. PlayerPrefs.Save below then flushes them
			// together.
			SavePlayerAttrData();
			SkillManager.SavePlayerSkillData();
			
			PropsManager.SaveHadProp();
			InventoryGUI.SaveData();
			
			SavePotionData();
			SaveRuneData();
			SaveStatPointData();
			
			ChapterManager.SaveChapterState();
			AdGUI.SaveRecord();
			
			MyGuideManager.SaveGuideState();
			RewardManager.SaveData();
			EquipStoreGUI.SaveData();
			StoreManager.SaveHadStore();
			UIFubenInfoItem.SaveData();
		#endregion
		PlayerPrefs.Save();
		
		return true;
	}
	
	/// <summary>
	/// Writes the occupied slots as "|"-joined strings from PropsManager.GenerateEquipmentString.
	/// temp selects TEMP_RECORD_EQUIPMENT, which LoadRecordData reads when resuming and BackToTown
	/// reads when rolling back. SaveAllPlayerData does not call this directly.
	/// </summary>
	public void	SaveEquipmentData(bool temp= false)
	{
		if(currEquipment == null)
		{
			return;
		}
		
		string equip = string.Empty;
		for(int i=0;i<currEquipment.Length;i++)
		{
			if(currEquipment[i] == null)
				continue;
			// The separator only goes between entries. For example, two items give "A|B" and one
			// item gives "A".
			if(equip != string.Empty) equip +="|";
			equip = string.Format("{0}{1}", equip,PropsManager.GenerateEquipmentString(currEquipment[i]));
		}
		if(temp)
			PlayerPrefs.SetString(RecordId.TEMP_RECORD_EQUIPMENT, equip);
		else
			PlayerPrefs.SetString(RecordId.EQUIPMENT_STATE, equip);
	}
	
	/// <summary>
	/// Writes "type,templateId|..." in the format LoadPotionRecord parses, with the type as its
	/// enum integer.
	/// </summary>
	void SavePotionData()
	{
		if(currPotion == null)
		{
			return;
		}
		
		string stradd = string.Empty;
		foreach(KeyValuePair<ESundriesType, Props> pair in currPotion)
		{
			if(stradd != string.Empty)
				stradd +="|";
			stradd = string.Format("{0}{1}",stradd,string.Format("{0},{1}", (int)pair.Key, pair.Value.iTempleteId));
		}
		PlayerPrefs.SetString(RecordId.POTION_STATE, stradd);
	}
	
	/// <summary>
	/// Writes "runeId,count|..." in the format LoadRuneRecord parses.
	/// </summary>
	void SaveRuneData()
	{
		if(currPlayer.currRune == null)
		{
			return;
		}

		string stradd = string.Empty;
		foreach(KeyValuePair<int,int> pair in currPlayer.currRune)
		{
			if(stradd != string.Empty)
				stradd +="|";
			stradd = string.Format("{0}{1}",stradd,string.Format("{0},{1}", pair.Key, pair.Value));
		}
		PlayerPrefs.SetString(RecordId.RUNE_STATE, stradd);
	}
	
	/// <summary>
	/// Refunds one point per spent level. For example, stat points at levels 3 and 2 return 5
	/// points and go back to 0. Usage records, skills and the saved usage key are then cleared, the
	/// UI is told to show points, and attributes are recomputed with bands.
	/// </summary>
	public void ResetStatpointData()
	{
		for(int i=0;i<allStatPoint.Count;++i)
		{
			if(allStatPoint[i].CurrLevel > 0)
			{
				currRecord.Statpoint += allStatPoint[i].CurrLevel;
				allStatPoint[i].CurrLevel = 0;
			}
		}
		currRecord.ResetStatpointUse();
		SkillManager.ResetSkill();
		PlayerPrefs.DeleteKey(RecordId.PLAYER_USED_STATPOINT);
		currRecord.toShowGetStatpoint = true;
		Control.mainGUI.CheckStatpointState();
		
		CalcPlayersAttr(ref currPlayer, true);
	}
	
	/// <summary>
	/// Only levels above 0 are written, so untouched stat points are left out, and an empty string
	/// means none are raised.
	/// </summary>
	public static void SaveStatPointData()
	{
		if(allStatPoint==null)
			return;
		string str = string.Empty;
		for(int i=0;i<allStatPoint.Count;++i)
		{
			if(allStatPoint[i].CurrLevel > 0)
			{
				if(str != string.Empty)
					str +="|";
				str += string.Format("{0},{1}", 
					allStatPoint[i].iId
					,allStatPoint[i].CurrLevel);
			}
		}
		PlayerPrefs.SetString(RecordId.STATPOINT_STATE, str);
	}

	// 装备
	public void LoadEquipmentRecord(bool temp_record = false)
	{
		// Starts from an empty array, so slots missing from the save end up empty. Each '|' entry
		// is split on '#' and rebuilt by PropsManager, then placed by its iSmallType. Any
		// exception skips only that entry.
		currEquipment = new Props[MAX_EQUIPMENT_COUNT];
		string str = PlayerPrefs.GetString(temp_record?RecordId.TEMP_RECORD_EQUIPMENT:RecordId.EQUIPMENT_STATE);
		if(str != null)
		{
			string[] array = str.Split(new char[]{'|'});
			if(array != null && array.Length >0)
			{
				Props prop = null;
				foreach(string element in array)
				{
					try
					{
						prop = PropsManager.GeneralEquipmentByRecord(element.Split(new char[]{'#'}));
						prop.hadEquipment = true;
						if(prop != null)
						{
							currEquipment[prop.iSmallType] = prop;
							CharacterDownloader.ModifyCharacterElement(ref currPlayer.elements, prop.strModel,
								Color.white, string.Empty);
							// Slot 0 swaps the basic skill, as in CalcuAllEquipmentAttribute.
							if(prop.iSmallType == 0)
								currPlayer.hadSkills[0] = new SkillItem(prop.iFirParm, 0);
						}
					}
					catch(Exception e){}
				}
			}
		}
	}
	
	/// <summary>
	/// Adds to the existing potion dictionary. An entry whose type is already present, or that
	/// fails to parse, is skipped by the catch.
	/// </summary>
	void LoadPotionRecord()
	{
		string str = PlayerPrefs.GetString(RecordId.POTION_STATE);
		if(str != null)
		{
			string[] array = str.Split(new char[]{'|'});
			if(array != null && array.Length >0)
			{
				string[] result = null;
				foreach(string element in array)
				{
					result = element.Split(new char[]{','});
					try
					{
						currPotion.Add((ESundriesType)int.Parse(result[0]), 
							PropsManager.CreateProps(int.Parse(result[1])));
					}
					catch(Exception e){}
				}
			}
		}
	}
	
	/// <summary>
	/// Adds to currPlayer.currRune. A repeated rune id or a malformed entry is skipped by the
	/// catch.
	/// </summary>
	void LoadRuneRecord()
	{
		string str = PlayerPrefs.GetString(RecordId.RUNE_STATE);
		if(str != null)
		{
			string[] array = str.Split(new char[]{'|'});
			string[] result = null;
			if(array != null && array.Length >0)
			{
				int rune, level;
				foreach(string element in array)
				{
					try
					{
						result = element.Split(new char[]{','});
						rune = int.Parse(result[0]);
						level = int.Parse(result[1]);
						currPlayer.currRune.Add(rune, level);
					}catch(Exception e){}
				}
			}
		}
	}
	
	/// <summary>
	/// Needs a record. It saves the record, then "actorId,level,experience", then the resume state.
	/// </summary>
	public void SavePlayerAttrData()
	{
		if(!Control.isHadRecord || currRecord == null)
		{
			return;
		}
		
		currRecord.Save();
		PlayerPrefs.SetString(RecordId.PLAYER_ATTR_DATA,
			string.Format("{0},{1},{2}"
				,currPlayer.iActorId
				,currPlayer.Level
				,currPlayer.CurExperience));
		
		// Resume details are written only once the scene has finished loading. Otherwise the flag
		// is set to 0, so LoadRecordData will not try to resume.
		if(IsInFuben && Control.mySceneManager.FinishLoadScene)
		{
			SaveContinueLayerDetails();
		}
		else
			PlayerPrefs.SetInt(RecordId.EXIST_CONTINUE_CHAPTER, 0);
		
	}
	
	/// <summary>
	/// Sets the resume flag and writes eleven '|'-separated fields. In order they are: the chapter
	/// ref id, layer index, layout id, dungeon id, dungeon active (1/0), current HP, relive count,
	/// dead (1/0), battle entry x and z, and 1 when no boss exists or the boss is dead. It reads
	/// currPlayerFightAttr and currPlayerUnit, so both must be set.
	/// </summary>
	public void	SaveContinueLayerDetails()
	{
		PlayerPrefs.SetInt(RecordId.EXIST_CONTINUE_CHAPTER, 1);
		PlayerPrefs.SetString(RecordId.CONTINUE_SCENE_STATE,
			string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}",
				ChapterManager.currChapter.iRefId,
				ChapterManager.currChapter.CurrLayerIndex,
				MySceneManager.currSceneLayout.iId,
				MySceneManager.currSceneLayout.iDungeonId,
				MySceneManager.currSceneLayout.IsDungeonActive?1:0,
				currPlayerFightAttr.iCurrHp,
				ChapterManager.iCurrReliveTime,
				currPlayerUnit.IsDead?1:0,
				SceneLayout.curr_enter_battle_pos.x,
				SceneLayout.curr_enter_battle_pos.z,
				((BossBornTrigger.boss == null || BossBornTrigger.boss.IsDead)?1:0)));
		Control.mySceneManager.SaveContinueLayerDetails();
		SceneLayout.SaveMarkTex();
		TempRecord.Save();
	}
	#endregion
	#region		关卡动态管理
	/// <summary>
	/// Drops the scene references. After this, CopyAttrToFightAttr returns early and the
	/// null-checked methods skip their unit updates.
	/// </summary>
	public void FreeeScene()
	{
		currPlayerUnit = null;
		currPlayerGameObject = null;
		currPlayerFightAttr = null;
		currPlayerPos= null;
	}
	
	/// <summary>
	/// Computes spawn stats on a separate Player with the current level and a copy of the skill
	/// list. The slot-0 skill replacement during equipment calculation therefore lands in the copy.
	/// The name, model and appearance come from currPlayer. Inside a run it loads skill visuals
	/// and, unless resuming, snapshots level, experience, gold, stat points and skill tree into
	/// TempRecord, so BackToTown(false) can restore them.
	/// </summary>
	public void LoadScenePlayers(Vector3 born, Vector3 dir)
	{
		Player pl = new Player();
		pl.Level = currPlayer.Level;
		// A new list is made, but the SkillItem objects in it are the same ones currPlayer holds.
		pl.hadSkills = new List<SkillItem>(currPlayer.hadSkills);
		CalcPlayersAttr(ref pl, true);
		
		MilitaryBornSync syn = new MilitaryBornSync();
		syn.bigType = EUnitType.EPlayer;
		syn.strName = currPlayer.strName;
		syn.iRealId = currPlayer.iActorId;
		DomeSceneCore.Instance.LocalPlayerId = syn.iRealId;
		syn.strModelName = currPlayer.strBaseModel;
		syn.elements = new Dictionary<string, CharacterElement>();
		CharacterDownloader.CopyCharacterElement(ref syn.elements, currPlayer.elements);
		syn.iMaxHp = pl.MaxHP;
		syn.iMaxEnergy = pl.MaxEnergy;
		syn.fRecoveryHp = pl.RecoveryHP;
		syn.fRecoveryEnergy = pl.RecoveryEnergy;
		syn.iMaxAttack = pl.MaxAttack;
		syn.iMinAttack = pl.MinAttack;
		syn.iMagic = pl.Magic;
		syn.iDefense = pl.Defense;
		syn.fAttackInterval = pl.AttackInterval;
		syn.fMoveSpeed = pl.MoveSpeed;
		syn.iPenetrate = pl.Penetrate;
		syn.iDodge = pl.Dodge;
		syn.iCrit = pl.Crit;
		syn.fCritHurtRate = pl.CritHurtRate;
		syn.iMitigationRating = pl.MitigationRating;
		syn.iMetallicityAttack = pl.MetallicityAttack;
		syn.iFireAttack = pl.FireAttack;
		syn.iAirresAttack = pl.AirresAttack; 
		syn.iWoodAttack = pl.WoodAttack;
		syn.iSoilAttack = pl.SoilAttack;
		syn.iMetallicityDefense = pl.MetallicityDefense;
		syn.iFireDefense = pl.FireDefense;
		syn.iAirresDefense = pl.AirresDefense;
		syn.iWoodDefense = pl.WoodDefense;
		syn.iSoilDefense = pl.SoilDefense;
		syn.fWeaknessRate = pl.WeaknessRate;	
		syn.bornPos = born;
		syn.bornDir = dir;
		
		// 装载技能Asset
		if(IsInFuben)
		{
			if(currPlayer.hadSkills != null && currPlayer.hadSkills.Count > 0)
			{
				for(int i=0;i<currPlayer.hadSkills.Count;++i)
				{
					Control.skillManager.LoadSkillVisual(currPlayer.hadSkills[i].iId, EAssetReleaseOpportunity.EFreeScene);
				}
			}
			// When resuming, toContinueDetails is set and the TempRecord loaded in LoadRecordData
			// is kept instead of being reset.
			if(Control.mySceneManager.toContinueDetails== null)
			{
				currRecord.ClearTkGold();
				
				TempRecord.ToAddExp = 0;
				TempRecord.ToAddGold = 0;
				TempRecord.ToAddLevel = 0;
				TempRecord.toUseGold = 0;
				TempRecord.toAddRune = new Dictionary<int, int>();
				TempRecord.origionExp = currPlayer.CurExperience;
				TempRecord.origionGold = currRecord.Gold;
				TempRecord.origionLevel = currPlayer.Level;
				TempRecord.origionStatpoint = currRecord.Statpoint;
				TempRecord.origionGetShowStatpoint = currRecord.toShowGetStatpoint;
				
				TempRecord.origionTree.Clear();
				SkillManager.BackupCurrSkillTreeState(ref TempRecord.origionTree);
				
				TempRecord.origionStat.Clear();
				TempRecord.origionStatState.Clear();
				TempRecord.chapterState.Clear();
				currRecord.BackupCurrStatpointState(ref TempRecord.origionStatState);
				for(int i=0;i<allStatPoint.Count;++i)
				{
					if(allStatPoint[i].CurrLevel > 0)
						TempRecord.origionStat.Add(allStatPoint[i].iId, allStatPoint[i].CurrLevel);
				}
				PropsManager.SaveHadProp(true);
				RewardManager.SaveData(true);
			}
		}
		
		Control.assetManager.SetLocalPlayerAsset(syn);
	}
	
	// 修改经验
	public void ModifyExp(int exp, bool tips = false)
	{
		// Experience that is zero or negative is ignored, and none is added at the top level. For
		// example, at level 5 with 80 of 100 and 150 gained, the total is 230. One pass leaves 130
		// at level 6, and the loop continues while 130 reaches level 6's threshold. Each new level
		// adds that row's iStatpoint.
		if(exp <=0)return;
		if(currPlayer.Level >= iMaxPlayerLevel)
			return;
		currPlayer.CurExperience += exp;
		int origion_level = currPlayer.Level;
		// If no threshold is set, the experience is kept but no level can be gained.
		if(currPlayer.UpdateExperience <= 0)
			return;
		while(currPlayer.CurExperience >= currPlayer.UpdateExperience)
		{
			currPlayer.CurExperience -= currPlayer.UpdateExperience;
			currPlayer.Level ++;
			if(playerLevelData.ContainsKey(currPlayer.Level))
			{
				currPlayer.UpdateExperience = playerLevelData[currPlayer.Level].iUpdateExperience;
				currRecord.Statpoint += playerLevelData[currPlayer.Level].iStatpoint;
			}
			// Reaching the top level sets the -1 marker and drops leftover experience.
			if(currPlayer.Level >= iMaxPlayerLevel)
			{
				currPlayer.UpdateExperience = -1;
				currPlayer.CurExperience = 0;
				break;
			}
		}
		
		if(origion_level < currPlayer.Level)
		{
			// 升级属性
			CalcPlayerLevelUpAttr(ref currPlayer, origion_level, currPlayer.Level);
			CopyAttrToFightAttr();
			
			Control.audioManager.PlaySound("ui/sg_yx_shengji", 0, 0);
			if(IsInFuben && currPlayerGameObject != null)
			{
				VisualManager.Instance.PlaySpecialEffectBundle(currPlayerGameObject.transform,
					Config.EFFECT_LEVEL_UP, string.Empty, currPlayerGameObject.name, 3);
			}
			// Counts the levels gained in this run, alongside the experience total below.
			if(IsInFuben)
				TempRecord.ToAddLevel += currPlayer.Level - origion_level;
			
			Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.ELevelUp, currPlayer.Level.ToString());
			currRecord.toShowGetStatpoint = true;
			Control.mainGUI.CheckStatpointState();
			RewardManager.CheckAchieveMiisionCondition(AchievementType.EPlayerLevel, currPlayer.Level);
		}
		// Records the full amount gained, including any part cut off at the level cap.
		if(IsInFuben)
			TempRecord.ToAddExp += exp;
		// Listeners receive the current experience, the threshold (-1 at the top level) and the
		// level.
		if(expChangeDelegate != null)
			expChangeDelegate(currPlayer.CurExperience, currPlayer.UpdateExperience, currPlayer.Level);
	}

	/// <summary>
	/// An out-of-range index or empty slot is ignored. Clothes, headwear and weapon restore the
	/// template's model, and the weapon also restores the original skill in slot 0 of both
	/// hadSkills and the unit. With to_inventory false the item goes to
	/// PropsManager.HandleDemountEquipment. The slot is then cleared, attributes are recomputed
	/// with bands, and listeners get null.
	/// </summary>
	public void DemountEquipment(int index, bool to_inventory = false)
	{
		if(index < 0 || index >= MAX_EQUIPMENT_COUNT)
			return;
		if(currEquipment[index] == null)
			return;
		string modelPath = string.Empty;
		switch((EEquipmentType)currEquipment[index].iSmallType)
		{
		case EEquipmentType.EClothes:
			modelPath = allCreatePlayer[0].strOrigionCloth;
			break;
		case EEquipmentType.EHeadwear:
			modelPath = allCreatePlayer[0].strOrigionHead;
			break;
		case EEquipmentType.EWeapon:
			modelPath = allCreatePlayer[0].strOrigionWeapon;
			currPlayer.hadSkills[0] = new SkillItem(allCreatePlayer[0].iOrigionSkill, 0);

			SkillData attackSkill = new SkillData();
			attackSkill.iBaseSkillId = currPlayer.hadSkills[0].iId;
			attackSkill.iPos = 0;
			attackSkill.skillType = currPlayer.hadSkills[0].smallType;
			attackSkill.iCostEnergy = currPlayer.hadSkills[0].Comsume;
			attackSkill.fColdTime = currPlayer.hadSkills[0].fColdTime;
			FightManager.Instance.GetSkillRange(attackSkill.iBaseSkillId, ref attackSkill.fMinAttackRange, ref attackSkill.fMaxAttackRange);
			if(currPlayerUnit != null)
				currPlayerUnit.ReplaceSkillData(attackSkill, 0);
			Control.skillManager.LoadSkillVisual(attackSkill.iBaseSkillId, EAssetReleaseOpportunity.EFreeScene);
			
			break;
		}
		// Only the three visible slot types set a path, so other slots do not touch the
		// appearance.
		if(modelPath != string.Empty)
		{
			CharacterDownloader.ModifyCharacterElement(ref currPlayer.elements,modelPath, Color.white, string.Empty);
			if(currPlayerUnit != null)
				CharacterDownloader.ChangeCharacterElement(currPlayerUnit, currPlayerGameObject, currPlayer.elements, "all");
		}
		if(!to_inventory)
			PropsManager.HandleDemountEquipment(currEquipment[index]);
		currEquipment[index] = null;
		CalcPlayersAttr(ref currPlayer, true);
		if(onEquipmentChange != null)
			onEquipmentChange(null);
	}
	/// <summary>
	/// Returns false when iSmallType is outside the array. Any item already in the slot is handed
	/// to PropsManager.HandleDemountEquipment. Visible slot types update the model, and slot 0 also
	/// installs iFirParm as the basic skill. The item is then marked equipped, placed, removed from
	/// the props list through DelProp, attributes are recomputed with bands, and listeners are
	/// told.
	/// </summary>
	public bool EquipEquipment(Props equipment)
	{
		if(equipment.iSmallType < 0)
		{
			return false;
		}
		if(currEquipment.Length <= equipment.iSmallType)
		{
			return false;
		}
		Props oldEquipment = currEquipment[equipment.iSmallType];
		Dictionary<EnumAttrType, int> attrs = new Dictionary<EnumAttrType, int>();
		if(oldEquipment != null)
		{
			PropsManager.HandleDemountEquipment(oldEquipment);
		}
		switch((EEquipmentType)equipment.iSmallType)
		{
		case EEquipmentType.EWeapon:
		case EEquipmentType.EHeadwear:
		case EEquipmentType.EClothes:
			CharacterDownloader.ModifyCharacterElement(ref currPlayer.elements,equipment.strModel,Color.white, string.Empty);			
			if(currPlayerUnit != null)
				CharacterDownloader.ChangeCharacterElement(currPlayerUnit, currPlayerGameObject, currPlayer.elements, "all");

			if(equipment.iSmallType == 0)
			{
				currPlayer.hadSkills[0] = new SkillItem(equipment.iFirParm, 0);
				SkillData attackSkill = new SkillData();
				attackSkill.iBaseSkillId = currPlayer.hadSkills[0].iId;
				attackSkill.iPos = 0;
				attackSkill.skillType = currPlayer.hadSkills[0].smallType;
				attackSkill.iCostEnergy = currPlayer.hadSkills[0].Comsume;
				attackSkill.fColdTime = currPlayer.hadSkills[0].fColdTime;
				FightManager.Instance.GetSkillRange(attackSkill.iBaseSkillId, ref attackSkill.fMinAttackRange,
					ref attackSkill.fMaxAttackRange);
				if(currPlayerUnit != null)
					currPlayerUnit.ReplaceSkillData(attackSkill, 0);
				Control.skillManager.LoadSkillVisual(attackSkill.iBaseSkillId, EAssetReleaseOpportunity.EFreeScene);
			}
			break;
		}
		equipment.hadEquipment = true;
		currEquipment[equipment.iSmallType] = equipment;
		PropsManager.DelProp(equipment);
		CalcPlayersAttr(ref currPlayer, true);
		if(onEquipmentChange != null)
			onEquipmentChange(equipment);
		
		return true;
	}
	#endregion	
	#region		战斗数值相关
	/// <summary>
	/// Writes each stat into both its base and current attribute, then lets the component recompute
	/// its bonuses. Lucky, ExtraGold and ExtraExp are not pushed.
	/// </summary>
	public void CopyAttrToFightAttr()
	{
		if(currPlayer == null || currPlayerFightAttr == null)
		{
			return;
		}
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseHp, currPlayer.MaxHP);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseEnergy, currPlayer.MaxEnergy);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseMaxAttack, currPlayer.MaxAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseMinAttack, currPlayer.MinAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseDefense, currPlayer.Defense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseCrit, currPlayer.Crit);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseMagic, currPlayer.Magic);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseDodge, currPlayer.Dodge);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBasePenetrate, currPlayer.Penetrate);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fBaseRecoveryHp, currPlayer.RecoveryHP);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fBaseRecEnergy, currPlayer.RecoveryEnergy);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fBaseMoveSpeed, currPlayer.MoveSpeed);

		currPlayerFightAttr.SetAttribute(EnumAttrType.fBaseAttackInterval, currPlayer.AttackInterval);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fBaseCritHurtRate, currPlayer.CritHurtRate);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseMitigationRating, currPlayer.MitigationRating);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseMetallicityAttack, currPlayer.MetallicityAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseFireAttack, currPlayer.FireAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseAirresAttack, currPlayer.AirresAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseWoodAttack, currPlayer.WoodAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseSoilAttack, currPlayer.SoilAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseMetallicityDefense, currPlayer.MetallicityDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseFireDefense, currPlayer.FireDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseAirresDefense, currPlayer.AirresDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseWoodDefense, currPlayer.WoodDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iBaseSoilDefense, currPlayer.SoilDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fBaseWeaknessHurtRate, currPlayer.WeaknessRate);

		currPlayerFightAttr.SetAttribute(EnumAttrType.iMaxAttack, currPlayer.MaxAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iMaxHp, currPlayer.MaxHP);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iMaxEnergy, currPlayer.MaxEnergy);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iMinAttack, currPlayer.MinAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iDefense, currPlayer.Defense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iPenetrate, currPlayer.Penetrate);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iCrit, currPlayer.Crit);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iMagic, currPlayer.Magic);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iDodge, currPlayer.Dodge);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fRecoveryHp, currPlayer.RecoveryHP);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fRecEnergy, currPlayer.RecoveryEnergy);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fMoveSpeed, currPlayer.MoveSpeed);

		currPlayerFightAttr.SetAttribute(EnumAttrType.fAttackInterval, currPlayer.AttackInterval);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fCritHurtRate, currPlayer.CritHurtRate);

		currPlayerFightAttr.SetAttribute(EnumAttrType.iMitigationRating, currPlayer.MitigationRating);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iMetallicityAttack, currPlayer.MetallicityAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iFireAttack, currPlayer.FireAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iAirresAttack, currPlayer.AirresAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iWoodAttack, currPlayer.WoodAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iSoilAttack, currPlayer.SoilAttack);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iMetallicityDefense, currPlayer.MetallicityDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iFireDefense, currPlayer.FireDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iAirresDefense, currPlayer.AirresDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iWoodDefense, currPlayer.WoodDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.iSoilDefense, currPlayer.SoilDefense);
		currPlayerFightAttr.SetAttribute(EnumAttrType.fWeaknessRate, currPlayer.WeaknessRate);
		
		// Bonuses are recomputed before current HP and energy are set. Outside a run both are
		// refilled to max. Inside a run they are clamped to the new max, so 300 HP with MaxHP
		// dropping to 250 becomes 250.
		currPlayerFightAttr.RecalcAllAttrBouns();
		if(!IsInFuben)
		{
			currPlayerFightAttr.SetAttribute(EnumAttrType.iCurrHp, currPlayer.MaxHP);
			currPlayerFightAttr.SetAttribute(EnumAttrType.iCurEnergy, currPlayer.MaxEnergy);
		}
		else
		{
			currPlayerFightAttr.SetAttribute(EnumAttrType.iCurrHp, Mathf.Clamp(currPlayerFightAttr.iCurrHp, 0, currPlayer.MaxHP));
			currPlayerFightAttr.SetAttribute(EnumAttrType.iCurEnergy, Mathf.Clamp(currPlayerFightAttr.iCurrEnergy, 0, currPlayer.MaxEnergy));
		}
	}
	
	/// <summary>
	/// Adds a flat value to the matching stat. iAttack raises both MinAttack and MaxAttack, and a
	/// type with no case is ignored.
	/// </summary>
	public static void ModifyPlayerAttrByAdd(EnumAttrType Type, int Value, ref Player toModifyPlayer)
	{
		switch(Type)
		{
		case EnumAttrType.iMaxHp:
			toModifyPlayer.MaxHP += Value;
			break;
		case EnumAttrType.iMaxEnergy:
			toModifyPlayer.MaxEnergy += Value;
			break;
		case EnumAttrType.iMaxAttack:
			toModifyPlayer.MaxAttack += Value;
			break;
		case EnumAttrType.iMinAttack:
			toModifyPlayer.MinAttack += Value;
			break;
		case EnumAttrType.iAttack:
			toModifyPlayer.MaxAttack += Value;
			toModifyPlayer.MinAttack += Value;
			break;
		case EnumAttrType.iDefense:
			toModifyPlayer.Defense += Value;
			break;
		case EnumAttrType.iPenetrate:
			toModifyPlayer.Penetrate += Value;
			break;
		case EnumAttrType.iCrit:
			toModifyPlayer.Crit += Value;
			break;
		case EnumAttrType.iMagic:
			toModifyPlayer.Magic += Value;
			break;
		case EnumAttrType.iDodge:
			toModifyPlayer.Dodge += Value;
			break;
		case EnumAttrType.fRecoveryHp:
			toModifyPlayer.RecoveryHP += Value;
			break;
		case EnumAttrType.fRecEnergy:
			toModifyPlayer.RecoveryEnergy += Value;
			break;
		case EnumAttrType.fMoveSpeed:
			toModifyPlayer.MoveSpeed += Value;
			break;
		case EnumAttrType.fAttackInterval:
			toModifyPlayer.AttackInterval += Value;
			break;
		case EnumAttrType.fCritHurtRate:
			toModifyPlayer.CritHurtRate += Value;
			break;
		case EnumAttrType.iMitigationRating:
			toModifyPlayer.MitigationRating += Value;
			break;
		case EnumAttrType.iMetallicityAttack:
			toModifyPlayer.MetallicityAttack += Value;
			break;
		case EnumAttrType.iFireAttack:
			toModifyPlayer.FireAttack += Value;
			break;
		case EnumAttrType.iAirresAttack:
			toModifyPlayer.AirresAttack += Value;
			break;
		case EnumAttrType.iWoodAttack:
			toModifyPlayer.WoodAttack += Value;
			break;
		case EnumAttrType.iSoilAttack:
			toModifyPlayer.SoilAttack += Value;
			break;
		case EnumAttrType.iMetallicityDefense:
			toModifyPlayer.MetallicityDefense += Value;
			break;
		case EnumAttrType.iFireDefense:
			toModifyPlayer.FireDefense += Value;
			break;
		case EnumAttrType.iAirresDefense:
			toModifyPlayer.AirresDefense += Value;
			break;
		case EnumAttrType.iWoodDefense:
			toModifyPlayer.WoodDefense += Value;
			break;
		case EnumAttrType.iSoilDefense:
			toModifyPlayer.SoilDefense += Value;
			break;
		case EnumAttrType.iLucky:
			toModifyPlayer.Lucky += Value;
			break;
		case EnumAttrType.iExtraExp:
			toModifyPlayer.ExtraExp += Value;
			break;
		case EnumAttrType.iExtraGold:
			toModifyPlayer.ExtraGold += Value;
			break;
		case EnumAttrType.fWeaknessRate:
			toModifyPlayer.WeaknessRate += Value;
			break;
		}
	}
	
	/// <summary>
	/// Scales by Value in thousandths and rounds up. For example, Defense 101 with Value 50 gives
	/// CeilToInt(101*1.05) = 107, and a negative Value lowers the stat. Float stats such as
	/// MoveSpeed are also rounded up to whole numbers. Lucky, ExtraGold, ExtraExp and WeaknessRate
	/// have no case here.
	/// </summary>
	void ModifyPlayerAttrByRatio(EnumAttrType Type, int Value, ref Player toModifyPlayer)
	{
		switch(Type)
		{
		case EnumAttrType.iMaxHp:
			toModifyPlayer.MaxHP = Mathf.CeilToInt(toModifyPlayer.MaxHP *(1 + Value *0.001f));
			break;
		case EnumAttrType.iMaxEnergy:
			toModifyPlayer.MaxEnergy = Mathf.CeilToInt(toModifyPlayer.MaxEnergy *(1 + Value *0.001f));
			break;
		case EnumAttrType.iAttack:
			toModifyPlayer.MaxAttack = Mathf.CeilToInt(toModifyPlayer.MaxAttack *(1 + Value *0.001f));
			toModifyPlayer.MinAttack = Mathf.CeilToInt(toModifyPlayer.MinAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iMaxAttack:
			toModifyPlayer.MaxAttack = Mathf.CeilToInt(toModifyPlayer.MaxAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iMinAttack:
			toModifyPlayer.MinAttack = Mathf.CeilToInt(toModifyPlayer.MinAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iDefense:
			toModifyPlayer.Defense = Mathf.CeilToInt(toModifyPlayer.Defense *(1 + Value *0.001f));
			break;
		case EnumAttrType.iPenetrate:
			toModifyPlayer.Penetrate = Mathf.CeilToInt(toModifyPlayer.Penetrate *(1 + Value *0.001f));
			break;
		case EnumAttrType.iCrit:
			toModifyPlayer.Crit = Mathf.CeilToInt(toModifyPlayer.Crit *(1 + Value *0.001f));
			break;
		case EnumAttrType.iMagic:
			toModifyPlayer.Magic = Mathf.CeilToInt(toModifyPlayer.Magic *(1 + Value *0.001f));
			break;
		case EnumAttrType.iDodge:
			toModifyPlayer.Dodge = Mathf.CeilToInt(toModifyPlayer.Dodge *(1 + Value *0.001f));
			break;
		case EnumAttrType.fRecoveryHp:
			toModifyPlayer.RecoveryHP = Mathf.CeilToInt(toModifyPlayer.RecoveryHP *(1 + Value *0.001f));
			break;
		case EnumAttrType.fRecEnergy:
			toModifyPlayer.RecoveryEnergy = Mathf.CeilToInt(toModifyPlayer.RecoveryEnergy *(1 + Value *0.001f));
			break;
		case EnumAttrType.fMoveSpeed:
			toModifyPlayer.MoveSpeed = Mathf.CeilToInt(toModifyPlayer.MoveSpeed *(1 + Value *0.001f));
			break;
		case EnumAttrType.fAttackInterval:
			toModifyPlayer.AttackInterval = Mathf.CeilToInt(toModifyPlayer.AttackInterval *(1 + Value *0.001f));
			break;
		case EnumAttrType.fCritHurtRate:
			toModifyPlayer.CritHurtRate = Mathf.CeilToInt(toModifyPlayer.CritHurtRate *(1 + Value *0.001f));
			break;
		case EnumAttrType.iMitigationRating:
			toModifyPlayer.MitigationRating = Mathf.CeilToInt(toModifyPlayer.MitigationRating *(1 + Value *0.001f));
			break;
		case EnumAttrType.iMetallicityAttack:
			toModifyPlayer.MetallicityAttack = Mathf.CeilToInt(toModifyPlayer.MetallicityAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iFireAttack:
			toModifyPlayer.FireAttack = Mathf.CeilToInt(toModifyPlayer.FireAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iAirresAttack:
			toModifyPlayer.AirresAttack = Mathf.CeilToInt(toModifyPlayer.AirresAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iWoodAttack:
			toModifyPlayer.WoodAttack = Mathf.CeilToInt(toModifyPlayer.WoodAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iSoilAttack:
			toModifyPlayer.SoilAttack = Mathf.CeilToInt(toModifyPlayer.SoilAttack *(1 + Value *0.001f));
			break;
		case EnumAttrType.iMetallicityDefense:
			toModifyPlayer.MetallicityDefense = Mathf.CeilToInt(toModifyPlayer.MetallicityDefense *(1 + Value *0.001f));
			break;
		case EnumAttrType.iFireDefense:
			toModifyPlayer.FireDefense = Mathf.CeilToInt(toModifyPlayer.FireDefense *(1 + Value *0.001f));
			break;
		case EnumAttrType.iAirresDefense:
			toModifyPlayer.AirresDefense = Mathf.CeilToInt(toModifyPlayer.AirresDefense *(1 + Value *0.001f));
			break;
		case EnumAttrType.iWoodDefense:
			toModifyPlayer.WoodDefense = Mathf.CeilToInt(toModifyPlayer.WoodDefense *(1 + Value *0.001f));
			break;
		case EnumAttrType.iSoilDefense:
			toModifyPlayer.SoilDefense = Mathf.CeilToInt(toModifyPlayer.SoilDefense *(1 + Value *0.001f));
			break;
		}
	}

	/// <summary>
	/// Adds the difference between two level rows to each stat. For example, MaxHP 500 at level 5
	/// and 560 at level 6 adds 60 to whatever MaxHP already holds. If either row is missing,
	/// nothing changes.
	/// </summary>
	void	CalcPlayerLevelUpAttr(ref Player player, int old_level, int curr_level)
	{
		if(!playerLevelData.ContainsKey(old_level))
			return;
		if(!playerLevelData.ContainsKey(curr_level))
			return;
		LevelUpData old_data = playerLevelData[old_level];
		LevelUpData curr_data = playerLevelData[curr_level];
		int offset = 0;
		offset = curr_data.iMaxHp - old_data.iMaxHp;
		player.MaxHP += offset;
		
		offset = curr_data.iMaxEnergy - old_data.iMaxEnergy;
		player.MaxEnergy+= offset;
		
		offset = curr_data.iMinAttack - old_data.iMinAttack;
		player.MinAttack += offset;
		
		offset = curr_data.iMaxAttack - old_data.iMaxAttack;
		player.MaxAttack+= offset;
		
		offset = curr_data.iDefense - old_data.iDefense;
		player.Defense+= offset;
		
		offset = curr_data.iMagic - old_data.iMagic;
		player.Magic+= offset;
		
		offset = curr_data.iCrit - old_data.iCrit;
		player.Crit+= offset;
		
		offset = curr_data.iDodge - old_data.iDodge;
		player.Dodge+= offset;
		
		offset = curr_data.fRecoveryHp - old_data.fRecoveryHp;
		player.RecoveryHP+= offset;
		
		offset = curr_data.fRecoveryEnergy - old_data.fRecoveryEnergy;
		player.RecoveryEnergy+= offset;
		
		offset = curr_data.iExtraGold - old_data.iExtraGold;
		player.ExtraGold+= offset;
		
		offset = curr_data.iExtraExp - old_data.iExtraExp;
		player.ExtraExp+= offset;
		
		offset = curr_data.iPenetrate - old_data.iPenetrate;
		player.Penetrate+= offset;
		
		offset = curr_data.iLucky - old_data.iLucky;
		player.Lucky+= offset;
		
		offset = curr_data.fCritHurtRate - old_data.fCritHurtRate;
		player.CritHurtRate+= offset;
		
		offset = curr_data.fMoveSpeed - old_data.fMoveSpeed;
		player.MoveSpeed+= offset;
		
		offset = curr_data.iMitigationRating - old_data.iMitigationRating;
		player.MitigationRating+= offset;
		
		offset = curr_data.iMetallicityAttack - old_data.iMetallicityAttack;
		player.MetallicityAttack+= offset;
		
		offset = curr_data.iFireAttack - old_data.iFireAttack;
		player.FireAttack += offset;
		
		offset = curr_data.iAirresAttack - old_data.iAirresAttack;
		player.AirresAttack+= offset;
		
		offset = curr_data.iWoodAttack - old_data.iWoodAttack;
		player.WoodAttack+= offset;
		
		offset = curr_data.iSoilAttack - old_data.iSoilAttack;
		player.SoilAttack+= offset;
		
		offset = curr_data.iMetallicityDefense - old_data.iMetallicityDefense;
		player.MetallicityDefense+= offset;
		
		offset = curr_data.iFireDefense - old_data.iFireDefense;
		player.FireDefense+= offset;
		
		offset = curr_data.iAirresDefense - old_data.iAirresDefense;
		player.AirresDefense+= offset;
		
		offset = curr_data.iWoodDefense - old_data.iWoodDefense;
		player.WoodDefense += offset;
		// Only the wood defense difference is also added straight into currPlayerFightAttr.
		if(currPlayerFightAttr != null)
			currPlayerFightAttr.iWoodDefense += offset;

		offset = curr_data.iSoilDefense - old_data.iSoilDefense;
		player.SoilDefense+= offset;
	}
	
	#endregion
	#region		属性改变
	// 复活
	public void	HandleRelivePlayer( bool free = false)
	{
		// Works only while a unit exists. It raises the relive count, which
		// SaveContinueLayerDetails writes into the resume data, revives the unit, plays the sound
		// and effect, and closes the relive GUI.
		if(currPlayerUnit != null)
		{
			ChapterManager.iCurrReliveTime ++;
			currPlayerUnit.Relive(  free);
			Control.audioManager.PlaySound("ui/sg_yx_shengji", 0, 0);
			VisualManager.Instance.PlaySpecialEffectBundle(currPlayerUnit.Transform, Config.EFFECT_RELIVE, string.Empty, currPlayerGameObject.name,
				3);
			Control.guiManager.CloseGUI(GUIDef.GUI_ReliveGUI);
		}
	}
	#endregion
	#region		回城
	/// <summary>
	/// Ends a run. Active potions are announced as removed and cleared. With save set, pending
	/// runes are merged, chapter states are finished and gold is committed. Otherwise level,
	/// experience, gold, stat points and skill tree are restored from the TempRecord snapshot, and
	/// equipment is reloaded from the temporary key. Both paths then recompute attributes without
	/// bands and clear TempRecord.
	/// </summary>
	public void BackToTown(bool save)
	{
		if(currPotion != null)
		{
			if(onSpecialMedicine != null)
				foreach(KeyValuePair<ESundriesType, Props> pair in currPotion)
					onSpecialMedicine(false, pair.Value);
			currPotion.Clear();
		}
		
		if(save)
		{
			// 符文
			foreach(KeyValuePair<int,int> pair in TempRecord.toAddRune)
			{
				if(currPlayer.currRune.ContainsKey(pair.Key))
				{
					currPlayer.currRune[pair.Key] += pair.Value;
				}
				else
					currPlayer.currRune.Add(pair.Key, pair.Value);
			}
			
			// 卸载装备
			for(int i=0;i<currEquipment.Length;++i)
			{
				// Only items flagged isNewHarvest are checked here. Items below Props.QUALITY_GOLD
				// are removed from their slot, and the rest are kept with the flag cleared.
				if(currEquipment[i] == null ||!currEquipment[i].isNewHarvest)
					continue;
				
				if(currEquipment[i].Quality < Props.QUALITY_GOLD)
					currEquipment[i] = null;
				else
					currEquipment[i].isNewHarvest = false;
			}
			
			for(int i=0;i<TempRecord.chapterState.Count;++i)
				Control.chapterManager.ModifyChapterState(TempRecord.chapterState[i],EChapterState.EFinish);
			currRecord.TkGold();
			// The statistics level is updated only when the level changed during the run.
			if(currPlayer.Level != TempRecord.origionLevel)
				Statistics.SetLevel(currPlayer.Level);
		}
		else	// 恢复临时数据
		{
			currPlayer.Level = TempRecord.origionLevel;
			currPlayer.CurExperience = TempRecord.origionExp;
			currRecord.Gold = TempRecord.origionGold;
			currRecord.Statpoint = TempRecord.origionStatpoint;
			currRecord.toShowGetStatpoint = TempRecord.origionGetShowStatpoint;
			for(int i=0;i<allStatPoint.Count;++i)
			{
				if(TempRecord.origionStat.ContainsKey(allStatPoint[i].iId))
					allStatPoint[i].CurrLevel = TempRecord.origionStat[allStatPoint[i].iId];
				else
					allStatPoint[i].CurrLevel = 0;
			}
			currRecord.RecoveryStatpointState(TempRecord.origionStatState);
			SkillManager.RecoverySkillTreeState(TempRecord.origionTree);
			SkillManager.CheckSkillTreeActive();
			
			LoadEquipmentRecord(true);
		}
		CalcPlayersAttr(ref currPlayer);
		currRecord.ClearTkGold();
		TempRecord.ClearData();
	}
	#endregion
	
	/// <summary>
	/// Signature of the experience listener, called as (current experience, threshold, level).
	/// </summary>
	public delegate void ExpChangeDelegate(int curr, int up, int level);
	public static ExpChangeDelegate expChangeDelegate;
	public delegate void OnEquipmentChange(Props equipment);
	public static OnEquipmentChange onEquipmentChange;
	public delegate void OnSpecialMedicinModify(bool add, Props prop);
	/// <summary>
	/// Unlike expChangeDelegate and onEquipmentChange, this is an instance field, so each
	/// PlayerManager instance has its own potion listeners.
	/// </summary>
	public OnSpecialMedicinModify onSpecialMedicine;
}
