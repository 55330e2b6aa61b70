/*
 * Base for items that wrap one existing GameObject inside a window. The constructor caches its
 * Transform and RectTransform and the owning window. Enable shows or hides the object and calls
 * Active each time it is set to true. Subclasses override Active, Action and Free.
 */
using UnityEngine;

 
/// <summary>
/// 自定义的ScrollView的基础节点
/// </summary>
public class UIBaseItem
{
    /// <summary>
    /// 自身的GameObject
    /// </summary>
    protected GameObject gameObject;
    /// <summary>
    /// 自身的变换
    /// </summary>
    protected Transform trans;
	protected RectTransform rectTrans;
    /// <summary>
    /// 自身的Index
    /// </summary>
    protected int _index;
    /// <summary>
    /// 所在的界面管理实例
    /// </summary>
    protected IGUI uiLayout;

    public BaseItem baseItem;
    
    public UIBaseItem()
    {
    }

	/// <summary>
	/// gui may be null, as UIToggleItem passes it; trans must not be null.
	/// </summary>
	public UIBaseItem(IGUI gui, Transform trans)
    {
		this.gameObject = trans.gameObject;
		this.trans = trans;
        this.uiLayout = gui;
		this.rectTrans = gameObject.GetComponent<RectTransform>();
	}

    /// <summary>
    /// Index
    /// </summary>
    public int Index
    {
        get
        {
            return _index;
        }
        set
        {
            _index = value;
        }
    }

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool Enable
    {
        // Items built with the parameterless constructor have no GameObject, so Enable reads false
        // and ignores writes.
        get { 
            if (gameObject == null)
            {
                return false;
            }
            return gameObject.activeSelf; 
        }
        set
        {
            if (gameObject == null)
            {
                return;
            }
            gameObject.SetActive(value);
            // Active runs on every assignment of true, even when the object was already active.
            if (value)
            {
                Active();
            }
        }
    }

	public RectTransform RectTrans { get { return rectTrans; } }

    /// <summary>
    /// 当启用的时候的处理
    /// </summary>
    public virtual void Active()
    {
    }

    public virtual void Action()
    {
    }
    /// <summary>
    /// 释放
    /// </summary>
    public virtual void Free()
    {
    }
}
