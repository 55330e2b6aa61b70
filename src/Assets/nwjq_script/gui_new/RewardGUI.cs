/*
 * Shows a two-tab reward window for missions and achievements, with a red badge on each tab when
 * RewardManager reports a reward for it. OnMenuValueChange enables one panel and disables the
 * other. Action closes the window when a press and its release both fall outside the Img_dikuang
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class RewardGUI : IGUI
{
    //外框范围
    private RectTransform outRect;
    //点击位置
    private Vector2 clickPos;

    // 有红叹号啊，有红叹号啊，有红叹号啊
    private Image img_task_tanhao;
    private Image img_achieve_tanhao;

    private Text txt_achievement;
    private Text txt_mission;

    private const int MENU_MISSION = 0;
    private const int MENU_ACHIVE = 1;

    private UIToggleGroup menuGroup = null;

    private UIAchievementItem achievementItem = null;
    private UIMissionListItem missionItem = null;
    /// <summary>
    /// Despite its name, true means the last press landed inside outRect; a release closes the
    /// window only when this is false and the release point is also outside.
    /// </summary>
    private bool isClickNotInOutRect = false;

    private Image img_tanhao;

    public override void Close()
    {
        achievementItem.Free();
        missionItem.Free();
    }

    public override void Action()
    {
        if (this.gameObject == null)
            return;

        if (!isFocus)
            return;

        if (Control.inputManager.GetMouseButtonDown(0))
        {
            clickPos = Control.inputManager.MousePosition;

            //不在外框中
            this.isClickNotInOutRect = false;
            if (RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
            {
                this.isClickNotInOutRect = true;
            }
        }
        else if (Control.inputManager.GetMouseButtonUp(0))
        {
            clickPos = Control.inputManager.MousePosition;

            //不在外框中
            if (!isClickNotInOutRect && !RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
            {
                this.GUIEvent(0);
            }
        }
    }

    //菜单改变
    private void OnMenuValueChange(int index, bool ok, bool click)
    {
        // Only the option being turned on is handled, and the click sound plays only for user
        // clicks while the window is open.
        if (!ok)
            return;

        if (this.isOpen && click)
        {
            Control.audioManager.PlaySound("ui/yx_anniu");
        }

        switch (index)
        {
            case MENU_MISSION:
                missionItem.Enable = true;
                this.achievementItem.Enable = false;
                break;

            case MENU_ACHIVE:
                missionItem.Enable = false;
                this.achievementItem.Enable = true;
                break;
        }

    }

    //更新任务奖励状态
    public void MoidfyAwardState()
    {
        // Recomputes both badges and refreshes the achievement list. It runs at the end of Init
        // and is public so it can be called again when reward states change.
        this.img_achieve_tanhao.enabled = RewardManager.CheckAchieveMissionAwardState();
        this.img_task_tanhao.enabled = RewardManager.CheckMissionAwardState();
        this.achievementItem.ModifyAchievement();
    }


    public override void Init()
    {
        iUiId = GUIDef.GUI_RewardGUI;

        //外框
        outRect = GameTools.GetComponent<RectTransform>(trans, "Img_dikuang");

        menuGroup = GameTools.GetComponent<UIToggleGroup>(trans, "ToggleGroup");
        menuGroup.onToggleGroupClick = OnMenuValueChange;
        var taskTran = GameTools.GetComponent<Transform>(menuGroup.transform, "OptionA");
        var achieveTran = GameTools.GetComponent<Transform>(menuGroup.transform, "OptionB");

        this.img_task_tanhao = GameTools.GetComponent<Image>(taskTran, "Img_tanhao");
        this.img_achieve_tanhao = GameTools.GetComponent<Image>(achieveTran, "Img_tanhao");

        this.achievementItem = new UIAchievementItem(this, trans.Find("AchiveInfo"));
        this.missionItem = new UIMissionListItem(this, trans.Find("MissionInfo"));
        // Selects the mission tab only after both panels exist, since OnMenuValueChange uses both
        // of them.
        menuGroup.OnValueChange(0, true);


        txt_achievement = GameTools.GetComponent<Text>(achieveTran, "Txt_label");
        txt_achievement.text = S._("成就");
        txt_mission = GameTools.GetComponent<Text>(taskTran, "Txt_label");
        txt_mission.text = S._("任务");

        MoidfyAwardState();
    }

    /// <summary>
    /// Only event 0 does anything beyond the click sound: it closes the window.
    /// </summary>
    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            //关闭UI
            case 0:
                {
                    Control.guiManager.CloseGUI(this.iUiId);
                    break;
                }
        }
    }
}
