/// <summary>
/// Confirms unlocking bag space. OK stops if the player lacks the cost; otherwise it spends it and
/// calls PropsManager.HanleUnlockPackage. Cancel closes the question and, when built with video
/// true, plays a video ad for the bag window id.
/// </summary>
public class UnlockPackageQuestion : IGUIEvent
{
    private int Type;
    private int iValue;
    private bool playerVideo;

    public UnlockPackageQuestion(int type, int value, bool video)
    {
        this.Type = type;
        this.iValue = value;
        this.playerVideo = video;
    }

    public void ProcessOK()
    {
        if (!PropsManager.CheckHadEnoughProps(Type, iValue))
        {
            return;
        }

        PropsManager.HandleUsePropsByTemplateId(Type, iValue, S._("开启背包"), false);
        PropsManager.HanleUnlockPackage();
    }

    public void ProcessCancel()
    {
        if (playerVideo)
        {
            Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
            GpDeviceInterface.PlayVideoAD(GUIDef.GUI_PackageGUI);
        }
        else
        {
            Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        }
    }
}
