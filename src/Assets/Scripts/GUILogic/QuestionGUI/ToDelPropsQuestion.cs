/// <summary>
/// 背包满的时删除物品
/// </summary>
public class ToDelPropsQuestion : IGUIEvent
{
    private Props prop;

    public ToDelPropsQuestion(Props props)
    {
        this.prop = props;
    }

    public void ProcessOK()
    {
        // Opens the bag with a close callback, so the held prop is shown and granted only after
        // that bag closes.
        Control.guiManager.OpenGUI(new PackageGUI(false, OnPackageGUIClose));
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }

    /// <summary>
    /// Runs when that bag closes. It shows the gain popup at the player unit's name position, then
    /// passes the prop to HandleGetProps with true.
    /// </summary>
    public void OnPackageGUIClose()
    {
        Control.mainGUI.AppendGainProp(PlayerManager.currPlayerUnit.NamePos, prop);

        PropsManager.HandleGetProps(prop, true);
    }
}
