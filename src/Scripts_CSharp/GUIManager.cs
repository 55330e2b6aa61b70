/*
 * Keeps a stack of open windows that survives scene loads, handles open and close requests at most
 * one of each per frame, and runs each window's per-frame Action. Callers queue requests through
 * OpenGUI and CloseGUI. Update first runs the main and tip screens and every stacked window, then
 * handles one close and then one open. An open loads the window's layout asynchronously, parents
 * it here, calls Init and pushes it on common_windows, where only the last node has focus; tips
 * windows go to a separate list. On every push and removal, counters for full-screen and
 * camera-limiting windows and the shared Control.Pause count are updated to match the stack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// GUI管理器，控制界面的显示和隐藏，以及调用相应方法
/// </summary>
public class GUIManager : MonoBehaviour
{
    /// <summary>
    /// GUI管理器的回调函数
    /// </summary>
    /// <param name="igui"></param>
    public delegate void GUIEventCallBack(IGUI igui);

    #region 面板的UI渲染顺序设置
    /// <summary>
    /// ********* 特效类UI的SortingOrder设置    *********
    /// </summary>
    public const int SPECIAL_UI_SORTING_ORDER = 2;
    /// <summary>
    /// ********* 普通类UI的Top SortingOrder设置    ********* 
    /// </summary>
    public const int COMMON_UI_TOP_SORTING_ORDER = 1;
    /// <summary>
    /// ********* 普通类UI的SortingOrder设置    ********* 
    /// </summary>
    public const int COMMON_UI_SORTING_ORDER = 0;
    /// <summary>
    /// ********* 主界面的SortingOrder设置    ********* 
    /// </summary>
    public const int MAIN_UI_SORTING_ORDER = -10;
    /// <summary>
    /// ********* 登陆界面的SortingOrder设置    ********* 
    /// </summary>
    public const int LOGIN_UI_SORTING_ORDER = -1;
    /// <summary>
    /// ********* 获得界面的SortingOrder设置    ********* 
    /// </summary>
    public const int GAIN_UI_SORTING_ORDER = 3;
    /// <summary>
    /// ********* 加载界面的SortingOrder设置    ********* 
    /// </summary>
    public const int LOADING_UI_SORTING_ORDER = 4;
    #endregion

    /// <summary>
    /// Raised after a window has been pushed, focused and opened on the stack; tips windows never
    /// raise it.
    /// </summary>
    public GUIEventCallBack OnGUIOpened;
    /// <summary>
    /// Raised after the node leaves the stack but before the window's Close and destruction, so
    /// handlers still see a live GameObject.
    /// </summary>
    public GUIEventCallBack OnGUIClosed;

    /// <summary>
    /// 当前界面的数量计数
    /// </summary>
    private int guidCount = 0;
    /// <summary>
    /// 当前界面开启全屏的数量
    /// </summary>
    private int full_screen_count = 0;
    /// <summary>
    /// 当前界面开启限制摄像头移动的数量
    /// </summary>
    private int limit_camera_count = 0;
    /// <summary>
    /// 普通UI
    /// </summary>
    private LinkedList<IGUI> common_windows = new LinkedList<IGUI>();
    /// <summary>
    /// 跳入控制台提示
    /// </summary>
    private LinkedList<IGUI> tipsInfoGUIs = new LinkedList<IGUI>();

    /// <summary>
    /// Update takes at most one request from each queue per frame, so CloseAllGUI with three
    /// windows open needs three frames to finish. The queues hold references and accept duplicates;
    /// a duplicate close finds no node and only refreshes focus and camera.
    /// </summary>
    private Queue<IGUI> open_queue = new Queue<IGUI>();
    private Queue<IGUI> close_queue = new Queue<IGUI>();

    public static float guiWidth = 0;
    public static float guiHeight = 0;
    public static bool is43Screen = false;

    /// <summary>
    /// Cached transform; every loaded window layout is parented under it.
    /// </summary>
    private Transform trans;

    /// <summary>
    /// 主UI初始化
    /// </summary>
    void Awake()
    {
        // Keeps the manager, and the window layouts parented under it, alive across scene loads.
        DontDestroyOnLoad(this);
        InitCommonResource();
        trans = transform;
    }

    /// <summary>
    /// Windows run before the queues are drained, and a pending close is applied before a pending
    /// open. A window that is closed and reopened in the same frame is therefore removed and
    /// destroyed first, then loaded again.
    /// </summary>
    void Update()
    {
        //主界面
        Control.mainGUI.Action();
        Control.propTipsGUI.Action();
        Control.missionTipsGUI.Action();

        // Runs every stacked window from bottom to top, then the tips windows.
        DoAction();
        SpecialGUIAciton();

        //界面关闭 （这个有用，勿删）
        if (close_queue.Count > 0)
        {
            IGUI igui = close_queue.Dequeue();
            // Looks the window up by reference. If it is no longer on the stack, node stays null
            // and nothing is removed, but focus and camera are still refreshed below.
            LinkedListNode<IGUI> node = common_windows.First;
            while ((node != null))
            {
                if (node.Value == igui)
                {
                    // Counters are only decremented for a window that was actually found, which
                    // matches the increments in OpenGUI.
                    if (igui.isFullScreen)
                    {
                        --full_screen_count;
                    }
                    if (igui.isLimitCameraMove)
                    {
                        --limit_camera_count;
                    }
                    break;
                }
                node = node.Next;
            }
            if (node != null)
            {
                // The guide notifications and OnGUIClosed run before Close, while the window's
                // GameObject still exists.
                common_windows.Remove(node);
                //新手引导
                Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.ECloseGUI, node.Value.iUiId.ToString(), null);
                Control.myGuideManager.CheckUiClose(node.Value.iUiId);
                if (OnGUIClosed != null)
                {
                    OnGUIClosed(node.Value);
                }

                node.Value.Close();
                // Destroy takes effect later in the frame, so detaching first takes the layout out
                // of the manager's hierarchy at once.
                node.Value.GameObject.transform.SetParent(null); //从关闭的UI直接析构
                // Releases the layout asset under the same type-name key that was passed to
                // Resource.LoadLayout when the window was opened.
                AssetManager.Instance.UnLoadAsset(node.Value.GetType().ToString(), false);
                GameObject.Destroy(node.Value.GameObject);
            }
            // The new top window regains focus. If this removal emptied the stack, the pause taken
            // by the first push is released. Example: open A (Pause 0→1), open B, close B, close
            // A, and Pause is back to 0.
            if (common_windows.Last != null)
            {
                common_windows.Last.Value.SetFoucs(true);
            }
            else if (node != null)
            {
                --Control.Pause;
            }

            UpdateCamera();

            // The main screen has focus only while the stack is empty, and is hidden while any
            // full-screen window is open.
            Control.mainGUI.SetFoucs(common_windows.Count == 0);
            Control.mainGUI.Hide(full_screen_count > 0);
        }

        //界面开启 （这个有用，勿删）
        if (open_queue.Count > 0)
        {
            IGUI igui = open_queue.Dequeue();
            // The public OpenGUI queues without checking, so null can arrive here and is dropped.
            if (igui != null)
            {
                // A window already on the stack is not loaded again; it is moved to the top
                // instead.
                LinkedListNode<IGUI> node = common_windows.Find(igui);
                if (node == null)
                {
                    // The callback parents the new instance here and binds it to the IGUI, whose
                    // setter caches the Canvas and GraphicRaycaster. It then runs Init and only
                    // after that pushes the window, so SetFoucs in OpenGUI has those components.
                    Resource.LoadLayout(igui.GetType().ToString(),
                        new LayoutLoadEvent(
                            delegate(GameObject ui)
                            {
                                ui.transform.SetParent(trans);
                                igui.GameObject = ui;
                                igui.Init();
                                OpenGUI(igui, common_windows);
                                //新手引导
                                if (igui.iUiId != GUIDef.GUI_PackageGUI)
                                {
                                    Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, igui.iUiId.ToString(), null);
                                }

                                UpdateCamera();

                                Control.mainGUI.SetFoucs(common_windows.Count == 0);
                                Control.mainGUI.Hide(full_screen_count > 0);
                            }),
                        AssetEngine.EAssetReleaseOpportunity.EResetScene);
                }
                else
                {
                    // The old top loses focus before the node is moved to the end. If the node was
                    // already the top, it is unfocused and then focused again.
                    if (common_windows.Last != null)
                    {
                        common_windows.Last.Value.SetFoucs(false);
                    }
                    common_windows.Remove(node);
                    common_windows.AddLast(node);
                    node.Value.SetFoucs(true);
                    //新手引导
                    if (igui.iUiId != GUIDef.GUI_PackageGUI)
                    {
                        Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EOpenGUI, igui.iUiId.ToString(), null);
                    }

                    UpdateCamera();

                    Control.mainGUI.SetFoucs(common_windows.Count == 0);
                    Control.mainGUI.Hide(full_screen_count > 0);
                }
            }
        }
    }

    /// <summary>
    /// 普通UI控制台跳入
    /// </summary>
    private void DoAction()
    {
        LinkedListNode<IGUI> node = common_windows.First;
        while ((node != null))
        {
            node.Value.Action();
            node = node.Next;
        }
    }

    /// <summary>
    /// 特殊UI控制台跳入
    /// </summary>
    private void SpecialGUIAciton()
    {
        LinkedListNode<IGUI> node = tipsInfoGUIs.First;
        while ((node != null))
        {
            node.Value.Action();
            node = node.Next;
        }
    }

    /// <summary>
    /// 打开一个新的GUI
    /// </summary>
    /// <param name="gui"></param>
    public void OpenGUI(IGUI gui)
    {
        // Only queues the request. Loading, Init and the push happen in a later Update, but
        // GetGUICount and IsHasOpenGUI already count the window as open.
        open_queue.Enqueue(gui);
    }

    /// <summary>
    /// Pushes a loaded window onto target_list, unless SpecialGUIOpen claims it as a tips window.
    /// </summary>
    private void OpenGUI(IGUI gui, LinkedList<IGUI> target_list)
    {
        if (gui == null || target_list == null)
        {
            return;
        }

        if (SpecialGUIOpen(gui))
        {
            return;
        }

        LinkedListNode<IGUI> node = null;
        // Pause rises only when the list goes from empty to non-empty; the close path in Update
        // lowers it on the reverse change.
        if (target_list.Count <= 0)
        {
            ++Control.Pause;
        }
        node = target_list.AddLast(gui);
        if (node.Previous != null)
        {
            node.Previous.Value.SetFoucs(false);
        }
        // Each push gets a fresh id from GetGUID, which FindGUI(long) matches later.
        gui.iGuid = GetGUID();

        // Focus is set before Open, so Open runs with the window already drawn on top and taking
        // raycasts.
        gui.SetFoucs(true);
        gui.Open();
        if (gui.isFullScreen)
        {
            ++full_screen_count;
        }
        if (gui.isLimitCameraMove)
        {
            ++limit_camera_count;
        }

        if (OnGUIOpened != null)
        {
            OnGUIOpened(gui);
        }
    }

    /// <summary>
    /// 关闭所有GUI
    /// </summary>
    public void CloseAllGUI()
    {
        // Queues from top to bottom, so the topmost window closes first, one per frame; tips
        // windows are not queued.
        LinkedListNode<IGUI> node = common_windows.Last;
        while (node != null)
        {
            close_queue.Enqueue(node.Value);
            node = node.Previous;
        }
    }

    /// <summary>
    /// 根据界面ID关闭界面
    /// </summary>
    /// <param name="id"></param>
    public void CloseGUI(int id)
    {
        // A tips-window id closes the oldest tips window at once instead of queueing it, and
        // returns true even when none is open.
        if (SpecialGUIClose(id))
        {
            return;
        }

        // Only the first match by iUiId, the bottom-most, is queued.
        LinkedListNode<IGUI> node = common_windows.First;
        while ((node != null))
        {
            if (node.Value.iUiId == id)
            {
                break;
            }
            node = node.Next;
        }
        if (node != null)
        {
            close_queue.Enqueue(node.Value);
        }
    }

    /// <summary>
    /// 根据界面editor关闭界面
    /// </summary>
    /// <param name="igui"></param>
    public void CloseGUI(IGUI igui)
    {
        if (igui == null)
        {
            return;
        }

        // Tips windows are closed at once; any other window is queued without checking that it is
        // on the stack.
        if (SpecialGUIClose(igui))
        {
            return;
        }

        close_queue.Enqueue(igui);
    }

    /// <summary>
    /// 获取当前打开的界面总数
    /// </summary>
    /// <returns></returns>
    public int GetGUICount()
    {
        // Pending opens are included, and windows already queued for closing still count until
        // Update removes them; tips windows are never counted.
        return common_windows.Count + open_queue.Count;
    }

    /// <summary>
    /// 是否有打开界面
    /// </summary>
    /// <returns></returns>
    public bool IsHaveOpenGUI()
    {
        return GetGUICount() > 0;
    }
    public bool IsHaveFullScreenOpenGUI()
    {
        return full_screen_count > 0;
    }
    /// <summary>
    /// True while at least one stacked window has isLimitCameraMove set; IGUI sets that flag to
    /// true by default.
    /// </summary>
    public bool IsLimitCameraMove
    {
        get
        {
            return limit_camera_count > 0;
        }
    }
    /// <summary>
    /// 是否有打开界面
    /// </summary>
    /// <param name="igui"></param>
    /// <returns></returns>
    public bool IsHasOpenGUI(IGUI igui)
    {
        // Checks the tips list, the stack and pending opens by reference.
        if (IsHasSpecialGUI(igui))
        {
            return true;
        }
        if (common_windows.Contains(igui) || open_queue.Contains(igui))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 查找界面
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public IGUI FindGUI(int id)
    {
        // Searches from the bottom, so if two windows share an iUiId the older one is returned;
        // pending opens are not searched.
        LinkedListNode<IGUI> node = common_windows.First;
        while ((node != null))
        {
            if (node.Value.iUiId == id)
            {
                return node.Value;
            }
            node = node.Next;
        }
        return null;
    }

    /// <summary>
    /// 查找界面
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public IGUI FindGUI(long guid)
    {
        // Matches the id GetGUID gave at push time, so windows still waiting in open_queue and
        // tips windows are never found.
        LinkedListNode<IGUI> node = common_windows.First;
        while ((node != null))
        {
            if (node.Value.iGuid == guid)
            {
                return node.Value;
            }
            node = node.Next;
        }
        return null;
    }

    /// <summary>
    /// 上一个界面
    /// </summary>
    /// <returns></returns>
    public IGUI GetLastGUI()
    {
        // Returns the window just below the top, or null when fewer than two windows are stacked.
        if (common_windows.Last != null && common_windows.Last.Previous != null)
        {
            return common_windows.Last.Previous.Value;
        }
        return null;
    }

    /// <summary>
    /// 当前界面
    /// </summary>
    /// <returns></returns>
    public IGUI GetCurrentGUI()
    {
        if (common_windows.Last != null)
        {
            return common_windows.Last.Value;
        }
        return null;
    }

    /// <summary>
    /// 获取当前UI的Rect
    /// </summary>
    /// <returns></returns>
    public Rect GetGUIRect()
    {
        Rect rect = new Rect(0, 0, 0, 0);
        IGUI igui = GetCurrentGUI();
        return rect;
    }

    /// <summary>
    /// 加载公共子资源
    /// </summary>
    void InitCommonResource()
    {
        CommonFont.Load(true);
        CommonText.Load(true);
        CommonTexture.Load(true);
    }

    /// <summary>
    /// 限制摄像头移动后，需要更新摄像头的其它参数以恢复显示
    /// </summary>
    private void UpdateCamera()
    {
        // Called after every stack change. It does nothing when Camera.main is null, that is, when
        // no enabled camera is tagged MainCamera.
        if (!Camera.main)
        {
            return;
        }

        bool is_hide_3d = true;
        for (LinkedListNode<IGUI> node = common_windows.Last; node != null; node = node.Previous)
        {
            if (!node.Value.isFullScreen)
            {
                is_hide_3d = true;
                break;
            }
        }

        if (!is_hide_3d)
        {
            Camera.main.cullingMask = LayerMask.GetMask("UI");
        }
        else
        {
            Camera.main.cullingMask = int.MaxValue;
        }
    }

    private int GetGUID()
    {
        // Ids start at 1 and rise with each push. When the counter reaches int.MaxValue it is
        // reset, and that push gets 0.
        ++guidCount;
        if (guidCount >= int.MaxValue)
        {
            guidCount = 0;
        }
        return guidCount;
    }

    #region 特殊类控制台跳入

    /// <summary>
    /// Tips windows are opened and appended to tipsInfoGUIs without focus, pause, counters, a guid
    /// or OnGUIOpened.
    /// </summary>
    private bool SpecialGUIOpen(IGUI gui)
    {
        if (gui.iUiId == GUIDef.GUI_TipsInfoGUI)
        {
            gui.Open();
            tipsInfoGUIs.AddLast(gui);
            return true;
        }
        
        return false;
    }

    private void SpecialGUICloseAll()
    {
        LinkedListNode<IGUI> node = tipsInfoGUIs.First;
        while ((node != null))
        {
            node.Value.Close();
            node = node.Next;
        }

        tipsInfoGUIs.Clear();
    }

    private bool SpecialGUIClose(int id)
    {
        // Closing by id affects only the oldest tips window. It is closed, detached and destroyed,
        // then removed from the list.
        if (id == GUIDef.GUI_TipsInfoGUI)
        {
            if (tipsInfoGUIs.First != null)
            {
                tipsInfoGUIs.First.Value.Close();
                tipsInfoGUIs.First.Value.GameObject.transform.SetParent(null); //从关闭的UI直接析构
                GameObject.Destroy(tipsInfoGUIs.First.Value.GameObject);
                tipsInfoGUIs.RemoveFirst();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes this exact tips window, if present, and calls Close even when it was not in the
    /// list. Unlike the id overload, its GameObject is not destroyed here.
    /// </summary>
    private bool SpecialGUIClose(IGUI igui)
    {
        if (igui.iUiId == GUIDef.GUI_TipsInfoGUI)
        {
            for (LinkedListNode<IGUI> node = tipsInfoGUIs.First; node != null; node = node.Next)
            {
                if (node.Value == igui)
                {
                    tipsInfoGUIs.Remove(node);
                    break;
                }
            }
            igui.Close();
            return true;
        }

        return false;
    }

    private bool IsHasSpecialGUI(IGUI igui)
    {
        LinkedListNode<IGUI> node = tipsInfoGUIs.First;
        while ((node != null))
        {
            if (node.Value == igui)
            {
                return true;
            }
            node = node.Next;
        }
        return false;
    }

    #endregion
}
