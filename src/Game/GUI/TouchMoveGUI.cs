/*
 * A movement hint polled through Action while focused: a non-zero joystick closes it, otherwise a
 * mouse-button-up from the input manager records the pointer and closes it, and Close, when
 * hadTouch is set, passes that recorded point to the scene as a move target.
 */
using UnityEngine;
using UnityEngine.UI;

// 移动引导(124): 提示玩家拖动摇杆或点击地面移动; 玩家动了摇杆或点了屏幕即关闭, 点击处作为移动目标交给场景
public class TouchMoveGUI : IGUI
{
	const int EVENT_JOYSTICK = 1;
	const int EVENT_TOUCH = 2;

	Vector3 touchPos;
	bool hadTouch;

	public override void Init()
	{
		iUiId = GUIDef.GUI_TouchMoveGUI;
		isLimitCameraMove = false;
		GameTools.GetComponent<Text>(trans, "Txt_yindaowenzi").text = S._("拖动摇杆或点击地面来移动");
	}

	public override void Action()
	{
		if (gameObject == null || !isFocus)
		{
			return;
		}
		// The joystick is checked first, so if both happen in one frame the tap is not forwarded.
		if (InputManager.moveJoystick != null && InputManager.moveJoystick.position != Vector2.zero)
		{
			GUIEvent(EVENT_JOYSTICK);
		}
		else if (Control.inputManager.GetMouseButtonUp(0))
		{
			touchPos = Input.mousePosition;
			GUIEvent(EVENT_TOUCH);
		}
	}

	public override void GUIEvent(int eventType)
	{
		hadTouch = eventType == EVENT_TOUCH;
		Control.guiManager.CloseGUI(iUiId);
	}

	public override void Close()
	{
		if (hadTouch)
		{
			Control.mySceneManager.HandleScreenPointToRay(touchPos);
		}
	}
}
