/*
 * Plain row classes filled from data tables, with parsers that treat null or "-1" as empty and
 * split lists on '|' and pairs on ','. A few rows carry behavior: StatPoint looks up its value by
 * level, SkillItem copies fields from the static table, StoreData grants rewards through
 * PropsManager, and MonsterDrop makes a weighted random pick. int.Parse in these parsers throws on
 * text that is not a number.
 */
using System.Collections.Generic;
using UnityEngine;
using ComponentEngine;

// 数据表的行

/// <summary>
/// 界面条目所持的物品(Props 的基类)
/// </summary>
public class BaseItem
{
}

// 角色等级 (ti_juese_dengji)
public class LevelUpData
{
	public int iLevel;
	public int iMaxHp, iMaxEnergy, iMinAttack, iMaxAttack, iDefense, iMagic, iCrit, iDodge, iPenetrate, iLucky, iExtraGold, iExtraExp;
	public int fRecoveryHp, fRecoveryEnergy, fCritHurtRate, fMoveSpeed, iMitigationRating;
	public int iMetallicityAttack, iWoodAttack, iAirresAttack, iFireAttack, iSoilAttack;
	public int iMetallicityDefense, iWoodDefense, iAirresDefense, iFireDefense, iSoilDefense;
	public int iStatpoint;			// 升到此级获得的属性点
	public int iUpdateExperience;	// 升下一级所需经验
}

// 属性点 (ti_juese_jiacheng): 每加一点升一级
public class StatPoint
{
	public int iId;
	public string strName;
	public int iStartLevel;
	public int iMaxLevel;
	public EnumAttrType affectAttr;
	public EAffectType affectFlag;
	public byte affectSkillType;	// 0 主属性, 其余为对应的技能树
	public int iAddPoint;
	public string strDes;
	public int CurrLevel;
	private int[] affectValue = new int[0];	// 各级的加成值 "v1|v2|..."

	public void InitAffectValue(string str_value)
	{
		// Null or "-1" keeps the previous array.
		if (str_value == null || str_value == "-1")
			return;
		List<int> list = new List<int>();
		foreach (string item in str_value.Split('|'))
			list.Add(int.Parse(item));
		affectValue = list.ToArray();
	}

	public int CurrAffectValue
	{
		get
		{
			if (CurrLevel <= 0 || affectValue.Length == 0)
				return 0;
			// Levels index the array from 1 and are clamped to the last entry. Example: with
			// "5|10|20", level 0 gives 0, level 2 gives 10 and level 5 gives 20.
			return affectValue[Mathf.Min(CurrLevel, affectValue.Length) - 1];
		}
	}
}

// 属性的实际加成 (ti_shiji_shuxing): 属性值落在区间内时按千分比加成
public class AttrToReal : AttrValueRange
{
	public int iAdditionValue;
}

/// <summary>
/// 角色拥有的技能; 技能表的行由 SkillManager 读表时放入 allSkillItem
/// </summary>
public class SkillItem
{
	/// <summary>
	/// Shared static registry keyed by skill id, read by the two-argument constructor.
	/// </summary>
	public static Dictionary<int, SkillItem> allSkillItem = new Dictionary<int, SkillItem>();

	public int iId;
	public int iState;		// <0 不可用
	public int bigType;		// ESkillCategory: 0 主动 1 被动
	public int smallType;	// ESkillCategory.Consumable 消耗型
	public int Comsume;		// 消耗能量
	public float fColdTime;
	public int bEffect;		// 消耗型技能的效果 id
	public string strName;
	public string strIcon;
	public string strDes;

	public SkillItem()
	{
	}

	/// <summary>
	/// Copies cost and display fields from the registered row; for an unknown id they stay at their
	/// defaults. iId and iState are always set.
	/// </summary>
	public SkillItem(int id, int state)
	{
		SkillItem row;
		if (allSkillItem.TryGetValue(id, out row))
		{
			bigType = row.bigType;
			smallType = row.smallType;
			Comsume = row.Comsume;
			fColdTime = row.fColdTime;
			bEffect = row.bEffect;
			strName = row.strName;
			strIcon = row.strIcon;
			strDes = row.strDes;
		}
		iId = id;
		iState = state;
	}
}

// 战斗单位身上的技能
public class SkillData
{
	public int iBaseSkillId;
	public int iRealSkillId;
	public int iPos;			// 技能栏位置
	public int skillType;
	public int iCostEnergy;
	public float fColdTime;
	public float fMinAttackRange;
	public float fMaxAttackRange;

