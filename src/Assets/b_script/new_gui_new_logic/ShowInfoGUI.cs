/*
 * A minimal message window that keeps only the content string; its constructors ignore the image,
 * the success flag and the title. Events 1 and 2 go to guiEvent's cancel or OK handler when one is
 * set, and otherwise close the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowInfoGUI  : IGUI
{
    private IGUIEvent guiEvent = null;
    private string strContent;

    public ShowInfoGUI(Texture2D theimg,  string content, string title)
    {
        this.strContent=content;
    }

    public ShowInfoGUI(bool isSuccess, string content, string title)
    {
        this.strContent = content;
    }

    public override void Init()
    {
    }
    
    public override void Close()
    {
        //释放UI
        guiEvent = null;
    }

    public override void GUIEvent(int eventType)
    {
        // Only event codes below 101 play the click sound.
        if (eventType < 101)
            Control.audioManager.PlaySound("ui/yx_anniu");

        if (eventType == 1)
        {
            if (guiEvent != null)
                guiEvent.ProcessCancel();
            else
                Control.guiManager.CloseGUI(iUiId);
        }
        else if (eventType == 2)
        {
            if (guiEvent != null)
                guiEvent.ProcessOK();
            else
                Control.guiManager.CloseGUI(iUiId);
        }
    }
}
