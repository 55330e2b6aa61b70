/// <summary>
/// 加速关卡完成询问
/// </summary>
public class FinishFasterChapterQuestion : IGUIEvent
{
    public FinishFasterChapterQuestion() { }

    /// <summary>
    /// 点击确定，打开可通过、场景、通行令的背包界面
    /// </summary>
    public void ProcessOK()
    {
        // Reset to -1 before opening the bag, because BackToTownQuestion's constructor may have
        // left another template value in this shared field.
        BackToTownQuestion.iTemplate = -1;
        Control.guiManager.OpenGUI(new PackageGUI(true));
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }

    public void ProcessCancel()
    {
    }
}
