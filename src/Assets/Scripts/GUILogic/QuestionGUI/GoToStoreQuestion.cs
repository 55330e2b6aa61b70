/// <summary>
/// OK opens StoreGUI with the close callback given at construction, which may be null, then closes
/// the question; cancel only closes it.
/// </summary>
public class GoToStoreQuestion : IGUIEvent
{
    private OnUIClose ui_event;

    public GoToStoreQuestion(OnUIClose ui_event = null)
    {
        this.ui_event = ui_event;
    }

    public void ProcessOK()
    {
        Control.guiManager.OpenGUI(new StoreGUI(ui_event));
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }
}
