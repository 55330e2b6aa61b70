/*
 * Decides which scene units show their body and their UI, based on distance from a viewer
 * transform. It also caps how many player and pet bodies are visible and removes units that go too
 * far away. Four DisChecker triggers sit under one kinematic rigidbody object that follows the
 * viewer each update; their enter and exit callbacks reach DisCheckModifyUnit, which routes by
 * event id to body, UI or leave handling. UnitAdded runs the same classification by direct
 * distance tests when a unit appears or the list is rebuilt. Init must run before SetViewer, which
 * creates the checkers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
    public sealed class UnitDisplayManagerComponent : DomeComponent,
        DomeInterface,
        DomeSceneUnitAddedEvent,
        DomeSceneUnitRemovedEvent,
        DomeSceneUnitDiedEvent,
        DomeSceneUpdateEvent,
        DomeUnitAddedEvent,
        DomeUnitRemovedEvent,
        DomeUnitDiedEvent
    {
        #region define
        /// <summary>
        /// 15 is the default UI radius when no ui_dis is given; 35 is the leave radius, which
        /// nothing here resizes.
        /// </summary>
        private const float UI_HIDE_DIS = 15;
        private const float DEL_UNIT_DIS = 35;

        private float fUiDisplayRange;//ui显示距离
        /// <summary>
        /// Keeps the configured UI radius so MaxBodyCount can restore it after a zero cap has
        /// forced the live radius to 0.
        /// </summary>
        private float fUiConfigRange = UI_HIDE_DIS;//设置的ui显示距离
        private float fOtherBodyDisplayRange;//人物模型距离显示
        private float fPlayerBodyDisplayRange;//人物模型距离显示
        private float fUnitLeaveDisplayRange;//角色离开可视范围

        /// <summary>
        /// -1 means no cap; 0 hides every counted body and also zeroes the UI radius.
        /// </summary>
        private int iMaxBodyCount = -1;//最多显示人数

        #region value
        /// <summary>
        /// Only players and pets are counted here, keyed by real id; other unit types emerge
        /// without taking a slot.
        /// </summary>
        private Dictionary<int, DomeUnitCore> currBodyDisplayUnits;//记录正显示身体的单位
        /// <summary>
        /// Players and pets hidden because the cap was full; they are candidates for promotion when
        /// a shown body leaves.
        /// </summary>
        private List<DomeUnitCore> currBodyHideUnits;//记录被隐藏身体的单位
        #endregion

        #region obj
        private DisChecker unitPlayerBodyDisplayChecker;//身体检测物体
        private DisChecker unitOtherBodyDisplayChecker;//身体检测物体
        private DisChecker unitUiDisplayChecker;//ui检测物体
        private DisChecker unitLeaveChecker;//离开检测物体
        #endregion

        #region Global
        /// <summary>
        /// While null, most handlers return early, so nothing is shown or hidden before SetViewer.
        /// </summary>
        private Transform viewerTrans;
        /// <summary>
        /// Vertical offset added to the viewer position when placing the checker root; it is 1
        /// unless the viewer has a CharacterController.
        /// </summary>
        private float fViewHeight;
        private Transform trans;
        private Vector3 to_set_pos;
        #endregion
        #endregion

        /// <summary>
        /// 初始化拼接物体
        /// </summary>
        private void InitColliders()
        {
            // The root gets a kinematic Rigidbody so the child trigger colliders report contacts
            // while the root is moved by setting its position. Each checker sits at the root's
            // origin with its own radius and event id, and all share DisCheckModifyUnit. The radii
            // are read from the fields at this moment, so Init must already have set them.
            GameObject unit_display_manager = new GameObject("UnitDisplayManager");
            trans = unit_display_manager.transform;
            Rigidbody rigidbody = unit_display_manager.AddComponent<Rigidbody>();
            rigidbody.isKinematic = true;
            
            GameObject ui_checker = new GameObject("Ui_Checker");
            ui_checker.transform.parent = trans;
            ui_checker.transform.localPosition = Vector3.zero;
            unitUiDisplayChecker = ui_checker.gameObject.AddComponent<DisChecker>();
            unitUiDisplayChecker.Init(ECheckerModel.EAll, fUiDisplayRange, Vector3.zero,
                    new DomeChangeEvent(DisCheckModifyUnit), (int)EDomeEventId.E_UNIT_UI_CHECKER);

            GameObject player_body_check = new GameObject("Player_Body_Checker");
            player_body_check.transform.parent = trans;
            player_body_check.transform.localPosition = Vector3.zero;
            unitPlayerBodyDisplayChecker = player_body_check.gameObject.AddComponent<DisChecker>();
            unitPlayerBodyDisplayChecker.Init(ECheckerModel.EAll, fPlayerBodyDisplayRange, Vector3.zero,
                    new DomeChangeEvent(DisCheckModifyUnit), (int)EDomeEventId.E_UNIT_BODY_PLAYER_CHECKER);

            GameObject other_body_check = new GameObject("Other_Body_Checker");
            other_body_check.transform.parent = trans;
            other_body_check.transform.localPosition = Vector3.zero;
            unitOtherBodyDisplayChecker = other_body_check.gameObject.AddComponent<DisChecker>();
            unitOtherBodyDisplayChecker.Init(ECheckerModel.EAll, fOtherBodyDisplayRange, Vector3.zero,
                     new DomeChangeEvent(DisCheckModifyUnit), (int)EDomeEventId.E_UNIT_BODY_OTHER_CHECKER);
            // The leave checker's radius is fixed at creation; ResetDis does not touch it.
            GameObject check_leave = new GameObject("Leave_Checker");
            check_leave.transform.parent = trans;
            check_leave.transform.localPosition = Vector3.zero;
            unitLeaveChecker = check_leave.gameObject.AddComponent<DisChecker>();
            unitLeaveChecker.Init(ECheckerModel.EAll, fUnitLeaveDisplayRange, Vector3.zero, new DomeChangeEvent(DisCheckModifyUnit), (int)EDomeEventId.E_UNIT_LEAVE_CHECKER);
        }


        /// <summary>
        /// 初始化的时候调用下
        /// </summary>
        /// <param name="max_count"></param>
        public void Init(float player_body_dis, float other_body_dis, int max_count = -1, float ui_dis = -1)
        {
            // A ui_dis of -1 means the default 15; any other value, including 0, is used as given.
            // fUiConfigRange is stored before MaxBodyCount so the setter restores the right
            // radius. For example, Init(10, 20, 0, 12) leaves the live UI radius at 0 and the
            // configured radius at 12.
            fOtherBodyDisplayRange = other_body_dis;
            fUiDisplayRange = UI_HIDE_DIS;
            fUiDisplayRange = UI_HIDE_DIS;
            if (ui_dis != -1)
            {
                fUiDisplayRange = ui_dis;
            }
            fUiConfigRange = fUiDisplayRange;
            fPlayerBodyDisplayRange = player_body_dis;

            fUnitLeaveDisplayRange = DEL_UNIT_DIS;
            #region 数量
            MaxBodyCount = max_count;
            // The tracking collections are created only here; SetViewer, Clear and ResetUnitList
            // fail if Init has not run.
            currBodyHideUnits = new List<DomeUnitCore>();

            currBodyDisplayUnits = new Dictionary<int, DomeUnitCore>();
            #endregion

            // Registers with the component registry; Deactivated unregisters.
            DomeComponentMeta.RegistryObject(this);
        }

        /// <summary>
        /// The setter first restores the configured UI radius and then forces it to 0 when the cap
        /// is 0. IsInDisplayRange returns false for range 0, so a zero cap also turns off UI in
        /// UnitAdded. Only the stored value changes; the UI checker's trigger radius is not resized
        /// here.
        /// </summary>
        private int MaxBodyCount
        {
            get
            {
                return iMaxBodyCount;
            }
            set
            {
                iMaxBodyCount = value;
                fUiDisplayRange = fUiConfigRange;
                if (iMaxBodyCount == 0)
                {
                    fUiDisplayRange = 0;
                }
            }
        }

        /// <summary>
        /// Resizes whichever of the three checkers exist, keeps the leave radius, and then rebuilds
        /// every unit's state under the new radii.
        /// </summary>
        public void ResetDis(float player_body_dis, float other_body_dis,float ui_dis = -1)
        {
            fOtherBodyDisplayRange = other_body_dis;
            fPlayerBodyDisplayRange = player_body_dis;
            fUiDisplayRange = UI_HIDE_DIS;
            if (ui_dis != -1)
            {
                fUiDisplayRange = ui_dis;
            }
            fUiConfigRange = fUiDisplayRange;
            if (unitUiDisplayChecker != null)
            {
                unitUiDisplayChecker.SetTriggerRadius(fUiDisplayRange);
            }
            if (unitPlayerBodyDisplayChecker != null)
            {
                unitPlayerBodyDisplayChecker.SetTriggerRadius(fPlayerBodyDisplayRange);
            }
            if (unitOtherBodyDisplayChecker != null)
            {
                unitOtherBodyDisplayChecker.SetTriggerRadius(fOtherBodyDisplayRange);
            }
            ResetUnitList();
        }

        /// <summary>
        /// Rebuilds after the cap changes, so the nearest players and pets claim the available
        /// slots.
        /// </summary>
        public void ResetMaxShowCount(int max_count)
        {
            MaxBodyCount = max_count;
            ResetUnitList();
        }

        /// <summary>
        /// Returns without calling the base when no viewer was ever set. Otherwise it destroys the
        /// four checker objects and unregisters the component.
        /// </summary>
        public override void Deactivated()
        {
            if (viewerTrans == null)
            {
                return;
            }

            base.Deactivated();

            UnityEngine.Object.Destroy(unitPlayerBodyDisplayChecker.gameObject);
            UnityEngine.Object.Destroy(unitOtherBodyDisplayChecker.gameObject);
            UnityEngine.Object.Destroy(unitLeaveChecker.gameObject);
            UnityEngine.Object.Destroy(unitUiDisplayChecker.gameObject);
            DomeComponentMeta.UnRegistryObject(this);
        }

        /// <summary>
        /// A null viewer is ignored and the previous viewer is kept. The checkers are built only on
        /// the first successful call; later calls just switch the viewer and rebuild.
        /// </summary>
        public void SetViewer(Transform tr) 
        {
            if (tr == null)
            {
               return;
            }

            viewerTrans = tr;
            fViewHeight = 1.0f;
            CharacterController chac = viewerTrans.gameObject.GetComponent<CharacterController>();
            if (chac != null)
            {
                // Half the controller height, e.g. height 2 gives 1, so the checker root sits at
                // the body's middle.
                fViewHeight = chac.height * 0.5f;
            }
            if (trans == null)
            {
                InitColliders();
            }
            ResetUnitList();
        }

        /// <summary>
        /// Empties the tracking collections without emerging or hiding any unit.
        /// </summary>
        public void Clear()
        {
            currBodyDisplayUnits.Clear();
			currBodyHideUnits.Clear();
        }
        /// <summary>
        /// Sorts all scene units nearest first before re-adding them, so under a cap the closest
        /// players and pets are added first and take the slots.
        /// </summary>
        private void ResetUnitList()
        {
            currBodyDisplayUnits.Clear();
            currBodyHideUnits.Clear();
            List<DomeUnitCore> unitsList = DomeSceneCore.Instance.GetAllUnitsList();
            unitsList.Sort(SorUnit);
            foreach (DomeUnitCore unit in unitsList)
            {
                UnitAdded(unit, DomeSceneCore.Instance);
            }
        }

        /// <summary>
        /// Hides the body with optional fade unless the unit died. If the unit held a counted slot
        /// and a cap is set, the hidden list is re-sorted by current distance, and its nearest unit
        /// is emerged and moved into the shown dictionary. A unit that was only waiting in the
        /// hidden list is just dropped from it.
        /// </summary>
        private void RemoveBodyDisplayUnit(DomeUnitCore unit, bool needfade = true, bool die = false)
        {
            if (!die)
            {
                unit.Hide(needfade);
            }
            if (currBodyDisplayUnits.ContainsKey(unit.iRealId))
            {
                currBodyDisplayUnits.Remove(unit.iRealId);
                if (iMaxBodyCount >= 0 && currBodyHideUnits.Count > 0)
                {
                    currBodyHideUnits.Sort(SorUnit);

                    currBodyHideUnits[0].Emerge();
                    currBodyDisplayUnits.Add(currBodyHideUnits[0].iRealId, currBodyHideUnits[0]);
                    currBodyHideUnits.RemoveAt(0);
                }
            }
            else if (currBodyHideUnits.Contains(unit))
            {
                currBodyHideUnits.Remove(unit);
            }
        }
        //排序函数
        private int SorUnit(DomeUnitCore m1,DomeUnitCore m2)
        {
            // Compares squared 3D distances to the viewer for an ascending sort; units without a
            // Position compare as equal. Example: squared distances 9 and 16 give -1, so the first
            // unit sorts earlier.
            if(m1.Position == null || m2.Position == null)
            {
                return 0;
            }
            Vector3 temp1 = m1.Position.CurrPosition - viewerTrans.position;
            Vector3 temp2 = m2.Position.CurrPosition - viewerTrans.position;
            float d1 = temp1.sqrMagnitude;
            float d2 = temp2.sqrMagnitude;
            if (d1 > d2)
            {
                return 1;
            }
            else if(d1 == d2)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Skips the viewer's own unit and units already counted. Players and pets are subject to
        /// the cap. When the shown count has reached it, the unit is hidden without fade and queued
        /// in the hidden list. Otherwise the unit leaves the hidden list, takes a slot and emerges.
        /// Example: with cap 2 and two shown, a third player is queued hidden. Other unit types
        /// simply emerge.
        /// </summary>
        private void AddBodyDisplayUnit(DomeUnitCore unit)
        {
            if (unit.BaseGameObject.transform == viewerTrans)
            {
                return;
            }
            if (currBodyDisplayUnits.ContainsKey(unit.iRealId))
            {
                return;
            }

            if (unit.uType == EUnitType.EPlayer || unit.uType == EUnitType.EPet)
            {
                if (iMaxBodyCount >= 0 && currBodyDisplayUnits.Count >= iMaxBodyCount)
                {
                    unit.Hide(false);
                    if (!currBodyHideUnits.Contains(unit))
                    {
                        currBodyHideUnits.Add(unit);
                    }
                    return;
                }
                if (currBodyHideUnits.Contains(unit))
                {
                    currBodyHideUnits.Remove(unit);
                }
                
                currBodyDisplayUnits.Add(unit.iRealId, unit);

                unit.Emerge();
            }
            else
            {
                unit.Emerge();
            }
        }

        private void RemoveUiDisplayUnit(DomeUnitCore unit)
        {
            // The UI flag is set only when the unit has a Draw component; units without one are
            // skipped silently.
            if (unit.Draw)
            {
                unit.Draw.InUiShowDis = false;
            }
        }
        private void AddUiDisplayUnit(DomeUnitCore unit)
        {
            if (unit.Draw)
            {
                unit.Draw.InUiShowDis = true;
            }
        }
        /// <summary>
        /// A unit beyond the leave radius is removed from the scene only in EScene or EWild scenes.
        /// The viewer's unit and the local player are never removed, and nothing is removed while
        /// the local player is missing or dead.
        /// </summary>
        private void UnitOutLeaveRange(DomeUnitCore unit)
        {
            if (DomeSceneCore.Instance.eSceneType != ESceneType.EScene && DomeSceneCore.Instance.eSceneType != ESceneType.EWild)
            {
                return;
            }

            if (unit.BaseGameObject.transform == viewerTrans)
            {
                return;
            }

            if(unit.iRealId == DomeSceneCore.Instance.LocalPlayerId)
            {
                return;
            }
            if (DomeSceneCore.Instance.LocalPlayerUnit == null || DomeSceneCore.Instance.LocalPlayerUnit.IsDead)
            {
                return;
            }
            DomeSceneCore.Instance.RemoveUnit(unit.iRealId);
        }

        /// <summary>
        /// Callback from all four checkers. It ignores calls with no viewer, null, dead or
        /// skill-actor units, and the local player, and then dispatches on the checker's event id.
        /// </summary>
        public void DisCheckModifyUnit(bool enter, DomeUnitCore unit,int event_id)
        {
            if (viewerTrans == null || unit == null || unit.IsDead || unit.isShowSkillActor)
            {
                return;
            }

			if(unit.iRealId == DomeSceneCore.Instance.LocalPlayerId)
			{
				return;
			}
            switch (event_id)
            {
                // The player body checker handles only players and pets, skipping the local
                // player's own pet.
                case (int)EDomeEventId.E_UNIT_BODY_PLAYER_CHECKER:
                    if (unit.uType == EUnitType.EPlayer || unit.uType == EUnitType.EPet)
                    {
                        if (unit.uType == EUnitType.EPet && unit.iMasterRefId == DomeSceneCore.Instance.LocalPlayerId)
                        {
                            return;
                        }
                        if (enter)
                        {
                            AddBodyDisplayUnit(unit);
                        }
                        else
                        {
                            if (unit.BaseGameObject.transform == viewerTrans)
                            {
                                return;
                            }
                            if (unit.iRealId == DomeSceneCore.Instance.LocalPlayerId)
                            {
                                return;
                            }
                            RemoveBodyDisplayUnit(unit);
                        }
                    }
                    break;
                // The UI checker covers every unit type except the local player's own pet.
                case (int)EDomeEventId.E_UNIT_UI_CHECKER:                    
                    if (unit.uType == EUnitType.EPet && unit.iMasterRefId == DomeSceneCore.Instance.LocalPlayerId)
                    {
                        return;
                    }
                    if (enter)
                    {
                        AddUiDisplayUnit(unit);
                    }
                    else
                    {
                        RemoveUiDisplayUnit(unit);
                    }
                    break;
                // The other body checker ignores players and pets, so each unit is answered by
                // only one of the two body checkers.
                case (int)EDomeEventId.E_UNIT_BODY_OTHER_CHECKER:
                    if (unit.uType == EUnitType.EPlayer || unit.uType == EUnitType.EPet)
                    {
                        break;
                    }
                    if (enter)
                    {
                        AddBodyDisplayUnit(unit);
                    }
                    else
                    {
                        RemoveBodyDisplayUnit(unit);
                    }
                    break;
                // Only leaving the outer radius matters; entering it does nothing.
                case (int)EDomeEventId.E_UNIT_LEAVE_CHECKER:
                    if (!enter)
                    {
                        UnitOutLeaveRange(unit);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Horizontal distance only: y is zeroed and squared lengths are compared. Example with
        /// range 15 and offset (9, 5, 12): 81 + 144 = 225 ≤ 225, so it is in range. A range of 0
        /// always returns false.
        /// </summary>
        private bool IsInDisplayRange(Vector3 start,float range)
        {
            if(range == 0)
            {
                return false;
            }
            Vector3 pos = start - viewerTrans.position;
            pos.y = 0;
            float toDis = pos.sqrMagnitude;
            if (toDis <= range * range)
            {
                return true;
            }

            return false;
        }

        #region interface
        /// <summary>
        /// Dead players are left untouched. Other units drop their body slot without a Hide call,
        /// which may promote a hidden unit, and lose the UI flag.
        /// </summary>
        public void UnitDied(DomeUnitCore unit, DomeSceneCore unitManager)
        {
            if (unit == null || unit.isShowSkillActor)
            {
                return;
            }
            if (unit.uType == EUnitType.EPlayer)
            {
                return;
            }
            RemoveBodyDisplayUnit(unit, true, true);
            RemoveUiDisplayUnit(unit);
        }

        /// <summary>
        /// A removed unit is hidden with fade, frees any slot it held and loses the UI flag.
        /// </summary>
        public void UnitRemoved(DomeUnitCore unit, DomeSceneCore unitManager)
        {
            if (unit == null || unit.isShowSkillActor)
            {
                return;
            }

            RemoveBodyDisplayUnit(unit);
            RemoveUiDisplayUnit(unit);
        }

        /// <summary>
        /// Classifies a unit by direct distance tests on its current position instead of waiting
        /// for trigger events; ResetUnitList also uses it to rebuild state. It sets UI first, then
        /// body via the player or other radius, and finally may remove units beyond the leave
        /// radius.
        /// </summary>
        public void UnitAdded(DomeUnitCore unit, DomeSceneCore unitManager)
        {
            if (viewerTrans == null || unit == null || unit.Position == null || unit.isShowSkillActor)
            {
                return;
            }


			if(unit.iRealId == DomeSceneCore.Instance.LocalPlayerId)
			{
				return;
			}
            if (unit.uType == EUnitType.EPet && unit.iMasterRefId == DomeSceneCore.Instance.LocalPlayerId)
            {
                return;
            }
            Vector3 start_pos = unit.Position.CurrPosition;
            if (IsInDisplayRange(start_pos, fUiDisplayRange))
            {
                AddUiDisplayUnit(unit);
            }
            else
            {
                RemoveUiDisplayUnit(unit);
            }
            if (unit.uType == EUnitType.EPlayer || unit.uType == EUnitType.EPet)
            {
                if (IsInDisplayRange(start_pos, fPlayerBodyDisplayRange))
                {
                    AddBodyDisplayUnit(unit);
                }
                else
                {
                    RemoveBodyDisplayUnit(unit);
                }
            }
            else
            {
                if (IsInDisplayRange(start_pos, fOtherBodyDisplayRange))
                {
                    AddBodyDisplayUnit(unit);
                }
                else
                {
                    RemoveBodyDisplayUnit(unit);
                }
            }
            if (!IsInDisplayRange(start_pos, fUnitLeaveDisplayRange))
            {
                UnitOutLeaveRange(unit);
                return;
            }
		}


        /// <summary>
        /// Each scene update moves the checker root to the viewer position raised by fViewHeight;
        /// nothing happens before the first SetViewer.
        /// </summary>
        public void Updated(DomeSceneCore scene)
        {
            if (trans == null || viewerTrans == null)
            {
                return;
            }

            to_set_pos = viewerTrans.position;
            to_set_pos.y += fViewHeight;
            trans.position = to_set_pos;
        }
        #endregion

        #region Get And Set
        /// <summary>
        /// Root of the checker objects; null until the first SetViewer call with a non-null viewer.
        /// </summary>
        public Transform Trans
        {
            get
            {
                return trans;
            }
        }

        #endregion
    }
}
