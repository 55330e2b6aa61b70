/*
 * Builds and drives the in-game HUD and several smaller panels. MainGUI keeps one of two static
 * info panels alive depending on PlayerManager.IsInFuben, creating it in Open and freeing it in
 * Close, while Action advances floating battle prompts and gained-prop icons that are loaded
 * asynchronously and dropped once done. Its buttons and GUIEvent open other GUIs through
 * Control.guiManager. MapGUI is opened from MainGUI after the minimap is switched off, and it
 * switches the minimap back on when a click outside its frame closes it. MissionCompletedTipsGUI
 * shows completion banners one at a time, queuing extras for three seconds each, and
 * UIAchievementItem fills a scroller with UIAchiveAttrItem rows on demand, each row building
 * UIMissionAwardItem icons for its rewards. Init must run before Open or Action, since it creates
 * the lists and looks up the widgets those methods use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ComponentEngine;

public class MainGUI : IGUI
{
    /// <summary>
    /// Handled in GUIEvent as the retreat-from-battle action, and also passed as the first argument
    /// to StartChapter by event 0.
    /// </summary>
    public const int EVENT_FLEE = 101;
    public const int EVENT_OPEN_PackageGUI = 102;       //打开背包
    public const int EVENT_OPEN_StoreGUI = 103;         //打开商店
    public const int EVENT_OPEN_ArchiveGUI = 104;       //打开档案
    public const int EVENT_OPEN_StrengthenGUI = 105;    //打开强化
    public const int EVENT_OPEN_ReformGUI = 106;        //打开改装
    public const int EVENT_FREE_DIAMOND = 107;          //免费领取钻石
    public const int EVENT_MORE_GAME = 108;             //更多游戏
    public const int EVENT_MORE_MapGUI = 109;           //查看地图
    public const int EVENT_OPEN_InventoryGUI = 110;     //打开装备库 
    public const int EVENT_OPEN_PotionStoreGUI = 111;   //打开药剂 
    public const int EVENT_OPEN_EquipStoreGUI = 112;    //打开装备回收
    public const int EVENT_OPEN_RewardGUI = 113;        //打开奖励界面

    public const int ARCHIVE_ANGLE_Y = 180;

    /// <summary>
    /// Read only in Init, where it shows or hides the input field and the three assist buttons, so
    /// changing it later does not affect a MainGUI that is already initialised.
    /// </summary>
    public static bool EnableAssist = false;

    /// <summary>
    /// Static, so these are shared by every MainGUI instance. Open creates the one that matches
    /// PlayerManager.IsInFuben, and Close frees and nulls the one that matches the mode at the time
    /// Close runs.
    /// </summary>
    static UISceneInfoItem sceneInfoItem;
    static UIFubenInfoItem fubenInfoItem;
    public static GameObject player;//用于英雄头顶提示

    public static string AdAwardDiamond;

    List<UIBattlePromptItem> unitPromptList;         // 飘字提示队列
    List<UIBattlePromptItem> toRemovePromptList;     // 移除队列
    /// <summary>
    /// Follows the same pattern as the prompt lists: AppendGainProp adds to it when the layout
    /// finishes loading, and Action advances, frees and removes finished entries.
    /// </summary>
    List<UIGainPropItem> gainPropList;
    List<UIGainPropItem> toRemoveGainList;

    UnityEngine.UI.Button btn_package;
    UnityEngine.UI.Button btn_next_layer;
    UnityEngine.UI.Button btn_open_ui;
    UnityEngine.UI.Button btn_get_prop;
    UnityEngine.UI.InputField input_field;
    UnityEngine.UI.Image img_package_tanhao;
    UnityEngine.UI.Image img_mark;
    /// <summary>
    /// Installed as BuildTrigger.buildTrigger in Init. It is ignored outside the game loop, when
    /// fewer than two parameters arrive, or when the scene panel is disabled. parms[0] is unboxed
    /// as int and parms[1] as bool, so other types throw InvalidCastException.
    /// </summary>
    public void SceneBuildTrigger(object[] parms)
    {
        if (Control.gameStatus != Control.STATUS_GAMELOOP) return;
        if (parms == null || parms.Length < 2 || !sceneInfoItem.Enable) return;
        sceneInfoItem.SceneBuildTrigger((int)parms[0], (bool)parms[1]);
    }

    #region Override Fucntion
    /// <summary>
    /// Runs every frame. Prompt and gain items keep animating even while another GUI has focus, but
    /// the info panels update only while this GUI is focused.
    /// </summary>
    public override void Action()
    {
        if (gameObject == null) return;

        // Each item is advanced one step. A finished item is freed at once but only queued for
        // removal, so the list is not changed while this loop indexes it.
        for (int m = 0; m < unitPromptList.Count; m++)
        {
            unitPromptList[m].Action();
            if (unitPromptList[m].IsDone)
            {
                unitPromptList[m].Free();
                toRemovePromptList.Add(unitPromptList[m]);
            }
        }

        // Finished items are removed after the loop so the indices above stay valid. Remove drops
        // the first matching reference, and the queue is cleared for the next frame.
        if (toRemovePromptList.Count > 0)
        {
            for (int r = 0; r < toRemovePromptList.Count; r++)
            {
                unitPromptList.Remove(toRemovePromptList[r]);
            }
            toRemovePromptList.Clear();
        }

        for (int m = 0; m < gainPropList.Count; m++)
        {
            gainPropList[m].Action();
            if (gainPropList[m].IsDone)
            {
                gainPropList[m].Free();
                toRemoveGainList.Add(gainPropList[m]);
            }
        }

        if (toRemoveGainList.Count > 0)
        {
            for (int r = 0; r < toRemoveGainList.Count; r++)
            {
                gainPropList.Remove(toRemoveGainList[r]);
            }
            toRemoveGainList.Clear();
        }

        // Everything below is skipped while unfocused, so the scene and dungeon panels freeze
        // while another GUI is on top.
        if (!isFocus) return;

        if (fubenInfoItem != null)
        {
            fubenInfoItem.Action();
        }

        if (sceneInfoItem != null)
        {
            sceneInfoItem.Action();
        }
    }

    /// <summary>
    /// Chooses the panel from PlayerManager.IsInFuben. The scene panel is rebuilt on every Open.
    /// The fuben panel is built, and InitAttr run on it, only when none exists yet, so a surviving
    /// fuben panel keeps its state.
    /// </summary>
    public override void Open()
    {
        base.Open();

        if (!PlayerManager.IsInFuben)
        {
            sceneInfoItem = new UISceneInfoItem(this, trans.FindChild("SceneInfo"));
            sceneInfoItem.Enable = true;
        }
        else
        {
            if (fubenInfoItem == null)
            {
                fubenInfoItem = new UIFubenInfoItem(this, trans.FindChild("FubenInfo"));
                fubenInfoItem.Enable = true;
                fubenInfoItem.InitAttr();
            }
        }

        // The overlay image is shown only inside a fuben, and the package badge follows the
        // record's stat-point flag.
        img_mark.enabled = PlayerManager.IsInFuben;
        btn_package.gameObject.SetActive(true);
        img_package_tanhao.enabled = PlayerManager.currRecord.toShowGetStatpoint;                                        //全局UI   ：背包提示
        // Taking focus here lets Action start updating the info panels on the next frame.
        SetFoucs(true);

        Control.playerManager.CheckCurrPotition();
    }

    public void RefreshFreeDiamond()
    {
        if (fubenInfoItem != null)
        {
            fubenInfoItem.RefreshFreeDiamond();
        }
    }

    public void ModifyStoreAwardState()
    {
        if (sceneInfoItem != null)
        {
            sceneInfoItem.ModifyStoreAwardState();
        }
    }

    public void SetSceneCameraAngleY(int angle)
    {
        if (sceneInfoItem == null) return;
        sceneInfoItem.SetCameraAngleY(angle);
    }

    public void EndBattle()
    {
        if (fubenInfoItem != null)
        {
            fubenInfoItem.EndBattle();
        }
    }

    /// <summary>
    /// Passing true hides the panel for the current mode together with the package button and
    /// badge, and passing false shows them again. It does nothing when the GUI is closed, and it
    /// expects Open to have created the panel for the current mode.
    /// </summary>
    public void Hide(bool ok)
    {
        if (!isOpen) return;

        if (PlayerManager.IsInFuben)
        {
            fubenInfoItem.Enable = !ok;
        }
        else
        {
            sceneInfoItem.Enable = !ok;
        }
        btn_package.gameObject.SetActive(!ok);                                  //全局UI   ：背包按钮
        // The badge can only be on when the HUD is shown and the record still flags unspent stat
        // points.
        img_package_tanhao.enabled = !ok && PlayerManager.currRecord.toShowGetStatpoint;    //全局UI   ：背包提示
    }

    public void HideMissionInfo()
    {
        if (fubenInfoItem != null)
        {
            fubenInfoItem.HideMissionInfo();
        }
    }

    /// <summary>
    /// Renames the layer and then rebuilds the minimap with true, the same flag MapGUI uses when it
    /// restores the minimap.
    /// </summary>
    public void ModifyLayerInfo(int layer_index, string name)
    {
        if (fubenInfoItem != null)
        {
            fubenInfoItem.ModifyLayerName(layer_index, name);
            fubenInfoItem.InitMiniMapInfo(true);
        }
    }

    public void InitMiniMapInfo(bool ok)
    {
        if (fubenInfoItem != null)
        {
            fubenInfoItem.InitMiniMapInfo(ok);
        }
    }

    /// <summary>
    /// Returns false outside a fuben or when no fuben panel exists. GUIEvent uses it to block the
    /// package while the panel reports an open info item.
    /// </summary>
    public bool HadOpenFubenInfo()
    {
        if (!PlayerManager.IsInFuben) return false;
        if (fubenInfoItem == null) return false;
        return fubenInfoItem.HadOpenInfoItem();
    }

    /// <summary>
    /// Outside a fuben, the scene panel only rechecks mission state and ignores both arguments.
    /// Inside a fuben, both the finished and the next mission are forwarded when the panel exists.
    /// </summary>
    public void OnMissionModify(BaseMission mission, BaseMission new_mission)
    {
        if (!PlayerManager.IsInFuben)
        {
            sceneInfoItem.CheckMissionState();
        }
        else
        {
            if (fubenInfoItem == null) return;
            fubenInfoItem.OnMissionCompleted(mission, new_mission);
        }
    }

    /// <summary>
    /// Does nothing while Hide(true) has disabled the fuben panel. Like OpenFightInfo below, it
    /// requires the fuben panel to exist.
    /// </summary>
    public void OpenMonsterInfo(DomeUnitCore unit)
    {
        if (!fubenInfoItem.Enable)
            return;

        fubenInfoItem.OpenMonsterInfo(unit);
    }

    public void OpenFightInfo(DomeUnitCore unit)
    {
        if (!fubenInfoItem.Enable)
            return;

        fubenInfoItem.OpenFightInfo(unit);
    }

    /// <summary>
    /// Repeated calls are no-ops because of the isOpen check. The panel for the current mode is
    /// freed and nulled so the next Open builds a fresh one, and all floating prompts are freed and
    /// cleared.
    /// </summary>
    public override void Close()
    {
        if (!isOpen) return;

        if (PlayerManager.IsInFuben)
        {
            fubenInfoItem.Free();
            fubenInfoItem.Enable = false;
            fubenInfoItem = null;
        }
        else
        {
            sceneInfoItem.Free();
            sceneInfoItem.Enable = false;
            sceneInfoItem = null;
        }

        for (int m = 0; m < unitPromptList.Count; m++)
        {
            unitPromptList[m].Free();
        }
        unitPromptList.Clear();

        btn_package.gameObject.SetActive(false);                    //全局UI   ：背包提示
        img_package_tanhao.enabled = false;
        img_mark.enabled = false;

        // Cleared last, after all teardown, and it makes later Close and Hide calls return early.
        isOpen = false;
    }

    /// <summary>
    /// Reads the Button component's enabled flag, which is separate from the GameObject active
    /// state that Hide and Close set.
    /// </summary>
    public void CheckStatpointState()
    {
        img_package_tanhao.enabled = btn_package.enabled && PlayerManager.currRecord.toShowGetStatpoint;
    }

    /// <summary>
    /// The click sound plays before the guide check, so it sounds even when an active guide
    /// swallows the event.
    /// </summary>
    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");

        if (Control.myGuideManager.IsGuiding)
        {
            return;
        }

        switch (eventType)
        {
            // Starts a chapter using the flee event id 101 and 0 as arguments.
            case 0:    
                Control.chapterManager.StartChapter(EVENT_FLEE, 0);
                break;

            case EVENT_OPEN_PackageGUI: 

                // The package stays closed while a fuben info item is open. Otherwise the player
                // unit is put on standby before the package GUI opens.
                if (HadOpenFubenInfo()) return;

                PlayerManager.currPlayerUnit.StandBy();
                Control.guiManager.OpenGUI(new PackageGUI(false));
                break;

            case EVENT_OPEN_StoreGUI:   
                
                Control.guiManager.OpenGUI(new StoreGUI());
                break;

            case EVENT_OPEN_ReformGUI:  
                
                Control.guiManager.OpenGUI(new ReformGUI());
                break;

            case EVENT_OPEN_StrengthenGUI:
   
                Control.guiManager.OpenGUI(new StrengthenGUI());
                break;

            case EVENT_OPEN_ArchiveGUI:
                
                Control.guiManager.OpenGUI(new ArchiveGUI(0));
                break;

            case EVENT_FLEE:
               
                //retirve from battle
                MySceneManager.currSceneLayout.WayToPoint(PlayerManager.currPlayerPos.CurrPosition, SceneLayout.curr_enter_battle_pos);
                // The path back to the battle's entry point is set up from the current position
                // before the battle is exited.
                Control.mySceneManager.ExitBattle();
                break;

            case EVENT_FREE_DIAMOND:
                
                // Passes this GUI's id, GUIDef.GUI_MainGUI set in Init, to the video-ad call.
                GpDeviceInterface.PlayVideoAD(iUiId);

                break;

            case EVENT_MORE_GAME:   
                
                GpDeviceInterface.GoogleShowMoreGame();

                break;

            // The minimap is switched off before MapGUI opens, and MapGUI's close event turns it
            // back on with InitMiniMapInfo(true).
            case EVENT_MORE_MapGUI: 
                
                PlayerManager.currPlayerUnit.StandBy();
                InitMiniMapInfo(false);
                Control.guiManager.OpenGUI(new MapGUI());
                break;

            case EVENT_OPEN_PotionStoreGUI:
                
                Control.guiManager.OpenGUI(new PotionStoreGUI());
                break;

            case EVENT_OPEN_InventoryGUI:   
                
                Control.guiManager.OpenGUI(new InventoryGUI());
                break;

            case EVENT_OPEN_EquipStoreGUI:   
                
                Control.guiManager.OpenGUI(new EquipStoreGUI());
                break;

            case EVENT_OPEN_RewardGUI:       
                
                Control.guiManager.OpenGUI(new RewardGUI());
                break;
        }
    }

    /// <summary>
    /// Builds the prompt lists, binds the buttons and registers the build trigger. Every later
    /// method depends on what is set up here.
    /// </summary>
    public override void Init()
    {
        iUiId = GUIDef.GUI_MainGUI;

        unitPromptList = new List<UIBattlePromptItem>();
        toRemovePromptList = new List<UIBattlePromptItem>();
        gainPropList = new List<UIGainPropItem>();
        toRemoveGainList = new List<UIGainPropItem>();

        btn_package = GameTools.GetComponent<UnityEngine.UI.Button>(trans, "Btn_beibao");
        btn_package.onClick.AddListener(() =>
        {
            // Ignored only when a player unit exists and is dead, so a null player unit still
            // opens the package.
            if(PlayerManager.currPlayerUnit != null && PlayerManager.currPlayerUnit.IsDead) return;

            MySceneManager.isTouchGUIButton = true;
            GUIEvent(EVENT_OPEN_PackageGUI);
        });

        // Assist input is entries separated by '|', each written as two integers separated by a
        // comma. For example, "1001,5|-1||2002,1" calls HandleGetProps(1001, 5, true, "test") and
        // then HandleGetProps(2002, 1, true, "test"). The "-1" and empty entries are skipped.
        btn_get_prop = GameTools.GetComponent<UnityEngine.UI.Button>(trans, "Btn_GetProps");
        btn_get_prop.onClick.AddListener(() =>
        {
            MySceneManager.isTouchGUIButton = true;

            string text = input_field.text;
            if (text == null) return;

            string[] lists = text.Split('|');
            if (lists == null || lists.Length < 1) return;

            for (int m = 0; m < lists.Length; m++)
            {
                if (lists[m] == null || lists[m] == "-1" || lists[m] == string.Empty)
                {
                    continue;
                }

                string[] sub_list = lists[m].Split(',');

                try
                {
                    // A non-numeric part, or an entry with no comma (making sub_list[1] out of
                    // range), throws. The exception is caught and only that entry is skipped, and
                    // exceptions raised inside HandleGetProps are swallowed the same way.
                    PropsManager.HandleGetProps(int.Parse(sub_list[0]), int.Parse(sub_list[1]), true, "test");
                }
                catch (Exception)
                {
                    continue;
                }
            }
        });

        btn_next_layer = GameTools.GetComponent<UnityEngine.UI.Button>(trans, "Btn_GoToNext");
        btn_next_layer.onClick.AddListener(() =>
        {
            MySceneManager.isTouchGUIButton = true;
            Control.chapterManager.GotoNextLayer();
        });

        // The input is parsed as a GUI id. The five listed ids open their GUI, and any other
        // number goes to OnSpecialElem(id, 0). Non-numeric text throws in int.Parse and is
        // silently ignored.
        btn_open_ui = GameTools.GetComponent<UnityEngine.UI.Button>(trans, "Btn_OpenUI");
        btn_open_ui.onClick.AddListener(() =>
        {
            MySceneManager.isTouchGUIButton = true;
            try
            {
                int id = int.Parse(input_field.text);
                switch (id)
                {
                    case GUIDef.GUI_StrengthenGUI:
                        Control.guiManager.OpenGUI(new StrengthenGUI());//强化
                        break;
                    case GUIDef.GUI_EnchantGUI:
                        Control.guiManager.OpenGUI(new EnchantGUI());//附魔
                        break;
                    case GUIDef.GUI_GildGUI:
                        Control.guiManager.OpenGUI(new GildGUI(null));//镶宝
                        break;
                    case GUIDef.GUI_ReformGUI:
                        Control.guiManager.OpenGUI(new ReformGUI());//改装
                        break;
                    case GUIDef.GUI_ReliveGUI:
                        Control.guiManager.OpenGUI(new ReliveGUI(false));//复活界面
                        break;
                    default:
                        Control.mySceneManager.OnSpecialElem(id, 0);//TEST   OnSpecialElem
                        break;
                }
            }
            catch (Exception)
            {
               
            }
        });

        // Looked up after the listeners above are bound. This works because those listeners read
        // input_field only when clicked.
        input_field = GameTools.GetComponent<UnityEngine.UI.InputField>(trans, "InputField");
        input_field.gameObject.SetActive(EnableAssist);
        btn_next_layer.gameObject.SetActive(EnableAssist);
        btn_get_prop.gameObject.SetActive(EnableAssist);
        btn_open_ui.gameObject.SetActive(EnableAssist);

        // The badge is a child of the package button, so it is looked up under the button's
        // transform rather than under trans.
        img_package_tanhao = GameTools.GetComponent<UnityEngine.UI.Image>(btn_package.transform, "Img_tanhao");
        img_package_tanhao.enabled = false;
        img_mark = GameTools.GetComponent<UnityEngine.UI.Image>(trans, "Img_zezhao");
        img_mark.enabled = false;

        // A single static slot, so the MainGUI that ran Init most recently is the one that
        // receives build triggers.
        BuildTrigger.buildTrigger = SceneBuildTrigger;

    }

    /// <summary>
    /// When focus is lost, any special move on the scene panel is reset, but only if that panel
    /// exists and is enabled.
    /// </summary>
    public override void SetFoucs(bool ok)
    {
        base.SetFoucs(ok);

        if (!ok && sceneInfoItem != null && sceneInfoItem.Enable)
        {
            sceneInfoItem.ResetSpecialMove();
        }
    }

    #endregion

    /// <summary>
    /// The unit's name anchor is projected from world to screen space and then to a local point in
    /// this GUI's rect with a null camera. If that conversion fails, no prompt is created.
    /// Otherwise the layout loads asynchronously and the item joins the prompt list inside the
    /// callback.
    /// </summary>
    public void AppendUnitPromptMsg(DomeUnitCore unit, PromptMsg msg)
    {
        if (unit == null) return;

        Vector2 out_point = Vector2.zero;
        Vector3 pos = Vector3.zero;
        unit.Draw.GetNameRect(ref pos);
        pos = Camera.main.WorldToScreenPoint(pos);

        // Only the combat branch changes this. The lambda captures the variable, so the value
        // chosen inside the callback is the one passed to InitAttr.
        EDriections dire = EDriections.ETop;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTrans, pos, null, out out_point))
        {
            Resource.LoadLayout("BattlePromptItem", (ui_obj) => 
            {
                UIBattlePromptItem itemPrompt = new UIBattlePromptItem(ui_obj.transform);

                switch (msg.msgType)
                {
                    case EMsgType.ECombat:
                        
                        // The horizontal target direction is rounded to an integer. For the
                        // player, 1 places the prompt to the right and anything else places it to
                        // the left. Other units are mirrored. For example, x = 0.8 rounds to 1, so
                        // the player's prompt goes right and an enemy's goes left.
                        if (unit.uType == ComponentEngine.EUnitType.EPlayer)
                        {
                            switch (Mathf.RoundToInt(UIFightInfoItem.curr_target_dir.x))
                            {
                                case 1: dire = EDriections.ERight; break;
                                case -1: dire = EDriections.ELeft; break;
                                default: dire = EDriections.ELeft; break;
                            }
                        }
                        else
                        {
                            switch (Mathf.RoundToInt(UIFightInfoItem.curr_target_dir.x))
                            {
                                case 1: dire = EDriections.ELeft; break;
                                case -1: dire = EDriections.ERight; break;
                                default: dire = EDriections.ERight; break;
                            }
                        }

                        itemPrompt.InitAttr(RectTrans, out_point, (CombatPromptMsg)msg, dire);
                        break;
                    // msgType decides which concrete message class the msg is cast to. A
                    // mismatched object would throw InvalidCastException inside the load callback.
                    case EMsgType.ENormal:  itemPrompt.InitAttr(RectTrans, out_point, (NormalPromptMsg)msg); 
                        break;
                    case EMsgType.EMoney:   itemPrompt.InitAttr(RectTrans, out_point, (MoneyPromptMsg)msg); 
                        break;
                }

                unitPromptList.Add(itemPrompt);

            }, AssetEngine.EAssetReleaseOpportunity.EResetScene);
        }
    }

    /// <summary>
    /// The prop is handed to propTipsGUI right away, before the icon layout finishes loading.
    /// name_pos is passed through as given, with none of the projection AppendUnitPromptMsg does.
    /// </summary>
    public void AppendGainProp(Vector3 name_pos, Props msg)
    {
        if (msg == null) return;

        Control.propTipsGUI.SetShowProps(msg);

        Resource.LoadLayout("GainPropItem", (ui_obj) =>
        {
            UIGainPropItem itemPrompt = new UIGainPropItem(ui_obj.transform);
            itemPrompt.InitAttr(RectTrans, name_pos, msg.strIcon);

            gainPropList.Add(itemPrompt);

        }, AssetEngine.EAssetReleaseOpportunity.EResetScene);
    }
}

/// <summary>
/// Map view whose zoom toggle calls SceneLayout.ScaleMap. Passing full = false turns the toggle on
/// during Init.
/// </summary>
public class MapGUI : IGUI
{
    UnityEngine.UI.Toggle btn_ok;
    RectTransform outRect;
    Vector2 clickPos;

    bool full_map;

    public MapGUI(bool full=true)
    {
        full_map = full;
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_MapGUI;

        outRect = GameTools.GetComponent<RectTransform>(trans, "Img_dikuang");

        btn_ok = GameTools.GetComponent<UnityEngine.UI.Toggle>(trans, "Tog_fangda");
        btn_ok.gameObject.SetActive(true);
        // Clearing listeners first keeps a repeated Init from stacking duplicate ScaleMap
        // handlers.
        btn_ok.onValueChanged.RemoveAllListeners();
        btn_ok.onValueChanged.AddListener((ok) =>
        {
           Control.audioManager.PlaySound("ui/yx_anniu");
           SceneLayout.ScaleMap(ok);
        });

        SceneLayout.InitDrawArea(canvas, GameTools.GetComponent<RectTransform>(trans, "Img_dikuang"),
                                 btn_ok.GetComponent<RectTransform>());
        // Setting isOn to true raises onValueChanged when the toggle was off, which plays the
        // click sound and calls ScaleMap(true).
        if (!full_map)
        {
            btn_ok.isOn = true;
        }
    }

    /// <summary>
    /// Event 0 closes the map, restores the minimap that MainGUI switched off, removes untriggered
    /// chest marks and resets full_map.
    /// </summary>
    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");

        switch (eventType)
        {
            case 0:

                Control.guiManager.CloseGUI(iUiId);
                Control.mainGUI.InitMiniMapInfo(true);
                MySceneManager.currSceneLayout.RemoveUnTriggerChestMark();
                full_map = false;
                break;
        }
    }

    /// <summary>
    /// While focused, any left mouse press outside the Img_dikuang frame closes the map through
    /// GUIEvent(0). Presses inside the frame are left to the map.
    /// </summary>
    public override void Action()
    {
        if (gameObject == null) return;

        if (isFocus)
        {
            if (Control.inputManager.GetMouseButtonDown(0))
            {
                clickPos = Control.inputManager.MousePosition;

                if (!RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
                {
                    GUIEvent(0);
                }
            }
        }
    }
}

/// <summary>
/// Banner for completed tasks and achievements. A completion that arrives while a banner is showing
/// waits in a FIFO queue.
/// </summary>
public class MissionCompletedTipsGUI : IGUI
{
    protected struct MissionTips
    {
        public int iType; //1-Task 2-Achievement
        public string strInfo;//描述

        public MissionTips(int type,string info)
        {
            iType = type;
            strInfo = info;
        }
    }

    List<MissionTips> listShowProps;

    /// <summary>
    /// Each banner stays for fDuration seconds. A start time of -1 means no banner is showing, and
    /// the checks compare exactly against that value.
    /// </summary>
    float fDuration = 3f;
    float fStartTime = -1f;

    Transform achievementTrans;
    Transform taskTrans;
    UnityEngine.UI.Text achievement_info;
    UnityEngine.UI.Text task_info;

    public MissionCompletedTipsGUI() : base()
    {
        
    }

    public override void Init()
    {
        listShowProps = new List<MissionTips>();

        achievementTrans = GameTools.GetComponent<Transform>(trans, "AchievementTips");
        taskTrans = GameTools.GetComponent<Transform>(trans, "TaskTips");
        achievement_info = GameTools.GetComponent<UnityEngine.UI.Text>(achievementTrans, "Txt_wanchengchengjiumiaoshu");
        task_info = GameTools.GetComponent<UnityEngine.UI.Text>(taskTrans, "Txt_wanchengrenwumiaoshu");
        taskTrans.gameObject.SetActive(false);
        achievementTrans.gameObject.SetActive(false);
    }

    /// <summary>
    /// Anything that is not a Task is shown as an achievement using strDes. A Task is shown with
    /// its strFubenDes. The new tip waits in the queue if a banner is already showing, and is shown
    /// at once otherwise.
    /// </summary>
    public void OnMissionCompleted(BaseMission mission)
    {
        int type = 2;
        string info = mission.strDes;
        if (mission is Task)
        {
            type = 1;
            info = (mission as Task).strFubenDes;
        }

        if (fStartTime != -1f)
        {
            listShowProps.Add(new MissionTips(type, info));
        }
        else
        {
            SetCompletedTips(type, info);
        }
    }

    /// <summary>
    /// Only one of the two panels is visible at a time. Stamping fStartTime starts the timer that
    /// Action checks.
    /// </summary>
    private void SetCompletedTips(int type, string info)
    {
        if (type == 1)
        {
            taskTrans.gameObject.SetActive(true);
            achievementTrans.gameObject.SetActive(false);
            task_info.text = info;
        }
        else
        {
            taskTrans.gameObject.SetActive(false);
            achievementTrans.gameObject.SetActive(true);
            achievement_info.text = info;
        }
        fStartTime = Time.time;
    }

    /// <summary>
    /// Once the current banner has shown for 3 seconds, the oldest queued tip replaces it and
    /// restarts the timer. With an empty queue, both panels hide and the -1 sentinel returns. Three
    /// completions at t = 0 show at about 0, 3 and 6 seconds and hide at about 9, each switch
    /// happening on the first frame after the limit.
    /// </summary>
    public override void Action()
    {
        if (gameObject == null) return;   

        if (fStartTime != -1f && Time.time - fStartTime >= fDuration)
        {
            if (listShowProps.Count > 0)
            {
                SetCompletedTips(listShowProps[0].iType, listShowProps[0].strInfo);
                listShowProps.RemoveAt(0);
            }
            else
            {
                fStartTime = -1f;
                taskTrans.gameObject.SetActive(false);
                achievementTrans.gameObject.SetActive(false);
            }
        }
    }

    public override void GUIEvent(int eventType)
    {
       
    }

}

/// <summary>
/// Achievement list panel. The scroller calls AddItem and UnUseItem as slots gain or lose content,
/// and achiveAttrItemList tracks the live row wrappers by scroller index.
/// </summary>
public class UIAchievementItem:UIBaseItem
{
    UnityEngine.UI.Text txt_achievement;
    UIMultiScroller uiMultiScroller;

    List<UIAchiveAttrItem> achiveAttrItemList;
    List<AchievementMission> achievementList;
    UIAchiveAttrItem selectedItem;

    public UIAchievementItem(IGUI gui, Transform trans):base(gui, trans)
    {
        txt_achievement = GameTools.GetComponent<UnityEngine.UI.Text>(trans, "Txt_chengjiudianshuzhi");
        txt_achievement.text = PlayerManager.currRecord.Achievement.ToString();

        uiMultiScroller = GameTools.GetComponent<UIMultiScroller>(trans, "AchiveList");

        uiMultiScroller.onAddItem = AddItem;
        uiMultiScroller.onUnUseItem = UnUseItem;

        achiveAttrItemList = new List<UIAchiveAttrItem>();
        achievementList = RewardManager.allAchieveMission;
        if (achievementList != null)
        {
            // When the two states differ and one of them is ECompleted, entries are ordered by the
            // numeric value of their state. All other pairs are ordered by iMissionId, so
            // completed entries are grouped apart from the rest.
            achievementList.Sort((obj1, obj2) =>
            {
                int state1 = (int)obj1.State;
                int state2 = (int)obj2.State;
                if (state1 != state2 && (state1 == (int)MissionStatus.ECompleted || state2 == (int)MissionStatus.ECompleted))
                {
                    return state1.CompareTo(state2);
                }
                else
                {
                    return obj1.iMissionId.CompareTo(obj2.iMissionId);
                }
            });

            for (int m = 0; m < achievementList.Count; m++)
            {
                // One slot is registered per achievement. A slot's index is later used by AddItem
                // to look up achievementList, so the list must not be reordered after this point.
                uiMultiScroller.AddItem(m);
            }
        }
        uiMultiScroller.OnValueChange(Vector2.zero);
    }

    public void ModifyAchievement()
    {
        txt_achievement.text = PlayerManager.currRecord.Achievement.ToString();
    }

    /// <summary>
    /// Finds the row with the given index, frees only its award icons and stops tracking it. The
    /// row's own GameObject is not destroyed here.
    /// </summary>
    private void UnUseItem(int index)
    {
        for (int m = 0; m < achiveAttrItemList.Count; m++)
        {
            if (achiveAttrItemList[m].Index == index)
            {
                achiveAttrItemList[m].FreeAwardItem();
                achiveAttrItemList.RemoveAt(m);
                break;
            }
        }
    }

    /// <summary>
    /// Each callback wraps the slot's transform in a new row. The click callback captures this row
    /// so that selecting it highlights it.
    /// </summary>
    private void AddItem(UIMultiScrollItem item)
    {
        UIAchiveAttrItem achiveItem = new UIAchiveAttrItem(uiLayout,item.trans);
        achiveItem.InitAttr(achievementList[item.Index],()=>
        {
            SelectedItem(achiveItem);
        });
        achiveItem.Index = item.Index;
        achiveAttrItemList.Add(achiveItem);
    }

    /// <summary>
    /// Single selection: the previous row's highlight is turned off before the new row's is turned
    /// on, and passing null just clears the highlight.
    /// </summary>
    private void SelectedItem(UIAchiveAttrItem item)
    {
        if (selectedItem != null)
        {
            selectedItem.SetActive(false);
        }

        selectedItem = item;

        if (selectedItem != null)
        {
            selectedItem.SetActive(true);
        }
    }

    /// <summary>
    /// Frees every tracked row, which destroys its GameObject along with its award icons.
    /// </summary>
    public override void Free()
    {
        for (int m = 0; m < achiveAttrItemList.Count; m++)
        {
            achiveAttrItemList[m].Free();
        }
    }
}

public sealed class UIMissionAwardItem : UIBaseItem
{
    UnityEngine.UI.RawImage rimg_icon;
    UnityEngine.UI.Text txt_chengjiujiangli;
    string strIcon;

    public UIMissionAwardItem(IGUI gui, Transform trans) : base(gui, trans)
    {
        rimg_icon = GameTools.GetComponent<UnityEngine.UI.RawImage>(this.trans, "Rimg_icon");
        txt_chengjiujiangli = GameTools.GetComponent<UnityEngine.UI.Text>(this.trans, "Txt_chengjiujiangli");
        // Placeholder text that InitAttr overwrites with the real count.
        txt_chengjiujiangli.text = "x1000";
    }

    public void InitAttr(string tex, string count)
    {
        strIcon = tex;
        // The icon name is kept so that Free can release the same 60x60 icon.
        rimg_icon.texture = Resource.GetIcon(strIcon, 60, 60);
        txt_chengjiujiangli.text = count;
    }

    /// <summary>
    /// Detaches and destroys the icon object, then releases the icon by the name stored in
    /// InitAttr.
    /// </summary>
    public override void Free()
    {
        trans.SetParent(null);
        UnityEngine.Object.Destroy(gameObject);

        Resource.FreeIcon(strIcon);
    }
}

public sealed class UIAchiveAttrItem : UIBaseItem
{
    UnityEngine.UI.Image img_xuanzhongkuang;
    UnityEngine.UI.Text txt_mingcheng;
    UnityEngine.UI.Text txt_miaoshu;
    UnityEngine.UI.Button btn_selected;
    UnityEngine.UI.Button btn_lingqujiangli;
    UnityEngine.UI.Image img_weiwanchengdikuang;
    UnityEngine.UI.Image img_yiwanchengdikuang;
    UnityEngine.UI.Text txt_yiwancheng;

    UILayoutGroup awardlist;
    List<UIMissionAwardItem> awardItemList;

    AchievementMission currAchievement;

    public UIAchiveAttrItem(IGUI gui, Transform trans) : base(gui, trans)
    {
        img_xuanzhongkuang = GameTools.GetComponent<UnityEngine.UI.Image>(trans, "Img_xuanzhongkuang");
        txt_mingcheng = GameTools.GetComponent<UnityEngine.UI.Text>(trans, "Txt_mingcheng");
        txt_miaoshu = GameTools.GetComponent<UnityEngine.UI.Text>(trans, "Txt_miaoshu");
        btn_selected = GameTools.GetComponent<UnityEngine.UI.Button>(trans, "Btn_selected");

        btn_lingqujiangli = GameTools.GetComponent<UnityEngine.UI.Button>(trans, "Btn_lingqujiangli");
        // Clearing first leaves the claim button with exactly one handler on this row.
        btn_lingqujiangli.onClick.RemoveAllListeners();
        btn_lingqujiangli.onClick.AddListener(() =>
        {
            // Claims the reward, redraws this row from the new state, and refreshes RewardGUI's
            // award state if that GUI is open.
            currAchievement.HandleGetAward(S._("成就奖励"));
            Modify();
            RewardGUI reward = (RewardGUI)Control.guiManager.FindGUI(GUIDef.GUI_RewardGUI);
            if (reward != null)
            {
                reward.MoidfyAwardState();
            }
        });

        img_weiwanchengdikuang = GameTools.GetComponent<UnityEngine.UI.Image>(trans, "Img_jindudikuang");
        img_yiwanchengdikuang = GameTools.GetComponent<UnityEngine.UI.Image>(trans, "Img_yiwanchengdikuang");
        txt_yiwancheng = GameTools.GetComponent<UnityEngine.UI.Text>(trans, "Txt_yiwancheng");

        txt_yiwancheng.text = S._("领取");

        awardlist = GameTools.GetComponent<UILayoutGroup>(trans, "AwardList");
        awardItemList = new List<UIMissionAwardItem>();

        img_xuanzhongkuang.gameObject.SetActive(false);
    }

    public void SetActive(bool ok)
    {
        img_xuanzhongkuang.gameObject.SetActive(ok);
    }

    public void InitAttr(AchievementMission achievement, UnityEngine.Events.UnityAction selected)
    {
        currAchievement = achievement;
        btn_selected.onClick.AddListener(selected);

        Modify();
    }

    /// <summary>
    /// Rebuilds the row: old award icons are cleared, then one icon is added per reward, labelled
    /// "x" plus its stack count (a stack of 5 shows "x5"). The state widgets are then set. Does
    /// nothing without an achievement.
    /// </summary>
    private void Modify()
    {
        if (currAchievement == null)
        {
            return;
        }

        FreeAwardItem();
        txt_mingcheng.text = currAchievement.strName;
        txt_miaoshu.text = currAchievement.strDes;

        for (int m = 0; m < currAchievement.currReward.Length; m++)
        {
            UIMissionAwardItem item = new UIMissionAwardItem(uiLayout, awardlist.AddItem().transform);
            item.InitAttr(currAchievement.currReward[m].strIcon, string.Format("x{0}", currAchievement.currReward[m].iCurrStack));
            awardItemList.Add(item);
        }

        // ECompleted shows the claim button, EHadGetReward shows the done frame with the claimed
        // label, and ENotCompleted shows the progress text. Any other state leaves the widgets as
        // they were.
        switch (currAchievement.State)
        {
            case MissionStatus.ECompleted:
                img_weiwanchengdikuang.gameObject.SetActive(false);
                img_yiwanchengdikuang.gameObject.SetActive(false);
                btn_lingqujiangli.gameObject.SetActive(true);
                txt_yiwancheng.text = S._("领取");
                break;
            case MissionStatus.EHadGetReward:
                img_weiwanchengdikuang.gameObject.SetActive(false);
                btn_lingqujiangli.gameObject.SetActive(false);
                img_yiwanchengdikuang.gameObject.SetActive(true);
                txt_yiwancheng.text = S._("已领取");
                break;
            case MissionStatus.ENotCompleted:
                img_weiwanchengdikuang.gameObject.SetActive(true);
                btn_lingqujiangli.gameObject.SetActive(false);
                img_yiwanchengdikuang.gameObject.SetActive(false);
                txt_yiwancheng.text = currAchievement.Progress;
                break;
            default:

                break;
        }
    }

    /// <summary>
    /// The layout group's items are cleared only when this row is tracking award icons.
    /// </summary>
    public void FreeAwardItem()
    {
        if (awardItemList.Count > 0)
        {
            awardlist.ClearAllItem();
            awardItemList.Clear();
        }
    }

    /// <summary>
    /// Award icons are cleared before the row itself is detached and destroyed.
    /// </summary>
    public override void Free()
    {
        FreeAwardItem();

        trans.SetParent(null);
        UnityEngine.Object.Destroy(gameObject);
    }
}