	/// <summary>
	/// Copies every field except iBaseSkillId.
	/// </summary>
	public void Refresh(SkillData skill)
	{
		iRealSkillId = skill.iRealSkillId;
		iPos = skill.iPos;
		skillType = skill.skillType;
		iCostEnergy = skill.iCostEnergy;
		fColdTime = skill.fColdTime;
		fMinAttackRange = skill.fMinAttackRange;
		fMaxAttackRange = skill.fMaxAttackRange;
	}
}

// 技能树的一层: 左右两个技能选一
public class SkillTree
{
	public SkillItem leflSkill;
	public SkillItem rightSkill;
	public bool isOpen;
	public bool isActive;
	public int UISelectedSkill;		// 已学的一边
	public float fCurrProgress;
}

// 钻石商城的商品 (ti_zuanshi_shangcheng)
public class StoreData
{
	public int iGuid;
	public int iLinkId;
	public string strProductId;
	public string strName;
	public string strIcon;
	public string strDes;
	public int flag;				// 0 无, 1 最受欢迎, 2 最超值
	public bool hadNightModel;
	public AwardGoods[] toGetGoods;
	public AwardGoods[] firChargeAward;
	public AwardGoods[] dailyFirChargeAward;
	public float Price;
	public string strFinalPrice;	// 商店平台给出的售价文字
	public int iMaxBuyTime;
	public int iHadBuyTime;
	public Texture2D texPhoto;
	public string strOpenGUIName;

	public float FinalPrice { get { return Price; } }

	// "id,数量|id,数量"
	public static AwardGoods[] InitGoods(string str_goods)
	{
		List<AwardGoods> list = new List<AwardGoods>();
		if (str_goods != null && str_goods != "-1")
		{
			foreach (string item in str_goods.Split('|'))
			{
				string[] pair = item.Split(',');
				// Entries without a count are skipped: "1,100|5" yields only (1,100).
				if (pair.Length < 2)
					continue;
				AwardGoods goods = new AwardGoods();
				goods.iGoods = int.Parse(pair[0]);
				goods.iCount = int.Parse(pair[1]);
				list.Add(goods);
			}
		}
		return list.ToArray();
	}

	// 没有平台售价时显示表里的价格
	public void Check()
	{
		if (string.IsNullOrEmpty(strFinalPrice))
			strFinalPrice = FinalPrice.ToString("f2");
	}

	public void Reset()
	{
		iHadBuyTime = 0;
	}

	public void HandleGetGoods()
	{
		GiveGoods(toGetGoods, false, S._("商城购买"));
	}

	// 首充的钻石在充值时已发(Record.CheckFirCharge), 这里领其余的
	public void HandleGetFirChargeAward()
	{
		GiveGoods(firChargeAward, true, S._("首充奖励"));
	}

	public void HandleGetDailyFirChargeAward()
	{
		GiveGoods(dailyFirChargeAward, true, S._("每日首充奖励"));
	}

	private static void GiveGoods(AwardGoods[] goods, bool skip_diamond, string name)
	{
		if (goods == null)
			return;
		for (int i = 0; i < goods.Length; i++)
		{
			// Both first-charge handlers pass true, so diamond entries are left out there.
			if (skip_diamond && goods[i].iGoods == PropsManager.PROP_DIAMOND)
				continue;
			PropsManager.HandleGetProps(goods[i].iGoods, goods[i].iCount, true, name);
		}
	}
}

// NPC 商店的商品 (ti_npc_shangcheng, NpcWaresManager 读表)
public class BsWares
{
	public int iTempleteId;
	public int iPrice;
	public int iMaxCount;
}

// 怪物模板 (ti_guaiwu)
public class BaseMonster
{
	public int iTemplateID;
	public string strName, strIcon, strModel, strSkinTex, strAiScript, strDes;
	public EMonsterType Type;
	public bool isHaveSlowMotion;
	public int iCamp, iDropId, iGold, iExp;
	public int iMaxHp, iMaxEnergy, iMinAttack, iMaxAttack, iDefense, iPenetrate, iDodge, iCrit, iMitigationRating, iWeakness;
	public int fRecoveryHp, fRecoveryEnergy, fAttackInterval, fCritHurtRate;
	public int fMoveSpeed = 3000;	// ti_guaiwu 没有移动速度: 怪物都按此速度追击 (千分之一单位/秒)
	public int iMetallicityAttack, iWoodAttack, iAirresAttack, iFireAttack, iSoilAttack;
	public int iMetallicityDefense, iWoodDefense, iAirresDefense, iFireDefense, iSoilDefense;
	public float fVisualScale, fScale;
	public int[] skills;
	public Color skilColor;
	public int iBlindVisual, iBornVisual, iBornAction, iHitVisual, iNormalDeathVisual, iCritDeathVisual;

