/// <summary>
/// Handles the answers to the return-to-town question. OK either plays an interstitial and opens
/// PackageGUI(true), when constructed with ok true, or calls BackToTown; cancel closes the
/// question. The constructor always overwrites the shared static iTemplate.
/// </summary>
public class BackToTownQuestion : IGUIEvent
{
    private bool useSpecialProp;
    public static int iTemplate;

    public BackToTownQuestion(int template = -1, bool ok = false)
    {
        useSpecialProp = ok;
        BackToTownQuestion.iTemplate = template;
    }

    public void ProcessOK()
    {
        if (useSpecialProp)
        {
            GpDeviceInterface.PlayInterstital();
            Control.guiManager.OpenGUI(new PackageGUI(true));
        }
        else
        {
            Control.mySceneManager.BackToTown(false, false);
        }
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }
}
