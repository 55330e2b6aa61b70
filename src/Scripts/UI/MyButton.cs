/*
 * Draws a button in immediate-mode GUI and polls it once per frame. Update(rect) returns true on
 * the frames that count as a press, and Draw(rect, text) paints the button from isClick and
 * status. The hit area is a circle centred in the rect, with a radius of half the rect's width.
 * Normal buttons show the down texture while held, and choice buttons flip status between
 * STATUS_OPEN and STATUS_CLOSE when a press ends on them. With needTouchClick set, holding a press
 * fires again every TOUCH_CLICK_INTER seconds. Update routes only to UpdateMobile; UpdatePc reads
 * the mouse and is called directly.
 */
using UnityEngine;

public class MyButton
{
    private const float TOUCH_CLICK_INTER = 0.18f;//连续触发按钮的初始间隔时间
    
    public static int TYPE_NORMAL = 0;
    public static int TYPE_CHOICE = 1;
    public static int TYPE_NULL = 2;

    public static int STATUS_OPEN = 1;
    public static int STATUS_CLOSE = 2;
    
    private GUIStyle style;
    
    private int type;
    /// <summary>
    /// Zero matches neither status constant; the constructor sets STATUS_OPEN.
    /// </summary>
    private int status = 0;
    private int fontSize;
    
    private Texture2D upImage;
    private Texture2D downImage;
    
    private bool isEnable = false;
    /// <summary>
    /// True while a press that began on the button is held. It selects the down texture and gates
    /// repeat firing.
    /// </summary>
    private bool isClick = false;
    
    /// <summary>
    /// Start of the current repeat interval in Time.time seconds; hadRecordTouchTime says whether
    /// it has been set for this press.
    /// </summary>
    private float fStartTime = 0;
    private bool hadRecordTouchTime = false;
    public bool needTouchClick = false;//按钮按下是否连续触发


    public MyButton(int btnType, Texture2D upImg, Texture2D downImg, bool needTouchClick = false)
    {
        type = btnType;
        upImage = upImg;
        downImage = downImg;

        status = STATUS_OPEN;
        isEnable = true;
        isClick = false;
        this.needTouchClick = needTouchClick;
    }

    /// <summary>
    /// 设置按钮的图片
    /// </summary>
    /// <param name="upImg">按钮抬起时的图片</param>
    /// <param name="downImg">按钮按下时的图片</param>
    public void SetTex(Texture2D upImg, Texture2D downImg)
    {
        upImage = upImg;
        downImage = downImg;
    }
    
    /// <summary>
    /// 设置按钮是否有效
    /// </summary>
    public void SetEnable(bool ok)
    {
        isEnable = ok;
    }

    /// <summary>
    /// 设置按钮集合图的状态
    /// </summary>
    /// <param name="status">true表示处于第一张图，false表示处于第二张图</param>
    public void SetStatus(bool status)
    {
        if (status)
        {
            this.status = STATUS_OPEN;
        }
        else
        {
            this.status = STATUS_CLOSE;
        }

    }

    /// <summary>
    /// 更新按钮的状态
    /// </summary>
    /// <returns>true表示按钮被按下</returns>
    public bool Update(Rect rect)
    {
        // A disabled button never reports a press, and its press state is not updated.
        if (isEnable)
            return UpdateMobile(rect);
        else
            return false;
    }


    /// <summary>
    /// Written on each call by IsPointInCircleRect to hold the rect centre.
    /// </summary>
    private Vector2 pivot;
    /// <summary>
    /// Height is ignored. For rect (100, 200, 80, 40), the centre is (140, 220) and the radius is
    /// 40, so (140, 250) counts as inside although it lies below the rect.
    /// </summary>
    private bool IsPointInCircleRect(Rect rect, Vector2 point)
    {
        pivot.x = rect.x + rect.width * 0.5f;
        pivot.y = rect.y + rect.height * 0.5f;
        return Vector2.Distance(point, pivot) < rect.width * 0.5f;
    }

    /// <summary>
    /// 更新按钮状态
    /// </summary>
    public bool UpdatePc(Rect rect)
    {
        bool isClickRetu = false;
        Vector2 clickPos = Control.inputManager.ScaledScreenMousePosition;

        // A press counts only if it starts inside the circle. A press that starts outside clears
        // isClick, so dragging onto the button never fires it.
        if (Control.inputManager.GetMouseButtonDown(0))
        {
            if (IsPointInCircleRect(rect, clickPos))
            {
                isClick = true;
                isClickRetu = true;     //代表按钮被按下
                hadRecordTouchTime = false;
            }
            else
            {
                isClick = false;
            }
        }
        else if (Control.inputManager.GetMouseButtonUp(0))
        {
            // Release toggles a choice button whenever the pointer is over it, wherever the press
            // began.
            if (IsPointInCircleRect(rect, clickPos))
            {
                if (type == TYPE_CHOICE)//选择按钮
                {
                    status = (status == STATUS_OPEN) ? STATUS_CLOSE : STATUS_OPEN;
                }
            }
            hadRecordTouchTime = false;
            isClick = false;
        }
        else if (Control.inputManager.GetMouseButton(0) && needTouchClick && isClick)
        {
            // The timer starts on the first held frame after the press, not on the press frame
            // itself. The first repeat fires on the first frame at least 0.18 s after that held
            // frame, and the timer then restarts for each following repeat.
            if (!hadRecordTouchTime)
            {
                fStartTime = Time.time;
                hadRecordTouchTime = true;
            }
            if (Time.time - fStartTime >= TOUCH_CLICK_INTER)
            {
                fStartTime = Time.time;
                isClickRetu = true;
            }
        }

        return isClickRetu;
    }

