/*
 * A tutorial overlay with three modes picked by EUIGuideType, configured by a string array whose
 * element 0 is unused. The later elements hold "x,y,w,h" rects, integers and tip text. EB and EC
 * place a clickable button over a target. ED covers the screen with a mask texture that has
 * transparent holes under highlight rects, and steps through tip texts separated by '&'. When the
 * guide button is pressed, the code records either a screen position (button_func 0) or the
 * topmost UI Button under the pointer. After the overlay is gone, Close replays that click into
 * the scene or on the button. In EB and ED, Action turns taps elsewhere into "continue".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GuideGUI : IGUI
{
    /// <summary>
    /// The mask texture is coarse: SetMarkArea maps a 720x1280 reference screen onto 72x128 texels,
    /// so each texel covers 10 pixels.
    /// </summary>
    const int MARK_TEX_WIDTH = 72;
    const int MARK_TEX_HEIGHT = 128;

    Rect button_rect;
    int button_func;
    Button rayButton;
    Vector3 rayPos;

    string button_content;
    string tips_contents;

    Rect tips_rect;
    Rect flag_rect;
    int flag_pos;
    /// <summary>
    /// Created only in ED mode.
    /// </summary>
    List<Rect> hightlight_rect;

    List<string> contents;

    Image img_mark;
    Image img_highlight;
    Image img_flag;
    Button btn_click;
    RectTransform btn_rectTrans;
    Vector2 clickPos;
    RectTransform trans_content;
    Text txt_content;
    Material mark_material;

    Texture2D markMapTex;
    EUIGuideType Mode;

    GraphicRaycaster graphicRaycaster;

    /// <summary>
    /// If parms is null, every field keeps its default, so Mode is the enum's default value.
    /// </summary>
    public GuideGUI(EUIGuideType mode, string[] parms, GraphicRaycaster raycaster)
    {
        if (parms == null)
        {
            return;
        }
        graphicRaycaster = raycaster;

        Mode = mode;
        switch (Mode)
        {
            // EB layout: [1] button rect, [2] button_func, [3] tip text.
            case EUIGuideType.EB:
                button_rect = StringToRect(parms[1]);
                button_func = int.Parse(parms[2]);
                tips_contents = parms[3];
                break;
            case EUIGuideType.EC:
                button_rect = StringToRect(parms[1]);
                button_func = int.Parse(parms[2]);
                tips_contents = parms[3];
                tips_rect = StringToRect(parms[4]);
                break;
            // ED layout: [1] flag rect, [2] flag direction, [3] tips, [4] tip box rect, and every
            // element from [5] on is an extra highlight rect.
            case EUIGuideType.ED:
                hightlight_rect = new List<Rect>();
                flag_rect = StringToRect(parms[1]);
                flag_pos = int.Parse(parms[2]);
                tips_contents = parms[3];
                tips_rect = StringToRect(parms[4]);
                if (parms.Length > 5)
                {
                    for (int i = 5; i < parms.Length; i++)
                    {
                        hightlight_rect.Add(StringToRect(parms[i]));
                    }
                }
                break;
        }
        // Adds '#' to colour tags, so "<color=ff0000>" becomes "<color=#ff0000>".
        if (tips_contents != null && tips_contents.Contains("<color="))
        {
            tips_contents = tips_contents.Replace("<color=", "<color=#");
        }
    }

    /// <summary>
    /// A null string or "-1" yields an all-zero rect. Otherwise it parses four comma-separated
    /// floats, so "10,20,100,50" gives x 10, y 20, width 100, height 50. Fewer than four parts
    /// throws.
    /// </summary>
    Rect StringToRect(string parm)
    {
        Rect temp = new Rect(0, 0, 0, 0);
        if (parm == null || parm == "-1")
            return temp;
        string[] sTemp = parm.Split(',');
        temp.x = float.Parse(sTemp[0]);
        temp.y = float.Parse(sTemp[1]);
        temp.width = float.Parse(sTemp[2]);
        temp.height = float.Parse(sTemp[3]);
        return temp;
    }

    /// <summary>
    /// Starts fully opaque white. SetMarkArea later cuts transparent holes into it.
    /// </summary>
    void InitMarkTexture()
    {
        markMapTex = new Texture2D(MARK_TEX_WIDTH, MARK_TEX_HEIGHT, TextureFormat.ARGB32, false);
        for (int i = 0; i < MARK_TEX_WIDTH; i++)
        {
            for (int j = 0; j < MARK_TEX_HEIGHT; j++)
            {
                markMapTex.SetPixel(i, j, new Color(1, 1, 1, 1));
            }
        }
        markMapTex.Apply(false);
        mark_material.SetTexture("_TintTex", markMapTex);
    }

    /// <summary>
    /// Scales the element's screen rect to texels. For example, x 360, y 640, w 144, h 128 becomes
    /// x 36, y 64, w 14 (14.4 rounded) and h 13 (12.8 rounded). Texels outside the texture are
    /// skipped, and the rest get alpha 0.
    /// </summary>
    void SetMarkArea(RectTransform rectTrans)
    {
        Rect mapRect = Utils.GetScreenRect(rectTrans);
        int x = Mathf.RoundToInt((mapRect.x / 720) * MARK_TEX_WIDTH);
        int y = Mathf.RoundToInt((mapRect.y / 1280) * MARK_TEX_HEIGHT);
        int width = Mathf.RoundToInt((mapRect.width / 720) * MARK_TEX_WIDTH);
        int height = Mathf.RoundToInt((mapRect.height / 1280) * MARK_TEX_HEIGHT);
        for (int i = x; i < x + width; i++)
        {
            for (int j = y; j < y + height; j++)
            {
                if (i < 0 || i >= MARK_TEX_WIDTH)
                    continue;
                if (j < 0 || j >= MARK_TEX_HEIGHT)
                    continue;
                markMapTex.SetPixel(i, j, new Color(1, 1, 1, 0));

            }
        }
        // Uploads the edited pixels. Without this the holes would not appear.
        markMapTex.Apply(false);
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_GuideGUI;
        img_flag = GameTools.GetComponent<Image>(trans, "Img_zhiyinjiantou");
        img_mark = GameTools.GetComponent<Image>(trans, "Img_zezhao");
        img_highlight = GameTools.GetComponent<Image>(trans, "Img_gaoliangkuang");
        btn_click = GameTools.GetComponent<Button>(trans, "Btn_zhiyinshouzhi");
        btn_rectTrans = btn_click.GetComponent<RectTransform>();
        trans_content = GameTools.GetComponent<RectTransform>(trans, "Img_yingkaokuang");
        txt_content = GameTools.GetComponent<Text>(trans_content, "Txt_wenzi");

        btn_click.gameObject.SetActive(false);
        mark_material = img_mark.material;

        switch (Mode)
        {
            // EC uses a separate free-standing text, hides the tip box and disables the mask,
            // leaving only the button and text.
            case EUIGuideType.EC:
                btn_click.gameObject.SetActive(true);
                txt_content = GameTools.GetComponent<Text>(trans, "Txt_yindaowenzi");
                trans_content.gameObject.SetActive(false);
                img_flag.gameObject.SetActive(false);
                img_highlight.gameObject.SetActive(false);
                img_mark.enabled = false;

                txt_content.text = tips_contents;
                txt_content.rectTransform.anchoredPosition = new Vector3(tips_rect.x, tips_rect.y);
                txt_content.rectTransform.sizeDelta = new Vector2(tips_rect.width, tips_rect.height);
                
                btn_rectTrans.sizeDelta = new Vector2(button_rect.width, button_rect.height);
                btn_rectTrans.anchoredPosition = new Vector3(button_rect.x, button_rect.y);
                break;
            // EB hides the tip box until the button is pressed. The first tip then appears through
            // GUIEvent(0).
            case EUIGuideType.EB:
                btn_rectTrans.sizeDelta = new Vector2(button_rect.width, button_rect.height);
                btn_rectTrans.anchoredPosition = new Vector3(button_rect.x, button_rect.y);
                btn_click.gameObject.SetActive(true);
                img_flag.gameObject.SetActive(false);
                img_highlight.gameObject.SetActive(false);
                img_mark.enabled = false;
                InitContentList();
                trans_content.gameObject.SetActive(false);
                break;
            case EUIGuideType.ED:
                InitMarkTexture();
                img_flag.rectTransform.sizeDelta = new Vector2(flag_rect.width, flag_rect.height);
                img_flag.rectTransform.anchoredPosition = new Vector3(flag_rect.x, flag_rect.y);
                // flag_pos 1 mirrors the arrow vertically.
                if (flag_pos == 1)
                {
                    img_flag.rectTransform.localScale = new Vector3(1, -1, 1);
                }
                // The first rect reuses the existing highlight image. Each further rect clones it
                // as a sibling, and every highlight cuts its own hole in the mask.
                if (hightlight_rect.Count > 0)
                {
                    img_highlight.rectTransform.sizeDelta = new Vector2(hightlight_rect[0].width, hightlight_rect[0].height);
                    img_highlight.rectTransform.anchoredPosition = new Vector3(hightlight_rect[0].x, hightlight_rect[0].y);
                    SetMarkArea(img_highlight.rectTransform);
                    for (int i = 1; i < hightlight_rect.Count; i++)
                    {
                        GameObject go = Object.Instantiate(img_highlight.gameObject);
                        go.transform.SetParent(img_highlight.transform.parent, false);
                        Image img_new = go.GetComponent<Image>();
                        img_new.rectTransform.sizeDelta = new Vector2(hightlight_rect[i].width, hightlight_rect[i].height);
                        img_new.rectTransform.anchoredPosition = new Vector3(hightlight_rect[i].x, hightlight_rect[i].y);
                        SetMarkArea(img_new.rectTransform);
                    }
                }
                InitContentList();
                // ED shows its first tip immediately.
                CheckNextContent();
                trans_content.anchoredPosition = new Vector3(tips_rect.x, tips_rect.y);
                break;
        }

        // Flags the touch as a GUI button press before handling it as event 0.
        btn_click.onClick.AddListener(() =>
        {
            MySceneManager.isTouchGUIButton = true;
            GUIEvent(0);
        });
    }

    /// <summary>
    /// Tips are taken from the front. With "A&amp;B" the guide shows A, then B, and the third call
    /// closes it.
    /// </summary>
    void CheckNextContent()
    {
        if (contents != null && contents.Count > 0)
        {
            txt_content.text = contents[0];
            contents.RemoveAt(0);
            trans_content.gameObject.SetActive(true);
        }
        else
        {
            Control.guiManager.CloseGUI(iUiId);
        }
    }

    void InitContentList()
    {
        if (tips_contents != null)
        {
            contents = new List<string>();
            // Split keeps empty parts, so "A&&B" gives three entries, one of them empty.
            contents.AddRange(tips_contents.Split('&'));
        }
    }

    public override void Action()
    {
        // EC is driven only by its button.
        if (gameObject == null || !isFocus || Mode == EUIGuideType.EC)
        {
            return;
        }

        // While the guide button is visible, taps elsewhere do nothing.
        if (btn_click.gameObject.activeSelf)
            return;

        if (Control.inputManager.GetMouseButtonUp(0))
        {
            clickPos = Control.inputManager.MousePosition;
            // A release over the enabled button is left to the button's own onClick, so it is not
            // counted twice.
            if (btn_click.enabled && RectTransformUtility.RectangleContainsScreenPoint(btn_rectTrans, clickPos))
                return;
            else
                GUIEvent(1);
        }
    }

    public override void GUIEvent(int eventType)
    {
        // 点击继续引导
        Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
        switch (eventType)
        {
            case 0:
                // Mode 0 stores the pointer position for a scene ray in Close. Any other mode
                // raycasts the UI and keeps the Button on the first hit, which is null if that
                // object has no Button.
                if (button_func == 0)
                {
                    rayPos = Input.mousePosition;
                }
                else
                {
                    PointerEventData point = new PointerEventData(Control.eventSystem);
                    point.position = Input.mousePosition;
                    point.pressPosition = Input.mousePosition;
                    var rTemp = new List<RaycastResult>();
                    graphicRaycaster.Raycast(point, rTemp);
                    if (rTemp.Count > 0)
                        rayButton = rTemp[0].gameObject.GetComponent<Button>();
                    rTemp.Clear();
                }
                switch (Mode)
                {
                    // After the button press, EB advances to its tips and hides the button, so
                    // Action handles later taps.
                    case EUIGuideType.EB:
                        CheckNextContent();
                        btn_click.gameObject.SetActive(false);
                        break;
                    case EUIGuideType.EC:
                        Control.guiManager.CloseGUI(iUiId);
                        break;
                }
                break;
            case 1:
                CheckNextContent();
                break;
        }
    }

    public override void Close()
    {
        // The runtime-created texture is destroyed explicitly so it is not left in memory.
        if (markMapTex != null)
        {
            GameObject.Destroy(markMapTex);
        }

        // Only EB and EC forward the recorded click, and only on Close, so it reaches the real
        // target once the overlay is gone. ED forwards nothing.
        switch (Mode)
        {
            case EUIGuideType.EB:
            case EUIGuideType.EC:

                if (button_func == 0)
                {
                    Control.mySceneManager.HandleScreenPointToRay(rayPos);
                }
                else
                {
                    // UI处理
                    if (rayButton != null)
                        rayButton.onClick.Invoke();
                }
                break;
        }
    }
}
