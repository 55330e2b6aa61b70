/*
 * Runs the in-dungeon HUD: the constructor finds and builds the child widgets, InitAttr binds them
 * to the current player's attributes, skills, equipped props and missions, and Action is called
 * every frame. Each frame, Action slides the mission and prop panels, ticks the free-diamond
 * countdown, closes info panels on a tap outside them, and handles map taps for special skills.
 * Panel states, the prop-panel toggle and the special-skill mode live in static fields, so the
 * static OnSpecialElem works without an instance, but only after the constructor has assigned
 * those references. The countdown is stored through SurplusRefreshTime and survives sessions
 * through SaveData and LoadRecord.
 */
using UnityEngine;
using UnityEngine.UI;
using ComponentEngine;
using System;
using System.Collections.Generic;

public class UIFubenInfoItem : UIBaseItem
{
    /// <summary>
    /// Shared by the mission panel and the prop panel: ENone before first use, EOpening and
    /// ECloseing while sliding, EOpen and EClose at rest.
    /// </summary>
    public enum EState
    {
        ENone,
        EOpening,
        ECloseing,
        EOpen,
        EClose,
    }
    /// <summary>
    /// Durations in seconds: prop panel slide, mission panel slide, and how long the mission panel
    /// stays open after InitAttr before it closes itself.
    /// </summary>
    const float MOVE_TIME = 2;
    const float MISSION_MOVE_TIME = 1;
    const float MISSION_SHOW_TIME = 3;
    Transform playerAttrList;
    Button btnFreeDiamond;
    Text txt_shuaxindaojishi;
    Transform refresh_diamond;
    UIPlayerMainAttrItem playerMainAttrItem;
    UIMissionInfoItem missionInfoItem;
    Toggle togMissionFlag;
    /// <summary>
    /// Static so that the static OnSpecialElem can close the prop panel through this toggle.
    /// </summary>
    static Toggle togPropsFlag;
    public static UICanEquipPropsItem canEquipPropsItem;
    UIEquipPropItem[] currEquipProps;
    Text txt_layerName;

    bool isRightLayer;

    Button minimap;
    Image img_minimap_bg;

    /// <summary>
    /// Static, so the prop panel's state is shared by every instance, not kept per instance.
    /// </summary>
    static EState equip_prop_status = EState.ENone;
    float fStartY;
    float fStartTime;
    float fEnnY;

    public UIFightInfoItem fightInfoItem;
    UIMonsterInfoItem monsterInfoItem;

    private float fOrigionY;

    static EState mission_status = EState.ENone;
    float fMissionOrigionX;
    float fMissionStartX;
    float fMissionStartTime;
    float fMissionEndX;
    bool missionAutoClose;

    DragDropController dragDropController;

    UILayoutGroup equipPropsLayout;
    UILayoutGroup skillElemLayout;
    List<UISkillElemItem> skillElemList;
    UILayoutGroup skillDataLayout;
    List<UISkillDataItem> skillDataList;
    Transform mapContent;

    static Button btn_cancel_special_skill;
    static Transform special_module;
    static Text txt_special_skill_des;

    Task completedTask;
    Task newTask;

    /// <summary>
    /// Random int in [500, 60000), since Random.Range excludes its int maximum; SurplusRefreshTime
    /// adds it on write and removes it on read.
    /// </summary>
    static int RandomValue;
    /// <summary>
    /// Holds the countdown plus RandomValue; read and write it only through SurplusRefreshTime.
    /// </summary>
    static float fSurplusRefreshTime;
    /// <summary>
    /// Time.time at which Action last stopped ticking the countdown (in LoadRecord or Free);
    /// InitAttr subtracts the time elapsed since then.
    /// </summary>
    static float fLastRecordTime;
    static float REFRESH_TIME = 300;

    /// <summary>
    /// Set to 1 on open so the mouse-up of the click that opened the monster panel does not close
    /// it again.
    /// </summary>
    int iOpenMonsterInfoItemFrame;
    float per;
    static int curr_special_elem_id;
    static int elem_comsume;
    static RaycastHit hit;
    static Ray ray;
    UICanEquipPropsItem.Consumable dragProps;
    int iDropIndex;
    /// <summary>
    /// Layer mask for the Physics.Raycast in UpdataSpecialElem; only colliders on its layers can be
    /// picked.
    /// </summary>
    int touch_hit_layer = 279552;
    /// <summary>
    /// Stays -1 until a drag starts in the drag area; OnDrop ignores drops while it is negative.
    /// </summary>
    int iDragIndex = -1;

