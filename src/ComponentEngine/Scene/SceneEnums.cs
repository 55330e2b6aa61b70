/*
 * Declares the enumerations shared by units, combat, frame sync, scene events and distance checks.
 * Many values are stored or sent as integers. Their numbers, whether written out or implied by
 * declaration order, have to stay stable.
 */
namespace ComponentEngine
{
	// 单位属性. 1..34 是道具/加点/属性换算表里存的编号 (ti_*.dat 与存档中的整数), 50 起是战斗中的当前值, 100 起是基础值
	public enum EnumAttrType
	{
		/// <summary>
		/// Member names are also looked up as text from formulas (A.iCrit, T.iDefense), so renaming
		/// a member breaks every formula that uses it.
		/// </summary>
		iMaxHp = 1,
		iMaxEnergy = 2,
		iMaxAttack = 3,
		iMinAttack = 4,
		iAttack = 5,				// 同时加最小与最大攻击
		iDefense = 6,
		iPenetrate = 7,
		iCrit = 8,					// 千分比
		iMagic = 9,
		iDodge = 10,				// 千分比
		fRecoveryHp = 11,
		fRecEnergy = 12,
		fMoveSpeed = 13,			// 单位/千秒
		fAttackInterval = 14,		// 0 慢 1 中 2 快
		fCritHurtRate = 15,			// 千分比
		iMitigationRating = 16,
		iMetallicityAttack = 17,
		iFireAttack = 18,
		iAirresAttack = 19,
		iWoodAttack = 20,
		iSoilAttack = 21,
		iMetallicityDefense = 22,
		iFireDefense = 23,
		iAirresDefense = 24,
		iWoodDefense = 25,
		iSoilDefense = 26,
		fWeaknessRate = 27,
		iLucky = 28,
		iExtraExp = 29,
		iExtraGold = 30,
		iAssistAttack = 31,
		iAssistMinAttack = 32,
		iAssistMaxAttack = 33,
		iAssistDefense = 34,

		iCurrHp = 50,
		iCurEnergy = 51,
		iCurrArmor = 52,
		iMaxArmor = 53,
		iWeakness = 54,				// 弱点元素 1金 2木 3水 4火 5土

		iBaseHp = 100,
		/// <summary>
		/// The members after iBaseHp take the implicit numbers 101, 102 and so on; inserting a
		/// member shifts every number after it.
		/// </summary>
		iBaseEnergy,
		iBaseMaxAttack,
		iBaseMinAttack,
		iBaseDefense,
		iBasePenetrate,
		iBaseCrit,
		iBaseMagic,
		iBaseDodge,
		fBaseRecoveryHp,
		fBaseRecEnergy,
		fBaseMoveSpeed,
		fBaseAttackInterval,
		fBaseCritHurtRate,
		fBaseWeaknessHurtRate,
		iBaseMitigationRating,
		iBaseMetallicityAttack,
		iBaseFireAttack,
		iBaseAirresAttack,
		iBaseWoodAttack,
		iBaseSoilAttack,
		iBaseMetallicityDefense,
		iBaseFireDefense,
		iBaseAirresDefense,
		iBaseWoodDefense,
		iBaseSoilDefense,
	}

	// 单位大类 (DomeUnitCore.kTypePlayer = 1)
	public enum EUnitType
	{
		EPlayer = 1,
		EMonster = 2,
		ENpc = 3,
		EPet = 4,
		ECollection = 5,			// 宝箱, 符文, 陷阱, 传送门, 金币袋 ...
		ETower = 6,
		EStatue = 7,
		EMechansiam = 8,
		ESafeZone = 9,
		EVirtualPlayer = 10,
	}

	public enum EMoveType
	{
		EWalk = 0,
		EJump = 1,
	}

	// 帧同步消息的种类 (DomeUnitCore.DoAction)
	public enum EFrameSyncType
	{
		/// <summary>
		/// Values run from 0 to 18 in declaration order; adding a kind anywhere but the end
		/// renumbers the later kinds.
		/// </summary>
		ERoleSync = 0,
		EAttack,
		EHit,
		EHitEffect,
		EHitDamage,
		EShift,
		EMove,
		ETravel,
		EDeath,
		EStatusSync,
		ERegainResist,
		EAppendOmniElem,
		ERemoveOmniElem,
		EAi,
		ERevive,
		EEmit,
		EAppendBonus,
		ERemoveBonus,
		EDungeonStarSync,
	}

	// 距离检测器 (DisChecker) 的事件编号
	public enum EDomeEventId
	{
		E_UNIT_UI_CHECKER = 1,
		E_UNIT_BODY_PLAYER_CHECKER = 2,
		E_UNIT_BODY_OTHER_CHECKER = 3,
		E_UNIT_LEAVE_CHECKER = 4,
	}

	// 场景事件 (SceneEvent/EventSync) 的种类, 取自场景数据
	public enum EEventType
	{
	}

	// 场景事件/阻挡墙的状态
	public enum EEventStatus
	{
		EUnActive = 0,
		EActive = 1,
		EDel = 2,
	}

	// 距离检测器检测哪些单位
	public enum ECheckerModel
	{
		/// <summary>
		/// DisChecker does its work only when set to this model.
		/// </summary>
		EAll = 0,
	}

	// 场景物体所在的层 (见 Layers)
	public enum EFormulaLayerType
	{
		/// <summary>
		/// The value comes from the Layers constant, so it follows that constant if it changes.
		/// </summary>
		ELayerScene = Layers.LAYER_IGNORE_COLLISION,
	}
}