	// "技能id|技能id"
	public void SetSkill(string str_skill)
	{
		List<int> list = new List<int>();
		if (str_skill != null && str_skill != "-1")
		{
			foreach (string item in str_skill.Split('|'))
				list.Add(int.Parse(item));
		}
		skills = list.ToArray();
	}
}

/// <summary>
/// 怪物掉落 (ti_guaiwu_diaoluo): 千分之 (主掉落率 + 幸运) 的机会从主掉落中按权重取一件, 否则从次掉落中取
/// </summary>
public class MonsterDrop
{
	public int iId;
	private int iMainRate;
	private AwardGoods[] mainProps = new AwardGoods[0];
	private AwardGoods[] assistProps = new AwardGoods[0];

	public void InitOutput(string str_rate)
	{
		// Main-drop rate in thousandths, compared against a roll in GetRandomOut.
		iMainRate = int.Parse(str_rate);
	}

	// "道具id,权重|道具id,权重"
	public void InitMainProps(string str_props)
	{
		mainProps = InitProps(str_props);
	}

	public void InitAssistProps(string str_props)
	{
		assistProps = InitProps(str_props);
	}

	private static AwardGoods[] InitProps(string str_props)
	{
		List<AwardGoods> list = new List<AwardGoods>();
		if (str_props != null && str_props != "-1")
		{
			foreach (string item in str_props.Split('|'))
			{
				string[] pair = item.Split(',');
				AwardGoods goods = new AwardGoods();
				goods.iGoods = int.Parse(pair[0]);
				// Unlike InitGoods, an entry without a comma is kept with weight 1.
				goods.iWeight = pair.Length > 1 ? int.Parse(pair[1]) : 1;
				list.Add(goods);
			}
		}
		return list.ToArray();
	}

	// 返回掉落的道具模板 id, 没有时 -1
	public int GetRandomOut(int lucky)
	{
		// The roll is 0..999, so the main list is chosen with chance (iMainRate + lucky)/1000: a
		// rate of 300 with luck 50 gives 35%.
		AwardGoods[] list = UnityEngine.Random.Range(0, 1000) < iMainRate + lucky ? mainProps : assistProps;
		if (list.Length == 0)
			list = mainProps.Length > 0 ? mainProps : assistProps;
		int total = 0;
		foreach (AwardGoods goods in list)
			total += goods.iWeight;
		// A total weight of 0 or less means no drop.
		if (total <= 0)
			return -1;
		// Walks the cumulative weights: with weights [2,3], rolls 0-1 pick the first item and
		// rolls 2-4 pick the second.
		int roll = UnityEngine.Random.Range(0, total);
		foreach (AwardGoods goods in list)
		{
			if (roll < goods.iWeight)
				return goods.iGoods;
			roll -= goods.iWeight;
		}
		return -1;
	}
}

// 场景上的动态怪物信息
public class SceneMonster
{
}

// 背包/仓库页的开启费用 (ti_peizhi)
public class UnlockPackageConsume
{
	public int iId;		// 第几页
	public int Type;	// 货币的道具 id
	public int iValue;
	public bool playVideoToUnlock;
}

// 强化费用 (ti_qianghua_xiaohao)
public class StrengthenConsume
{
	public int iMainChapter;
	public int iCurrStrengthenLevel;
	public EComsumeType comsumeType;
	public int iConsumeValue;
}

// 附魔取值 (ti_fumo_quzhi)
public class EnchantEvaluation
{
	public int iLevel;
	public int iEquipmentChapter;
	public int iValueChapter;
}

// 改造费用 (ti_gaizao_xiaohao): 原价 + 每次递增
public class RemouldConsume
{
	public int iChpater;
	public EComsumeType comsumeType;
	public int iOrigion;
	public int iIncrease;
}

// 复活费用: 第 iTime 次起每次 iValue 钻石
public class ReliveConsum
{
	public int iTime;
	public int iValue;
}

// 引导条件 (ti_yindao)
public class MyGuideCondition
{
	public MyGuide.ECondition Type;
	public string[] parms;
}

namespace ComponentEngine
{
	// 场景的完成/失败条件(SceneData 持有)
	public class BaseCondition
	{
	}
}