    public UIFubenInfoItem(IGUI gui, Transform trans)
        : base(gui, trans)
    {
        playerAttrList = GameTools.GetComponent<Transform>(trans, "PlayerAttrList");
        equipPropsLayout = GameTools.GetComponent<UILayoutGroup>(trans, "Equip_Props");
        dragDropController = trans.GetComponent<DragDropController>();

        playerMainAttrItem = new UIPlayerMainAttrItem(gui, playerAttrList);
        monsterInfoItem = new UIMonsterInfoItem(gui,trans.FindChild("MonsterInfo"));
        monsterInfoItem.Enable = false;
        fightInfoItem = new UIFightInfoItem(gui, trans.FindChild("FightInfo"));
        fightInfoItem.Enable = false;
        missionInfoItem = new UIMissionInfoItem(gui, trans.FindChild("Mission_Module"), this);
        // The mission panel's X at construction is its open position; the closed position is this
        // value minus the panel width.
        fMissionOrigionX = missionInfoItem.PosX;
        togMissionFlag = GameTools.GetComponent<Toggle>(trans, "Tg_gjl_renwusuohui");
        togMissionFlag.gameObject.SetActive(true);

        togPropsFlag = GameTools.GetComponent<Toggle>(trans, "Tg_gjl_zankai");
        togPropsFlag.onValueChanged.AddListener(OnTogPropsChanged);

        // The static field is replaced on every construction, so OnSpecialElem and other static
        // users see the latest instance's panel.
        canEquipPropsItem = new UICanEquipPropsItem(uiLayout, trans.FindChild("Props_module"));
        canEquipPropsItem.DragDropController = dragDropController;
        fOrigionY = canEquipPropsItem.PosY;

        // Drag and drop between the prop panel and the equip slots is routed through OnBeginDrag
        // and OnDrop.
        dragDropController.onBeginDrag = OnBeginDrag;
        dragDropController.onDrop = OnDrop;

        special_module = GameTools.GetComponent<Transform>(trans, "Special_skill");
        btn_cancel_special_skill = GameTools.GetComponent<Button>(special_module, "Btn_cancel");
        btn_cancel_special_skill.GetComponentInChildren<Text>().text = S._("取消");
        txt_special_skill_des = GameTools.GetComponent<Text>(special_module,"Txt_des");
        // Marks the tap as a GUI press so the mouse-up that UpdataSpecialElem sees is not taken as
        // a map target; id -1 leaves special-skill mode.
        btn_cancel_special_skill.onClick.AddListener(()=>{ 
            MySceneManager.isTouchGUIButton = true;
            OnSpecialElem(-1,0,string.Empty);
        });
        special_module.gameObject.SetActive(false);

        txt_layerName = GameTools.GetComponent<Text>(trans, "Txt_xaoiditumingcheng");
        img_minimap_bg = GameTools.GetComponent<Image>(trans, "Img_xiaoditu");
        minimap = GameTools.GetComponent<Button>(trans, "MiniMap");
        minimap.onClick.RemoveAllListeners();
        minimap.onClick.AddListener(delegate {
            uiLayout.GUIEvent(MainGUI.EVENT_MORE_MapGUI);
        });
        skillElemLayout = GameTools.GetComponent<UILayoutGroup>(playerAttrList, "Elem_List");
        skillElemList = new List<UISkillElemItem>();
        skillDataLayout = GameTools.GetComponent<UILayoutGroup>(trans, "Skill_List");
        skillDataList = new List<UISkillDataItem>();

        refresh_diamond = GameTools.GetComponent<Transform>(trans, "Img_mianfei_zhuanshi");
        txt_shuaxindaojishi = GameTools.GetComponent<Text>(refresh_diamond,"Txt_shuaxindaojishi");
        btnFreeDiamond = GameTools.GetComponent<Button>(trans, "Btn_mianfei_zhuanshi");
        btnFreeDiamond.onClick.RemoveAllListeners();
        btnFreeDiamond.onClick.AddListener(delegate { uiLayout.GUIEvent(MainGUI.EVENT_FREE_DIAMOND); });
        // Without a video ad, neither the free-diamond button nor its countdown is ever shown.
        btnFreeDiamond.gameObject.SetActive(GpDeviceInterface.existVideoAd);
        refresh_diamond.gameObject.SetActive(GpDeviceInterface.existVideoAd);

        togMissionFlag.onValueChanged.RemoveAllListeners();
        togMissionFlag.onValueChanged.AddListener(OnMissionFlagValueChanged);
    }