    /// <summary>
    /// 更新按钮状态
    /// </summary>
    public bool UpdateMobile(Rect rect)
    {
        bool isClickRetu = false;
        // Every touch is checked each frame; touches outside the circle are ignored.
        int iCount = Control.inputManager.GetTouchCount();
        if (iCount > 0)
        {
            // Stays true unless some touch inside the circle is beginning, moving or resting,
            // which means the button is no longer held.
            bool holdIsClick = true;
            bool endedOnButton = false;
            for (int i = 0; i < iCount; i++)
            {
                Touch touch = Control.inputManager.GetTouch(i);
                Vector2 touchPos = Control.inputManager.GetScaledTouchPos(i);
                if (IsPointInCircleRect(rect, touchPos))
                {
                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            // A second finger landing while another already holds the button does
                            // not fire again.
                            if (!isClick)
                            {
                                isClick = true;
                                isClickRetu = true;//代表按钮被按下
                                hadRecordTouchTime = false;
                            }
                            holdIsClick = false;
                            break;
                        case TouchPhase.Ended:
                            isEnable = true;
                            // This only matters if, after the loop, no other touch still holds the
                            // button.
                            endedOnButton = true;
                            break;
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            if (needTouchClick && isClick)
                            {
                                if (!hadRecordTouchTime)
                                {
                                    fStartTime = Time.time;
                                    hadRecordTouchTime = true;
                                }
                                if (Time.time - fStartTime >= TOUCH_CLICK_INTER)
                                {
                                    fStartTime = Time.time;
                                    isClickRetu = true;
                                }
                            }
                            holdIsClick = false;
                            break;
                    }
                }
            }

            // The button is released when no touch inside the circle is held. A choice button
            // toggles only if one of those touches ended on it, so a touch that ends inside while
            // another still rests there leaves the status unchanged.
            if (holdIsClick)//没有触摸按钮
            {
                isClick = false;
                if (type == TYPE_CHOICE && endedOnButton)//选择按钮
                {
                    status = (status == STATUS_OPEN) ? STATUS_CLOSE : STATUS_OPEN;
                }
            }
        }
        else
        {
            // With no touches at all, the button is released without toggling.
            isClick = false;
        }

        return isClickRetu;
    }

    /// <summary>
    /// 绘制按钮
    /// </summary>
    /// <param name="rect">按钮大小</param>
    /// <param name="strContent">按钮上的文字</param>
    public void Draw(Rect rect, string strContent)
    {
        if (isEnable)
        {
            if (type == TYPE_NORMAL)//普通按钮
            {
                if (isClick)
                {
                    GUI.DrawTexture(rect, downImage);
                }
                else
                {
                    if (upImage) GUI.DrawTexture(rect, upImage);
                }
                if (strContent != null && style != null)
                {
                    // Centring assumes each character is fontSize wide. For width 200, two
                    // characters at size 20 give startX = x + (200 - 40) / 2 = x + 80.
                    float startX = rect.x + (rect.width - strContent.Length * fontSize) / 2f;
                    float startY = rect.y + (rect.height - fontSize) / 2f;

                    GUI.Label(new Rect(startX, startY, rect.width, rect.height), strContent, style);
                }
            }
            else if (type == TYPE_CHOICE)//选择按钮
            {
                // Choice buttons show which state they are in, not whether they are held, and they
                // draw no text.
                if (status == STATUS_OPEN)//处于第一状态
                {
                    GUI.DrawTexture(rect, upImage);
                }
                else//处于第二状态
                {
                    GUI.DrawTexture(rect, downImage);
                }
            }
            else
            {
                // TYPE_NULL, or any other unknown type, draws nothing while enabled.
                return;
            }
        }
        else //无效按钮会统一的现实图片为upImg
        {
            // Disabled buttons of every type, TYPE_NULL included, show the up texture and the
            // label.
            GUI.DrawTexture(rect, upImage);
            if (strContent != null && style != null)
            {
                float startX = rect.x + (rect.width - strContent.Length * fontSize) / 2f;
                float startY = rect.y + (rect.height - fontSize) / 2f;

                GUI.Label(new Rect(startX, startY, rect.width, rect.height), strContent, style);
            }
        }
    }
    /// <summary>
    /// 释放按钮所用纹理的引用
    /// </summary>
    public void Free()
    {
        // Only this button's references are dropped; the textures themselves are not destroyed
        // here.
        upImage = null;
        downImage = null;
    }
}
