public class CancelLastChapterQuestion : IGUIEvent
{
    public CancelLastChapterQuestion() { }

    public void ProcessOK()
    {
        Control.mySceneManager.HandleCurrChapterToGet(false);
        Control.guiManager.CloseGUI(EGUIID.QuestionGUI);
        Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EEnterScene, MySceneManager.sceneCore.iBaseId.ToString());
    }

    public void ProcessCancel()
    {
        Control.playerManager.LoadEquipmentRecord(false);
        Control.chapterManager.ContinueLastChapter();
    }
}
