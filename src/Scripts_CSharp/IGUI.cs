/*
 * Base class for every managed window. GUIManager sets GameObject to the loaded layout, then calls
 * Init, SetFoucs and Open, calls Action every frame, and calls Close on removal. The GameObject
 * setter caches the Transform, RectTransform, GraphicRaycaster and Canvas, and SetFoucs
 * dereferences the last two. A layout therefore needs both a Canvas and a GraphicRaycaster before
 * its focus changes.
 */
using UnityEngine;

public abstract class IGUI
{
    public virtual void Action()
    {
    }

    /// <summary>
    /// Counted by GUIManager; while any open window has it set, the main screen is hidden.
    /// </summary>
    [HideInInspector]
    public bool isFullScreen = false;
    /// <summary>
    /// 是否限制摄像头移动
    /// </summary>
    [HideInInspector]
    public bool isLimitCameraMove = true;

    /// <summary>
    /// Assigned by GUIManager on each push; tips windows never receive one.
    /// </summary>
    [HideInInspector]
    public int iGuid;
    /// <summary>
    /// 实际的界面ID
    /// </summary>
    [HideInInspector]
    public int iUiId;
    /// <summary>
    /// 界面动态获取焦点状态
    /// </summary>
    [HideInInspector]
    public bool isFocus;
    [HideInInspector]
    public bool isOpen;

    protected GameObject gameObject;
    protected Transform trans;
    protected RectTransform rectTrans;
    private UnityEngine.UI.GraphicRaycaster raycaster;
    protected Canvas canvas;

    /// <summary>
    /// 获取canvas
    /// </summary>
    public Canvas Canvas { get { return canvas; } }

    /// <summary>
    /// 获取RectTransform
    /// </summary>
    public RectTransform RectTrans { get { return rectTrans; } }

    /// <summary>
    /// 绑定gameobject
    /// </summary>
    public GameObject GameObject
    {
        get
        {
            return gameObject;
        }

        set
        {
            gameObject = value;
            trans = gameObject.transform;
            rectTrans = gameObject.GetComponent<RectTransform>();
            raycaster = gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>();
            canvas = gameObject.GetComponent<Canvas>();
        }
    }

    public virtual void Open()
    {
        isOpen = true;
    }

    public virtual void Close()
    {
    }

    /// <summary>
    /// 设置显示顺序等
    /// </summary>
    /// <param name="ok"></param>
    public virtual void SetFoucs(bool ok)
    {
        // A focused window draws at COMMON_UI_TOP_SORTING_ORDER (1), above unfocused ones at 0.
        // The window with id GUIDef.GUI_MainGUI keeps its own sorting order, but its raycasts are
        // still switched.
        isFocus = ok;
        raycaster.enabled = ok;
        raycaster.ignoreReversedGraphics = ok;
        //背包界面比较特殊
        if (iUiId == GUIDef.GUI_MainGUI)
        {
            return;
        }
        canvas.sortingOrder = ok ? GUIManager.COMMON_UI_TOP_SORTING_ORDER : GUIManager.COMMON_UI_SORTING_ORDER;
    }

    /// <summary>
    /// 获取graphicRaycaster
    /// </summary>
    public UnityEngine.UI.GraphicRaycaster Raycaster { get { return raycaster; } }

    /// <summary>
    /// 初始化Button等事件
    /// </summary>
    public abstract void Init();

    /// <summary>
    /// 事件类型 
    /// </summary>
    /// <param name="eventType"></param>
    public abstract void GUIEvent(int eventType);
}
