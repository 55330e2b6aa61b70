/*
 * Virtualised list: iCount data rows, of which only the window from iFirst to iFirst +
 * visibleCount - 1 has live nodes. Refresh destroys nodes that leave the window, reporting their
 * index through onUnUseItem, clones the template for each missing index and hands it to onAddItem,
 * then marks the bound drag controller dirty. Refresh does not place nodes; GetPosition supplies
 * the offset for a data index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 多项滚动列表: 列表共有iCount项数据, 只为可见窗口里的visibleCount项生成节点(onAddItem), 移出窗口的回收(onUnUseItem)
public class UIMultiScroller : MonoBehaviour
{
	public delegate void OnAddItem(UIMultiScrollItem item);
	public delegate void OnUnUseItem(int index);
	public delegate void OnDelItem(UIMultiScrollItem item);

	public OnAddItem onAddItem;
	public OnUnUseItem onUnUseItem;
	public OnDelItem onDelItem;
	// 列表节点可拖动时, 节点变化后通知拖放控制器刷新区域
	public DragDropController dragDropController;

	public GameObject item;				// 节点模板, 布局未给时用子节点Item
	public bool horizontal = true;
	public float cellWidth = 100f;
	public float cellHeight = 100f;
	public int visibleCount = 6;		// 窗口内可见的节点数

	internal List<UIMultiScrollItem> items = new List<UIMultiScrollItem>();
	Transform content;
	int iCount;
	int iFirst;

	public Vector3 GetPosition(int index)
	{
		// Example: index 3 with cellWidth 100 is (300, 0, 0) horizontally; vertical lists grow
		// downward, so index 3 with height 100 is (0, -300, 0).
		return horizontal ? new Vector3(index * cellWidth, 0f, 0f) : new Vector3(0f, -index * cellHeight, 0f);
	}

	// 列表数据增加到index项
	public void AddItem(int index)
	{
		// Only grows: with 5 rows AddItem(2) keeps 5 and AddItem(7) makes 8.
		iCount = Mathf.Max(iCount, index + 1);
		Refresh();
	}

	// 删除第index项, 后面的项前移
	public void DelItem(int index)
	{
		if (index < 0 || index >= iCount)
		{
			return;
		}
		// The removed node gets onDelItem, not onUnUseItem; later indices then shift down by one
		// and Refresh fills the gap.
		UIMultiScrollItem del = items.Find(x => x.Index == index);
		if (del != null)
		{
			if (onDelItem != null)
			{
				onDelItem(del);
			}
			Free(del);
		}
		iCount--;
		foreach (UIMultiScrollItem it in items)
		{
			if (it.Index > index)
			{
				it.Index = it.Index - 1;
			}
		}
		Refresh();
	}

	public void Clear()
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			Free(items[i]);
		}
		iCount = 0;
		iFirst = 0;
	}

	// 滚动位置改变(0为开头, 1为末尾)
	public void OnValueChange(Vector2 pos)
	{
		int max = Mathf.Max(0, iCount - visibleCount);
		// Example: 20 rows and 6 visible give max 14, so pos 0.5 rounds to iFirst 7 and shows rows
		// 7 to 12.
		iFirst = Mathf.Clamp(Mathf.RoundToInt((horizontal ? pos.x : pos.y) * max), 0, max);
		Refresh();
	}

	void Refresh()
	{
		if (content == null)
		{
			ScrollRect scrollRect = GetComponent<ScrollRect>();
			content = scrollRect != null && scrollRect.content != null ? scrollRect.content : transform;
			if (item == null)
			{
				Transform t = transform.Find("Item");
				// Falls back to an empty object when there is no child named Item; the template is
				// kept inactive so it never shows in the list.
				item = t != null ? t.gameObject : new GameObject("Item");
				item.transform.SetParent(transform, false);
				item.SetActive(false);
			}
		}
		iFirst = Mathf.Clamp(iFirst, 0, Mathf.Max(0, iCount - visibleCount));
		int last = Mathf.Min(iCount, iFirst + visibleCount);
		for (int i = items.Count - 1; i >= 0; i--)
		{
			int index = items[i].Index;
			if (index < iFirst || index >= last)
			{
				Free(items[i]);
				if (onUnUseItem != null)
				{
					onUnUseItem(index);
				}
			}
		}
		for (int i = iFirst; i < last; i++)
		{
			if (items.Exists(x => x.Index == i))
			{
				continue;
			}
			GameObject go = Instantiate(item);
			go.transform.SetParent(content, false);
			go.SetActive(true);
			UIMultiScrollItem it = new UIMultiScrollItem(go);
			it.Scroller = this;
			it.Index = i;
			items.Add(it);
			if (onAddItem != null)
			{
				onAddItem(it);
			}
		}
		if (dragDropController != null)
		{
			dragDropController.ModifyArea();
		}
	}

	void Free(UIMultiScrollItem it)
	{
		items.Remove(it);
		it.trans.SetParent(null);
		Destroy(it.gameObject);
	}
}
