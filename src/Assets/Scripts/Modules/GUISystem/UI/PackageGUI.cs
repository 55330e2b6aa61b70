/*
 * Shows a full-screen window with four tabs for equipment, skills, harvest and settings; each
 * tab's content is a panel object built on a named child transform. The toggle group calls
 * OnMenuValueChange, which enables the selected panel, disables the other three and highlights the
 * selected label. Each tab's guide is triggered at most once per opening. In special harvest mode,
 * Open shows only the harvest panel and hides the tabs and the close button. Close frees all four
 * panels and then calls the optional close callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackageGUI : IGUI
{
    public const int EVENT_ONKEY_SELL = 11601;

    /// <summary>
    /// Tab indices as delivered by the toggle group; they also index triger_guide.
    /// </summary>
    const int MENU_EQUIPMENT = 0;
    const int MENU_SKILL = 1;
    const int MENU_HARVEST = 2;
    const int MENU_SETTING = 3;

    OnUIClose onPackageGUIClose;
    UIEquipmentItem equipmentItem;
    UISettingItem settingItem;
    UIHarvestItem harvestItem;
    UISkillItem skillItem;

    Button btn_close;
    UIToggleGroup menuGroup;


    Text txt_equipment;
    Text txt_skill;
    Text txt_harvest;
    Text txt_setting;
    bool isSpecialHarvestUI;
    Image img_tanhao;
    /// <summary>
    /// One flag per tab. Open resets them, so each tab's guide fires once per opening of the
    /// window.
    /// </summary>
    bool[] triger_guide = new bool[4];

    /// <summary>
    /// special_harvest is read in Init and Open; close_event, if given, is called at the end of
    /// Close.
    /// </summary>
    public PackageGUI(bool special_harvest = false, OnUIClose close_event = null)
    {
        isSpecialHarvestUI = special_harvest;
        onPackageGUIClose = close_event;
    }

    /// <summary>
    /// Grey for tabs that are not selected; the selected tab's label is set to white.
    /// </summary>
    static Color txtColor = new Color(0.75f, 0.75f, 0.75f, 1.0f);

    public override void Init()
    {
        iUiId = GUIDef.GUI_PackageGUI;
        isFullScreen = true;

        equipmentItem = new UIEquipmentItem(this, trans.FindChild("EquipmentItem"));
        settingItem = new UISettingItem(this, trans.FindChild("SettingItem"));
        // Only the harvest panel receives the special-mode flag.
        harvestItem = new UIHarvestItem(this, trans.FindChild("HarvestItem"), isSpecialHarvestUI);
        skillItem = new UISkillItem(this, trans.FindChild("SkillItem"));

        menuGroup = GameTools.GetComponent<UIToggleGroup>(trans, "ToggleGroup");
        menuGroup.onToggleGroupClick = OnMenuValueChange;

        Transform option = GameTools.GetComponent<Transform>(menuGroup.transform, "OptionA");
        txt_equipment = GameTools.GetComponent<Text>(option, "Txt_label");
        txt_equipment.text = S._("装备");

        option = GameTools.GetComponent<Transform>(menuGroup.transform, "OptionB");
        txt_skill = GameTools.GetComponent<Text>(option, "Txt_label");
        txt_skill.text = S._("技能");
        //小红点

        img_tanhao = GameTools.GetComponent<Image>(option, "Img_tanhao");
        img_tanhao.enabled = PlayerManager.currRecord.toShowGetStatpoint;


        option = GameTools.GetComponent<Transform>(menuGroup.transform,  "OptionC");
        txt_harvest = GameTools.GetComponent<Text>(option, "Txt_label");
        txt_harvest.text = S._("成果");

        option = GameTools.GetComponent<Transform>(menuGroup.transform, "OptionD");
        txt_setting = GameTools.GetComponent<Text>(option, "Txt_label");
        txt_setting.text = S._("设置");

        btn_close = GameTools.GetComponent<Button>(trans, "Btn_guanbi");
        // The close button marks the touch as a GUI button before sending event 0, which closes
        // the window.
        btn_close.onClick.AddListener(delegate()
        {
            MySceneManager.isTouchGUIButton = true;
            GUIEvent(0);
        });

    }

    public override void Open()
    {
        base.Open();


        // Fresh flags so the guides can trigger again in this opening.
        triger_guide = new bool[4];

        equipmentItem.ModifyAttr(null);
        if (isSpecialHarvestUI)
        {
            // Passing click as false selects the tab without the button sound.
            OnMenuValueChange(MENU_HARVEST, true, false);
            menuGroup.gameObject.SetActive(false);
            btn_close.gameObject.SetActive(false);
        }
        else
        {
            OnMenuValueChange(MENU_EQUIPMENT, true, false);
        }
    }

    /// <summary>
    /// Passes through the equipment panel's RealPlayerPos.
    /// </summary>
    public Vector3 RealPlayerPos
    {
        get { return equipmentItem.RealPlayerPos; }
    }

    /// <summary>
    /// Resets every label to grey; OnMenuValueChange then makes the selected one white.
    /// </summary>
    private void SetMenuTxtColor()
    {
        txt_equipment.color = txtColor;
        txt_skill.color = txtColor;
        txt_setting.color = txtColor;
        txt_harvest.color = txtColor;
    }


    /// <summary>
    /// 所有的事件都发往这里处理
    /// </summary>
    public override void GUIEvent(int eventType)
    {
        // The sound plays for every event; 0 closes this window, 103 opens StoreGUI, and other
        // values do nothing more.
        Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
        switch (eventType)
        {
            case 0:
                Control.guiManager.CloseGUI(iUiId);
                break;
            case 103:
                Control.guiManager.OpenGUI(new StoreGUI(null));
                break;
            default:
                break;
        }
    }

    public void ModifyEquipmentItemAttr()
    {
        equipmentItem.ModifyFightAttr();
    }

    public override void Close()
    {
        equipmentItem.Free();
        harvestItem.Free();
        skillItem.Free();
        settingItem.Free();

        // Called after the panels are freed; a null callback is skipped.
        if (onPackageGUIClose != null)
            onPackageGUIClose();
    }

    private void OnMenuValueChange(int index, bool ok, bool click)
    {
        // Notifications with ok false are ignored, so only the tab being selected changes the
        // panels.
        if (!ok) return;

        // The sound plays only for a user click while the window is open, not for the selection
        // made in Open.
        if (isOpen && click)
            Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
        SetMenuTxtColor();

        switch (index)
        {
            case MENU_EQUIPMENT:
                equipmentItem.Enable = true;
                settingItem.Enable = false;
                harvestItem.Enable = false;
                skillItem.Enable = false;
                txt_equipment.color = Color.white;
                if (!triger_guide[0])
                {
                    triger_guide[0] = true;
                    // The guide id is passed as the number's string form, here "116".
                    Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, 116.ToString());
                }
                break;
            case MENU_SKILL:
                equipmentItem.Enable = false;
                settingItem.Enable = false;
                harvestItem.Enable = false;
                skillItem.Enable = true;
                // Opening the skill tab clears its red dot and both stored flags, so the dot stays
                // hidden next time.
                img_tanhao.enabled = false;
                PlayerManager.currRecord.toShowGetStatpoint = false;
                TempRecord.origionGetShowStatpoint = false;
                if (!triger_guide[1])
                {
                    triger_guide[1] = true;
                    Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, 118.ToString());
                }
                txt_skill.color = Color.white;
                break;
            case MENU_HARVEST:
                equipmentItem.Enable = false;
                settingItem.Enable = false;
                harvestItem.Enable = true;
                skillItem.Enable = false;
                if (!triger_guide[2])
                {
                    triger_guide[2] = true;
                    Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, 111.ToString());
                }
                txt_harvest.color = Color.white;
                break;
            case MENU_SETTING:
                equipmentItem.Enable = false;
                settingItem.Enable = true;
                harvestItem.Enable = false;
                skillItem.Enable = false;
                if (!triger_guide[3])
                {
                    triger_guide[3] = true;
                    Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, 106.ToString());
                }
                txt_setting.color = Color.white;
                break;
            default:
                break;
        }
    }
}
