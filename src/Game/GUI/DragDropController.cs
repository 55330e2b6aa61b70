/*
 * Maps the UI nodes under this controller to a data index and an area, attaches a forwarding
 * DragDropItem to each, and turns Unity drag events into two callbacks. The map is rebuilt by Scan
 * whenever ModifyArea marks it dirty, at the latest before the next drag begins. A drag starts
 * only on a registered node and only if onBeginDrag accepts it, optionally handing back an icon
 * through the ref argument; OnDrag moves that icon, the first successful OnDrop reports the
 * target, and OnEndDrag destroys the icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// 拖放控制: 界面里物品来源区(DRAG_AREA)和放入区(DROP_AREA)的每个节点都可拖出和接收, 落在界面其它地方为ALL_DRAG_AREA;
// 回调给出节点在区内的索引和所在区
public class DragDropController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
	public const int DRAG_AREA = 0;
	public const int DROP_AREA = 1;
	public const int ALL_DRAG_AREA = 2;

	public delegate bool OnBeginDragDelegate(ref GameObject m_DraggingIcon, int index, int pos, Transform clickTrans);
	public delegate void OnDropDelegate(int index, int pos);

	public OnBeginDragDelegate onBeginDrag;
	public OnDropDelegate onDrop;

	// 来源区: 关联本控制器的滚动列表, 否则装备栏, 否则背包; 放入区: 其余的背包、仓库、快捷栏和"...Area"操作区
	static readonly string[] DRAG_AREAS = { "EquipmentList", "Props" };
	static readonly string[] DROP_AREAS = { "Props", "Props_cangku", "Equip_Props", "*Area" };

	Dictionary<Transform, int[]> areaItems = new Dictionary<Transform, int[]>();	// 节点 -> {索引, 区}
	bool isDirty = true;
	bool isDragging;
	GameObject draggingIcon;

	// 区域里的节点有增减, 本帧结束时重新登记
	public void ModifyArea()
	{
		isDirty = true;
	}

	void LateUpdate()
	{
		if (isDirty)
		{
			Scan();
		}
	}

	void Scan()
	{
		isDirty = false;
		areaItems.Clear();
		Transform drag = null;
		// Scrollers bound to this controller register their live nodes under the item's data index
		// rather than the child position, so a list scrolled to item 7 still reports 7.
		foreach (UIMultiScroller scroller in GetComponentsInChildren<UIMultiScroller>(true))
		{
			if (scroller.dragDropController != this)
			{
				continue;
			}
			drag = scroller.transform;
			foreach (UIMultiScrollItem item in scroller.items)
			{
				Add(item.trans, item.Index, DRAG_AREA);
			}
		}
		// Named source areas are tried in order only when no bound scroller exists, stopping at
		// the first one found.
		for (int i = 0; i < DRAG_AREAS.Length && drag == null; i++)
		{
			drag = FindArea(transform, DRAG_AREAS[i]);
			AddChildren(drag, DRAG_AREA);
		}
		foreach (string name in DROP_AREAS)
		{
			Transform area = FindArea(transform, name);
			// The node already chosen as source is skipped, so when Props is the source it is not
			// also a drop area.
			if (area != drag)
			{
				AddChildren(area, DROP_AREA);
			}
		}
	}

	void AddChildren(Transform area, int pos)
	{
		for (int i = 0; area != null && i < area.childCount; i++)
		{
			Add(area.GetChild(i), i, pos);
		}
	}

	void Add(Transform t, int index, int pos)
	{
		// A node registered twice keeps the last index and area written.
		areaItems[t] = new int[] { index, pos };
		DragDropItem handler = t.GetComponent<DragDropItem>();
		if (handler == null)
		{
			handler = t.gameObject.AddComponent<DragDropItem>();
		}
		handler.controller = this;
	}

	static Transform FindArea(Transform t, string name)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			// Depth-first: each child's whole subtree is searched before its next sibling, and the
			// controller's own transform is never matched.
			if (name == "*Area" ? c.name.EndsWith("Area") : c.name == name)
			{
				return c;
			}
			c = FindArea(c, name);
			if (c != null)
			{
				return c;
			}
		}
		return null;
	}

	// 找go所在的区域节点; 不在任何节点上但在界面内为ALL_DRAG_AREA
	bool Locate(GameObject go, out Transform node, out int index, out int pos)
	{
		// Walks from the hit object up through its parents; stopping at the controller's transform
		// without a hit leaves node non-null, so the result is true with index -1 and
		// ALL_DRAG_AREA, while a null object or one outside this hierarchy yields false.
		for (node = go != null ? go.transform : null; node != null; node = node.parent)
		{
			int[] at;
			if (areaItems.TryGetValue(node, out at))
			{
				index = at[0];
				pos = at[1];
				return true;
			}
			if (node == transform)
			{
				break;
			}
		}
		index = -1;
		pos = ALL_DRAG_AREA;
		return node != null;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// Scanning here covers a ModifyArea from the same frame that LateUpdate has not processed
		// yet.
		if (isDirty)
		{
			Scan();
		}
		isDragging = false;
		Transform node;
		int index, pos;
		// Empty space inside the controller is a valid drop target but never a drag source.
		if (onBeginDrag == null || !Locate(eventData.pointerDrag, out node, out index, out pos) || pos == ALL_DRAG_AREA)
		{
			return;
		}
		isDragging = onBeginDrag(ref draggingIcon, index, pos, node);
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (draggingIcon != null)
		{
			draggingIcon.transform.position = eventData.position;
		}
	}

	public void OnDrop(PointerEventData eventData)
	{
		Transform node;
		int index, pos;
		if (!isDragging || !Locate(eventData.pointerEnter, out node, out index, out pos))
		{
			return;
		}
		// Cleared before the callback so the second OnDrop call made from OnEndDrag does nothing;
		// Unity delivers the drop event ahead of the end-drag event.
		isDragging = false;
		if (onDrop != null)
		{
			onDrop(index, pos);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		// 落点上没有接收者时按指针所在处放下
		OnDrop(eventData);
		isDragging = false;
		if (draggingIcon != null)
		{
			Destroy(draggingIcon);
			draggingIcon = null;
		}
	}
}

// 登记在区域节点上, 把节点收到的拖放事件交给控制器
public class DragDropItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
	public DragDropController controller;

	public void OnBeginDrag(PointerEventData eventData) { controller.OnBeginDrag(eventData); }
	public void OnDrag(PointerEventData eventData) { controller.OnDrag(eventData); }
	public void OnEndDrag(PointerEventData eventData) { controller.OnEndDrag(eventData); }
	public void OnDrop(PointerEventData eventData) { controller.OnDrop(eventData); }
}