    /// <summary>
    /// RandomValue must be set before SurplusRefreshTime is assigned, because the setter adds
    /// RandomValue; the order here leaves the countdown at 0.
    /// </summary>
    static UIFubenInfoItem()
    {
        curr_special_elem_id = -1;
        RandomValue = UnityEngine.Random.Range(500, 60000);
        SurplusRefreshTime = 0;
    }

    /// <summary>
    /// A countdown that is zero or negative is stored as the sentinel -1, meaning that no countdown
    /// is running and the button is available.
    /// </summary>
    public static void SaveData()
    {
        if (SurplusRefreshTime <= 0)
        {
            SurplusRefreshTime = -1;
        }
        PlayerPrefs.SetFloat(RecordId.SURPLUS_REFRESH_FREEDIAMOND, SurplusRefreshTime);
    }

    /// <summary>
    /// Also records Time.time, so InitAttr only subtracts the time that passes after loading.
    /// </summary>
    public static void LoadRecord()
    {
        fLastRecordTime = Time.time;
        if (PlayerPrefs.HasKey(RecordId.SURPLUS_REFRESH_FREEDIAMOND))
        {
            SurplusRefreshTime = PlayerPrefs.GetFloat(RecordId.SURPLUS_REFRESH_FREEDIAMOND);
            if (SurplusRefreshTime > 0)
            {
                // 加上游戏关闭后,经过的时间
                long iPassedTime = (long)(DateTime.Now - Control.lastExitTime).TotalSeconds;
                // Example: saved 120 s, and the game was closed for 50 s, leaves 70 s; closed for
                // 200 s gives -80, which is turned into -1.
                SurplusRefreshTime -= iPassedTime;
                if (SurplusRefreshTime <= 0)
                {
                    SurplusRefreshTime = -1;
                }
            }
        }
    }

    /// <summary>
    /// Achievement missions are ignored. If the panel is hidden, it is opened first and the
    /// completion is queued until the opening slide ends; otherwise the completion is passed on at
    /// once.
    /// </summary>
    public void OnMissionCompleted(BaseMission mission, BaseMission new_mission)
    {
        if (mission is AchievementMission)
        {
            return;
        }

        // isOn true means hidden. Setting it to false raises OnMissionFlagValueChanged, which
        // starts the opening slide.
        if (togMissionFlag.isOn)
        {
            togMissionFlag.isOn = false;
            missionAutoClose = false;
            completedTask = (Task)mission;
            newTask = (Task)new_mission;
        }
        else
        {
            missionInfoItem.OnMissionCompleted((Task)mission, (Task)new_mission);
        }
    }
    /// <summary>
    /// Setting isOn to true starts the closing slide through OnMissionFlagValueChanged, if the
    /// toggle was off.
    /// </summary>
    public void HideMissionModule()
    {
        togMissionFlag.isOn = true;
    }

    /// <summary>
    /// Starts a slide from the panel's current X, so a reversal mid-slide continues smoothly. The
    /// target is fMissionOrigionX when opening, or that value minus Width when closing.
    /// </summary>
    void OnMissionFlagValueChanged(bool ok)
    {
        if (ok == false)
        {
            missionInfoItem.Enable = true;
            mission_status = EState.EOpening;
            fMissionStartX = missionInfoItem.PosX;
            fMissionEndX = fMissionOrigionX;
            fMissionStartTime = Time.time;
        }
        else
        {
            mission_status = EState.ECloseing;
            fMissionStartX = missionInfoItem.PosX;
            fMissionEndX = fMissionOrigionX - missionInfoItem.Width;
            fMissionStartTime = Time.time;
        }
        // The toggle is hidden and disabled during the slide so it cannot restart mid-motion;
        // UpdateMissionStatus restores it when the slide ends.
        togMissionFlag.enabled = false;
        togMissionFlag.gameObject.SetActive(false);
    }

    /// <summary>
    /// Closes the mission panel at once, with no slide.
    /// </summary>
    public void HideMissionInfo()
    {
        missionAutoClose = false;
        togMissionFlag.isOn = true;
        togMissionFlag.enabled = true;
        togMissionFlag.gameObject.SetActive(true);
        // Set after isOn because the toggle listener may just have set ECloseing and hidden the
        // toggle; these lines override that.
        mission_status = EState.EClose;
        missionInfoItem.PosX = fMissionOrigionX - missionInfoItem.Width;
    }

