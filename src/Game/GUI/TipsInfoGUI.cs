/*
 * A timed toast: the constructor fixes the duration, Open records the start time and lifts the
 * canvas above normal UI, Action closes it once the time has passed, and any GUIEvent closes it
 * early.
 */
using UnityEngine;
using UnityEngine.UI;

// 浮动提示(104): 显示一段文字, 到时自动关闭; GUIManager把它放在特殊列表里每帧调用Action
public class TipsInfoGUI : IGUI
{
	const float DEFAULT_TIME = 2f;

	float fShowTime;
	float fBeginTime;
	string strInfo;
	Text txt_info;

	/// <param name="time">显示秒数, 不大于0时用默认时长</param>
	public TipsInfoGUI(float time, string info)
	{
		// Example: time 0 gives 2 seconds; opened at Time.time 10, the first Action at or after 12
		// closes it, and because Time.time is scaled, slow motion lengthens the wait.
		fShowTime = time > 0f ? time : DEFAULT_TIME;
		strInfo = info;
	}

	public override void Init()
	{
		iUiId = GUIDef.GUI_TipsInfoGUI;
		isLimitCameraMove = false;
		txt_info = GameTools.GetComponent<Text>(trans, "Txt_tishi");
		txt_info.text = strInfo;
	}

	public override void Open()
	{
		base.Open();
		fBeginTime = Time.time;
		if (canvas != null)
		{
			canvas.sortingOrder = GUIManager.SPECIAL_UI_SORTING_ORDER;
		}
	}

	public override void Action()
	{
		if (isOpen && Time.time - fBeginTime >= fShowTime)
		{
			Control.guiManager.CloseGUI(this);
		}
	}

	public override void Close()
	{
		isOpen = false;
		if (gameObject != null)
		{
			// Detached first because Destroy only takes effect at the end of the frame.
			trans.SetParent(null);
			GameObject.Destroy(gameObject);
		}
	}

	public override void GUIEvent(int eventType)
	{
		Control.guiManager.CloseGUI(this);
	}
}
