/*
 * Builds the battle skill buttons, the element and shop entries, and the skill page with its
 * stat-point list and two-choice skill trees. UISkillItem is the page: on first activation it
 * creates one UISkillStatpointItem per stat point and one UISkillTreeItem per skill tree, and
 * wires their button delegates back to its own handlers. Those handlers spend points or learn
 * skills through PlayerManager and SkillManager, then push refreshed state into the items. Each
 * tree item holds an Index into mainSkillList or assistSkillList, and each stat-point item holds
 * an Index into PlayerManager.AllStatpoint; every refresh looks its data up by that index. Both
 * kinds of item share one detail panel, so the most recent selection decides what it shows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

/// <summary>
/// Battle skill button with a radial cooldown overlay: SetCold starts a cooldown, and Action,
/// called repeatedly, drains the overlay until it is empty.
/// </summary>
public class UISkillDataItem : UIBaseItem
{
    RawImage rimag_icon;
    Image    imag_cold;
    Text     text_count;
    Button   btn_click;
    /// <summary>
    /// Time.time when the current cooldown began; it is set to -1 once the cooldown ends, which
    /// makes Action return early.
    /// </summary>
    float    fStartColdTime;
    float    fColdTime;
    int      iColdType;
    SkillItem skillData;

    /// <summary>
    /// The cost text comes from skill.Comsume, and the cooldown overlay starts hidden.
    /// </summary>
    public UISkillDataItem(IGUI gui, Transform trans, SkillItem skill): base(gui, trans)
    { 
        skillData = skill;
        rimag_icon = trans.GetComponent<RawImage>("RImg_icon");
        rimag_icon.texture = Resource.GetIcon(skill.strIcon, 60, 60);
        imag_cold = trans.GetComponent<Image>("Img_cold");
        text_count = trans.GetComponent<Text>("Txt_xiaohao");
        imag_cold.enabled = false;
        text_count.text = skill.Comsume.ToString();
        btn_click = trans.GetComponent<Button>("Btn_click");
        // A click first clears the player unit's action status and, if it has an AI, resets that
        // too, and only then passes the skill id and smallType to the scene as attack input.
        btn_click.onClick.AddListener(delegate() { 
            PlayerManager.currPlayerUnit.Action.ResetStatus();
            if (PlayerManager.currPlayerUnit.AI != null)
            {
                PlayerManager.currPlayerUnit.AI.Reset();
            }
            MySceneManager.sceneCore.ReceiveAttackInput(skillData.iId, skillData.smallType, false);
        });
    }

    public override void Action()
    {
        if (fStartColdTime == -1 || iColdType == -1)
        {
            return;
        }

        // The overlay shrinks linearly from 1 to 0 over fColdTime seconds. With fColdTime 4 and 1
        // second elapsed, fillAmount is 1 - 1/4 = 0.75. Unity clamps fillAmount to 0..1, so once
        // the time has passed it reads 0.
        imag_cold.fillAmount = 1 - (Time.time - fStartColdTime) / fColdTime;
        // Once empty, the overlay is hidden and the start time is set to -1, so later calls stop
        // updating it.
        if (imag_cold.fillAmount <= 0)
        {
            imag_cold.enabled = false;
            fStartColdTime = -1;
        }
    }

    /// <summary>
    /// Starts a cooldown of time seconds from now. type goes to iColdType, which Action only
    /// compares against -1.
    /// </summary>
    public void SetCold(float time, int type)
    {
        iColdType = type;
        fColdTime = time;
        imag_cold.fillAmount = 1;
        fStartColdTime = Time.time;
        imag_cold.enabled = true;
    }

    /// <summary>
    /// Same as the other overload, but it applies only when id matches this button's skill and
    /// returns whether it did. A caller can therefore offer a cooldown to several buttons and see
    /// which one took it.
    /// </summary>
    public bool SetCold(int id, float time, int type)
    {
        if (skillData.iId != id)
        {
            return false;
        }

        iColdType = type;
        fColdTime = time;
        imag_cold.fillAmount = 1;
        fStartColdTime = Time.time;
        imag_cold.enabled = true;
        return true;
    }

    /// <summary>
    /// Releases the icon that the constructor took from Resource, then detaches and destroys the
    /// button object.
    /// </summary>
    public override void Free()
    {
        Resource.FreeIcon(skillData.strIcon);

        trans.SetParent(null);
        UnityEngine.Object.Destroy(gameObject);
    }
}

/// <summary>
/// Icon with an optional count; iElemId and isPotionElem are public fields for the owner to set and
/// read.
/// </summary>
public class UISkillElemItem : UIBaseItem
{
    RawImage rimg_icon;
    Text number;
    string strIcon;

    public int iElemId;
    public bool isPotionElem;
    /// <summary>
    /// The base gets a null gui; the icon is the RawImage on trans itself.
    /// </summary>
    public UISkillElemItem(Transform trans) : base(null, trans)
    {
        rimg_icon = trans.GetComponent<RawImage>();
        number = trans.GetComponent<Text>("Txt_number");
    }

    /// <summary>
    /// The icon name is kept in strIcon so that Free releases the same Resource entry.
    /// </summary>
    public void InitAttr(int id, string icon, int count = 0)
    {
        iElemId = id;
        strIcon = icon;
        rimg_icon.texture = Resource.GetIcon(strIcon, 60, 60);
        ModifyCount(count);
    }

    /// <summary>
    /// A count of zero or less hides the number rather than showing 0; a count of 3 shows the text
    /// 3.
    /// </summary>
    public void ModifyCount(int count)
    {
        if (count <= 0)
        {
            number.enabled = false;
            return;
        }

        number.enabled = true;
        number.text = count.ToString();
    }

    public override void Free()
    {
        Resource.FreeIcon(strIcon);
        trans.SetParent(null);

        UnityEngine.Object.Destroy(gameObject);
    }
}

/// <summary>
/// Skill page made of a shared detail panel, two stat-point groups and two skill-tree groups, all
/// filled lazily on first activation.
/// </summary>
public class UISkillItem : UIBaseItem
{
    Text txt_selectedItemName;
    Text txt_selectedItemDes;
    Text txt_consume_energy;
    Text surplus_statpoint;
    Image img_consume_bg;
    Image img_consume_flag;
    RawImage rimg_skillicon;

    UILayoutGroup mainStatpointGroup;
    UILayoutGroup assistStatpointGroup;
    UILayoutGroup mainSkillTreeGroup;
    UILayoutGroup assistSkillTreeGroup;


    UISkillStatpointItem selectedStatpointItem;
    UISkillTreeItem      selectedSkillTreeItem;
    List<UISkillStatpointItem> skillStatpointItemList;
    /// <summary>
    /// Guards the one-time creation of items in Active. Without it, each activation would add
    /// another full set of items to the layout groups.
    /// </summary>
    bool hadInit = false;
    List<UISkillTreeItem> mainSkillTreeList;
    List<UISkillTreeItem> assistSkillTreeList;
    /// <summary>
    /// Skill tree data from SkillManager, looked up through each UISkillTreeItem.Index; these lists
    /// are only set once InitSkillTreeData has run.
    /// </summary>
    List<SkillTree> mainSkillList;
    List<SkillTree> assistSkillList;

    public UISkillItem(IGUI gui, Transform trans): base(gui, trans)
    {
        txt_selectedItemName = trans.GetComponent<Text>("Txt_mingcheng");
        txt_selectedItemDes = trans.GetComponent<Text>("Txt_mingchengmiaoshu");
        txt_consume_energy = trans.GetComponent<Text>("Txt_mofazhi");
        surplus_statpoint = trans.GetComponent<Text>("Txt_jiachengdian");
        img_consume_bg = trans.GetComponent<Image>("Img_xiaohaodikuang");
        img_consume_flag = trans.GetComponent<Image>("Img_mofatubiao");

        rimg_skillicon = trans.GetComponent<RawImage>("RImg_miaoshulanjinengicon");

        mainStatpointGroup = trans.GetComponent<UILayoutGroup>("MainStatpoint");
        assistStatpointGroup = trans.GetComponent<UILayoutGroup>("AssistStatpoint");
        mainSkillTreeGroup = trans.GetComponent<UILayoutGroup>("MainSkills");
        assistSkillTreeGroup = trans.GetComponent<UILayoutGroup>("AssistSkills");

		skillStatpointItemList = new List<UISkillStatpointItem>();

        mainSkillTreeList = new List<UISkillTreeItem>();
        assistSkillTreeList = new List<UISkillTreeItem>();
        // The handler stays subscribed for the page's lifetime and Free removes it. The two must
        // stay paired, or a freed page keeps reacting to point changes.
        PlayerManager.currRecord.onUseStatpoint += ModifySurplusStatpoint;
    }

    /// <summary>
    /// Refreshes the remaining-points text, then redraws every tree item from its data.
    /// </summary>
    private void ModifySurplusStatpoint()
    {
        surplus_statpoint.text = PlayerManager.currRecord.Statpoint.ToString();
        ModifySkillTree();
    }

    public override void Active()
    {
        // Every activation reselects the first stat point with init true, so the detail panel
        // starts on it without the click sound.
        base.Active();

        if (!hadInit)
        {
            // Stat points are built before skill trees, and both are built only once.
            InitStatpointData();
            InitSkillTreeData();
            hadInit = true;
        }

        if (skillStatpointItemList.Count > 0)
        {
            SelectedStatpoint(skillStatpointItemList[0], true);
        }
    }

    private void InitStatpointData()
    {
        // This runs before InitSkillTreeData, so the tree refresh inside it finds empty item lists
        // and does nothing; only the points text is set here.
        ModifySurplusStatpoint();
        List<StatPoint> statpointList = PlayerManager.AllStatpoint;
        if (statpointList.Count > 0)
        {
            for (int i = 0; i < statpointList.Count; i++)
            {
                UISkillStatpointItem point = null;
                // affectSkillType 0 goes to the main group and any other value goes to the assist
                // group. i is stored as the item's Index, so handlers can find the StatPoint again
                // in AllStatpoint.
                if (statpointList[i].affectSkillType == 0)
                {
                    point = new UISkillStatpointItem(mainStatpointGroup.AddItem().transform);
                    point.InitAttr(true, statpointList[i].strName, statpointList[i].CurrLevel, statpointList[i].iMaxLevel, i);
                }
                else
                {
                    point = new UISkillStatpointItem(assistStatpointGroup.AddItem().transform);
                    point.InitAttr(false, statpointList[i].strName, statpointList[i].CurrLevel, statpointList[i].iMaxLevel, i);
                }
                // point is declared inside the loop, so each delegate captures its own item rather
                // than the last one created.
                point.OnSelectedBtnClick(delegate () {
                    SelectedStatpoint(point, false);
                });
                point.OnAddPointBtnClick(delegate () {
                    OnAddStatpoint(point);
                });
                skillStatpointItemList.Add(point);
            }
        }

    }

    private void InitSkillTreeData()
    {
        mainSkillList = SkillManager.GetSkillTreeList(0);
        assistSkillList = SkillManager.GetSkillTreeList(1);

        if (mainSkillList != null && mainSkillList.Count > 0)
        {
            // Main trees are added to the layout in reverse, last tree first, while Index keeps
            // the data position: with three trees, the first item created has Index 2. Handlers
            // and ModifySkillTree therefore go through Index, never through the item's list
            // position.
            for (int i = mainSkillList.Count - 1; i >= 0; i--)
            {
                UISkillTreeItem tree = null;
                tree = new UISkillTreeItem(mainSkillTreeGroup.AddItem().transform);
                tree.Index = i;
                // true picks the upward progress bar for main trees; assist trees pass false for
                // the downward one.
                tree.InitAttr(mainSkillList[i].leflSkill.strIcon, mainSkillList[i].rightSkill.strIcon, true); 
                tree.SetState(mainSkillList[i].isOpen,  mainSkillList[i].isActive, 
                    mainSkillList[i].UISelectedSkill, mainSkillList[i].fCurrProgress);
                // The left and right buttons of one item call the same handler, with left set to
                // true or false. main_tree tells the handler which data list Index refers to.
                tree.OnSelectedBtnClick(
                    delegate () {
                        OnClickSkill(tree, true, true);
                    },
                    delegate () {
                        OnClickSkill(tree, false, true);
                    }
                    );
                tree.OnLearnBtnClick(
                    delegate () {
                        OnLearnSkill(tree, true, true);
                    },
                    delegate () {
                        OnLearnSkill(tree, false, true);
                    }
                    );
                mainSkillTreeList.Add(tree);
            }           
        }

        if (assistSkillList != null && assistSkillList.Count > 0)
        {
            for (int i = 0; i < assistSkillList.Count; i++)
            {
                UISkillTreeItem tree = null;
                tree = new UISkillTreeItem(assistSkillTreeGroup.AddItem().transform);
                tree.Index = i;
                tree.InitAttr(assistSkillList[i].leflSkill.strIcon, assistSkillList[i].rightSkill.strIcon, false);
                tree.SetState(assistSkillList[i].isOpen, assistSkillList[i].isActive, 
                    assistSkillList[i].UISelectedSkill, assistSkillList[i].fCurrProgress);
                tree.OnSelectedBtnClick(
                    delegate () {
                        OnClickSkill(tree, true, false);
                    },
                    delegate () {
                        OnClickSkill(tree, false, false);
                    }
                    );
                tree.OnLearnBtnClick(
                    delegate () {
                        OnLearnSkill(tree, true, false);
                    },
                    delegate () {
                        OnLearnSkill(tree, false, false);
                    }
                    );
                assistSkillTreeList.Add(tree);
            }
        }
    }

    /// <summary>
    /// Copies isOpen, isActive, UISelectedSkill and fCurrProgress from the data lists into each
    /// tree item, matching them by Index. It assumes both data lists still hold the entries the
    /// items were built from.
    /// </summary>
    public void ModifySkillTree()
    {
        SkillTree tempTree = null;
        int index = 0;
        if (mainSkillTreeList.Count > 0)
        {
            for (int i = 0; i < mainSkillTreeList.Count; i++)
            {
                index = mainSkillTreeList[i].Index;
                tempTree = mainSkillList[index];
                mainSkillTreeList[i].SetState(tempTree.isOpen, tempTree.isActive,
                        tempTree.UISelectedSkill, tempTree.fCurrProgress);
            }
        }
        if (assistSkillTreeList.Count > 0)
        {
            for (int i = 0; i < assistSkillTreeList.Count; i++)
            {
                index = assistSkillTreeList[i].Index;
                tempTree = assistSkillList[index];
                assistSkillTreeList[i].SetState(tempTree.isOpen, tempTree.isActive,
                       tempTree.UISelectedSkill, tempTree.fCurrProgress);
            }
        }
    }

    /// <summary>
    /// Fills the shared detail panel from the clicked side of a tree and moves the selection
    /// highlight to this item.
    /// </summary>
    private void OnClickSkill(UISkillTreeItem item, bool left, bool main_tree)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        // Deselecting the previous item redraws it from its cached state; SetSelected ignores the
        // left argument when ok is false.
        if (selectedSkillTreeItem != null && !selectedSkillTreeItem.Equals(item))
        {
            selectedSkillTreeItem.SetSelected(false, left);
        }

        SkillTree skillTree = null;
        if (main_tree)
        {
            skillTree = mainSkillList[item.Index];
        }
        else
        {
            skillTree = assistSkillList[item.Index];
        }

        selectedSkillTreeItem = item;
        txt_selectedItemName.text = left ? skillTree.leflSkill.strName : skillTree.rightSkill.strName;
        txt_selectedItemDes.text = left ? skillTree.leflSkill.strDes : skillTree.rightSkill.strDes;

        // SelectedStatpoint hides these cost widgets and the icon, so a skill click has to turn
        // them back on.
        img_consume_bg.enabled = true;
        img_consume_flag.enabled = true;
        txt_consume_energy.enabled = true;
        rimg_skillicon.enabled = true;
        // bigType 1 shows a fixed localized label from S._ in place of the cost; any other bigType
        // shows Comsume.
        if (left)
        {
            if (skillTree.leflSkill.bigType == 1)
            {
                txt_consume_energy.text = S._("被动");
            }
            else
            {
                txt_consume_energy.text = skillTree.leflSkill.Comsume.ToString();
            }
        }
        else
        {
            if (skillTree.rightSkill.bigType == 1)
            {
                txt_consume_energy.text = S._("被动");
            }
            else
            {
                txt_consume_energy.text = skillTree.rightSkill.Comsume.ToString();
            }
        }
        rimg_skillicon.texture = item.GetSkillIcon(left);

        // This comes after the panel is filled. For an open, active tree with no skill chosen yet,
        // it also shows the learn button on the clicked side.
        selectedSkillTreeItem.SetSelected(true, left);
    }

    /// <summary>
    /// Learns the chosen side through SkillManager, then redraws every tree item and asks the
    /// owning GUI to refresh equipment attributes. uiLayout must be a PackageGUI, or the cast
    /// throws.
    /// </summary>
    private void OnLearnSkill(UISkillTreeItem item, bool left, bool main_tree)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        SkillTree skillTree = null;
        if (main_tree)
        {
            skillTree = mainSkillList[item.Index];
        }
        else
        {
            skillTree = assistSkillList[item.Index];
        }

        SkillManager.LearnSkill(skillTree, left);
        ModifySkillTree();
        ((PackageGUI)uiLayout).ModifyEquipmentItemAttr();
    }

    /// <summary>
    /// A point is spent only while the record still has one. The item's level is then re-read from
    /// the data, and SetSelected(true) re-checks the add button, which hides it once no points
    /// remain or the level reaches its maximum.
    /// </summary>
    private void OnAddStatpoint(UISkillStatpointItem item)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        if (PlayerManager.currRecord.Statpoint > 0)
        {
            Control.playerManager.AddStatpont(PlayerManager.AllStatpoint[item.Index]);
            item.SetLevel(PlayerManager.AllStatpoint[item.Index].CurrLevel);
            item.SetSelected(true);
            ((PackageGUI)uiLayout).ModifyEquipmentItemAttr();
        }
    }

    /// <summary>
    /// init true marks the automatic selection from Active and skips the click sound. Selecting a
    /// stat point hides the skill cost widgets and icon, which OnClickSkill turns back on.
    /// </summary>
    private void SelectedStatpoint(UISkillStatpointItem item, bool init)
    {
        if (!init)
        {
            Control.audioManager.PlaySound("ui/yx_anniu");
        }

        if (selectedStatpointItem != null && !selectedStatpointItem.Equals(item))
        {
            selectedStatpointItem.SetSelected(false);
        }

        selectedStatpointItem = item;
        if(item != null)
        {
            item.SetSelected(true);
            txt_selectedItemName.text = PlayerManager.AllStatpoint[item.Index].strName;
            txt_selectedItemDes.text = PlayerManager.AllStatpoint[item.Index].strDes;

            img_consume_bg.enabled = false;
            img_consume_flag.enabled = false;
            txt_consume_energy.enabled = false;
            rimg_skillicon.enabled = false;
        }

    }

    /// <summary>
    /// Removes the handler that the constructor added, before the base clean-up runs.
    /// </summary>
    public override void Free()
    {
        PlayerManager.currRecord.onUseStatpoint -= ModifySurplusStatpoint;
        base.Free();
    }

}

/// <summary>
/// One stat-point row. CheckBtnAddPoint keeps its add button in step with selection, remaining
/// points and level.
/// </summary>
public class UISkillStatpointItem : UIBaseItem
{
    Image imag_main_bg;
    Image imag_assist_bg;
    Image imag_selected_flag;
    Text  text_name;
    Text  text_level;
    Button btn_add_point;
    Button btn_selected;

    int iMaxLevel;
    int iCurrLevel;

    public UISkillStatpointItem(Transform trans) : base(null, trans)
    {
        imag_main_bg = trans.GetComponent<Image>("Img_main_bg");
        imag_assist_bg = trans.GetComponent<Image>("Img_assit_bg");
        imag_selected_flag = trans.GetComponent<Image>("Img_xuanzhongkuang");
        text_name = trans.GetComponent<Text>("Txt_name");
        text_level = trans.GetComponent<Text>("Txt_level");
        btn_add_point = trans.GetComponent<Button>("Btn_jiachenganniu");
        btn_selected = trans.GetComponent<Button>("Btn_select");
        // The row starts unselected with the add button hidden; only SetSelected or SetLevel can
        // reveal it.
        btn_add_point.gameObject.SetActive(false);
        imag_selected_flag.enabled = false;
    }

    public void OnSelectedBtnClick(UnityAction action)
    {
        btn_selected.onClick.AddListener(action);
    }

    public void OnAddPointBtnClick(UnityAction action)
    {
        btn_add_point.onClick.AddListener(action);
    }

    public void InitAttr(bool main, string name, int level, int max, int index)
    {
        // main chooses which of the two background images is enabled; exactly one of them is.
        imag_main_bg.enabled = main;
        imag_assist_bg.enabled = !main;
        text_name.text = name;
        // Index is the position in PlayerManager.AllStatpoint; UISkillItem reads the StatPoint
        // back through it.
        Index = index;
        iCurrLevel = level;
        iMaxLevel = max;
        text_level.text = string.Format("Lv {0}", iCurrLevel);
    }

    public void SetLevel(int level)
    {
        iCurrLevel = level;
        text_level.text = string.Format("Lv {0}", iCurrLevel);
        CheckBtnAddPoint();
    }

    /// <summary>
    /// A selected row shows its frame and hides its own select button, so it cannot be clicked
    /// again until another selection deselects it.
    /// </summary>
    public void SetSelected(bool ok)
    {
        imag_selected_flag.enabled = ok;
        btn_selected.gameObject.SetActive(!ok);
        CheckBtnAddPoint();
    }

    /// <summary>
    /// The add button needs all three conditions: the row is selected, at least one point is
    /// unspent, and the level is below the maximum. At Lv 5 with a maximum of 5, it stays hidden
    /// even with points left.
    /// </summary>
    private void CheckBtnAddPoint()
    {
        if ((imag_selected_flag.enabled && PlayerManager.currRecord.Statpoint > 0) && iCurrLevel < iMaxLevel)
        {
            btn_add_point.gameObject.SetActive(true);
        }
        else
        {
            btn_add_point.gameObject.SetActive(false);
        }
    }

}

/// <summary>
/// One skill tree row with a left and a right skill. SetState draws it from tree data, and
/// SetSelected layers the click highlight on top.
/// </summary>
public class UISkillTreeItem : UIBaseItem
{
    RawImage rimag_icon_left;
    Image imag_selected_left;
    Image imag_add_flag_left;
    Button btn_click_left;
    Button btn_learn_left;

    RawImage rimag_icon_right;
    Image imag_selected_right;
    Image imag_add_flag_right;
    Button btn_click_right;
    Button btn_learn_right;

    Image img_progress_left;
    Image img_progress_up;
    Image img_progress;
    Image img_progress_right;
    Image img_progress_down;
    RectTransform progress_rect;

    public string strLeftIcon;
    public string strRightIcon;

    /// <summary>
    /// Color icons come from Resource and are released by name; the gray copies are made here and
    /// destroyed in Free.
    /// </summary>
    Texture2D left_tex;
    Texture2D left_grayTex;
    Texture2D right_tex;
    Texture2D right_grayTex;

    Sprite lockFlag;
    Sprite addFlag;
    Sprite learnFlag;
    Sprite openFlag;

    bool isOpen;
    bool isTreeActive;
    /// <summary>
    /// Cached copy of the last SetState arguments, which SetSelected(false) uses to redraw the row.
    /// </summary>
    int  selectedSkill;
    float fProgress;

    public UISkillTreeItem(Transform trans) : base(null, trans)
    {
        rimag_icon_left = trans.GetComponent<RawImage>("RImg_icon_left");
        imag_selected_left = trans.GetComponent<Image>("Img_selected_left");
        imag_add_flag_left = trans.GetComponent<Image>("Img_flag_left");
        btn_click_left = trans.GetComponent<Button>("Btn_left");
        btn_learn_left = trans.GetComponent<Button>("Btn_learn_left");

        rimag_icon_right = trans.GetComponent<RawImage>("RImg_icon_right");
        imag_selected_right = trans.GetComponent<Image>("Img_selected_right");
        imag_add_flag_right = trans.GetComponent<Image>("Img_flag_right");
        btn_click_right = trans.GetComponent<Button>("Btn_right");
        btn_learn_right = trans.GetComponent<Button>("Btn_learn_right");

        img_progress_left = trans.GetComponent<Image>("Img_progress_left");
        img_progress_up = trans.GetComponent<Image>("Img_progress_up");
        img_progress_right = trans.GetComponent<Image>("Img_progress_right");
        img_progress_down = trans.GetComponent<Image>("Img_progress_down");

        // Flag sprites are read from template images under trans. addFlag is the right flag's
        // starting sprite, so it must be captured here, before SetState replaces it.
        addFlag = imag_add_flag_right.sprite;
        lockFlag = trans.GetComponent<Image>("Img_lock").sprite;
        learnFlag = trans.GetComponent<Image>("Img_to_learn").sprite;
        openFlag = trans.GetComponent<Image>("Img_to_open").sprite;
    }

    public void OnSelectedBtnClick(UnityAction left_action, UnityAction right_action)
    {
        btn_click_left.onClick.AddListener(left_action);
        btn_click_right.onClick.AddListener(right_action);
    }

    public void OnLearnBtnClick(UnityAction left_action, UnityAction right_action)
    {
        btn_learn_left.onClick.AddListener(left_action);
        btn_learn_right.onClick.AddListener(right_action);
    }

    /// <summary>
    /// up selects which progress bar this row uses and hides the other one; SetState later scales
    /// only the selected bar.
    /// </summary>
    public void InitAttr(string strLeft, string strRight, bool up)
    {
        strLeftIcon = strLeft;
        strRightIcon = strRight;

        left_tex = Resource.GetIcon(strLeftIcon, 60, 60);
        left_grayTex = Utils.Color2Gray(left_tex);
        right_tex = Resource.GetIcon(strRightIcon, 60, 60);
        right_grayTex = Utils.Color2Gray(right_tex);

        img_progress_up.enabled = up;
        img_progress_down.enabled = !up;
        img_progress = up ? img_progress_up : img_progress_down;
        progress_rect = img_progress.GetComponent<RectTransform>();
    }

    public Texture2D GetSkillIcon(bool left)
    {
        return left ? left_tex : right_tex;
    }

    /// <summary>
    /// First resets the learn buttons and side bars. It then draws one of four states: not open
    /// (gray icons, open flag), open but inactive (gray icons, lock flag), active with a side
    /// chosen, or active with nothing chosen.
    /// </summary>
    public void SetState(bool open, bool active, int selected, float progress)
    {
        isOpen = open;
        isTreeActive = active;
        selectedSkill = selected;
        fProgress = progress;

        btn_learn_left.gameObject.SetActive(false);
        btn_learn_right.gameObject.SetActive(false);
        img_progress_left.enabled = false;
        img_progress_right.enabled = false;

        // A negative progress hides the bar; otherwise the progress becomes its Y scale, so 0.5
        // draws it at half height.
        if (progress < 0)
        {
            img_progress.enabled = false;
        }
        else
        {
            img_progress.enabled = true;
        }
        progress_rect.transform.localScale = new Vector3(1, progress, 1);

        if (!isOpen)
        {
            rimag_icon_left.texture = left_grayTex;
            rimag_icon_right.texture = right_grayTex;
            imag_selected_left.enabled = false;
            imag_selected_right.enabled = false;
            imag_add_flag_left.sprite = openFlag;
            imag_add_flag_right.sprite = openFlag;
        }
        else if(!active)
        {
            rimag_icon_left.texture = left_grayTex;
            rimag_icon_right.texture = right_grayTex;
            imag_selected_left.enabled = false;
            imag_selected_right.enabled = false;
            imag_add_flag_left.sprite = lockFlag;
            imag_add_flag_right.sprite = lockFlag;
        }
        else
        {
            // selected 0 means the left skill is chosen, and any positive value means the right
            // one. The chosen side gets its color icon and side bar, and the other side stays
            // gray.
            if (selected >= 0)
            {
                if (selected == 0)
                {
                    rimag_icon_left.texture = left_tex;
                    rimag_icon_right.texture = right_grayTex;
                    img_progress_left.enabled = true;
                }
                else
                {
                    rimag_icon_left.texture = left_grayTex;
                    rimag_icon_right.texture = right_tex;
                    img_progress_right.enabled = true;
                }
                imag_selected_left.enabled = false;
                imag_selected_right.enabled = false;
                imag_add_flag_left.enabled = false;
                imag_add_flag_right.enabled = false;
            }
            else
            {
                // Nothing is chosen yet: both icons are gray, and both sides show a selection
                // frame and the add flag.
                rimag_icon_left.texture = left_grayTex;
                rimag_icon_right.texture = right_grayTex;
                imag_selected_left.enabled = true;
                imag_selected_right.enabled = true;
                imag_add_flag_left.sprite = addFlag;
                imag_add_flag_right.sprite = addFlag;
            }
        }

    }

    /// <summary>
    /// When ok is false, left is ignored and the row is redrawn from its cached state, which also
    /// clears any learn button.
    /// </summary>
    public void SetSelected(bool ok, bool left)
    {
        if (!ok)
        {
            SetState(isOpen, isTreeActive, selectedSkill, fProgress);
            return;
        }

        if (isOpen && isTreeActive)
        {
            // For an active tree with no skill chosen, selecting a side turns it into a learn
            // prompt with its bar and learn button. The other side goes back to the add flag.
            if (selectedSkill < 0)
            {
                if (left)
                {
                    imag_add_flag_left.sprite = learnFlag;
                    img_progress_left.enabled = true;
                    btn_learn_left.gameObject.SetActive(true);
                    imag_add_flag_right.sprite = addFlag;
                    img_progress_right.enabled = false;
                    btn_learn_right.gameObject.SetActive(false);
                }
                else
                {
                    imag_add_flag_left.sprite = addFlag;
                    img_progress_left.enabled = false;
                    btn_learn_left.gameObject.SetActive(false);
                    imag_add_flag_right.sprite = learnFlag;
                    img_progress_right.enabled = true;
                    btn_learn_right.gameObject.SetActive(true);
                }
            }
            else
            {
                // Otherwise only the selection frame moves to the clicked side.
                imag_selected_left.enabled = left;
                imag_selected_right.enabled = !left;
            }
        }
        else
        {
            imag_selected_left.enabled = left;
            imag_selected_right.enabled = !left;
        }
    }

    /// <summary>
    /// Releases both icon names and destroys the gray copies made in InitAttr.
    /// </summary>
    public override void Free()
    {
        Resource.FreeIcon(strLeftIcon);
        Resource.FreeIcon(strRightIcon);
        UnityEngine.Object.Destroy(left_grayTex);
        UnityEngine.Object.Destroy(right_grayTex);
    }

}

/// <summary>
/// Shop entry with an icon, an optional tag image and a buy button whose child text shows the
/// price.
/// </summary>
public class UIStorePropItem : UIBaseItem
{
    RawImage rimg_icon;
    Image img_flag;
    Button btn_buy;
    Text txt_money;
    string strIcon;

    public UIStorePropItem(Transform trans) : base(null, trans)
    {
        rimg_icon = trans.GetComponent<RawImage>();
        img_flag = trans.GetComponent<Image>("Img_biaoqian");
        btn_buy = trans.GetComponent<Button>("Btn_goumai");
        txt_money = btn_buy.gameObject.GetComponentInChildren<Text>();
    }

    /// <summary>
    /// A null flag hides the tag image; otherwise its sprite is copied onto this entry's tag.
    /// </summary>
    public void SetAttr(string money, string tex, Image flag)
    {
        strIcon = tex;
        rimg_icon.texture = Resource.GetIcon(strIcon, 60, 60);
        if(flag != null)
        {
            img_flag.sprite = flag.sprite;
        }
        else
        {
            img_flag.enabled = false;
        }
        txt_money.text = money;
    }

    /// <summary>
    /// Releases the icon taken in SetAttr.
    /// </summary>
    public override void Free()
    {
        Resource.FreeIcon(strIcon);
    }

    /// <summary>
    /// Each call adds another listener, so calling it twice runs the action twice per click.
    /// </summary>
    public void OnButtionClick(UnityAction action)
    {
        btn_buy.onClick.AddListener(action);
    }
}