    /// <summary>
    /// Keeps one icon per element id. On add, an element with no texture (TexId &lt;= 0) is skipped
    /// and an existing id only updates its count; on remove, the first match is freed.
    /// </summary>
    void OnElemModify(ElemImplement elem,bool add)
    {
        if (add)
        {
            if (elem.TexId <= 0)
            {
                return;
            }
            if (skillElemList.Count > 0)
            {
                for (int i = 0; i < skillElemList.Count; i++)
                {
                    if (skillElemList[i].iElemId == elem.iAffairRefid)
                    {
                        skillElemList[i].ModifyCount(elem.OverlayTime);
                        return;
                    }
                }
            }
            UISkillElemItem item = new UISkillElemItem(skillElemLayout.AddItem().transform);
            item.InitAttr(elem.iAffairRefid, Resource.GetResourceName(elem.TexId), elem.OverlayTime);
            skillElemList.Add(item);
        }
        else
        {
            if (skillElemList.Count > 0)
            {
                for (int i = 0; i < skillElemList.Count; i++)
                {
                    if (skillElemList[i].iElemId == elem.iAffairRefid)
                    {
                        skillElemList[i].Free();
                        skillElemList.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Potion icons share skillElemList with element icons, keyed by template id. A duplicate add
    /// is ignored, the count is -1, and isPotionElem keeps them through EndBattle.
    /// </summary>
    void OnPotionModify(bool add, Props prop)
    {
        if (add)
        {
            if (skillElemList.Count > 0)
            {
                for (int i = 0; i < skillElemList.Count; i++)
                {
                    if (skillElemList[i].iElemId == prop.iTempleteId)
                    {
                        return;
                    }
                }
            }
            UISkillElemItem item = new UISkillElemItem(skillElemLayout.AddItem().transform);
            item.isPotionElem = true;
            item.InitAttr(prop.iTempleteId, prop.strIcon,-1);
            skillElemList.Add(item);
        }
        else
        {
            if (skillElemList.Count > 0)
            {
                for (int i = 0; i < skillElemList.Count; i++)
                {
                    if (skillElemList[i].iElemId == prop.iTempleteId)
                    {
                        skillElemList[i].Free();
                        skillElemList.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }
    public void ModifyLayerName(int layer_index, string name)
    {
        // The free-diamond controls can only appear on layer index 0.
        isRightLayer = layer_index == 0;
        CheckFreeDiamondStatus();
        txt_layerName.text = name;
    }
    
    /// <summary>
    /// Needs the constructor's widgets. It builds the equip slots from the saved template list, the
    /// skill bar and the mission panel, and brings the free-diamond countdown up to date.
    /// </summary>
    public void InitAttr()
    {
        playerMainAttrItem.InitAttr(PlayerManager.currPlayerFightAttr);
        PlayerManager.currPlayerFightAttr.onElemModify = OnElemModify;
        canEquipPropsItem.InitAttr();
        canEquipPropsItem.onAddConsumable = OnAddConsumable;
        int iMaxCount = equipPropsLayout.AllItem.Length;
        // One slot per child of the Equip_Props layout, whatever the length of the saved template
        // list.
        currEquipProps = new UIEquipPropItem[iMaxCount];
        int[] templates = PropsManager.GetCurrEquipPropList();
        for (int i = 0; i < equipPropsLayout.AllItem.Length; i++)
        {
            currEquipProps[i] = new UIEquipPropItem(uiLayout, equipPropsLayout.AllItem[i].transform,true);
            // Slots past the end of the saved list, or with a template of 0 or less, are shown as
            // unused.
            if (templates.Length <= i || templates[i] <= 0)
            {
                currEquipProps[i].Nonuse();
            }
            else
            {
                UICanEquipPropsItem.Consumable consumable = canEquipPropsItem.GetConsumable(templates[i]);
                if (consumable == null)
                {
                    consumable = new UICanEquipPropsItem.Consumable(PropsManager.CreateProps(templates[i], 0, false),0);
                }
                SetCurrEquipProps(currEquipProps[i], consumable);
            }
        }
        canEquipPropsItem.Enable = false;
        togPropsFlag.isOn = false;

        // 技能栏: 已学的主动技能 (普攻在第 0 位), 消耗型技能在道具栏
        List<SkillItem> skills = PlayerManager.CurrSkillList;
        for (int i = 0; i < skills.Count; i++)
        {
            // Skipped: skills with negative iState, skills outside the Primary category, and
            // Consumable skills.
            if (skills[i].iState < 0 || skills[i].bigType != ESkillCategory.Primary || skills[i].smallType == ESkillCategory.Consumable)
            {
                continue;
            }
            UISkillDataItem skillItem = new UISkillDataItem(uiLayout, skillDataLayout.AddItem().transform, skills[i]);
            // Index is the position in CurrSkillList, not on the bar, because OnLocalPlayAttack
            // matches skill_pos against it.
            skillItem.Index = i;
            skillDataList.Add(skillItem);
        }
        MySceneManager.sceneCore.localPlayAttackDelegate = OnLocalPlayAttack;
        
        missionInfoItem.Init(RewardManager.allMission);
        // With EOpen and this time stamp, UpdateMissionStatus closes the panel MISSION_SHOW_TIME
        // (3 s) after init.
        missionAutoClose = true;
        mission_status = EState.EOpen;
        fMissionStartTime = Time.time;

        dragDropController.ModifyArea();

        Control.playerManager.onSpecialMedicine = OnPotionModify;

        if (SurplusRefreshTime > 0)
        {
            // Subtracts game time that passed while the HUD was not ticking the countdown (since
            // LoadRecord or Free).
            SurplusRefreshTime -= Time.time - fLastRecordTime;
            if (SurplusRefreshTime <= 0)
            {
                SurplusRefreshTime = -1;
            }
        }
        CheckFreeDiamondStatus();
    }

    public void RefreshFreeDiamond()
    {
        SurplusRefreshTime = REFRESH_TIME;
        CheckFreeDiamondStatus();
    }

    /// <summary>
    /// Both controls are hidden first, so when there is no video ad or the layer is not index 0,
    /// nothing is shown. Otherwise it shows either the button (countdown finished) or the countdown
    /// text.
    /// </summary>
    public void CheckFreeDiamondStatus()
    {
        refresh_diamond.gameObject.SetActive(false);
        btnFreeDiamond.gameObject.SetActive(false);
        if (!GpDeviceInterface.existVideoAd || !isRightLayer)
        {
            return;
        }

        if (SurplusRefreshTime <= 0)
        {
            SurplusRefreshTime = -1;
            txt_shuaxindaojishi.text = string.Empty;
            refresh_diamond.gameObject.SetActive(false);
            btnFreeDiamond.gameObject.SetActive(true);
        }
        else
        {
            txt_shuaxindaojishi.text = Utils.GetTimeFormat(SurplusRefreshTime, 1);
            refresh_diamond.gameObject.SetActive(true);
            btnFreeDiamond.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Example: with RandomValue 1000, setting 300 stores 1300 and reading gives 300 again; the
    /// sentinel -1 is stored as 999.
    /// </summary>
    public static float SurplusRefreshTime
    {
        get { return fSurplusRefreshTime - RandomValue; }
        set { fSurplusRefreshTime = value + RandomValue; }
    }

    public void InitMiniMapInfo(bool ok)
    {
        txt_layerName.gameObject.SetActive(ok);
        img_minimap_bg.gameObject.SetActive(ok);
        minimap.gameObject.SetActive(ok);
        if (ok)
        {
            SceneLayout.InitDrawArea(uiLayout.Canvas, minimap.GetComponent<RectTransform>(), null, true);
        }
    }

    /// <summary>
    /// True while any overlay is open: monster info, fight info, the prop panel or the
    /// special-skill bar.
    /// </summary>
    public bool HadOpenInfoItem()
    {
        return monsterInfoItem.Enable || fightInfoItem.Enable || canEquipPropsItem.Enable || special_module.gameObject.activeSelf;
    }

    public void OpenMonsterInfo(DomeUnitCore unit)
    {
        monsterInfoItem.Enable = true;
        // Action counts this down on each mouse-up and closes the panel only below 0. The opening
        // release takes it to 0, and the next release outside closes it.
        iOpenMonsterInfoItemFrame = 1;
        monsterInfoItem.InitAttr(unit);
        Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, 127.ToString(), null);
    }

    public void OpenFightInfo(DomeUnitCore unit)
    {
        fightInfoItem.Enable = true;
        fightInfoItem.InitAttr(unit);
        Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, 126.ToString(), null);
    }

    /// <summary>
    /// Does nothing unless the fight panel is open. It then frees all element icons, but potion
    /// icons remain.
    /// </summary>
    public void EndBattle()
    {
        if (!fightInfoItem.Enable)
        {
            return;
        }
        
        fightInfoItem.Free();
        fightInfoItem.Enable = false;
        if (skillElemList.Count > 0)
        {
            // Collects the items first and removes them afterwards, so that indices do not shift
            // while the list is being scanned.
            List<UISkillElemItem> removelist = new List<UISkillElemItem>();
            for (int i = 0; i < skillElemList.Count; i++)
            {
                if (skillElemList[i].isPotionElem)
                {
                    continue;
                }
                skillElemList[i].Free();
                removelist.Add(skillElemList[i]);
            }
            for (int i = 0; i < removelist.Count; i++)
            {
                skillElemList.Remove(removelist[i]);
            }
            removelist.Clear();
        }
    }

    /// <summary>
    /// Resets the mission panel to its open X, releases the child widgets, and stamps
    /// fLastRecordTime so that InitAttr can subtract the time spent inactive from the countdown.
    /// </summary>
    public override void Free()
    {
        missionInfoItem.PosX = fMissionOrigionX;
        togMissionFlag.isOn = false;
        if (skillElemList.Count > 0)
        {
            for (int i = 0; i < skillElemList.Count; i++)
            {
                skillElemList[i].Free();
            }
        }
        skillElemList.Clear();
        for (int i = 0; i < skillDataList.Count; i++)
        {
            skillDataList[i].Free();
        }
        skillDataList.Clear();
        canEquipPropsItem.Free();
        playerMainAttrItem.Free();
        missionInfoItem.Free();
        fLastRecordTime = Time.time;
    }

    #region Equip Props

    /// <summary>
    /// Toggle on slides the prop panel up by its Height, toggle off slides it down by Height, both
    /// from the current Y. The toggle stays disabled until the slide ends.
    /// </summary>
    void OnTogPropsChanged(bool ok)
    {
        if (ok == true)
        {
            canEquipPropsItem.Enable = true;
            equip_prop_status = EState.EOpening;
            fStartY = canEquipPropsItem.PosY;
            fEnnY = fStartY + canEquipPropsItem.Height;
            fStartTime = Time.time;
        }
        else
        {
            equip_prop_status = EState.ECloseing;
            fStartY = canEquipPropsItem.PosY;
            fEnnY = fStartY - canEquipPropsItem.Height;
            fStartTime = Time.time;
        }
        togPropsFlag.enabled = false;
    }

    /// <summary>
    /// Called by Action. In EOpen it checks the auto-close timer; while sliding it interpolates X
    /// and, when the slide ends, settles the state and delivers any queued mission completion.
    /// </summary>
    public void UpdateMissionStatus()
    {
        missionInfoItem.Action();
        switch (mission_status)
        {
            case EState.EOpen:
                {
                    if (missionAutoClose && Time.time - fMissionStartTime >= MISSION_SHOW_TIME)
                    {
                        missionAutoClose = false;
                        togMissionFlag.isOn = true;
                    }
                }
                break;
            case EState.EOpening:
            case EState.ECloseing:
                {
                    // Fraction of the 1 s slide, e.g. 0.4 s after the start gives 0.4, so the
                    // panel is 40% of the way from fMissionStartX to fMissionEndX.
                    per = (Time.time - fMissionStartTime) / MISSION_MOVE_TIME;
                    if (per >= 1)
                    {
                        if (mission_status == EState.ECloseing)
                        {
                            missionInfoItem.Enable = false;
                            mission_status = EState.EClose;
                        }
                        else
                        {
                            mission_status = EState.EOpen;
                            // Delivers the completion that OnMissionCompleted queued while the
                            // panel was hidden.
                            if (completedTask != null)
                            {
                                missionInfoItem.OnMissionCompleted(completedTask, newTask);
                                completedTask = null;
                            }
                        }
                        togMissionFlag.gameObject.SetActive(true);
                        togMissionFlag.enabled = true;
                        missionInfoItem.PosX = fMissionEndX;
                        // Restarting the timer here makes the 3 s auto-close count from the end of
                        // the opening slide.
                        fMissionStartTime = Time.time;
                    }
                    else
                    {
                        missionInfoItem.PosX = Mathf.Lerp(fMissionStartX, fMissionEndX, per);
                    }
                }
                break;
        }
    }

    void UpdateEquipPropStatus()
    {
        switch (equip_prop_status)
        {
            case EState.EOpening:
            case EState.ECloseing:
                {
                    per = (Time.time - fStartTime) / MOVE_TIME;
                    if (per >= 0)
                    {
                        if (equip_prop_status == EState.ECloseing)
                        {
                            canEquipPropsItem.Enable = false;
                            equip_prop_status = EState.EClose;
                        }
                        else
                        {
                            equip_prop_status = EState.EOpen;                            
                        }
                        togPropsFlag.enabled = true;
                        // Leaves the panel at the end Y, one Height from where the slide began.
                        canEquipPropsItem.PosY = fEnnY;
                    }
                    else
                    {
                        canEquipPropsItem.PosY = Mathf.Lerp(fStartY, fEnnY, per);
                    }
                }
                break;
        }
        // While the prop panel is fully open, a mouse-up outside its rect closes it through the
        // toggle.
        if (canEquipPropsItem.Enable && equip_prop_status == EState.EOpen)
        {
            if (Control.inputManager.GetMouseButtonUp(0))
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(canEquipPropsItem.RectTrans, Control.inputManager.MousePosition))
                {
                    togPropsFlag.isOn = false;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Active only while curr_special_elem_id &gt;= 0 (see OnSpecialElem). A mouse-up is raycast
    /// onto the scene and the hit's nav node is used as the target.
    /// </summary>
    void UpdataSpecialElem()
    {
        if (curr_special_elem_id >= 0)
        {
            if (Control.inputManager.GetMouseButtonUp(0))
            {
                // Skips the mouse-up that belongs to a GUI button (e.g. cancel) and clears the
                // flag for the next tap.
                if (MySceneManager.isTouchGUIButton)
                {
                    MySceneManager.isTouchGUIButton = false;
                    return;
                }
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, float.PositiveInfinity, touch_hit_layer))
                {
                    NavNode node = MySceneManager.currSceneLayout.GetNavNodeInPos(hit.point);
                    if (node == null)
                    {
                        return;
                    }
                    switch (curr_special_elem_id)
                    {
                        case MySceneManager.OPEN_CHEST:
                            {
                                if (node.Trigger != null && node.Trigger is ChestsTrigger)
                                {
                                    node.Trigger.OnTrigger(node.unitCore);
                                    // Energy is deducted only after a valid target; then
                                    // special-skill mode is left.
                                    PlayerManager.currPlayerFightAttr.ChangeAttribute(EnumAttrType.iCurEnergy,-elem_comsume,false);
                                    OnSpecialElem(-1, 0, string.Empty);
                                }
                                else
                                {
                                    // A non-chest node keeps the mode active so the player can
                                    // pick again.
                                    Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new NormalPromptMsg(S._("请选择一个宝箱"), Color.red,false));
                                }
                            }
                            break;
                        case MySceneManager.ASSIGN_TRANSFER://瞬移符
                            {
                                // Only a node in the EBlank state is accepted as a teleport
                                // target.
                                if (node.State == ENodeStatus.EBlank)
                                {
                                    Control.mySceneManager.FadeInOut(false);
                                    PlayerManager.currPlayerPos.CurrPosition = node.pos;
                                    Control.mySceneManager.FadeInOut(true);

                                    PlayerManager.currPlayerFightAttr.ChangeAttribute(EnumAttrType.iCurEnergy,-elem_comsume, false);
                                    OnSpecialElem(-1, 0, string.Empty);

                                }
                                else
                                {
                                    Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new NormalPromptMsg(S._("请选择一个合法的位置"), Color.red, false));
                                }
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the cooldown display of the skill whose Index equals skill_pos; cold is in
    /// milliseconds, e.g. 1500 becomes 1.5 s. A cooldown of 0 or less is ignored.
    /// </summary>
    void OnLocalPlayAttack(int skill_pos, int state, int cold)
    {
        for (int i = 0; i < skillDataList.Count; i++)
        {
            if (skillDataList[i].Index == skill_pos && cold > 0)
            {
                skillDataList[i].SetCold(cold * 0.001f, state);
            }
        }
    }

    /// <summary>
    /// Per-frame driver. Order: mission slide, skill cooldowns, prop slide, free-diamond countdown,
    /// monster-panel tap-out, and then either the fight panel or special-skill targeting.
    /// </summary>
    public override void Action()
    {
        UpdateMissionStatus();
        for (int i = 0; i < skillDataList.Count; i++)
        {
            skillDataList[i].Action();
        }
        UpdateEquipPropStatus();
        // -1 is the "no countdown" sentinel; any other value is ticked down by frame time until it
        // reaches 0, then shown as available.
        if (SurplusRefreshTime != -1)
        {
            SurplusRefreshTime -= Time.deltaTime;
            txt_shuaxindaojishi.text = Utils.GetTimeFormat(SurplusRefreshTime, 2);
            if (SurplusRefreshTime <= 0)
            {
                SurplusRefreshTime = -1;
                CheckFreeDiamondStatus();
            }
        }

        if (monsterInfoItem.Enable)
        {            
            if (Control.inputManager.GetMouseButtonUp(0))
            {
                iOpenMonsterInfoItemFrame--;
                if (iOpenMonsterInfoItemFrame < 0)
                {
                    // Releases inside the panel's rect leave it open.
                    if (!RectTransformUtility.RectangleContainsScreenPoint(monsterInfoItem.RectTrans, Control.inputManager.MousePosition))
                    {
                        monsterInfoItem.Free();
                        monsterInfoItem.Enable = false;
                    }
                }
            }
        }

        if (fightInfoItem.Enable)
        {
            fightInfoItem.Action();
        }
        else
        {
            // Map targeting for special skills runs only while the fight panel is closed.
            UpdataSpecialElem();
        }
    }

    /// <summary>
    /// Static entry for entering (id &gt; 0) or leaving (-1) special-skill mode, storing the energy
    /// cost and the text; it needs the constructor to have set the static widgets.
    /// </summary>
    public static void OnSpecialElem(int id, int energy,string des)
    {
        curr_special_elem_id = id;
        elem_comsume = energy;
        txt_special_skill_des.text = des;
        special_module.gameObject.SetActive(id > 0);

        if (id > 0)
        {
            // Closes the fully open prop panel so it does not cover the map while a target is
            // picked.
            if (canEquipPropsItem.Enable && equip_prop_status == EState.EOpen)
            {
                togPropsFlag.isOn = false;
            }
        }
    }

    #region 拖拽
    /// <summary>
    /// Accepts only drags that start in the drag area; canEquipPropsItem fills dragProps and
    /// decides whether the drag begins.
    /// </summary>
    bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, int pos, Transform clickTrans)
    {
        if (pos != DragDropController.DRAG_AREA)
        {
            return false;
        }
        iDragIndex = index;

        return canEquipPropsItem.OnBeginDrag(ref m_DraggingIcon, index, ref dragProps);
    }	       

	/// <summary>
	/// A drop in the drop area puts the dragged consumable into slot index and saves it. Any other
	/// slot holding the same template is cleared, so a template appears in only one slot.
	/// </summary>
	void OnDrop(int index, int pos)
    {
        if (iDragIndex < 0)
            return;

        if (pos != DragDropController.DROP_AREA)
        {
            return;
        }

        SetCurrEquipProps(currEquipProps[index], dragProps);
        PropsManager.SetCurrEquipPropList(index, dragProps.iTemplate);
        for (int i = 0; i < currEquipProps.Length; i++)
        {
            if (i == index)
            {
                continue;
            }
            if (currEquipProps[i].iTemplate == dragProps.iTemplate)
            {
                currEquipProps[i].Nonuse();
                PropsManager.SetCurrEquipPropList(i, 0);
                // Stops at the first duplicate, since earlier drops already keep at most one other
                // copy.
                break;
            }
        }
        Control.audioManager.PlaySound("ui/yx_tuozhuai", 0f, 0f);
    }

    void OnAddConsumable(UICanEquipPropsItem.Consumable consumable)
    {
        if (currEquipProps == null)
            return;

        for (int i = 0; i < currEquipProps.Length; i++)
        {
            if (currEquipProps[i].iTemplate == consumable.iTemplate
                && currEquipProps[i].iCount == 0)
            {
                SetCurrEquipProps(currEquipProps[i], consumable);
                break;
            }
        }
    }

    void SetCurrEquipProps(UIEquipPropItem bagItem, UICanEquipPropsItem.Consumable consumable)
    {
        // Unsubscribes from the previous consumable so that its count changes no longer update
        // this slot.
        if (bagItem.currConsumbale != null)
        {
            bagItem.currConsumbale.onValueChange -= bagItem.SetNumber;
            bagItem.currConsumbale = null;
        }
        bagItem.currConsumbale = consumable;
        bagItem.iTemplate = consumable.iTemplate;
        bagItem.iCount = consumable.Count;
        bagItem.Type = consumable.Type;
        bagItem.iAffectValue = consumable.Value;
        bagItem.Active();
        bagItem.SetIcon(consumable.icon);
        bagItem.SetNumber(consumable.Count);
        // Keeps the slot's number in step with the consumable's count from now on.
        bagItem.currConsumbale.onValueChange += bagItem.SetNumber;

        bagItem.AddOnClickListen(delegate { UIEquipPropItem.HandleUseEquipProp(bagItem); });
    }

    #endregion
}
