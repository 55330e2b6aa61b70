/// <summary>
/// OK quits through Control.QuitGame; cancel only closes the question.
/// </summary>
public class ExistGameQuestion : IGUIEvent
{
    public ExistGameQuestion() { }

    public void ProcessOK()
    {
        Control.QuitGame();
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }
}
