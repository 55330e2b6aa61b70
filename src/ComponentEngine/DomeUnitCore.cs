/*
 * Represents one unit in a scene, such as a player, monster, tower or collection point. It wraps a
 * Unity GameObject, that object's CharacterController and a Fabric that schedules affairs and
 * actions by frame number. The constructor prepares the object, and InitComponent then attaches
 * drawing and attack-queue parts and hooks events. Frame sync messages enter through DoAction,
 * which switches on the message type and passes the work to CombatPart, Action, AttackQueue, AI
 * and other parts; movement is turned into actions placed in the Fabric. The skill list is shared
 * with the AI component, and the attack cache links played attacks to later bullet emits. The dead
 * flag blocks most messages until a revive clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AssetEngine;

namespace ComponentEngine
{
    /// <summary>
    /// Holds a unit's identity, display data and combat data as public fields, and builds
    /// everything else from the owning GameObject.
    /// </summary>
    public sealed class DomeUnitCore : DomeComponentManager
    {
        public const int kTypePlayer = 1;

        /// <summary>
        /// Seconds that the in-battle flag lasts after it was last set true; IsInBattle reads it
        /// and clears the flag lazily.
        /// </summary>
        static private float STAND_BATTLE_TIME = 5.0f;

        public int iLevel;
        public long iTeamId;
        public int iSmallType;
        public short bCamp;
        public int iBaseId;
        public int iIndexid;
        public uint iBaseSeed;
        public string strName;
        public string strPhoto;
        public string strModel;
        public byte bBodyType;
        public Vector3 originPos; 
        public Vector3 originFacing;
        public bool isVisible;
        public bool isNormalPet;
        
        public EffectBundle iBlindVisual;
        public EffectBundle iBornVisual;
        public int iBornAction;
        public EffectBundle iHitVisual;
        public EffectBundle iNormalDeathVisual;
        public EffectBundle iCritDeathVisual;

        public string strIcon; // 头像

        /// <summary>
        /// 复活 间隔
        /// </summary>
        public float fReliveCD;
        public int iAssignDropId;

        /// <summary>
        /// 职业
        /// </summary>
        public int bProfession = 3;

        /// <summary>
        /// 阵营
        /// </summary>
        public byte bProfessionCamp;

        /// <summary>
        /// 职位
        /// </summary>
        public string strCampDuty;

        public string strMagicWeaponModel;

        public short sMagicWeaponLevel;

        public Color skinColor;

        /// <summary>
        /// Multiplies the controller radius in RealScale; with the default radius of 0.5 and this
        /// value at 1 the result is 0.5.
        /// </summary>
        public float fBodyScale = 1.0f;

        public string strSkinTex;
        public string strAiScript;

        /// <summary>
        /// 宠物主人 id
        /// </summary>
        public int iMasterRefId;

        // change name color
        public Color myNameColor = Color.cyan;

        /// <summary>
        /// SetWingStatus sets NeedSwith on this to true when the wing is removed and false when a
        /// wing model is set.
        /// </summary>
        public IdleSwitch idleSwitch;

        public UnityEngine.Vector3[] patrols;

        public float fClothAffectScale;
        public int iClothStarLevel;
        public bool isFreshman;
        public bool isShowName;
        public bool isShowHp;
        public byte bVipLevel;

        public long lGuildId;
        public string strGuildName;
        public string strGuildDuty;
        public int iGuildFlag;
        public string strGuildFlagIcon;

        public bool isShowTitles;
        public bool isShowGuildName;
        public string[] strTitleName; // 称号名称
        public string[] strTitleIcon; // 称号图标
        public Color guildNameColor = Color.cyan;
        public Color titleNameColor = Color.cyan;
        public Color campNameColor = Color.cyan;
        public Color petTitleColor = Color.cyan;
        public string strWeaponFlag = "-1";

        /// <summary>
        /// Keyed by element name. SetMountStatus only moves the mount bone when a key "xy" is
        /// present.
        /// </summary>
        public Dictionary<string, AssetEngine.CharacterElement> elements;

        public bool IsInSafeZone;

        /// <summary>
        /// ai控制权
        /// </summary>
        private bool isAiControl = false;
        /// <summary>
        /// Read only through IsInBattle, which turns it false once STAND_BATTLE_TIME has passed
        /// since fEnterBattleTime.
        /// </summary>
        private bool isInBattle = false; // 战斗状态 ONLY FOR ROLE
        /// <summary>
        /// The Time.time value taken whenever IsInBattle is set true.
        /// </summary>
        private float fEnterBattleTime; // 进入战斗状态时间

        /// <summary>
        /// The owned scene object; Del destroys it.
        /// </summary>
        private GameObject gameObject;
        /// <summary>
        /// The first Renderer found on the object or its children; IsVisibleToCamera reports false
        /// when there is none.
        /// </summary>
        private Renderer renderer;
        /// <summary>
        /// A halo instance parented under the unit, shown and hidden by SetSelected.
        /// </summary>
        private GameObject selectHalo;

        private Transform trans;
        private CharacterController controller;

        /// <summary>
        /// The same list object is passed to AIComponent.Init, so adding, replacing or clearing
        /// entries here also changes what the AI sees.
        /// </summary>
        private List<SkillData> skillDatas;             // 战斗相关
        /// <summary>
        /// Maps an attack number to the skill that started it. A later entry with the same number
        /// replaces the earlier one, and nothing in this class removes entries.
        /// </summary>
        private Dictionary<int, AttackCache> attackCache;
        /// <summary>
        /// Schedules this unit's affairs and actions by frame number and reports starts, squeezes
        /// and finishes through callBack.
        /// </summary>
        private Fabric fabric;
        /// <summary>
        /// Post-incremented in AttachAffair, so the first affair gets refid 1; actionRefidIncr
        /// works the same way in AttachAction.
        /// </summary>
        private int affairRefidIncr;
        private int actionRefidIncr;
        private int castRefidIncr;

        /// <summary>
        /// Links the Fabric callbacks to this unit and to the scene singleton.
        /// </summary>
        private DomeActionCallBack callBack;

        /// <summary>
        /// Set by an EDeath message and cleared by Relive. While it is set, DoAction rejects all
        /// types except revive, death and hit damage.
        /// </summary>
        private bool is_dead = false;
        public bool isShowSkillActor = false;

        public int iDropExp;
        public int iDropGold;

        /// <summary>
        /// 表现战防御斧结界的字段
        /// </summary>
        private int iAttackNumber = 1;


        /// <summary>
        /// Must receive a live GameObject; every later property reads its transform and controller.
        /// </summary>
        public DomeUnitCore(GameObject ob)
        {
            gameObject = ob;

            trans = ob.transform;

            // GetComponentInChildren also checks the object itself before its children.
            renderer = ob.GetComponentInChildren<Renderer>();
            controller = ob.GetComponent<CharacterController>();

            // Uses Unity's overloaded bool test, so a destroyed controller counts as missing too.
            if(!controller)
            {
                // The default capsule has radius 0.5 and height 2, and its center is 1 unit up, so
                // it runs from the transform's origin up to y = 2. NamePos and CenterPos measure
                // from this height.
                controller = ob.AddComponent<CharacterController>();
                controller.radius = 0.5f;
                controller.height = 2f;
                controller.center = Vector3.up;
            }

            elements = new Dictionary<string, CharacterElement>();

            skillDatas = new List<SkillData>();
            attackCache = new Dictionary<int, AttackCache>();

            callBack = new DomeActionCallBack(this, DomeSceneCore.Instance);

            // The six delegates are all bound to callBack, so every start, squeeze and finish of
            // an affair or action goes through it.
            fabric = new Fabric(
                new AffairStartedCallback(callBack.AffairStarted),
                new AffairSqueezedCallback(callBack.AffairSqueezed),
                new AffairFinishedCallback(callBack.AffairFinished),
                new ActionStartedCallback(callBack.ActionStarted),
                new ActionSqueezedCallback(callBack.ActionSqueezed),
                new ActionFinishedCallback(callBack.ActionFinished),
                100u, 50u); // 这个取值，与逻辑帧的时间间隔有关

            // The counters start at 1, so a refid of 0 is never handed out.
            affairRefidIncr = 1;
            actionRefidIncr = 1;
            castRefidIncr = 1;

            // The MagicWeapon child is created only when missing. It sits at identity under the
            // root so a weapon model placed on it follows the unit.
            if (!gameObject.transform.FindChild("MagicWeapon")) {

                GameObject go = new GameObject("MagicWeapon");
			    go.transform.parent = gameObject.transform;
			    go.transform.localScale = Vector3.one;
			    go.transform.localRotation = Quaternion.identity;
			    go.transform.localPosition = Vector3.zero;
            }

            // The "as GameObject" cast gives null when the result is not a GameObject, and the
            // null check below skips halo setup in that case.
            selectHalo = UnityEngine.Object.Instantiate(ComponentResource.GetPrefab("SelectHalo")) as GameObject;
            if (selectHalo != null)
            {
                selectHalo.transform.parent = gameObject.transform;
                selectHalo.transform.localPosition = new Vector3(0, 0, 0);
                // Scales the halo to 2.5 times its prefab scale and starts it hidden until
                // SetSelected(true).
                selectHalo.transform.localScale *= 2.5f;
                selectHalo.SetActive(false);
            }
        }

        /// <summary>
        /// 切换分线将之前相应数据清零
        /// </summary>
        public void HandleChangeLine()
        {
            // 清除raw数据
            fabric.Clear();

            // 召唤物的属性重置
            if (CombatPart)
            {
                // Drops every attribute bonus, including those added earlier through EAppendBonus
                // messages.
                CombatPart.RemoveAllBonus();
            }

            // 动作状态重置
            if (this.Action)
            {
                // Puts the action part back to idle so no animation from the previous line keeps
                // running.
                this.Action.PlayIdle(false);
            }

        }

        /// <summary>
        /// Backing value starts at 1; it is stored here for callers and not used by the methods in
        /// this class.
        /// </summary>
        public int AttackNumber
        {
            get { return iAttackNumber; }
            set { iAttackNumber = value; }
        }

        /// <summary>
        /// Does nothing when the halo could not be created in the constructor.
        /// </summary>
        public void SetSelected(bool select)
        {
            if (selectHalo != null)
            {
                selectHalo.SetActive(select);
            }
        }

        /// <summary>
        /// Uses this unit's own controller height even when mounted. With the default height of 2
        /// and the unit at (0,0,0), this gives (0,2,0).
        /// </summary>
        public Vector3 NamePos
        {
            get
            {
                return BaseGameObject.transform.position + Vector3.up * controller.height;
            }
        }

        /// <summary>
        /// Half the controller height above the root; with the default height of 2 this is 1 unit
        /// up.
        /// </summary>
        public Vector3 CenterPos
        {
            get
            {
                return BaseGameObject.transform.position + Vector3.up * controller.height * 0.5f;
            }
        }

        /// <summary>
        /// Unity's Renderer.isVisible is true while any camera renders this renderer.
        /// </summary>
        public bool IsVisibleToCamera
        {
            get
            {
                if (renderer == null)
                {
                    return false;
                }

                return renderer.isVisible;
            }
        }

        public GameObject BaseGameObject
        {
            get { return gameObject; }
        }
		/// <summary>
		/// 基于controller自动计算缩放比
		/// </summary>
		/// <value>The real scale.</value>
		public float RealScale {
			// Passed to ComponentUtils.GetTerrainPos when the unit dies mounted and when it
			// revives.
			get {
				return controller.radius * fBodyScale;
			}
		}

        /// <summary>
        /// When a Mount part exists, its controller is returned instead, so callers move the mount
        /// rather than the rider.
        /// </summary>
        public CharacterController Controller
        {
            get
            {
                if (Mount != null)
                {
                    return Mount.Controller;
                }
                return controller;
            }
        }

        // get 出来的东西不要随便修改
        public Transform Transform
        {
            // Always the unit's own transform; TurnTo, TurnToDir and ResetRoleTran switch to the
            // mount transform themselves when mounted.
            get { return trans; }
        }

        /// <summary>
        /// Returns null when the unit has no Position part.
        /// </summary>
        public Queue<Vector3> CurrNavPathPoint
        {
            get
            {
                if (Position == null)
                {
                    return null;
                }

                return Position.NavPathPoint;
            }
        }

        /// <summary>
        /// Falls back to 10000 when there is no Position part, which places the unit 100 units away
        /// from the local player.
        /// </summary>
        public float SqrDisWithLocalPlayer
        {
            get
            {
                if (Position == null)
                {
                    return 10000;
                }

                return Position.SqrDisWithLocalPlayer;
            }
        }

        /// <summary>
        /// Set only through DoAction on death and through Relive.
        /// </summary>
        public bool IsDead
        {
            get { return is_dead; }
        }

        // 必须在初始化之前挂载
        public void InitComponent()
        {
            // The drawing part is added and then given this unit; ModifyComponent and the death
            // and revive paths use it through Draw.
            this.AddComponent<DrawComponent>().Init(this);
            this.AddComponent<AttackQueueComponent>();

            // Action must already be attached at this point.
            this.Action.PlayIdle(false);
            // The event's delegate signature selects which AddAttackCache overload is hooked, so
            // each action it reports is recorded in attackCache.
            this.Action.OnPlayAction += AddAttackCache;

            // Calling InitComponent twice would subscribe EnergyChange twice, and each energy
            // change would then be reported twice.
            CombatPart.CombatAttrChangeDelegate += EnergyChange;
        }

        /// <summary>
        /// Example: set true at Time.time 10, the getter still returns true at 14.9 and returns
        /// false from 15.0 on. Setting false does not touch fEnterBattleTime.
        /// </summary>
        public bool IsInBattle
        {
            get
            {
                if (Time.time - fEnterBattleTime >= STAND_BATTLE_TIME)
                {
                    isInBattle = false;
                }
                return isInBattle;
            }
            set
            {
                if (value)
                {
                    fEnterBattleTime = Time.time;
                }
                isInBattle = value;
            }
        }

        public bool IsAiControl
        {
            get { return isAiControl; }
        }

        //朝指定方向转身
        public void TurnTo(Vector3 position)
        {
            // Faces the mount instead of the rider when the mount has a GameObject. The height
            // difference is dropped so only the yaw changes.
            Transform t = trans;
            if (Mount != null && Mount.GameObject != null)
            {
                t = Mount.Transform;
            }

            Vector3 dir = position - t.position;
            dir.y = 0;

            TurnToDir(dir);
        }


        public void TurnToDir(Vector3 dir)
        {
            // Towers, collections and EMechansiam units keep their facing and are never rotated
            // here.
            if ( uType == EUnitType.ETower || uType == EUnitType.ECollection || uType == EUnitType.EMechansiam || uType == EUnitType.ECollection)
            {
                return;
            }

            Transform t = trans;
            if (Mount != null && Mount.GameObject != null)
            {
                t = Mount.Transform;
            }

            Vector3 temp = dir;
            temp.y = 0;

            // A zero horizontal direction, such as a target straight above, leaves the rotation
            // unchanged instead of calling LookRotation with a zero vector.
            if (temp.sqrMagnitude > 0)
            {
                t.rotation = Quaternion.LookRotation(temp);
            }
        }

        /// <summary>
        /// Only in ECheckpoint scenes, and only monsters and towers, start the AI, using the
        /// checkpoint alert radius.
        /// </summary>
        public void CheckStartAi()
        {
            if (DomeSceneCore.Instance.eSceneType == ESceneType.ECheckpoint)
            {
                if (uType == EUnitType.EMonster || uType == EUnitType.ETower)
                {
                    StartAiControl(ComponentConfig.ALERT_RADIUS_IN_FUBEN);
                }
            }
        }

        /// <summary>
        /// The AI part is created and initialised only on the first call, so alert_radius has no
        /// effect on later calls. Each call switches the script and restarts the AI with no
        /// preferred target.
        /// </summary>
        public void SetAi(string ai, float alert_radius = 15f)
        {
            if (AI == null)
            {
                this.AddComponent<AIComponent>();
                AI.Init(this, skillDatas, alert_radius);
            }

            AI.ChangeAiControl(ai);
            AI.Start(null);

            isAiControl = true;
        }

        /// <summary>
        /// 发现道路
        /// </summary>
        public bool FindRoad(Vector3 pos, PositionComponent.OnFinishMoveToGoalDelegate finish = null)
        {
            // Builds a travel action that starts on the scene's current self frame.
            TravelAction action = new TravelAction(this);

            action.iBeginFrameno = (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber;

            // fMoveSpeed is scaled by 0.001 into the per-frame speed stated in the inline note.
            action.fSpeed = CombatPart.fMoveSpeed * 0.001f; // 单位/秒 => 单位/帧
            action.goalPos = pos;

            // Uses only the horizontal distance, so a height difference does not make the travel
            // longer.
            Vector3 diff = action.goalPos - Position.CurrPosition;
            diff.y = 0;
            float travel_time = diff.magnitude / action.fSpeed;

            // The travel time is multiplied by 10 and rounded up to a frame count. Example: speed
            // 5, distance 12 gives 2.4, then 24 frames, so a start at frame 100 expects to finish
            // at frame 124.
            action.iExpectedFrameno = (uint)((long)action.iBeginFrameno + Mathf.CeilToInt(travel_time * 10f));
            // The finish callback is stored only when the Fabric accepts the action; on failure
            // the earlier callback stays on Position.
            if (AttachAction(action, action.iBeginFrameno, action.iExpectedFrameno))
            {
                Position.OnFinishMoveToGoal = finish;
                return true;
            }
            return false;
        }

        /// <param name="alert_radius"></param>
        /// <param name="target">优先选中该列表中的point</param>
        public void StartAiControl(float alert_radius = 15, List<string> target = null)
        {
            if (AI == null)
            {
                this.AddComponent<AIComponent>();
                AI.Init(this, skillDatas, alert_radius);
            }

            // Any pending attacks are cleared, so the AI starts with an empty attack queue.
            if(AttackQueue)
            {
                AttackQueue.Clear();
            }

            AI.Start(target);

            isAiControl= true;
        }

        /// <summary>
        /// Removes the AI part entirely, so the next SetAi or StartAiControl builds and initialises
        /// a fresh one.
        /// </summary>
        public void EndAiControl()
        {
            if (AI != null)
            {
                this.RemoveComponent(typeof(AIComponent));
            }

            isAiControl = false;
        }
        

        /// <summary>
        /// 中止Ai
        /// </summary>
        /// <param name="time"></param>
        public void TriggerAiPause(float time = 0.5f)
        {
            // Does nothing when no AI part exists.
            if (AI == null)
            {
                return;
            }

            AI.TriggerAiPause(time);
        }
        


        // 战斗相关
        public void ModifySkillAttackRange(int skill_id,float range)
        {
            // Only the first skill with the matching base id is changed, and an unknown id is
            // ignored.
            if (skillDatas == null)
            {
                return;
            }

            for (int i = 0; i < skillDatas.Count; i++)
            {
                if (skillDatas[i].iBaseSkillId == skill_id)
                {
                    skillDatas[i].fMaxAttackRange = range;
                    return;
                }
            }
        }
        /// <summary>
        /// Clears the list in place, which also empties the list the AI part holds.
        /// </summary>
        public void ResetSkillData()
        {
            skillDatas.Clear();
        }
        /// <summary>
        /// When a skill with the same base id exists, that entry is refreshed from the new one and
        /// the new object is not stored. Otherwise the skill is appended, and GetLastSkillId then
        /// returns its id.
        /// </summary>
        public void AddSkillData(SkillData skill)
        {
            if (skill == null)
            {
                return;
            }

            for (int i = 0; i < skillDatas.Count; i++)
            {
                if (skillDatas[i].iBaseSkillId == skill.iBaseSkillId)
                {
                    skillDatas[i].Refresh(skill);
                    return;
                }
            }

            skillDatas.Add(skill);
        }

        /// <summary>
        /// An index equal to or beyond Count leaves the list unchanged.
        /// </summary>
        public void ReplaceSkillData(SkillData skill,int index)
        {
            if(skill == null)
            {
                return;
            }

            if(skillDatas.Count>index)
            {
                skillDatas[index] = skill;
            }
        }

        /// <summary>
        /// Reacts only to energy attributes, and only for the local player with a delegate set. For
        /// each skill it reports 1 when the cost fits the current energy and -1 otherwise; with 30
        /// energy, a cost of 20 gives 1 and a cost of 40 gives -1.
        /// </summary>
        private void EnergyChange(DomeUnitCore unit, EnumAttrType type, int curr, int max)
        {
            if (type != EnumAttrType.iMaxEnergy && type != EnumAttrType.iCurEnergy)
            {
                return;
            }

            if (this.iRealId == DomeSceneCore.Instance.LocalPlayerId && DomeSceneCore.Instance.localPlayAttackDelegate != null)
            {
                foreach (SkillData skill in skillDatas)
                {
                    DomeSceneCore.Instance.localPlayAttackDelegate(skill.iPos, skill.iCostEnergy <= curr ? 1 : -1, -1);
                }
            }
        }

        /// <summary>
        /// Always stores a fresh entry with hadHandleHit false, replacing any entry with the same
        /// attack number.
        /// </summary>
        public void AddAttackCache(FrameAttackSync attack)
        {
            AttackCache cache = new AttackCache();
            cache.iAttackNumber = attack.iAttackNumber;
            cache.iBaseSkillId = attack.iSkillId;
            cache.hadHandleHit = false;

            if( attackCache.ContainsKey(cache.iAttackNumber))
            {
                attackCache[cache.iAttackNumber] = cache;
            }
            else
            {
                attackCache.Add(cache.iAttackNumber,cache);
            }
        }

        /// <summary>
        /// Records only the first action of a skill, or an action whose trigger mode is not normal.
        /// Later normal actions of the same cast therefore do not reset hadHandleHit on the stored
        /// entry.
        /// </summary>
        public void AddAttackCache(ActionHelper action_helper, DomeUnitCore curr_target)
        {
            // 记录技能发动的编号 和目标对象
            if (action_helper.action_index == 0 || action_helper.action.triger_mode != EnumTriggerMode.TM_NORMAL)
            {
                AttackCache cache = new AttackCache();
                cache.iAttackNumber = action_helper.iAttackNumber;
                cache.iBaseSkillId = action_helper.skill_helper.skill_id;
                cache.hadHandleHit = false;

                if (attackCache.ContainsKey(cache.iAttackNumber))
                {
                    attackCache[cache.iAttackNumber] = cache;
                }
                else
                {
                    attackCache.Add(cache.iAttackNumber, cache);
                }
            }
        }

        /// <summary>
        /// Returns null when the attack number was never recorded; EEmit handling treats that as
        /// nothing to emit.
        /// </summary>
        public AttackCache GetAttackCacheByAttackNumber(int attack_number)
        {
            AttackCache cache = null;

            attackCache.TryGetValue(attack_number, out cache);

            return cache;
        }

        /// <summary>
        /// Returns -1 for an empty list; otherwise returns the id of the most recently appended
        /// skill.
        /// </summary>
        public int GetLastSkillId()
        {
            if (skillDatas != null && skillDatas.Count > 0)
            {
                return skillDatas[skillDatas.Count-1].iBaseSkillId;
            }
            return -1;
        }

        /// <summary>
        /// Linear search that returns the first match, or null.
        /// </summary>
        public SkillData GetSkillData(int skill_id)
        {
            foreach (SkillData data in skillDatas)
            {
                if (data.iBaseSkillId == skill_id)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes the public display fields to the drawing part; nothing happens before the drawing
        /// part exists.
        /// </summary>
        public void ModifyComponent()
        {
            if (Draw != null)
            {
                Draw.ModifyFreshman(isFreshman);
                Draw.ModifyVipLevel(bVipLevel);

                Draw.ModifyProfessionCamp(bProfessionCamp,strCampDuty);
                
                Draw.ModifyTitleInfo(strTitleName, strTitleIcon);
                Draw.ModifyGuildInfo(strGuildName, strGuildDuty, strGuildFlagIcon);

                this.GetComponent<MagicWeaponComponent>().SetModel(strMagicWeaponModel, sMagicWeaponLevel);

                // Copies the combat move speed into the position part so movement uses the current
                // attribute.
                if (Position && CombatPart)
                {
                    Position.SetMoveSpeed(CombatPart.fMoveSpeed);
                }
            }
        }

        /// <summary>
        /// Resets the transparency effect against the mount transform while mounted, otherwise
        /// against the unit's own transform.
        /// </summary>
        public void ResetRoleTran()
        {
            if (RoleTransparent != null)
            {
                if (Mount != null)
                {
                    RoleTransparent.Reset(Mount.Transform);
                }
                else
                {
                    RoleTransparent.Reset(trans);
                }
            }
        }

        /// <summary>
        /// A non-null model mounts the unit and null dismounts it. A dead unit cannot mount, but a
        /// dismount still runs. The speed argument is not read here.
        /// </summary>
        public void SetMountStatus(GameObject model, float speed, string skinTex)
        {
            if (model)
            {
                if (IsDead)
                {
                    return;
                }

                if (Mount == null)
                {
                    this.AddComponent<MountComponent>();
                }

                // The first child of the body's "xy" node is moved under the mount model's "xy"
                // node. That node is created at the identity transform when the model has none.
                if (elements.ContainsKey("xy"))
                {
                    Transform xy_node = BaseGameObject.transform.Find("xy");
                    // body 上的坐骑Bone, 将该 Bone 移到 新 坐骑 模型下面
                    if (xy_node != null && xy_node.childCount > 0)
                    {
                        Transform xy_child = xy_node.GetChild(0);
                        if (xy_child != null)
                        {
                            // The child is detached first so it is never left parented to the body
                            // while being moved.
                            xy_child.parent = null;

                            Transform xy_mountbone = model.transform.Find("xy");
                            if (xy_mountbone == null)
                            {
                                GameObject nxy = new GameObject("xy");
                                xy_mountbone = nxy.transform;
                                xy_mountbone.parent = model.transform;
                                xy_mountbone.localRotation = Quaternion.identity;
                                xy_mountbone.localPosition = Vector3.zero;
                            }

                            if (xy_mountbone != null)
                            {
                                xy_child.parent = xy_mountbone.transform;
                                xy_child.localRotation = Quaternion.identity;
                                xy_child.localPosition = Vector3.zero;
                            }
                        }
                    }
                }

                // The mount model takes the unit's layer so it is rendered and collided like the
                // rider.
                Layers.SetLayer(model, gameObject.layer);

                // The mount receives the rider's controller radius.
                Mount.SetModel(model, skinTex, controller.radius);
                // Position then drives the mount model instead of the rider's object.
                Position.SetController(model);
                if (Draw != null)
                {
                    Draw.SetMount(model != null);
                }
            }
            else
            {
                // 坐骑下面有武器挂点时
                if (Mount != null)
                {
                    // The reverse of mounting: the first child under the mount's "xy" node goes
                    // back to the body bone found by GetBodyBone.
                    if (Mount.mount_node != null)
                    {
                        Transform xy_node = Mount.GameObject.transform.Find("xy");
                        
                        // mount bone last child, 将该 坐骑旧子节点 再 移到Body 下面
                        if (xy_node != null && xy_node.childCount > 0)
                        {
                            Transform child = xy_node.GetChild(0);
                            if (child != null)
                            {
                                child.parent = null;

                                GameObject xy_body_node = ComponentUtils.GetBodyBone(this.BaseGameObject, "xy"); // boneName = xy
                                if (xy_body_node != null)
                                {
                                    child.parent = xy_body_node.transform;
                                    child.localRotation = Quaternion.identity;
                                    child.localPosition = Vector3.zero;
                                }
                            }
                        }
                    }

                    // The mount part is removed before Position is pointed back at the unit's own
                    // object.
                    RemoveComponent(typeof(MountComponent));

                    Position.SetController(gameObject);
                    if (Draw != null)
                    {
                        // model is null in this branch, so the drawing part is told the unit is
                        // not mounted.
                        Draw.SetMount(model != null);
                    }
                }

            }

            // Runs for both mounting and dismounting, so the FindMonster part recalculates from
            // the new position.
            if (FindMonster != null)
            {
                FindMonster.ResetPos();
            }
        }

        public void SetWingStatus(GameObject model)
        {
            if (Draw != null)
            {
                Draw.SetWing(model != null);
            }

            // IdleSwitch 需要待机状态交替播放
            if (idleSwitch)
            {
                idleSwitch.NeedSwith = (model == null) ? true : false;
            }

            // Unity's overloaded bool treats a destroyed model as absent, which removes the wing.
            if (model)
            {
                if (Wing == null)
                {
                    this.AddComponent<WingComponent>();
                }

                Wing.SetModel(model);
            }
            else
            {
                if (Wing != null)
                {
                    RemoveComponent(typeof(WingComponent));
                }
            }
        }

        /// <summary>
        /// True only when a wing part exists and it holds a node.
        /// </summary>
        public bool HasWing
        {
            get
            {
                WingComponent wing = this.GetComponent<WingComponent>();
                return wing && wing.wing_node != null;
            }
        }

        /// <summary>
        /// True only when a mount part exists and it holds a node.
        /// </summary>
        public bool HasMount
        {
            get
            {
                return Mount != null && Mount.mount_node != null;
            }
        }

        /// <summary>
        /// Returns false when there is no RoleTransparent part. The EDeath path uses that result to
        /// remove the unit at once instead. hide_to_destroy tells the transparency part to destroy
        /// the unit after fading.
        /// </summary>
        public bool Hide(bool needFade = true, float value = 0, int level = 1,bool hide_to_destroy = false)
        {
            if (RoleTransparent != null)
            {
                RoleTransparent.DestroyAfterHide = hide_to_destroy;
                RoleTransparent.Hide(needFade, value, level);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when there is no RoleTransparent part, and leaves the unit as it is.
        /// </summary>
        public bool Emerge(bool needFade = true, float value = 1, int level = 1)
        {
            if (RoleTransparent != null)
            {
                RoleTransparent.Emerge(needFade, value, level);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Base cleanup runs first. The GameObject is then destroyed at once, and the skin texture
        /// icon is freed only when its name is not the empty string.
        /// </summary>
        public override void Del()
        {
            base.Del();
            if(gameObject)
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }

            if(strSkinTex != string.Empty)
            {
                ComponentResource.FreeIcon(strSkinTex);
            }
        }

        // 逻辑操作
        public void SetPosition(Vector3 pos, Vector3 dir)
        {
            // Writes straight to the position part without scheduling an action.
            Position.CurrPosition = pos;
            Position.Forward = dir;
        }

        /// <summary>
        /// Returns false for null input, for most messages while dead, and for attacks or moves
        /// that are refused. Every other path, including unhandled types, returns true.
        /// </summary>
        public bool DoAction(FrameSync action, DomeSceneCore scene)
        {
            if (action == null || scene == null)
            {
                return false;
            }

            // 死亡是不能干任何事的
            if (IsDead 
                && action.actionType != EFrameSyncType.ERevive
                && action.actionType != EFrameSyncType.EDeath
                && action.actionType != EFrameSyncType.EHitDamage)
            {
                // Revive, death and hit damage still pass, so a dead unit can be revived, killed
                // again or have its HP synced.
                return false;
            }

            switch (action.actionType)
            {
                // The skill is looked up by id. When it is unknown, the case falls through to
                // break and DoAction returns true without playing anything.
                case EFrameSyncType.EAttack:
                    {
                        FrameAttackSync sync = (FrameAttackSync)action;

                        sync.skillData = FightManager.GetSkill(sync.iSkillId);
                        if (sync.skillData != null)
                        {
                            // Only the local player is checked for energy, and only against the
                            // first skill entry with the same id. Other units play their attacks
                            // without this check.
                            if (this.iRealId == scene.LocalPlayerId)
                            {
                                foreach (SkillData data in skillDatas)
                                {
                                    if (data.iBaseSkillId == sync.iSkillId)
                                    {
                                        if (CombatPart.iCurrEnergy < data.iCostEnergy)
                                        {
                                            scene.AppendUnitPromptMsg(this, new NormalPromptMsg("能量不足", Color.red, true));
                                            return false;
                                        }
                                        break;
                                    }
                                }
                            }

                            // A successful play marks the unit in battle, which restarts the
                            // 5-second window.
                            if (AttackQueue.PlaySkill(sync, scene))
                            {
                                IsInBattle = true;
                                return true;
                            }

                            return false;
                        }
                    }
                    break;
                // is_dead is set first, so the dismount below cannot remount the unit.
                case EFrameSyncType.EDeath:
                    is_dead = true;
                    // The mount's position is kept before dismounting, then snapped to the terrain
                    // with RealScale and given to the unit, so the rider does not stay at saddle
                    // height.
                    if (Mount != null)
                    {
                        Vector3 pos = Mount.Transform.position;
                        SetMountStatus(null, 5f, null);

                        ComponentUtils.GetTerrainPos(ref pos, RealScale);

                        Position.CurrPosition = pos;
                    }

                    // The wing is only hidden here; Relive shows it again.
                    if (Wing != null)
                    {
                        Wing.SetModelActive(false);
                    }

                    FrameDeathSync deathSync = (FrameDeathSync)action;

                    // Safe zones, collections and deaths with iBigType 5 only fade out and are
                    // destroyed, with no relive countdown, events or conditions.
                    if (this.uType == EUnitType.ESafeZone || this.uType == EUnitType.ECollection || deathSync.iBigType == 5)
                    {
                        // 消失直接消失
                        if (!Hide(true, 0, 1, true))
                        {
                            DomeSceneCore.Instance.RemoveUnitImmediate(iRealId);
                        }
                    }
                    else
                    {
                        // A positive relive time either reuses the existing AutoRelive part or
                        // adds one, and sets its countdown.
                        fReliveCD = deathSync.iReliveTime;
                        if (fReliveCD > 0)
                        {
                            if (AutoRelive != null)
                            {
                                AutoRelive.ReliveLeftTime = fReliveCD;
                            }
                            else
                            {
                                this.AddComponent<AutoReliveComponent>().ReliveLeftTime = fReliveCD;
                            }
                        }
                        // The scene is told first, then the death animation and the combat part's
                        // die handling run.
                        scene.UnitDeath(this,Position.CurrPosition, deathSync.iReliveTime);
                        this.Action.PlayDie(deathSync);

                        CombatPart.PlayDie();

                        // 其他玩家死亡，不再响应AI
                        if (this.iRealId != scene.LocalPlayerId && IsAiControl)
                        {
                            EndAiControl();
                        }

                        // Every component registered for unit-died events is notified with this
                        // unit and the scene.
                        List<DomeComponent> lst = DomeComponentMeta.GetListenComponent(typeof(DomeSceneUnitDiedEvent));
                        if (lst != null)
                        {
                            foreach (DomeComponent comp in lst)
                            {
                                ((DomeSceneUnitDiedEvent)comp).UnitDied(this, scene);
                            }
                        }

                        // A dead monster's controller is disabled, and kill or tower-destroy
                        // conditions are checked with the base id as the only value.
                        if (this.uType == EUnitType.EMonster)
                        {
                            controller.enabled = false;

                            scene.CheckCondition(EConditionType.EKillMonster, new double[] { iBaseId });
                        }
                        else if (this.uType == EUnitType.ETower)
                        {
                            scene.CheckCondition(EConditionType.EDestroyTower, new double[] { iBaseId });
                        }
                    }

                    // Both flags are set for either kind of death, so name plates and position
                    // markers show the unit as dead.
                    if (Draw)
                    {
                        Draw.IsDeath = true;
                    }

                    if (PosSign)
                    {
                        PosSign.IsDeath = true;
                    }

                    break;
                // Only the first element whose baseid matches is attached, using the message's
                // start frame.
                case EFrameSyncType.EHitEffect:
                    {
                        FrameHitEffectSync effect = (FrameHitEffectSync)action;
                        if( effect.skill_hit != null && effect.skill_hit.elems != null )
                        {
                            for(int i=0;i<effect.skill_hit.elems.Count;i++)
                            {
                                if(effect.skill_hit.elems[i].baseid == effect.iElemBaseId)
                                {
                                    CombatPart.AttachElem(effect.skill_hit.elems[i], effect.iBeginFrameo);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                // HP and armor are set to the absolute after values from the message, not changed
                // by iHurt.
                case EFrameSyncType.EHitDamage:
                    {
                        FrameHitDamageSync damage = (FrameHitDamageSync)action;

                        CombatPart.SetAttribute(EnumAttrType.iCurrHp, damage.iHpAfter);
                        CombatPart.SetAttribute(EnumAttrType.iCurrArmor, damage.iArmorAfter);

                        // The caster is looked up by refid and gains hatred equal to iHurt.
                        if (AI != null)
                        {
                            AI.ModifyHatred(scene.GetUnitByRefid(damage.iCast), damage.iHurt);
                        }

                        // A positive iHurt is handled as healing and a negative one as damage;
                        // zero shows no prompt and attaches no element.
                        if (damage.iHurt != 0)
                        {
                            if (damage.iHurt > 0)
                            {
                                scene.AppendUnitPromptMsg(this, new CombatPromptMsg(damage.iHurt, uType, 0, false, true)); // is_real

                                //如果是回血效果,触发在回血锚点上
                                if (damage.iElemBaseid > 0)
                                {
                                    if (damage.skill_hit != null && damage.skill_hit.elems != null)
                                    {
                                        for (int i = 0; i < damage.skill_hit.elems.Count; i++)
                                        {
                                            if (damage.skill_hit.elems[i].baseid == damage.iElemBaseid)
                                            {
                                                // Only a CureBuffElem is attached, with iValue set
                                                // to the heal amount. A matching element of another
                                                // type still ends the search.
                                                if (damage.skill_hit.elems[i] is CureBuffElem)
                                                {
                                                    ElemImplement ele = damage.skill_hit.elems[i].CreateImplemention(damage.iBeginFrameo, damage.castUnit, this);
                                                    ((CureBuffElemImplement)ele).iValue = damage.iHurt;
                                                    CombatPart.AttachElem(ele);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                scene.AppendUnitPromptMsg(this, new CombatPromptMsg(damage.iHurt, uType, 0, false, true));

                                //如果是受伤效果,触发在受伤锚点上
                                if (damage.iElemBaseid > 0)
                                {
                                    if (damage.skill_hit != null && damage.skill_hit.elems != null)
                                    {
                                        for (int i = 0; i < damage.skill_hit.elems.Count; i++)
                                        {
                                            if (damage.skill_hit.elems[i].baseid == damage.iElemBaseid)
                                            {
                                                // Only a HurtBuffElem is attached, with iValue set
                                                // to the negative amount. A matching element of
                                                // another type still ends the search.
                                                if (damage.skill_hit.elems[i] is HurtBuffElem)
                                                {
                                                    ElemImplement ele = damage.skill_hit.elems[i].CreateImplemention(damage.iBeginFrameo, damage.castUnit, this);
                                                    ((HurtBuffElemImplement)ele).iValue = damage.iHurt;
                                                    CombatPart.AttachElem(ele);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            } 
                            
                            // For the local player this check runs for any nonzero iHurt, heals
                            // included.
                            if (iRealId == scene.LocalPlayerId)
                            {
                                scene.CheckCondition(EConditionType.EHurtTimeLessThan, null);
                            }

                        }
                        // Any hit damage message, even one of zero, marks the unit in battle.
                        IsInBattle = true;

                    }
                    break;
                case EFrameSyncType.EShift:
                    {
                        FrameShiftSync shfit = (FrameShiftSync)action;

                        // The shift animation runs from the hit position to the destination, and
                        // the unit is marked in battle.
                        this.Action.PlayShift(shfit.hit, shfit.hit_pos, shfit.dst_pos, shfit.attacker);

                        IsInBattle = true;

                        if (iRealId == scene.LocalPlayerId)
                        {
                            scene.CheckCondition(EConditionType.EShiftTimeLessThan, null);
                        }
                    }
                    break;
                case EFrameSyncType.EHit:
                    {
                        FrameHitSync hit = (FrameHitSync)action;

                        // Energy is set to the absolute after value, and only when some energy was
                        // regained.
                        if (hit.iEnergyRegain > 0)
                        {
                            CombatPart.SetAttribute(EnumAttrType.iCurEnergy, hit.iEnergyAfter);
                        }

                        // HP is changed relative to its current value, and the hit's elements are
                        // attached, only when HP was regained.
                        if (hit.iHpRegain > 0)
                        {
                            scene.AppendUnitPromptMsg(this, new CombatPromptMsg(Mathf.Abs(hit.iHpRegain), uType, 0, false, true));

                            CombatPart.ChangeAttribute(EnumAttrType.iCurrHp, hit.iHpRegain);
                            CombatPart.AttachElem(hit.skill_hit, hit.iBeginFrameo);

                            
                        }
                    }
                    break;
                case EFrameSyncType.EMove:
                    {
                        FrameMoveSync move = (FrameMoveSync)action;
                        // A speed of zero or below is replaced by the unit's own move speed,
                        // scaled the same way as in FindRoad.
                        if (move.fSpeed <= 0)
                        {
                            move.fSpeed = CombatPart.fMoveSpeed * 0.001f; // 单位/秒 => 单位/帧
                        }
                        switch (move.iType)
                        {
                            case EMoveType.EJump:
                                {
                                    JumpAction jt = new JumpAction(this, move);
                                    // Jumps and walks both expect to finish one frame after they
                                    // start.
                                    move.iExpectedFameno = move.iBeginFrameo + 1u;
                                    return AttachAction(jt, move.iBeginFrameo, move.iExpectedFameno);
                                }
                            case EMoveType.EWalk:
                                {
                                    MoveAction mt = new MoveAction(this, move);
                                    move.iExpectedFameno = move.iBeginFrameo + 1u;

                                    return AttachAction(mt, move.iBeginFrameo, move.iExpectedFameno);
                                }
                            // Other move types attach nothing, yet DoAction still returns true.
                            default:
                                break;
                        }
                    }
                    break;
                case EFrameSyncType.ETravel:
                    {
                        FrameTravelSync travel = (FrameTravelSync)action;
                        if (travel.fSpeed <= 0)
                        {
                            travel.fSpeed = CombatPart.fMoveSpeed * 0.001f; // 单位/秒 => 单位/帧
                        }

                        // The action is attached with the begin and expected frames it holds after
                        // CheckTravelTime has run.
                        TravelAction travel_action = new TravelAction(this, travel);

                        travel_action.CheckTravelTime();

                        return AttachAction(travel_action, travel_action.iBeginFrameno, travel_action.iExpectedFrameno);
                    }
                case EFrameSyncType.EStatusSync:
                    {
                        // Ignored when the unit has no Status part.
                        if (Status != null)
                        {
                            FrameStatusSync se = (FrameStatusSync)action;
                            Status.ModifyStatus(se.iStatus);
                        }
                    }
                    break;
                case EFrameSyncType.ERegainResist:
                    {
                        FrameRegainResistSync regain_resist = (FrameRegainResistSync)action;

                        // Armor is set to the absolute after value.
                        CombatPart.SetAttribute(EnumAttrType.iCurrArmor, regain_resist.iResistAfter);
                    }
                    break;
                case EFrameSyncType.EAppendOmniElem:
                    {
                        FrameAppendOmniElemSync append = (FrameAppendOmniElemSync)action;
                        CombatPart.AttachElem(append.omniElem, append.iBeginFrameo);
                    }
                    break;
                case EFrameSyncType.ERemoveOmniElem:
                    {
                        FrameRemoveOmniElemSync remove = (FrameRemoveOmniElemSync)action;
                        // The element is removed by the affair refid given in the message.
                        CombatPart.RemoveElem(remove.iAffairRefid);
                    }
                    break;
                case EFrameSyncType.EAi:
                    {
                        FrameAISync aiSync = (FrameAISync)action;

                        switch (aiSync.type)
                        {
                            case FrameAISync.AiType.EChat:
                                {
                                    // The chat goes to the scene delegate with the unit name, and
                                    // also to the drawing part for the given duration.
                                    if(scene.unitChatDelegate != null)
                                    {
                                        scene.unitChatDelegate(strName, aiSync.strMsg);
                                    }
                                    
                                    if (Draw != null)
                                    {
                                        Draw.UpdateMonsterChat(aiSync.strMsg, aiSync.fDuration);
                                    }
                                }
                                break;
                            case FrameAISync.AiType.EStandy:
                                {
                                    this.Action.PlayIdle(false);
                                }
                                break;
                        }
                    }
                    break;
                case EFrameSyncType.ERevive:
                    {
                        FrameReviveSync r = (FrameReviveSync)action;

                        switch (r.type)
                        {
                            // Heals in place: plays the effect and shows a prompt only when HP
                            // rises; for example, going from 40 to 100 shows 60. This type does
                            // not clear the dead flag.
                            case 0: // 20苏血
                                {
                                    VisualManager.Instance.PlaySpecialEffectBundle(Transform, "ztx_jiaxue", string.Empty, Transform.name, 3f);
                                    
                                    if (r.iCurrHp - CombatPart.iCurrHp > 0)
                                    {
                                        scene.AppendUnitPromptMsg(this, new CombatPromptMsg(Mathf.Abs(r.iCurrHp - CombatPart.iCurrHp), uType, 0, false, false));
                                    }

                                    CombatPart.SetAttribute(EnumAttrType.iCurrHp, r.iCurrHp);
                                }
                                break;
                            // Relive runs here only for units other than the local player; for
                            // every unit, HP and the death flags on the display parts are reset.
                            case 1:
                                {
                                    if (this.iRealId != scene.LocalPlayerId)
                                    {
                                        Relive();
                                    }

                                    CombatPart.SetAttribute(EnumAttrType.iCurrHp, r.iCurrHp);

                                    if (Draw != null)
                                    {
                                        Draw.IsDeath = false;
                                    }

                                    if (PosSign)
                                    {
                                        PosSign.IsDeath = false;
                                    }
                                }
                                break;
                        }
                    }
                    break;
                // iCastId is used as the attack number into attackCache. A missing entry or an
                // unknown skill emits nothing and DoAction returns true.
                case EFrameSyncType.EEmit:
                    {
                        FrameEmitSync emitSync = (FrameEmitSync)action;
                        AttackCache cache = GetAttackCacheByAttackNumber(emitSync.iCastId);

                        if (cache == null)
                        {
                            break;
                        }

                        Skill skillData = FightManager.GetSkill(cache.iBaseSkillId);
                        if (skillData == null)
                        {
                            break;
                        }

                        BulletManager.Instance.EmitBullet(this, skillData, emitSync.sEmiterBaseId, emitSync.sBulletIndex, emitSync.pos, emitSync.dir);
                    }
                    break;
                case EFrameSyncType.EAppendBonus:
                    {
                        FrameAppendBonusSync bonus = (FrameAppendBonusSync)action;
                        // Adds a bonus under its refid; ERemoveBonus and HandleChangeLine take
                        // bonuses away again.
                        CombatPart.AppendAttrBonus(bonus.iBonusRefid, bonus.attrName, bonus.iBonusValue, bonus.bonusType);
                    }
                    break;
                case EFrameSyncType.ERemoveBonus:
                    {
                        FrameRemoveBonusSync bonus = (FrameRemoveBonusSync)action;
                        CombatPart.RemoveAttrBonus(bonus.iBonusRefid);
                    }
                    break;
                default:
                    break;
            }
            // Reached by all cases that break, including unhandled types.
            return true;
        }

        /// <summary>
        /// 复活
        /// </summary>
        public void Relive(bool free = false)
        {
            // 1，坡面复活，Y轴没有归为零
            Vector3 pos = Position.CurrPosition;
            // The current position is snapped to the terrain height using RealScale before the
            // unit stands again.
            ComponentUtils.GetTerrainPos(ref pos, RealScale);
            Position.CurrPosition = pos;

            // 2，重置动作状态
            this.Action.ResetStatus();

            // 3,复活后接着AI
            if (AI != null)
            {
                AI.Reset();
            }

            // is_dead is cleared only after the action and AI resets, so the combat part's relive
            // and the listeners see a living unit.
            is_dead = false;
            CombatPart.PlayRelive(free);

            if (Wing != null)
            {
                Wing.SetModelActive(true);
            }

            // Every component registered for unit-relive events is notified with this unit and the
            // scene singleton.
            List<DomeComponent> lst = DomeComponentMeta.GetListenComponent(typeof(DomeSceneUnitReliveEvent));
            if (lst != null)
            {
                foreach (DomeComponent comp in lst)
                {
                    ((DomeSceneUnitReliveEvent)comp).UnitRelive(this, DomeSceneCore.Instance);
                }
            }
        }

        /// <summary>
        /// Attaches a standby action lasting one frame from the scene's current self frame; whether
        /// the Fabric accepts it is not checked.
        /// </summary>
        public void StandBy()
        {
            CombatStandbyAction action = new CombatStandbyAction();
            action.iBeginFrameno = (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber;
            action.iExpectedFrameno = action.iBeginFrameno + 1u;

            action.iKeepTime = 1;
            AttachAction(action, action.iBeginFrameno, action.iExpectedFrameno);
        }

        /// <summary>
        /// A negative frame number wraps to a large value when cast to uint.
        /// </summary>
        public uint GetAffairState(int frameno)
        {
            return fabric.GetAffairState((uint)frameno);
        }

        public uint GetActionState(int frameno)
        {
            return fabric.GetActionState((uint)frameno);
        }

        /// <summary>
        /// The refid is used up even if the Fabric refuses the affair. The begin frame is also
        /// passed as the current frame, and the expected frame defaults to uint.MaxValue.
        /// </summary>
        public bool AttachAffair(AffairBase new_affair,
                                    uint begin_frameno,
                                    uint expected_frameno = uint.MaxValue,
                                    int respect_group = 0,
                                    int squeeze_group = 0)
        {
            if (new_affair == null)
            {
                return false;
            }

            uint now_frameno = begin_frameno;
            new_affair.iRefid = affairRefidIncr++;
            new_affair.actor = this;
            new_affair.iBeginFrameno = begin_frameno;
            new_affair.iExpectedFrameno = expected_frameno;

            return fabric.AttachAffair(now_frameno, begin_frameno, expected_frameno, new_affair.metainfo, respect_group, squeeze_group, new_affair);
        }

        /// <summary>
        /// Fills in refid, actor and frames before the Fabric sees the action. As in AttachAffair,
        /// the begin frame is passed as the current frame.
        /// </summary>
        public bool AttachAction(ActionBase new_action,
                                    uint begin_frameno,
                                    uint expected_frameno = uint.MaxValue)
        {
            if (new_action == null)
            {
                return false;
            }

            uint now_frameno = begin_frameno;
            new_action.iRefid = actionRefidIncr++;
            new_action.actor = this;
            new_action.iBeginFrameno = begin_frameno;
            new_action.iExpectedFrameno = expected_frameno;

            if (fabric.AttachAction(now_frameno, begin_frameno, expected_frameno, new_action.metainfo, new_action))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the scene's current self frame as now and the affair's own begin frame to find it
        /// in the Fabric; the other squeeze and finish methods work the same way.
        /// </summary>
        public bool SqueezeAffair(AffairBase affair)
        {
            if (affair == null)
            {
                return false;
            }

            uint now_frameno = (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber;
            return fabric.SqueezeAffair(now_frameno, affair.iBeginFrameno, affair);
        }

        public bool SqueezeAction(ActionBase action)
        {
            if (action == null)
            {
                return false;
            }

            uint now_frameno = (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber;
            return fabric.SqueezeAction(now_frameno, action.iBeginFrameno, action);
        }

        public bool FinishAffair(AffairBase affair)
        {
            if (affair == null)
            {
                return false;
            }

            uint now_frameno = (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber;
            return fabric.FinishAffair(now_frameno, affair.iBeginFrameno, affair);
        }

        public bool FinishAction(ActionBase action)
        {
            if (action == null)
            {
                return false;
            }

            uint now_frameno = (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber;
            return fabric.FinishAction(now_frameno, action.iBeginFrameno, action);
        }
    }

}
