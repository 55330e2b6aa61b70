/*
 * Wraps the child Toggles found in Awake as indexed UIToggleItems, switches the first one on, and
 * records which index was last switched on. A toggle turning on reports back through
 * OnValueChange, which raises onToggleGroupClick. EnableIndex shows or hides an item; hiding the
 * current one moves the selection to index 0, or to index 1 when index 0 itself is hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIToggleGroup : MonoBehaviour
{
    public delegate void OnToggleGroupClick(int index, bool ok, bool click);

    public OnToggleGroupClick onToggleGroupClick;

    private List<UIToggleItem> _itemList;
    public IGUI gui;
    private int currOnIndex;

    void Awake()
    {
		_itemList = new List<UIToggleItem>();
		// Only active child Toggles are found, in hierarchy order, and that order fixes their
		// indices.
		Toggle[] toggleList = base.gameObject.GetComponentsInChildren<Toggle>();
		UIToggleItem item = null;
		for (int i=0;i<toggleList.Length;i++)
        {
			item = new UIToggleItem (toggleList [i], i);
			item.ToggleGroup = this;
			_itemList.Add (item);
        }

        if (_itemList.Count > 0)
        {
            _itemList[0].IsOn = true;
        }
    }

    public void EnableIndex(int index, bool active)
    {
        if (index == currOnIndex)
        {
            if (index == 0 && !active)
            {
                if (_itemList.Count > 1)
                {
                    _itemList[1].IsOn = true;
                }
            }
            else if (!active)
            {
                _itemList[0].IsOn = true;
            }
        }
        if (_itemList.Count > index && index >= 0)
        {
			_itemList[index].Enable = active;
        }
    }

    public void OnValueChange(int index, bool ok)
    {
        if (ok)
        {
            // Turning a toggle off is ignored, and the click argument is always true here.
            currOnIndex = index;
            if (onToggleGroupClick != null)
            {
                onToggleGroupClick(index, ok, true);
            }
        }
    }
}
