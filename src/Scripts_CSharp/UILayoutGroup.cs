/*
 * Component that fills its own transform with clones of the item template and tracks them in a
 * list in creation order. In fixed mode, Awake creates Count clones once, and AddItem and
 * ClearAllItem refuse to change the list, though DelItem still removes entries. Indices shift down
 * after a deletion, so deleting index 0 twice removes the first two clones.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// 基于UGUI的ScrollView的实现
/// </summary>
public class UILayoutGroup : MonoBehaviour
{
    /// <summary>
    /// item 模板
    /// </summary>
    public GameObject item;
    /// <summary>
    /// 是否固定的个数
    /// </summary>
    public bool isFixed = false;
    /// <summary>
    /// 固定的个数，只有初始化的时候有效
    /// </summary>
    public int Count = 0;

    private Transform trans;
    private List<GameObject> list;
	void Awake ()
    {
        trans = transform;
        list = new List<GameObject>();
		if (isFixed && Count > 0)
        {
            GameObject child = null;
			for (int i = 0; i < Count; i++)
            {
				child = GameObject.Instantiate(item) as GameObject;
                child.transform.SetParent(trans, false);
                list.Add(child);
            }
        }
	}
	
	/// <summary>
    /// 在下一个空位添加一个新的item
	/// </summary>
	/// <returns></returns>
    public GameObject AddItem(float width = -1, float height = -1)
    {
        if (isFixed)
        {
            return null;
        }

        GameObject child = GameObject.Instantiate(item) as GameObject;
        // A value of -1 keeps the template's size. Any other value becomes the LayoutElement's
        // minimum, and is skipped when the clone has no LayoutElement.
        if (width != -1 || height != -1)
        {
            LayoutElement comp = child.GetComponent<LayoutElement>();
            if (comp != null)
            {
                if (width != -1)
                {
                    comp.minWidth = width;
                }
                if (height != -1)
                {
                    comp.minHeight = height;
                }
            }
        }
		child.transform.SetParent(trans, false);
        list.Add(child);
        return child;
    }

    /// <summary>
    /// 删除指定的item
    /// </summary>
    /// <param name="index"></param>
    public void DelItem(int index)
    {
        // An out-of-range index is ignored.
        if (list.Count > index && index >= 0)
        {
            list[index].transform.SetParent(null);
            GameObject.Destroy(list[index]);
            list.RemoveAt(index);
        }
    }

    /// <summary>
    /// 清除所有item
    /// </summary>
    public void ClearAllItem()
    {
        if (isFixed)
        {
            return;
        }

        // Every child is detached, including children that are not in the list, but only listed
        // clones are destroyed.
        trans.DetachChildren();
        for (int i = 0; i < list.Count; i++)
        {
            GameObject.Destroy(list[i]);
        }
        list.Clear();
    }

    public GameObject[] AllItem
    {
        // Returns a copy, so changing the array does not change the group.
        get { return list.ToArray(); }
    }
}
