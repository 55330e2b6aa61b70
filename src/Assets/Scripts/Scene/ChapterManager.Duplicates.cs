// The second copies of DistriRange, DungeonBoss and Dungeon, moved here out of ChapterManager.cs: the
// fuller copies (DataAnlyze.cs, SceneData.cs) are the ones built, so this file stays out of the build.
/// <summary>
/// 章节出现范围结构
/// </summary>
public class DistriRange
{
	public int iId;  //怪物或物品的id
	public int iMin; //最小数量
	public int iMax; //最大数量
}

public class DungeonBoss
{
	public int iLayoutId;   //关卡布置表
	public int iId;         //boss分布id
	public int iMonster;    //特殊处理精灵模式怪物id

	public int[] treasureChestsIds;   //箱子id列表
	public int[] treasureChestsNumbers;  //箱子产出总次数

	public int iCeramicsCount;   //可输出陶器碎片总次数

	public int[] iCeramicsProps;        //二级万能碎片
}

/// <summary>
/// 地牢信息
/// </summary>
public class Dungeon
{
	public int iId;

	public int[] treasureChestsIds;   //箱子id列表
	public int[] treasureChestsNumbers;  //箱子产出总次数

	public int iCeramicsCount;   //可输出陶器碎片总次数

	public int[] iCeramicsProps;        //二级万能碎片
}

