/*
 * Plays an intro screen: three images fade in one after another, then a continue prompt appears,
 * and a mouse release closes it, marks the game as started and recorded, finishes the scene load
 * and saves. Open starts the fade and hides the prompt; Action advances it each frame while the
 * window has focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryGUI : IGUI
{
    /// <summary>
    /// Alpha gained per second, so each image takes about a second to go from transparent to
    /// opaque.
    /// </summary>
    private const float WORD_SPEED = 1.0f;

    private Image[] wordImage;
    private int iWordIndex;
    private bool isWordStart;
    private Color tempColor;

    private Text txt_des;
    
    public StoryGUI()
    {
	}

    public override void Init()
    {
        iUiId = GUIDef.GUI_StoryGUI;
        
        wordImage = new Image[3];
        wordImage[0] = GameTools.GetComponent<Image>(trans, "img_1");
        wordImage[1] = GameTools.GetComponent<Image>(trans, "img_2");
        wordImage[2] = GameTools.GetComponent<Image>(trans, "img_3");

        txt_des = GameTools.GetComponent<Text>(trans, "Txt_jixu");
        txt_des.text = S._("点击屏幕继续");
    }

    public override void Open()
    {
        base.Open();
        Control.FreeLoginGUI();
        if (wordImage[0] != null)
        {
            this.isWordStart = true;
            this.iWordIndex = 0;
            // The fade starts from the image's current alpha.
            this.tempColor = wordImage[this.iWordIndex].color;
            txt_des.enabled = false;
        }
    }


    public override void Close()
    {
    }

    public override void Action()
    {
        if (gameObject == null)
        {
            return;
        }
        if (!isFocus)
        {
            return;
        }
        if (isWordStart)
        {
            tempColor.a += Time.deltaTime * WORD_SPEED;
            // Once alpha passes 1 the image keeps the last value written, and the next frame moves
            // on to the next image.
            if (tempColor.a <= 1.0f)
            {
                wordImage[this.iWordIndex].color = tempColor;
            }
            else if(iWordIndex < wordImage.Length - 1)
            {
                iWordIndex++;
                tempColor = wordImage[this.iWordIndex].color;
            }
            else
            {
                isWordStart = false;
                txt_des.enabled = true;
            }
        }

        // The enabled prompt is what lets a release close the screen; this can happen on the same
        // frame the last fade ends.
        if (txt_des.enabled)
        {
            
            if (Control.inputManager.GetMouseButtonUp(0))
            {
                GUIEvent(0);
            }
        }
    }

    public override void GUIEvent(int eventType)
    {
        // The button sound plays only for codes below 101.
        if (eventType < 101)
        {
            Control.audioManager.PlaySound("ui/yx_anniu", 0.0f, 0.0f);
        }

        switch (eventType)
        {
            case 0:
                Control.guiManager.CloseGUI(iUiId);
                Control.CheckLoadingGUI();

                Control.isHadBeginGame = true;
                Control.mySceneManager.FinishSceneLoad();

                Control.isHadRecord = true;
                GpDeviceInterface.SaveData(false);
                break;
        }

    }

}
