/// <summary>
/// Handles the answers to the question about resuming the last chapter. OK reloads the equipment
/// record and resumes it; cancel swaps this question for a CancelLastChapterQuestion confirmation.
/// </summary>
public class ContinueLastChapterQuestion : IGUIEvent
{
    public ContinueLastChapterQuestion() { }

    public void ProcessOK()
    {
        Control.playerManager.LoadEquipmentRecord(false);
        Control.chapterManager.ContinueLastChapter();
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        Control.guiManager.OpenGUI(new QuestionGUI(S._("上次进度将会丢失，确定不继续？"), new CancelLastChapterQuestion()));
    }
}
