/// <summary>
/// Handles the answers to the question about dropping the last chapter. OK discards it, closes the
/// question and fires the enter-scene guide for the current scene id; cancel reloads equipment and
/// resumes the chapter.
/// </summary>
public class CancelLastChapterQuestion : IGUIEvent
{
    public CancelLastChapterQuestion() { }

    public void ProcessOK()
    {
        Control.mySceneManager.HandleCurrChapterToGet(false);
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EEnterScene, MySceneManager.sceneCore.iBaseId.ToString());
    }

    public void ProcessCancel()
    {
        Control.playerManager.LoadEquipmentRecord(false);
        Control.chapterManager.ContinueLastChapter();
    }
}
