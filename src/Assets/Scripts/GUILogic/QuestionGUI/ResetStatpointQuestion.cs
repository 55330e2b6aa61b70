/// <summary>
/// Confirms a stat point reset. OK closes the question, resets the stat point data and then spends
/// the given count of the given template; cancel only closes the question.
/// </summary>
public class ResetStatpointQuestion : IGUIEvent
{
    private int comsumType;
    private int price;

    public ResetStatpointQuestion(int template, int count)
    {
        this.comsumType = template;
        this.price = count;
    }
    public void ProcessOK()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        Control.playerManager.ResetStatpointData();
        PropsManager.HandleUsePropsByTemplateId(comsumType, price, S._("重置技能药水"));
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }
}
