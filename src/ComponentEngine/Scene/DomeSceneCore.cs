/*
 * Holds the scene's units by real id and drives per-frame work by fetching the registered
 * listeners of the update, fixed-update and UI interfaces from DomeComponentMeta. Local-player
 * joystick, move and attack input is turned into frame sync objects passed to DoAction. Removal
 * can be deferred: RemoveUnit queues an id and LateUpdate removes the queue at frame end, while
 * RemoveUnitImmediate detaches the unit, raises removed events and deletes it. The scene also
 * keeps condition progress, low-hp prompt state, event models and blocking walls, which ChangeLine
 * and FreeData clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	public delegate void UnitDeathDelegate(DomeUnitCore unit, Vector3 pos, int relive_cd);
	public delegate bool GuideTriggerDelegate(int guide_id);
	public delegate void UnitPromptMsgDelegate(DomeUnitCore unit, PromptMsg msg);
	public delegate void UnitChatDelegate(string name, string msg);
	public delegate void LocalPlayAttackDelegate(int skill_pos, int state, int cold);

	// 场景核心: 保存场景中的单位, 每帧把 Update/FixedUpdate/绘制交给登记了对应事件的组件, 接收本地玩家的移动与攻击输入
	public sealed class DomeSceneCore
	{
		/// <summary>
		/// Set by the constructor, so the most recently created scene is the one reached through
		/// Instance.
		/// </summary>
		public static DomeSceneCore Instance;
		/// <summary>
		/// Captured when this class is first initialized, not when each scene is created.
		/// </summary>
		public static FightManager fightManager = FightManager.Instance;
		public static float UI_BOSS_DIS = 10f;			// 显示 BOSS 界面的距离

		public int iBaseId;
		public int iCurrSelfFrameNumber;				// 逻辑帧号, 由场景管理每个逻辑帧加一
		public ESceneType eSceneType;
		public bool isInBattle;
		public bool GamePause;
		public float fCloseToDeathRatio = 0.3f;
		public string strBgMusic;
		public string strSpMusic;
		public byte bMusicMode;
		public float fMusicInterval;
		public UnitDisplayManagerComponent unitDisplayManager;

		public UnitDeathDelegate unitDeathDelegate;
		public GuideTriggerDelegate guideTrigger;
		public UnitPromptMsgDelegate unitPromptMsg;
		public UnitChatDelegate unitChatDelegate;
		public LocalPlayAttackDelegate localPlayAttackDelegate;

		private bool isLocalFuben;
		private int iLocalPlayerId;
		private int iAttackNumber;
		private bool joystickMoving;
		private bool isCloseToDeath;
		private Dictionary<int, DomeComponentManager> units = new Dictionary<int, DomeComponentManager>();
		private List<int> toRemove = new List<int>();
		private Dictionary<EConditionType, double> conditions = new Dictionary<EConditionType, double>();
		private Dictionary<int, GameObject> eventModels = new Dictionary<int, GameObject>();
		private Dictionary<int, SceneWall> walls = new Dictionary<int, SceneWall>();

		// is_local_fuben: 单机副本, 战斗结算(死亡等)在本地完成
		public DomeSceneCore(bool is_local_fuben)
		{
			Instance = this;
			isLocalFuben = is_local_fuben;
			eSceneType = is_local_fuben ? ESceneType.ECheckpoint : ESceneType.EScene;
			unitDisplayManager = new UnitDisplayManagerComponent();
			new VisualManager();
		}

		public bool IsLocalFuben
		{
			get { return isLocalFuben; }
		}

		public int LocalPlayerId
		{
			get { return iLocalPlayerId; }
			set { iLocalPlayerId = value; }
		}

		public DomeUnitCore LocalPlayerUnit
		{
			get { return GetUnitByRefid(iLocalPlayerId); }
		}

		#region 单位
		public void AddUnit(DomeUnitCore unit)
		{
			if (unit == null)
			{
				return;
			}
			// An existing unit with the same id is overwritten. Dropping any pending removal keeps
			// a re-added unit from being removed at frame end.
			units[unit.iRealId] = unit;
			toRemove.Remove(unit.iRealId);
			unit.CheckStartAi();
			// Scene-wide listeners are notified first, then the unit's own components.
			Raise<DomeSceneUnitAddedEvent>(null, c => c.UnitAdded(unit, this));
			Raise<DomeUnitAddedEvent>(unit, c => c.UnitAdded(unit, this));
		}

		// 在本帧末移除 (可在遍历单位或事件回调中调用)
		public void RemoveUnit(int refid)
		{
			if (units.ContainsKey(refid) && !toRemove.Contains(refid))
			{
				toRemove.Add(refid);
			}
		}

		public void RemoveUnitImmediate(int refid)
		{
			DomeUnitCore unit = Detach(refid);
			if (unit != null)
			{
				unit.Del();
			}
		}

		// 从场景中拿走单位并通知, 不销毁
		private DomeUnitCore Detach(int refid)
		{
			// The pending removal is cleared even when no unit is found. The LateUpdate loop
			// depends on this to make progress.
			toRemove.Remove(refid);
			DomeUnitCore unit = GetUnitByRefid(refid);
			if (unit == null)
			{
				return null;
			}
			units.Remove(refid);
			fightManager.Actors.Remove(unit);
			Raise<DomeSceneUnitRemovedEvent>(null, c => c.UnitRemoved(unit, this));
			Raise<DomeUnitRemovedEvent>(unit, c => c.UnitRemoved(unit, this));
			return unit;
		}

		// 单位死亡 (死亡动作由单位自己播放, 场景级的死亡事件由单位发出)
		public void UnitDeath(DomeUnitCore unit, Vector3 pos, int relive_cd)
		{
			if (unitDeathDelegate != null)
			{
				unitDeathDelegate(unit, pos, relive_cd);
			}
			Raise<DomeUnitDiedEvent>(unit, c => c.UnitDied(unit, this));
		}

		public DomeUnitCore GetUnitByRefid(int refid)
		{
			DomeComponentManager unit;
			units.TryGetValue(refid, out unit);
			// Returns null for an unknown id or for a manager that is not a DomeUnitCore.
			return unit as DomeUnitCore;
		}

		public bool HadExistRealId(int refid)
		{
			return units.ContainsKey(refid);
		}

		public Dictionary<int, DomeComponentManager>.ValueCollection GetAllUnits()
		{
			// A live view of the dictionary: adding or removing units while enumerating it throws.
			return units.Values;
		}

		public List<DomeUnitCore> GetAllUnitsList()
		{
			List<DomeUnitCore> list = new List<DomeUnitCore>();
			foreach (DomeComponentManager unit in units.Values)
			{
				if (unit is DomeUnitCore)
				{
					list.Add((DomeUnitCore)unit);
				}
			}
			return list;
		}

		// owner 为空时通知所有登记了事件 T 的组件, 否则只通知该单位自己的组件
		private void Raise<T>(DomeUnitCore owner, Action<T> call) where T : class
		{
			List<DomeComponent> list = owner == null ? DomeComponentMeta.GetListenComponent(typeof(T)) : owner.GetListenComponent(typeof(T));
			foreach (DomeComponent com in list)
			{
				call(com as T);
			}
		}
		#endregion

		#region 帧
		public void Update()
		{
			// Pause skips updates, but LateUpdate still processes pending removals.
			if (GamePause)
			{
				return;
			}
			VisualManager.Instance.Update();
			foreach (DomeComponent com in DomeComponentMeta.GetListenComponent(typeof(DomeSceneUpdateEvent)))
			{
				((DomeSceneUpdateEvent)com).Updated(this);
			}
		}

		public void FixedUpdate()
		{
			if (GamePause)
			{
				return;
			}
			foreach (DomeComponent com in DomeComponentMeta.GetListenComponent(typeof(DomeSceneFixedUpdateEvent)))
			{
				((DomeSceneFixedUpdateEvent)com).FixedUpdated(this);
			}
		}

		// 帧末: 移除本帧待移除的单位
		public void LateUpdate()
		{
			VisualManager.Instance.LateUpdate();
			// Each call removes toRemove[0] through Detach, so the loop ends even when a unit has
			// already gone.
			while (toRemove.Count > 0)
			{
				RemoveUnitImmediate(toRemove[0]);
			}
		}

		public void DrawUI()
		{
			foreach (DomeComponent com in DomeComponentMeta.GetListenComponent(typeof(DomeSceneRenderUIEvent)))
			{
				((DomeSceneRenderUIEvent)com).OnGUI(this);
			}
		}
		#endregion

		#region 本地玩家输入
		// 摇杆 (每帧): 有方向时暂停玩家的AI, 松开时停下
		public void JoystickInput(float x, float y)
		{
			// StandBy runs only on the change from moving to released, so a resting joystick does
			// not stop the player every frame.
			bool moving = x != 0 || y != 0;
			DomeUnitCore player = LocalPlayerUnit;
			if (player != null && !player.IsDead && !GamePause)
			{
				if (moving)
				{
					player.TriggerAiPause();
				}
				else if (joystickMoving)
				{
					player.StandBy();
				}
			}
			// Recorded even when there is no usable player, so the next release is judged against
			// the last input.
			joystickMoving = moving;
		}

		// 移动一步 (每个逻辑帧); is_ai: 由AI发出, 否则玩家操作时AI让出控制
		public void ReceiveMoveInput(Vector3 start, Vector3 goal, EMoveType type, bool is_ai)
		{
			DomeUnitCore player = LocalPlayerUnit;
			if (player == null || player.IsDead || GamePause)
			{
				return;
			}
			if (!is_ai)
			{
				player.TriggerAiPause();
			}
			FrameMoveSync sync = new FrameMoveSync(iLocalPlayerId, (uint)iCurrSelfFrameNumber, start, goal, type);
			// The facing direction is kept horizontal.
			sync.dir = goal - start;
			sync.dir.y = 0;
			player.DoAction(sync, this);
		}

		// 出招: 技能与技能类型
		public void ReceiveAttackInput(int skill_id, int skill_type, bool is_ai)
		{
			DomeUnitCore player = LocalPlayerUnit;
			if (player == null || player.IsDead || GamePause)
			{
				return;
			}
			if (!is_ai)
			{
				player.TriggerAiPause();
			}
			FrameAttackSync sync = new FrameAttackSync(iLocalPlayerId, (uint)iCurrSelfFrameNumber);
			// Pre-increment numbers attacks from 1 upward for the life of the scene.
			sync.iAttackNumber = ++iAttackNumber;
			sync.iSkillId = skill_id;
			sync.iSkillType = (byte)skill_type;
			player.DoAction(sync, this);
		}
		#endregion

		#region 条件与提示
		// 场景条件的进度: 击杀, 摧毁, 受击, 被位移, 通关 记次数; 血量 (parms[0] 百分比) 记本场最低值
		public void CheckCondition(EConditionType type, double[] parms)
		{
			double old;
			// For a missing key TryGetValue leaves old at 0, so counting conditions start at 1.
			bool had = conditions.TryGetValue(type, out old);
			if (type == EConditionType.EHpMoreThan)
			{
				double hp = parms != null && parms.Length > 0 ? parms[0] : 0;
				// Keeps the lowest value reported. Example: 80, then 45, then 60 leaves 45.
				// Missing parms count as 0.
				conditions[type] = had ? Math.Min(old, hp) : hp;
			}
			else
			{
				conditions[type] = old + 1;
			}
		}

		public void AppendUnitPromptMsg(DomeUnitCore unit, PromptMsg msg)
		{
			if (unit != null && msg != null && unitPromptMsg != null)
			{
				unitPromptMsg(unit, msg);
			}
		}

		// 本地玩家血量变化: 低于 fCloseToDeathRatio 时提示一次
		public void ModifyLocalPlayerHp(int curr_hp, int max_hp)
		{
			// Example: max 1000 with ratio 0.3 means current hp below 300. The prompt fires only
			// on entering that range; hp 0 resets the flag.
			bool close = curr_hp > 0 && max_hp > 0 && curr_hp < max_hp * fCloseToDeathRatio;
			if (close && !isCloseToDeath)
			{
				AppendUnitPromptMsg(LocalPlayerUnit, new NormalPromptMsg("生命垂危", Color.red, true));
			}
			isCloseToDeath = close;
		}
		#endregion

		#region 场景事件与阻挡墙
		public void SetSceneEventModel(int event_id, GameObject model)
		{
			GameObject old;
			// The previous model is destroyed only when a different object replaces it.
			if (eventModels.TryGetValue(event_id, out old) && old != null && old != model)
			{
				UnityEngine.Object.Destroy(old);
			}
			eventModels[event_id] = model;
		}

		public void SetSceneBlockModel(int event_id, GameObject model, EEventStatus state, int active_frame)
		{
			SceneWall wall;
			// Walls are created on first use and updated afterwards.
			if (!walls.TryGetValue(event_id, out wall))
			{
				wall = new SceneWall();
				wall.iEventId = event_id;
				walls.Add(event_id, wall);
			}
			wall.SetModel(model);
			wall.SetStatus(state, active_frame);
		}

		// 离 pos 最近的场景事件
		public bool GetNearestEventPos(Vector3 pos, ref Vector3 target_pos, ref int event_id)
		{
			float best = float.MaxValue;
			foreach (KeyValuePair<int, GameObject> kv in eventModels)
			{
				// Missing or inactive models are skipped. With no candidate, the ref arguments are
				// left untouched and false is returned.
				if (kv.Value == null || !kv.Value.activeSelf)
				{
					continue;
				}
				float dis = (kv.Value.transform.position - pos).sqrMagnitude;
				if (dis < best)
				{
					best = dis;
					target_pos = kv.Value.transform.position;
					event_id = kv.Key;
				}
			}
			return best < float.MaxValue;
		}

		private void ClearSceneEvents()
		{
			foreach (GameObject go in eventModels.Values)
			{
				if (go != null)
				{
					UnityEngine.Object.Destroy(go);
				}
			}
			foreach (SceneWall wall in walls.Values)
			{
				if (wall.model != null)
				{
					UnityEngine.Object.Destroy(wall.model);
				}
			}
			eventModels.Clear();
			walls.Clear();
		}
		#endregion

		// 切换分线: 清掉其它单位与场景事件, 本地玩家保留 (由调用者重新加入)
		public void ChangeLine()
		{
			// Keys are copied because Detach and RemoveUnitImmediate change units during the loop.
			foreach (int refid in new List<int>(units.Keys))
			{
				if (refid == iLocalPlayerId)
				{
					// The local player is detached and raised as removed but not deleted.
					DomeUnitCore player = Detach(refid);
					if (player != null)
					{
						player.HandleChangeLine();
					}
				}
				else
				{
					RemoveUnitImmediate(refid);
				}
			}
			ClearSceneEvents();
			conditions.Clear();
		}

		// 离开场景: 销毁所有单位与场景事件
		public void FreeData()
		{
			VisualManager.Instance.Free();
			if (unitDisplayManager != null)
			{
				unitDisplayManager.Deactivated();
				// The display manager is deactivated and unregistered by hand before the units are
				// removed.
				DomeComponentMeta.UnRegistryObject(unitDisplayManager);
			}
			// Keys are copied for the same reason as in ChangeLine.
			foreach (int refid in new List<int>(units.Keys))
			{
				RemoveUnitImmediate(refid);
			}
			ClearSceneEvents();
			conditions.Clear();
			fightManager.Actors.Clear();
		}
	}
}
