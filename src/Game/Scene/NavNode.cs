/*
 * Data types for a scene layout: a cell coordinate, a pathfinding cell that can hold one unit and
 * its trigger, and the settings and id lists a chapter layer is built from.
 */
using System.Collections.Generic;
using UnityEngine;
using ComponentEngine;

// 布局格子坐标(整个布局内), 中断存档按它记下单位所在的节点
public struct Point
{
	public int x;
	public int y;

	public Point(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}

// 寻路节点: 布局中的一格, 可挂一个单位和它的触发器
public class NavNode
{
	public Point point;
	public Vector3 pos;				//格子中心
	public Vector3 center_pos;		//所挂单位的中心(占多格时为各格的中心)
	public float size;				//格子半径
	public float fAngleY;			//模块朝向
	public float fUnitAngleY;		//单位在模块内的朝向
	public ENodeStatus State = ENodeStatus.EBlank;
	/// <summary>
	/// The unit and trigger placed on this cell. For a unit covering several cells, shareNode lists
	/// the other cells it covers.
	/// </summary>
	public DomeUnitCore unitCore;
	public ITrigger Trigger;
	public List<NavNode> shareNode;	//同一单位占用的其它格子
}

// 章节中的一层: Chapter.Build 填写, SceneLayout.BuildUnits 按它摆放单位
public class LayerDetails
{
	public int iLayerId;
	public int iLayerIndex;
	public long iLayerRefid;
	public int iLayoutId;
	public string strName;
	public string strMusic;

	public float fCameraAngleX;
	public float fCameraAngleY;
	public float fCameraHeight;
	public float fCameraDis;

	public List<int> monster_list = new List<int>();
	public List<int> box_monster_list = new List<int>();
	public List<int> box_list = new List<int>();
	public List<int> rune_list = new List<int>();
	public List<int> ceramics_props_list = new List<int>();
	public List<int> enchant_props_list = new List<int>();
	public List<int> trap_list = new List<int>();
	public List<int> npc_list = new List<int>();
	public List<int> drop_props_list = new List<int>();	//普通怪的掉落, 怪死时依次取

	public int gold_monster = -1;
	public int iGoldBagCount;
	public int iDungeon;				//地牢id, 0为无
	public bool exist_enchant_table;
	public bool exist_overgild_table;
}
