/*
 * Builds one dungeon layer from a module string. Each module's 10x10 nodes are laid into a world
 * grid, rotated by the module angle, the module model loads in the background, a spawn point is
 * chosen, and units go onto random free nodes drawn from position lists taken from the module
 * table. A saved layer is rebuilt from its stored units instead. The same grid serves
 * click-to-move pathfinding, whose target and facing wait in static fields until Arrive fires
 * them, and a fog-of-war minimap drawn with IMGUI whose explored flags can be saved to
 * PlayerPrefs. BuildScene must run before units are placed, paths are found or the map is drawn,
 * since those read nodes, explored and the module links.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using AssetEngine;
using ComponentEngine;

// 地宫一层的场景布局: ti_scene_layout 的一行, 由 ti_scene_mokuai 的模块拼成.
// 模块串 "模块id,列,行[,角度]|...": 每个模块占 GRID x GRID 个寻路节点, 节点键为模块内序号 y*GRID+x;
// 模块表里的位置写作 "节点[,朝向]", 出生点(及新手层的位置)写作 "模块序号,节点".
// 地牢模块(dungeonModulePos)开启时摆在布局右侧, 与布局隔开一列.
public sealed class SceneLayout
{
	public const int GRID = 10;			//模块边长(节点数)
	public const float CELL = 2f;		//节点边长
	/// <summary>
	/// Side length in screen pixels of a unit icon on the minimap.
	/// </summary>
	private const float ICON_SIZE = 12f;

	/// <summary>
	/// A box position, optionally paired with a guard monster's position.
	/// </summary>
	public sealed class PickPos
	{
		public NavNode main_node;
		public NavNode monster_node;
		public bool exist_monster;
	}

	/// <summary>
	/// link stays null until BuildModule runs, which happens only when data was found, and
	/// FreeScene sets it to null again; most loops test link to skip such modules.
	/// </summary>
	public sealed class Module
	{
		public int iModuleId;
		public int iCol;
		public int iRow;
		public float fAngle;
		public ModulePos data;
		public Dictionary<string, NavNode> link;	//节点键 -> 节点
	}

	// 模块模型: 加载后摆到模块的位置
	private sealed class ModuleAsset : IAssetEvent
	{
		private Transform parent;
		private Vector3 pos;
		private float fAngle;

		public ModuleAsset(string res, Transform parent, Vector3 pos, float angle) : base(res, res)
		{
			this.parent = parent;
			this.pos = pos;
			fAngle = angle;
			file_type = EAssetType.EScene;
		}

		/// <summary>
		/// The model is placed at the module center, turned by the module angle about Y. Renderers
		/// whose shared material name appears in the chapter's materialColor are recoloured through
		/// r.material, which gives each renderer its own copy. Returns false when the load failed
		/// or the parent is gone.
		/// </summary>
		public override bool OnAssetLoad(AssetInfo asset)
		{
			if (asset.error != null || parent == null)
			{
				return false;
			}
			GameObject go = GameObject.Instantiate(asset.assetObject) as GameObject;
			go.transform.parent = parent;
			go.transform.position = pos;
			go.transform.eulerAngles = new Vector3(0, fAngle, 0);
			Chapter chapter = ChapterManager.currChapter;
			if (chapter != null && chapter.materialColor != null)
			{
				foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
				{
					if (r.sharedMaterial != null && chapter.materialColor.ContainsKey(r.sharedMaterial.name))
					{
						r.material.color = chapter.materialColor[r.sharedMaterial.name];
					}
				}
			}
			return true;
		}
	}

	public static ModulePos dungeonModulePos;		//地牢模块
	public static Vector3 curr_enter_battle_pos;	//进入战斗前的位置, 逃跑或复活后回到这里
	public static bool showMark = true;				//小地图未探索处的遮罩

	public int iId;
	public byte bMode;		//0: 随机布局, 其它: 指定使用(商店层, Boss层, 新手层)
	public Module[] modules;
	public float fTravelScale = 1f;
	public Vector3 bornPos;
	public Vector3 bornDir;
	public int iDungeonId;

	/// <summary>
	/// The spawn as "slot,node", or "-1" when none was given; it is parsed in BuildScene.
	/// </summary>
	private string strBorn;
	private int iLayerIndex;
	private Transform sceneParent;
	/// <summary>
	/// Indexed [x, y] in grid cells; null where no module lies. Two extra module columns on the
	/// right hold the gap and the dungeon.
	/// </summary>
	private NavNode[,] nodes;
	private List<NavNode> allNodes = new List<NavNode>();
	/// <summary>
	/// Same size as nodes; a cell becomes true once it has been within the player's view.
	/// </summary>
	private bool[,] explored;
	/// <summary>
	/// UpdatePlayerPos recomputes the fog only when the player's node differs from this one.
	/// </summary>
	private NavNode lastPlayerNode;
	private Module dungeon;				//已开启的地牢
	private NavNode bossTravelNode;		//Boss死后出现的传送门位置

	//寻路
	private static ITrigger pendingTrigger;
	private static DomeUnitCore pendingUnit;
	private static Vector3 finalDir;

	//地图
	private static Rect drawRect;
	private static Rect btnRect;
	private static bool isScale;
	private static Vector2 mapOrigin;
	private static float mapK;
	private static Texture2D markTex;
	private static Dictionary<string, Texture2D> mapTex = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Static, so the player's icon entry survives FreeScene across layers.
	/// </summary>
	private static Dictionary<DomeUnitCore, UnitPosInMap> mapUnits = new Dictionary<DomeUnitCore, UnitPosInMap>();

	public bool IsDungeonActive
	{
		get { return dungeon != null; }
	}

	/// <summary>
	/// "12,0,1,90|15,1,1" gives module 12 at column 0 row 1 turned 90 degrees, and module 15 at
	/// column 1 row 1 turned 0. Entries with fewer than three fields are skipped, and null or "-1"
	/// gives no modules.
	/// </summary>
	public void Init(int id, byte mode, string module_info, string born)
	{
		iId = id;
		bMode = mode;
		strBorn = born ?? "-1";
		List<Module> list = new List<Module>();
		if (module_info != null && module_info != "-1")
		{
			foreach (string item in module_info.Split('|'))
			{
				string[] arr = item.Split(',');
				if (arr.Length < 3)
				{
					continue;
				}
				Module m = new Module();
				m.iModuleId = int.Parse(arr[0]);
				m.iCol = int.Parse(arr[1]);
				m.iRow = int.Parse(arr[2]);
				m.fAngle = arr.Length > 3 ? int.Parse(arr[3]) : 0;
				list.Add(m);
			}
		}
		modules = list.ToArray();
	}

	#region 场景与单位

	public void BuildScene(Transform parent, int layerIndex)
	{
		FreeScene();
		sceneParent = parent;
		iLayerIndex = layerIndex;
		BossBornTrigger.boss = null;
		showMark = true;
		// The grid is one column wider than the largest column index. Modules in columns 0 to 2
		// give an array (3+2)*10 = 50 cells wide: column 3 stays empty and column 4 takes the
		// dungeon.
		int cols = 0, rows = 0;
		foreach (Module m in modules)
		{
			cols = Mathf.Max(cols, m.iCol + 1);
			rows = Mathf.Max(rows, m.iRow + 1);
		}
		//右侧空一列后为地牢
		nodes = new NavNode[(cols + 2) * GRID, rows * GRID];
		explored = new bool[nodes.GetLength(0), nodes.GetLength(1)];
		foreach (Module m in modules)
		{
			m.data = ChapterManager.GetModulePos(m.iModuleId);
			if (m.data != null)
			{
				BuildModule(m);
			}
		}
		// The spawn comes first from strBorn, then from the first entry of the first built module
		// that has a born list, then from the first node; with no nodes at all, bornPos keeps its
		// old value.
		NavNode born = ScenePosNode(new ScenePos(strBorn));
		for (int i = 0; born == null && i < modules.Length; ++i)
		{
			if (modules[i].link != null && modules[i].data.born_pos_list != null)
			{
				born = CalculatePos(modules[i].data.born_pos_list[0], modules[i].link);
			}
		}
		SetBorn(born ?? (allNodes.Count > 0 ? allNodes[0] : null));
		RefreshMarkTex();
	}

	private void BuildModule(Module m)
	{
		m.link = new Dictionary<string, NavNode>();
		// Reduces the angle to quarter turns 0 to 3: -90 gives -1, plus 4, so 3; 450 gives 5 % 4,
		// so 1.
		int rot = (Mathf.RoundToInt(m.fAngle / 90f) % 4 + 4) % 4;
		for (int i = 0; i < GRID * GRID; ++i)
		{
			int x = i % GRID, y = i / GRID, t;
			// Each quarter turn maps (x, y) to (y, GRID-1-x): with one turn, index 3 at (3,0)
			// lands on (0,9). The dictionary key stays the unrotated index, so positions in the
			// table keep their meaning after rotation.
			for (int r = 0; r < rot; ++r)
			{
				t = x;
				x = y;
				y = GRID - 1 - t;
			}
			NavNode node = new NavNode();
			node.point = new Point(m.iCol * GRID + x, m.iRow * GRID + y);
			// Cell (3,4) is centered at world (7, 0, 9).
			node.pos = new Vector3((node.point.x + 0.5f) * CELL, 0, (node.point.y + 0.5f) * CELL);
			node.center_pos = node.pos;
			node.size = CELL * 0.5f;
			node.fAngleY = m.fAngle;
			nodes[node.point.x, node.point.y] = node;
			allNodes.Add(node);
			m.link.Add(i.ToString(), node);
		}
		// The module center: column 1 row 0 gives (30, 0, 10).
		Vector3 center = new Vector3((m.iCol + 0.5f) * GRID * CELL, 0, (m.iRow + 0.5f) * GRID * CELL);
		Control.assetManager.LoadAsset(new ModuleAsset(m.data.strRes, sceneParent, center, m.fAngle), Resource.SCENE_DIR);
	}

	private void SetBorn(NavNode node)
	{
		if (node != null)
		{
			bornPos = node.pos;
			// The facing is the module angle plus the unit angle read from a "node,angle" entry.
			bornDir = new Vector3(0, node.fAngleY + node.fUnitAngleY, 0);
		}
	}

	public void BuildUnits(LayerDetails ld, GuideLayerDetails guide)
	{
		// ld is read even when guide is set (npc_list, iLayerIndex), so it must not be null.
		iDungeonId = guide != null ? guide.iDungeonId : ld.iDungeon;
		// The travel and trigger pools are gathered before any unit is placed; Take later skips
		// nodes that were filled in the meantime.
		List<NavNode> travel = Pool(m => m.travel_pos_list);
		List<NavNode> triggers = Pool(m => m.trigger_pos_list);
		if (guide != null)
		{
			BuildGuideUnits(guide);
		}
		else
		{
			BuildLayerUnits(ld);
		}
		Place(ld.npc_list, Pool(m => m.npc_pos_list), ChapterManager.LoadNpc);
		// The dungeon entrance needs a dungeon id, a dungeon module and a table row, and it takes
		// its node from the trigger pool before the Boss trigger does.
		if (iDungeonId > 0 && dungeonModulePos != null && ChapterManager.GetDungeon(iDungeonId) != null)
		{
			PlaceTrigger(Take(triggers), ChapterManager.dungeon_trigger_model, new TravelTrigger(true), ECollectionType.ETravel, 1f);
		}
		// On the Boss layer a travel node is only reserved, for OnBossDeath to open; on other
		// layers the travel point appears now.
		if (ld.iLayerIndex == Chapter.LAYER_INDEX_BOSS)
		{
			PlaceTrigger(Take(triggers), ChapterManager.dungeon_trigger_model, new BossBornTrigger(), ECollectionType.EBossTrigger, 1f);
			bossTravelNode = Take(travel);
		}
		else
		{
			BuildTravel(Take(travel), true);
		}
	}

	private void BuildLayerUnits(LayerDetails ld)
	{
		//箱子, 有守箱位置时放守箱怪
		List<PickPos> picks = new List<PickPos>();
		foreach (Module m in modules)
		{
			for (int i = 0; m.link != null && m.data.box_pos != null && i < m.data.box_pos.Length; ++i)
			{
				PickPos p = new PickPos();
				p.main_node = CalculatePos(m.data.box_pos[i], m.link);
				// Guard positions pair with box positions by index; a box with no matching entry
				// gets no guard.
				p.monster_node = i < m.data.box_link_monster_pos.Length ? CalculatePos(m.data.box_link_monster_pos[i], m.link) : null;
				p.exist_monster = p.monster_node != null;
				if (p.main_node != null)
				{
					picks.Add(p);
				}
			}
		}
		Queue<int> box_monsters = new Queue<int>(ld.box_monster_list ?? new List<int>());
		// Each box goes to a random pick, for as long as picks remain. A guard is placed only if
		// its node has no trigger and a box monster is still queued.
		for (int i = 0; ld.box_list != null && i < ld.box_list.Count && picks.Count > 0; ++i)
		{
			int index = UnityEngine.Random.Range(0, picks.Count);
			PickPos p = picks[index];
			picks.RemoveAt(index);
			ChapterManager.LoadBox(ld.box_list[i], p.main_node, false, true, -1);
			if (p.exist_monster && box_monsters.Count > 0 && p.monster_node.Trigger == null)
			{
				Control.monsterManager.LoadMonster(box_monsters.Dequeue(), p.monster_node);
			}
		}
		//余下的箱子位置放陶罐与附魔
		List<NavNode> rest = new List<NavNode>();
		foreach (PickPos p in picks)
		{
			rest.Add(p.main_node);
		}
		Place(ld.ceramics_props_list, rest, (id, node) => ChapterManager.BuildTrigger(node, ChapterManager.ceramics_model, new ColliectionTrigger(id, 1), ECollectionType.ECeramics));
		Place(ld.enchant_props_list, rest, (id, node) => ChapterManager.BuildTrigger(node, ChapterManager.enchant_model, new ColliectionTrigger(id, 1), ECollectionType.ECeramics));
		// Box monsters that did not get a guard spot go to the free box-monster positions.
		Place(new List<int>(box_monsters), Pool(m => m.box_monster_pos), (id, node) => Control.monsterManager.LoadMonster(id, node));
		Place(ld.rune_list, Pool(m => m.rune_pos), ChapterManager.LoadRune);
		Place(ld.trap_list, Pool(m => m.trap_pos), ChapterManager.LoadTrap);
		// Fixed and ordinary monster positions are merged into one pool; Take draws at random, so
		// fixed positions get no priority.
		List<NavNode> pool = Pool(m => m.fixedMonster_pos);
		pool.AddRange(Pool(m => m.monster_pos));
		Place(ld.monster_list, pool, (id, node) => Control.monsterManager.LoadMonster(id, node));
		if (ld.gold_monster > 0)
		{
			Place(new List<int> { ld.gold_monster }, Pool(m => m.gold_monster_pos), (id, node) => Control.monsterManager.LoadMonster(id, node));
		}
		pool = Pool(m => m.goldbag_pos_list);
		// Each bag draws its own node; once the pool is empty Take returns null and PlaceTrigger
		// skips the bag.
		for (int i = 0; i < ld.iGoldBagCount; ++i)
		{
			PlaceTrigger(Take(pool), ChapterManager.gold_model, new ColliectionTrigger((int)ESundriesType.EGold, ChapterManager.currChapter.RandomMoney), ECollectionType.EGoldBag, 1f);
		}
		if (ld.exist_enchant_table)
		{
			PlaceTrigger(Take(Pool(m => m.enchanttable_pos_list)), ChapterManager.enchant_table_model, new OpenUITrigger(108), ECollectionType.ENpc, 1f);
		}
		if (ld.exist_overgild_table)
		{
			PlaceTrigger(Take(Pool(m => m.overgildtable_pos_list)), ChapterManager.overgild_table_model, new OpenUITrigger(109), ECollectionType.ENpc, 1f);
		}
	}

	//新手层: 按指定位置摆放
	private void BuildGuideUnits(GuideLayerDetails guide)
	{
		// The guide's spawn overrides the one chosen in BuildScene when it resolves to a node.
		NavNode born = ScenePosNode(guide.bornPos);
		if (born != null)
		{
			SetBorn(born);
		}
		NavNode node;
		if (guide.monsterList != null)
		{
			foreach (GuideLayerDetails.GuideLayerMonster item in guide.monsterList)
			{
				if ((node = ScenePosNode(item.pos)) != null)
				{
					Control.monsterManager.LoadMonster(item.iMonsterId, node, item.iDropId);
				}
			}
		}
		if (guide.ceramicsList != null)
		{
			foreach (GuideLayerDetails.GuideLayerCeramics item in guide.ceramicsList)
			{
				PlaceTrigger(ScenePosNode(item.pos), ChapterManager.ceramics_model, new ColliectionTrigger(item.iDropId, 1), ECollectionType.ECeramics, 1f);
			}
		}
		if (guide.boxList != null)
		{
			foreach (GuideLayerDetails.GuideLayerBox item in guide.boxList)
			{
				if ((node = ScenePosNode(item.pos)) != null)
				{
					ChapterManager.LoadBox(item.iBoxId, node, false, true, item.iDropId);
				}
			}
		}
		// Both tables are always attempted; an unresolved position places nothing.
		PlaceTrigger(ScenePosNode(guide.gildTablePos), ChapterManager.overgild_table_model, new OpenUITrigger(109), ECollectionType.ENpc, 1f);
		PlaceTrigger(ScenePosNode(guide.enchantTablePos), ChapterManager.enchant_table_model, new OpenUITrigger(108), ECollectionType.ENpc, 1f);
	}

	//继续中断的关卡: 按存下的单位重建
	public void BuildUnits(ContinueLayerDetails cld)
	{
		// Saved units are stored as grid coordinates, so the dungeon module is rebuilt first for
		// units inside it to resolve.
		iDungeonId = cld.iDungeonId;
		if (cld.dungeon_active)
		{
			OpenDungeonModule();
		}
		if (cld.unit_list == null)
		{
			return;
		}
		foreach (ContinueLayerDetails.SceneUnit unit in cld.unit_list)
		{
			NavNode node = GetNode(unit.pos.x, unit.pos.y);
			if (node == null)
			{
				continue;
			}
			// The fields depend on the type: EColliection has two trigger integers, model,
			// collection type and scale; EChests has box, flag ("1" is true) and drop; EMonster
			// has id and drop; EOpenUI has a UI id and a model, where "-1" means the gild table
			// model.
			string[] p = unit.parms.Split(',');
			switch (unit.type)
			{
				case ETriggerType.EColliection:
					PlaceTrigger(node, p[2], new ColliectionTrigger(int.Parse(p[0]), int.Parse(p[1])), (ECollectionType)int.Parse(p[3]), float.Parse(p[4]));
					break;
				case ETriggerType.ETrap:
					ChapterManager.LoadTrap(int.Parse(p[0]), node);
					break;
				case ETriggerType.ERune:
					ChapterManager.LoadRune(int.Parse(p[0]), node);
					break;
				case ETriggerType.EChests:
					ChapterManager.LoadBox(int.Parse(p[0]), node, p[1] == "1", true, int.Parse(p[2]));
					break;
				case ETriggerType.EMonster:
					Control.monsterManager.LoadMonster(int.Parse(p[0]), node, int.Parse(p[1]));
					break;
				case ETriggerType.EOpenUI:
					PlaceTrigger(node, p[1] == "-1" ? ChapterManager.overgild_table_model : p[1], new OpenUITrigger(int.Parse(p[0])), ECollectionType.ENpc, 1f);
					break;
				case ETriggerType.ETravel:
					BuildTravel(node, true);
					break;
				case ETriggerType.EOpenDungeon:
					PlaceTrigger(node, ChapterManager.dungeon_trigger_model, new TravelTrigger(true), ECollectionType.ETravel, 1f);
					break;
			}
		}
	}

	private void BuildTravel(NavNode node, bool first_born)
	{
		if (node == null)
		{
			return;
		}
		//大传送门占多个格子
		int span = Mathf.RoundToInt(fTravelScale);
		for (int x = 0; x < span; ++x)
		{
			for (int y = 0; y < span; ++y)
			{
				NavNode n = GetNode(node.point.x + x, node.point.y + y);
				if (n == null || n == node || n.Trigger != null || n.State != ENodeStatus.EBlank)
				{
					continue;
				}
				if (node.shareNode == null)
				{
					node.shareNode = new List<NavNode>();
				}
				node.shareNode.Add(n);
				node.center_pos += n.pos;
			}
		}
		if (node.shareNode != null)
		{
			// The +1 counts the main node itself.
			node.center_pos /= node.shareNode.Count + 1;
		}
		ChapterManager.BuildTrigger(node, ChapterManager.travel_model, new TravelTrigger(), ECollectionType.ETravel, fTravelScale, first_born);
	}

	private static void PlaceTrigger(NavNode node, string model, ITrigger trigger, ECollectionType type, float scale)
	{
		if (node != null)
		{
			ChapterManager.BuildTrigger(node, model, trigger, type, scale);
		}
	}

	private static void Place(List<int> ids, List<NavNode> pool, Action<int, NavNode> load)
	{
		// Each id takes one node; when the pool runs out, the remaining ids are dropped without
		// notice.
		for (int i = 0; ids != null && i < ids.Count; ++i)
		{
			NavNode node = Take(pool);
			if (node == null)
			{
				return;
			}
			load(ids[i], node);
		}
	}

	//随机取出一个空着的位置
	private static NavNode Take(List<NavNode> pool)
	{
		// Drawn entries are removed even when occupied, so the pool only shrinks. center_pos and
		// shareNode are reset to clear any leftover from an earlier travel span.
		while (pool.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, pool.Count);
			NavNode node = pool[index];
			pool.RemoveAt(index);
			if (node.Trigger == null && node.State == ENodeStatus.EBlank)
			{
				node.center_pos = node.pos;
				node.shareNode = null;
				return node;
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a fresh list on every call from each built module. The same node can sit in several
	/// pools, and only Take's free-node test keeps placements apart.
	/// </summary>
	private List<NavNode> Pool(Func<ModulePos, string[]> list)
	{
		List<NavNode> ret = new List<NavNode>();
		foreach (Module m in modules)
		{
			if (m.link != null)
			{
				ret.AddRange(CalculatePos(list(m.data), m.link));
			}
		}
		return ret;
	}

	private NavNode ScenePosNode(ScenePos pos)
	{
		int slot;
		// The slot is an index into modules in layout order, not a module id; a value that cannot
		// be parsed or is out of range gives null.
		if (pos.strModulePos == null || !int.TryParse(pos.strModulePos, out slot) || slot < 0 || slot >= modules.Length)
		{
			return null;
		}
		return CalculatePos(pos.strNodePos, modules[slot].link);
	}

	// "节点[,朝向]" -> 节点
	public static NavNode CalculatePos(string pos, Dictionary<string, NavNode> link)
	{
		NavNode node;
		if (pos == null || link == null)
		{
			return null;
		}
		// "37,180" returns the node with key 37 and sets its fUnitAngleY to 180. This writes to
		// the shared node, so the last parse wins.
		string[] arr = pos.Split(',');
		if (!link.TryGetValue(arr[0], out node))
		{
			return null;
		}
		if (arr.Length > 1)
		{
			node.fUnitAngleY = int.Parse(arr[1]);
		}
		return node;
	}

	public static List<NavNode> CalculatePos(string[] list, Dictionary<string, NavNode> link)
	{
		List<NavNode> ret = new List<NavNode>();
		for (int i = 0; list != null && i < list.Length; ++i)
		{
			NavNode node = CalculatePos(list[i], link);
			if (node != null)
			{
				ret.Add(node);
			}
		}
		return ret;
	}

	private Dictionary<string, NavNode> OpenDungeonModule()
	{
		// The dungeon is built once per scene, in the last grid column at row 0.
		if (dungeon == null && dungeonModulePos != null)
		{
			dungeon = new Module();
			dungeon.iModuleId = dungeonModulePos.iId;
			dungeon.iCol = nodes.GetLength(0) / GRID - 1;
			dungeon.data = dungeonModulePos;
			BuildModule(dungeon);
		}
		return dungeon != null ? dungeon.link : null;
	}

	//地牢入口: 第一次进入时搭出地牢并摆放其中的单位, 然后把玩家送进去
	public void OpenDungeon()
	{
		Dungeon data = ChapterManager.GetDungeon(iDungeonId);
		if (data == null || dungeonModulePos == null)
		{
			return;
		}
		// Read before OpenDungeonModule, which sets dungeon. A saved layer whose dungeon was
		// active already built it, so its units come from the save and are not created here.
		bool first = !IsDungeonActive;
		Dictionary<string, NavNode> link = OpenDungeonModule();
		if (first)
		{
			data.CalculateUsablePos(dungeonModulePos, link);
			data.BuildUnits();
		}
		// The player enters at the dungeon's first born entry, or else at node key "0".
		NavNode born = dungeonModulePos.born_pos_list != null ? CalculatePos(dungeonModulePos.born_pos_list[0], link) : null;
		ClearPath();
		Control.mySceneManager.FadeInOut(false);
		PlayerManager.currPlayerPos.CurrPosition = (born ?? link["0"]).pos;
		Control.mySceneManager.FadeInOut(true);
	}

	private void OnBossDeath()
	{
		// Only the first Boss trigger unit found is removed; the reserved travel node then opens
		// with first_born false.
		foreach (NavNode node in allNodes)
		{
			if (node.Trigger is BossBornTrigger && node.unitCore != null)
			{
				ClearUnit(node.unitCore);
				break;
			}
		}
		BuildTravel(bossTravelNode, false);
		bossTravelNode = null;
		Control.mySceneManager.DisplayCompleteFuben();
	}

	//拾取或用掉的单位: 空出节点, 移出场景
	public static void ClearUnit(DomeUnitCore unit)
	{
		// Frees the unit's node and removes the unit from the scene core.
		Control.mySceneManager.UnitDeath(unit);
		MySceneManager.sceneCore.RemoveUnit(unit.iRealId);
	}

	/// <summary>
	/// Keeps modules so BuildScene can rebuild from them, but drops the links, the grid and every
	/// map icon except the player's.
	/// </summary>
	public void FreeScene()
	{
		ClearPath();
		foreach (Module m in modules)
		{
			m.link = null;
		}
		nodes = null;
		explored = null;
		allNodes.Clear();
		dungeon = null;
		bossTravelNode = null;
		lastPlayerNode = null;
		List<DomeUnitCore> units = new List<DomeUnitCore>(mapUnits.Keys);
		foreach (DomeUnitCore unit in units)
		{
			if (unit != PlayerManager.currPlayerUnit)
			{
				mapUnits.Remove(unit);
			}
		}
	}

	#endregion

	#region 寻路

	public NavNode GetNode(int x, int y)
	{
		// Returns null outside the grid and in the gaps between modules.
		if (nodes == null || x < 0 || y < 0 || x >= nodes.GetLength(0) || y >= nodes.GetLength(1))
		{
			return null;
		}
		return nodes[x, y];
	}

	public NavNode GetNavNodeInPos(Vector3 pos)
	{
		// World x 7.9 falls in cell 3.
		return GetNode(Mathf.FloorToInt(pos.x / CELL), Mathf.FloorToInt(pos.z / CELL));
	}

	public Vector3 GetRandomNodePos(Vector3 curr)
	{
		NavNode now = GetNavNodeInPos(curr);
		// Picks any free node other than the current one, or returns curr when none exists.
		List<NavNode> list = allNodes.FindAll(n => n != now && n.State == ENodeStatus.EBlank && n.unitCore == null);
		return list.Count > 0 ? list[UnityEngine.Random.Range(0, list.Count)].pos : curr;
	}

	// 走向点中的位置; 点中带触发器的单位时走到它跟前再触发
	public void WayToPoint(Vector3 from, Vector3 to, Vector3 dir = default(Vector3))
	{
		ClearPath();
		NavNode start = GetNavNodeInPos(from);
		if (start == null || PlayerManager.currPlayerUnit == null)
		{
			return;
		}
		NavNode aim = null;
		bool in_battle = MySceneManager.sceneCore != null && MySceneManager.sceneCore.isInBattle;
		// Outside battle, the trigger unit nearest the click within one CELL becomes the target;
		// in battle the limit is 0, so none qualifies.
		float best = in_battle ? 0f : CELL;	//战斗中(逃跑)只走回那个位置, 不找单位
		foreach (NavNode node in allNodes)
		{
			if (node.unitCore == null || node.Trigger == null || node.unitCore.Transform == null || node.unitCore.IsDead || node.unitCore.uType == EUnitType.EPlayer)
			{
				continue;
			}
			Vector3 diff = node.unitCore.Transform.position - to;
			diff.y = 0;
			if (diff.magnitude < best)
			{
				best = diff.magnitude;
				aim = node;
			}
		}
		NavNode goal = GetNavNodeInPos(aim != null ? aim.unitCore.Transform.position : to);
		if (goal == null)
		{
			return;
		}
		// When the goal node is occupied, the search stops on a free node next to it.
		List<NavNode> path = FindPath(start, goal, goal.State != ENodeStatus.EBlank);
		if (path == null)
		{
			return;
		}
		if (aim != null)
		{
			pendingTrigger = aim.Trigger;
			pendingUnit = aim.unitCore;
			if (aim.Trigger is MonsterTrigger)
			{
				curr_enter_battle_pos = from;
			}
		}
		finalDir = dir;
		//只留拐点
		List<Vector3> points = new List<Vector3>();
		// Keeps only the turning points. From (0,0) along (1,0),(2,0),(3,0),(3,1), only the
		// positions of (3,0) and (3,1) stay.
		for (int i = 0; i < path.Count; ++i)
		{
			Point a = i > 0 ? path[i - 1].point : start.point, b = path[i].point;
			if (i + 1 < path.Count && path[i + 1].point.x - b.x == b.x - a.x && path[i + 1].point.y - b.y == b.y - a.y)
			{
				continue;
			}
			points.Add(path[i].pos);
		}
		// An empty path means the player already stands at, or next to, the goal.
		if (points.Count == 0)
		{
			Arrive();
			return;
		}
		if (in_battle && PlayerManager.currPlayerUnit.AttackQueue)
		{
			PlayerManager.currPlayerUnit.AttackQueue.Clear();	//正在出的招不挡逃跑
		}
		// The later points are queued on the unit, and FindRoad takes the first one; if FindRoad
		// fails, the whole walk is dropped.
		Queue<Vector3> queue = PlayerManager.currPlayerUnit.CurrNavPathPoint;
		for (int i = 1; i < points.Count; ++i)
		{
			queue.Enqueue(points[i]);
		}
		if (!PlayerManager.currPlayerUnit.FindRoad(points[0], OnMoveToNavPoint))
		{
			ClearPath();
		}
	}

	// 广度优先, 八方向; adjacent 时走到目标旁边的空格
	private List<NavNode> FindPath(NavNode start, NavNode goal, bool adjacent)
	{
		// Breadth-first over eight neighbours, so the first hit has the fewest steps. Only blank
		// nodes are entered, except the goal itself when not in adjacent mode. The path excludes
		// start and includes its end; the result is null when the goal is unreachable.
		Dictionary<NavNode, NavNode> from = new Dictionary<NavNode, NavNode>();
		Queue<NavNode> open = new Queue<NavNode>();
		from[start] = null;
		open.Enqueue(start);
		while (open.Count > 0)
		{
			NavNode node = open.Dequeue();
			// In adjacent mode any node within one cell of the goal, diagonals included, ends the
			// search.
			if (node == goal || (adjacent && Mathf.Abs(node.point.x - goal.point.x) <= 1 && Mathf.Abs(node.point.y - goal.point.y) <= 1))
			{
				List<NavNode> path = new List<NavNode>();
				for (; node != start; node = from[node])
				{
					path.Insert(0, node);
				}
				return path;
			}
			for (int dx = -1; dx <= 1; ++dx)
			{
				for (int dy = -1; dy <= 1; ++dy)
				{
					NavNode next = GetNode(node.point.x + dx, node.point.y + dy);
					if (next != null && !from.ContainsKey(next) && (next.State == ENodeStatus.EBlank || (next == goal && !adjacent)))
					{
						from[next] = node;
						open.Enqueue(next);
					}
				}
			}
		}
		return null;
	}

	// 玩家走完一个路点(PositionComponent 接着走剩下的路点), 走完全程时触发目标
	public static void OnMoveToNavPoint(DomeUnitCore unit, Vector3 goal)
	{
		// Runs after every waypoint, and arrives only when the current player's queue is empty.
		if (unit == PlayerManager.currPlayerUnit && unit.CurrNavPathPoint.Count == 0)
		{
			Arrive();
		}
	}

	private static void Arrive()
	{
		// The pending state is copied and cleared before the trigger runs, so a walk the trigger
		// starts is not wiped afterwards.
		ITrigger trigger = pendingTrigger;
		DomeUnitCore unit = pendingUnit;
		pendingTrigger = null;
		pendingUnit = null;
		if (finalDir != Vector3.zero)
		{
			PlayerManager.currPlayerUnit.TurnToDir(finalDir);
		}
		// Nothing fires if the trigger already went off or the unit died during the walk.
		if (trigger != null && !trigger.hadTrigger && unit != null && !unit.IsDead)
		{
			PlayerManager.currPlayerUnit.TurnTo(unit.Transform.position);
			trigger.OnTrigger(unit);
		}
	}

	private static void ClearPath()
	{
		pendingTrigger = null;
		pendingUnit = null;
		finalDir = Vector3.zero;
		if (PlayerManager.currPlayerUnit != null && PlayerManager.currPlayerUnit.CurrNavPathPoint != null)
		{
			PlayerManager.currPlayerUnit.CurrNavPathPoint.Clear();
		}
	}

	// 每帧: 摇杆接管时放弃寻路, 玩家进入新格子时点亮附近的地图
	public void UpdatePlayerPos()
	{
		if (nodes == null || PlayerManager.currPlayerPos == null)
		{
			return;
		}
		// Any joystick input cancels the click-to-move walk.
		if (InputManager.moveJoystick != null && InputManager.moveJoystick.position != Vector2.zero)
		{
			ClearPath();
		}
		NavNode node = GetNavNodeInPos(PlayerManager.currPlayerPos.CurrPosition);
		if (node == null || node == lastPlayerNode)
		{
			return;
		}
		lastPlayerNode = node;
		// The view radius in cells: a VIEW_DIS of 20 gives r = 5, and every cell within that
		// circle is marked.
		int r = Mathf.CeilToInt(MySceneManager.VIEW_DIS * 0.5f / CELL);
		for (int x = -r; x <= r; ++x)
		{
			for (int y = -r; y <= r; ++y)
			{
				if (x * x + y * y <= r * r && GetNode(node.point.x + x, node.point.y + y) != null)
				{
					explored[node.point.x + x, node.point.y + y] = true;
				}
			}
		}
		// The whole mask is redrawn, but only when the player enters a new cell.
		RefreshMarkTex();
	}

	#endregion

	#region 地图

	public static void InitDrawArea(Canvas canvas, RectTransform area, RectTransform btn, bool mini = false)
	{
		// An overlay canvas needs no camera, because its world corners are already in screen
		// pixels.
		Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
		drawRect = ScreenRect(area, cam);
		btnRect = btn != null ? ScreenRect(btn, cam) : new Rect();
		isScale = mini;
	}

	private static Rect ScreenRect(RectTransform rt, Camera cam)
	{
		Vector3[] c = new Vector3[4];
		rt.GetWorldCorners(c);
		if (cam != null)
		{
			c[0] = cam.WorldToScreenPoint(c[0]);
			c[2] = cam.WorldToScreenPoint(c[2]);
		}
		// c[0] is bottom-left and c[2] top-right; y is flipped because GUI coordinates start at
		// the top.
		return new Rect(c[0].x, Screen.height - c[2].y, c[2].x - c[0].x, c[2].y - c[0].y);
	}

	//放大时以玩家为中心
	public static void ScaleMap(bool ok)
	{
		isScale = ok;
	}

	public static void AddOtherUnit(DomeUnitCore unit)
	{
		UnitPosInMap pos = new UnitPosInMap();
		pos.iRealID = unit.iRealId;
		pos.tex = MapTex(unit.uType == EUnitType.EPlayer ? "ui_ditu_wanjia" : unit.uType == EUnitType.EMonster ? "ui_ditu_guaiwu" : "ui_ditu_wupin");
		mapUnits[unit] = pos;
	}

	public static void RemoveUnit(int iRealId)
	{
		// Non-player icons with this id are removed; if the id is the dead Boss, the current
		// layout opens its exit.
		foreach (DomeUnitCore unit in new List<DomeUnitCore>(mapUnits.Keys))
		{
			if (unit.iRealId == iRealId && unit.uType != EUnitType.EPlayer)
			{
				mapUnits.Remove(unit);
			}
		}
		if (BossBornTrigger.boss != null && BossBornTrigger.boss.iRealId == iRealId && BossBornTrigger.boss.IsDead && MySceneManager.currSceneLayout != null)
		{
			MySceneManager.currSceneLayout.OnBossDeath();
		}
	}

	//宝箱已开启: 不再显示在地图上, 也不再被寻宝找到
	public static void TriggerUnit(DomeUnitCore unit)
	{
		Control.mySceneManager.RemoveTriggeredUnit(unit);
		mapUnits.Remove(unit);
	}

	public void MarkUnTriggerChestUnit(DomeUnitCore unit)
	{
		UnitPosInMap pos;
		if (mapUnits.TryGetValue(unit, out pos))
		{
			pos.mark = true;
		}
	}

	public void RemoveUnTriggerChestMark()
	{
		foreach (UnitPosInMap pos in mapUnits.Values)
		{
			pos.mark = false;
		}
	}

	private static Texture2D MapTex(string name)
	{
		Texture2D tex;
		// Textures are cached by name in a static table shared across layers.
		if (!mapTex.TryGetValue(name, out tex))
		{
			tex = Resource.LoadTexture2D(name);
			mapTex.Add(name, tex);
		}
		return tex;
	}

	private void RefreshMarkTex()
	{
		// One pixel per cell: black where unexplored, clear where explored or where no node
		// exists, so the gaps are never covered. The texture is recreated only when its size
		// changes.
		int w = explored.GetLength(0), h = explored.GetLength(1);
		if (markTex == null || markTex.width != w || markTex.height != h)
		{
			markTex = new Texture2D(w, h, TextureFormat.ARGB32, false);
		}
		for (int x = 0; x < w; ++x)
		{
			for (int y = 0; y < h; ++y)
			{
				markTex.SetPixel(x, y, explored[x, y] || nodes[x, y] == null ? Color.clear : Color.black);
			}
		}
		markTex.Apply();
	}

	private static Vector2 ToScreen(float x, float z)
	{
		// mapK is pixels per world unit; world z grows upward, so it is subtracted from the GUI y.
		return new Vector2(mapOrigin.x + x * mapK, mapOrigin.y - z * mapK);
	}

	private static void DrawClipped(Rect rect, Texture tex)
	{
		// Clips the rectangle to the map area and crops the UVs to match; v is measured from the
		// bottom, so a rectangle 100 high with its top 20 cut draws v 0 to 0.8.
		Rect r = Rect.MinMaxRect(Mathf.Max(rect.xMin, drawRect.xMin), Mathf.Max(rect.yMin, drawRect.yMin), Mathf.Min(rect.xMax, drawRect.xMax), Mathf.Min(rect.yMax, drawRect.yMax));
		if (r.width > 0 && r.height > 0)
		{
			Rect uv = new Rect((r.xMin - rect.xMin) / rect.width, (rect.yMax - r.yMax) / rect.height, r.width / rect.width, r.height / rect.height);
			GUI.DrawTextureWithTexCoords(r, tex, uv);
		}
	}

	public void DrawMap()
	{
		if (nodes == null || drawRect.width <= 0)
		{
			return;
		}
		float w = nodes.GetLength(0) * CELL, h = nodes.GetLength(1) * CELL;
		// Fits the whole grid into the area, doubled and centered on the player when zoomed. A
		// 50x30-cell grid is 100x60 world units; in a 200x200 area, mapK is 2.
		mapK = Mathf.Min(drawRect.width / w, drawRect.height / h) * (isScale ? 2f : 1f);
		Vector3 center = isScale && PlayerManager.currPlayerPos != null ? PlayerManager.currPlayerPos.CurrPosition : new Vector3(w * 0.5f, 0, h * 0.5f);
		mapOrigin = new Vector2(drawRect.center.x - center.x * mapK, drawRect.center.y + center.z * mapK);
		float size = GRID * CELL * mapK;
		foreach (Module m in modules)
		{
			if (m.link != null)
			{
				// (iRow + 1) gives the module's top edge, which is its top-left corner on screen.
				Vector2 p = ToScreen(m.iCol * GRID * CELL, (m.iRow + 1) * GRID * CELL);
				DrawClipped(new Rect(p.x, p.y, size, size), MapTex("ui_ditu_beijing"));
			}
		}
		if (dungeon != null)
		{
			Vector2 p = ToScreen(dungeon.iCol * GRID * CELL, GRID * CELL);
			DrawClipped(new Rect(p.x, p.y, size, size), MapTex("ui_ditu_beijing"));
		}
		if (showMark)
		{
			Vector2 p = ToScreen(0, h);
			DrawClipped(new Rect(p.x, p.y, w * mapK, h * mapK), markTex);
		}
		foreach (KeyValuePair<DomeUnitCore, UnitPosInMap> item in mapUnits)
		{
			DomeUnitCore unit = item.Key;
			UnitPosInMap pos = item.Value;
			if (unit.Transform == null || unit.IsDead)
			{
				continue;
			}
			Vector3 world = unit.Transform.position;
			pos.origion = new Vector2(world.x, world.z);
			NavNode node = GetNavNodeInPos(world);
			//迷雾下只显示玩家和被标记的宝箱
			if (showMark && !pos.mark && unit.uType != EUnitType.EPlayer && (node == null || !explored[node.point.x, node.point.y]))
			{
				continue;
			}
			Vector2 s = ToScreen(pos.origion.x, pos.origion.y);
			pos.rect = new Rect(s.x - ICON_SIZE * 0.5f, s.y - ICON_SIZE * 0.5f, ICON_SIZE, ICON_SIZE);
			// The icon is drawn only if its center lies in the map area and it does not overlap
			// the button.
			if (drawRect.Contains(s) && !pos.rect.Overlaps(btnRect))
			{
				GUI.DrawTexture(pos.rect, pos.mark ? MapTex("ui_ditu_biaoji") : pos.tex);
			}
		}
	}

	// 中断存档: 记下本层地图的探索状态
	public static void SaveMarkTex()
	{
		SceneLayout layout = MySceneManager.currSceneLayout;
		if (layout == null || layout.explored == null)
		{
			return;
		}
		StringBuilder sb = new StringBuilder();
		// Format "id,layer|bits". foreach over the 2D array runs with y fastest, which matches the
		// x-outer, y-inner loops of LoadMarkTex.
		sb.Append(layout.iId).Append(',').Append(layout.iLayerIndex).Append('|');
		foreach (bool ok in layout.explored)
		{
			sb.Append(ok ? '1' : '0');
		}
		PlayerPrefs.SetString(RecordId.CONTINUE_SCENE_MAP_STATE, sb.ToString());
	}

	public static void LoadMarkTex()
	{
		SceneLayout layout = MySceneManager.currSceneLayout;
		string state = PlayerPrefs.GetString(RecordId.CONTINUE_SCENE_MAP_STATE);
		if (layout == null || layout.explored == null || string.IsNullOrEmpty(state))
		{
			return;
		}
		string[] arr = state.Split('|');
		// The save is ignored when it belongs to another layout or layer, or has a different cell
		// count.
		if (arr.Length < 2 || arr[0] != layout.iId + "," + layout.iLayerIndex || arr[1].Length != layout.explored.Length)
		{
			return;
		}
		int i = 0;
		for (int x = 0; x < layout.explored.GetLength(0); ++x)
		{
			for (int y = 0; y < layout.explored.GetLength(1); ++y)
			{
				layout.explored[x, y] = arr[1][i++] == '1';
			}
		}
		layout.RefreshMarkTex();
	}

	#endregion
}
