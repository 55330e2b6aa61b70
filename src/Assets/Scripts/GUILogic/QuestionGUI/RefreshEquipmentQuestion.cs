/// <summary>
/// Confirms a paid refresh of the equipment store. OK stops when the player lacks the price; type 1
/// passes true as the check's third argument. Otherwise it closes the question, spends the price
/// and refreshes the given store window. Cancel closes the question and, when built with video
/// true, plays a video ad for that window's id.
/// </summary>
public class RefreshEquipmentQuestion : IGUIEvent
{
    private int comsumType;
    private int price;
    private EquipStoreGUI gui;
    private bool playerVideo;

    public RefreshEquipmentQuestion(EquipStoreGUI gui, int comsumType, int price, bool video)
    {
        this.comsumType = comsumType;
        this.price = price;
        this.gui = gui;
        this.playerVideo = video;
    }

    public void ProcessOK()
    {
        if (!PropsManager.CheckHadEnoughProps(comsumType, price, comsumType == 1))
        {
            return;
        }
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        PropsManager.HandleUsePropsByTemplateId(comsumType, price, S._("装备商店刷新"));
        gui.RefreshEquipments();
    }

    public void ProcessCancel()
    {
        if (playerVideo)
        {
            Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
            GpDeviceInterface.PlayVideoAD(gui.iUiId);
        }
        else
        {
            Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        }
    }
}
