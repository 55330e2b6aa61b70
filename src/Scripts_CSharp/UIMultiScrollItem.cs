using UnityEngine;

/// <summary>
/// 滑动的节点
/// </summary>
public class UIMultiScrollItem
{
    /// <summary>
    /// ScrollItem的位置
    /// </summary>
    private int _index;
    /// <summary>
    /// 自身的变换
    /// </summary>
    public Transform trans;
    /// <summary>
    /// 自身的GameObject
    /// </summary>
    public GameObject gameObject;
    /// <summary>
    /// 所在的UIMultiScroller
    /// </summary>
    private UIMultiScroller _scroller;
    /// <summary>
    /// 用户数据
    /// </summary>
    public UIBaseItem uiBaseItem;

    /// <summary>
    /// 构造
    /// </summary>
    /// <param name="gb"></param>
    public UIMultiScrollItem(GameObject gb)
    {
        this.gameObject = gb;
        this.trans = gameObject.transform;
    }

    public UIMultiScroller Scroller
    {
        set
        {
            _scroller = value;
        }
    }

    public int Index
    {
        get
        {
            return _index; 
        }
        set
        {
            _index = value;
            // Scroller must be set before Index, because it supplies the position. Single digits
            // are padded: 7 gives Scroll_07, 12 gives Scroll_12.
            trans.localPosition = _scroller.GetPosition(_index);
            gameObject.name = "Scroll_" + ((_index < 10) ? ("0" + _index) : _index.ToString());
        }
    }
}
