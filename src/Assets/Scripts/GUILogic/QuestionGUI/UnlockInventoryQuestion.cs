/// <summary>开启仓库永久问题</summary>
public class UnlockInventoryQuestion : IGUIEvent
{
    /// <summary>消费类型 金币 钻石</summary>
    private int Type;
    /// <summary>消费价格</summary>
    private int iValue;
    /// <summary>是否观看视频</summary>
    private bool playerVideo;

    public UnlockInventoryQuestion(int type, int value, bool video)
    {
        this.Type = type;
        this.iValue = value;
        this.playerVideo = video;
    }

    /// <summary>
    /// Returns without spending when the player lacks the price. QuestionGUI still closes the
    /// question afterwards. Otherwise it spends the price with false as the last argument and
    /// unlocks through InventoryGUI.HanleUnlockPackage.
    /// </summary>
    public void ProcessOK()
    {
        if (!PropsManager.CheckHadEnoughProps(Type, iValue))
        {
            return;
        }

        PropsManager.HandleUsePropsByTemplateId(Type, iValue, S._("开启仓库"), false);
        InventoryGUI.HanleUnlockPackage();
    }

    /// <summary>
    /// When built with video true, cancel serves as the watch-video choice: it closes the question
    /// and plays an ad for the inventory window id.
    /// </summary>
    public void ProcessCancel()
    {
        if (playerVideo)
        {
            Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
            GpDeviceInterface.PlayVideoAD(GUIDef.GUI_InventoryGUI);
        }
        else
        {
            Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        }
    }
}
