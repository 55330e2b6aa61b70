// 枚举: 数值即数据表里的字节、存档里的整数

// 道具大类 (ti_wupin)
public enum EPropType
{
	Equipment = 0,
	ESundries = 1,	// 杂物(药水, 卷轴...)
	EEnchant = 2,	// 附魔石
	EOther = 3,
}

// 道具品质, 同 Props.QUALITY_*: 0 白 1 蓝 2 金 3 粉
public enum EPropQuality { Gold = 2 }

// 杂物小类; 金币、经验同时是其道具模板 id (PropsManager.PROP_GOLD, RPOP_EXP)
public enum ESundriesType
{
	EHp = 0,
	EGold = 2,
	EExp = 3,
	EEnergy = 4,
	EBackToTown = 5,
	EIce = 6,
	ESkill = 7,
	EExtraExp = 8,
	EExtraGold = 9,
	EResetStation = 10,
}

// 装备小类 = 装备栏位置
public enum EEquipmentType { EWeapon = 0, EHeadwear = 1, EClothes = 2 }

// 消耗类型 = 货币的道具模板 id
public enum EComsumeType { EDiamond = 1, EGold = 2 }

// 技能分类: bigType 0 主动 1 被动; smallType 2 消耗型
public static class ESkillCategory
{
	public const int Primary = 0;
	public const int Consumable = 2;
}

// 属性点加成方式 (ti_juese_jiacheng)
public enum EAffectType
{
	EAdd = 0,
	ERatio = 1,	// 千分比
}

// 章节状态 (CHAPTER_STATE 存档)
public enum EChapterState
{
	EClose = 0,
	EOpen = 1,
	EFinish = 2,
	Locked = EOpen,	// 已开启、尚未通关
}

// 任务状态 (MISSION_STATE 存档)
public enum MissionStatus { ENotCompleted = 0, ECompleted = 1, EHadGetReward = 2 }

// 成就类型 (ti_chengjiu)
public enum AchievementType
{
	EPlayerLevel = 1,
	EKillMonster = 2,
	EFinishLayer = 3,
	EFinishMission = 4,
	EGetGold = 5,
	EGetGoldenEquipment = 6,
	EGild = 7,
	EEnchant = 8,
	EStrengthenCount = 9,
	ERecharge = 10,
}

// 任务类型 (ti_renwu)
public enum TaskType { EKillMonster = 1, EFinishLayer = 2, EGetProps = 3, EGild = 4, EEnchant = 5 }

// 飘字
public enum EMsgType { ENormal, ECombat, EMoney }

public enum EDriections { ETop, ELeft, ERight }

// 引导
public enum GuideEvent { ENone, EFinish, EExit }

// 引导步骤类型 (ti_yindao: "类型@参数")
public enum MyGuideType { EOpenUI = 1 }

// 引导界面方式: EA 打开滑动引导界面(124), 其余为 GuideGUI(123) 的样式
public enum EUIGuideType { EB = 1, EC = 2, ED = 3, EA = 124 }

// 怪物类型 (ti_guaiwu), 也是怪物单位的 iSmallType
public enum EMonsterType { ENormal = 0, EElite = 1, EBoss = 2, EWorldBoss = 3 }

public enum ESceneType
{
	EScene,		// 城镇
	EWild,		// 野外
	ECheckpoint,	// 副本
}

// 场景单位的触发器类型 (CONTINUE_SCENE_UNIT_DETAILS 存档)
public enum ETriggerType { EMonster, EChests, ERune, ETrap, ETravel, EColliection, EOpenUI, EOpenDungeon }

// 采集物单位的 iSmallType; 5, 10, 14 为未开启的宝箱类(MySceneManager)
public enum ECollectionType
{
	ENpc = 1,
	ETreasureChests = 5,
	ERune = 6,
	ETrap = 7,
	ETravel = 8,
	EBossTrigger = 9,
	EGoldBag = 10,
	ECeramics = 14,
}

// 巡路节点
public enum ENodeStatus { EBlank, EUnit }

// 场景条件
public enum EConditionType
{
	EKillMonster,
	EDestroyTower,
	EHurtTimeLessThan,
	EShiftTimeLessThan,
	EFinishFuben,
	EHpMoreThan,
}

public enum EMUSIC_TYPE { EMUSIC_LOGIN, EMUSIC_BACK_TO_TOWN, EMUSIC_SCENE }

// 场景音乐播放模式: 0 顺序, 1 随机
public enum EMUSIC_PLAY_MODE { ESequence = 0, ERandom = 1 }

// 特效类型: 技能动作的, 其它
public enum VisualType { EAction, EOther }
