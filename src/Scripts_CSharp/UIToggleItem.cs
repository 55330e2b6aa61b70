/*
 * Wraps one Toggle together with its index and forwards each value change to its UIToggleGroup,
 * which must be set through ToggleGroup before the Toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIToggleItem : UIBaseItem
{
    private UIToggleGroup _toggleGroup;
	private Toggle _toggle;

	public UIToggleItem(Toggle toggle, int index)
		:base(null, toggle.transform)
    {
        _toggle = toggle;
		_toggle.onValueChanged.AddListener(OnValueChanged);
        _index = index;
    }

    public bool IsOn
    {
        set
        {
            // Changing isOn fires onValueChanged, so setting this also reaches OnValueChange in
            // the group.
            _toggle.isOn = value;
        }
    }

    private void OnValueChanged(bool ok)
    {
        _toggleGroup.OnValueChange(_index, ok);
    }

	/// <summary>
	/// 多选npc页面的toggle
	/// </summary>
    public UIToggleGroup ToggleGroup
    {
        set
        {
            _toggleGroup = value;
        }
    }
}
