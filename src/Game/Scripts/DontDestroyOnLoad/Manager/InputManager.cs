/*
 * Tracks mouse and touch input every frame for the game's gestures. It records when a press
 * starts, flags presses that begin inside the joystick rect or the camera rotate rect, and steps
 * the main camera's zoom when two fingers whose start points lie in the zoom rect move apart or
 * together. The rects and flags are static, so other scripts read them directly; rectJoyStick is
 * only read in this class. Positions are converted to a top-left origin before any rect test.
 * While SetEnable(false) is in effect the wrapper methods report no input, and
 * GetMouseButtonUpToLongTouch uses the press time stored by Update to tell a tap from a long
 * press.
 */
using System;
using UnityEngine;

public class InputManager : MonoBehaviour
{
	private float timeMouseDown;				//鼠标按下的时间，用于长按识别
	private float timeTouchDown;				//长按手指按下的时间
	private float timeTouchCount;				//计算长按使用的时间
	/// <summary>
	/// Threshold GetMouseButtonUpToLongTouch uses to choose between a tap and a long press.
	/// </summary>
	private const float LONG_TOUCH_TIME = 1.5f;	//长按时间1.5秒
	
	public const int NO_MOUSEBUTTON_UP = -1;
	public const int ONLY_MOUSEBUTTON_UP = 0;
	public const int LONG_MOUSEBUTTON_UP = 1;
	
	private bool isEnable = true;
	
	public static GameObject joySticks;
	public static Joystick moveJoystick;
	
	public static bool isOneFingerCanRotate = true;		//是否可以单指旋转
	public static bool isTwoFingerCanRotate = false;	//是否可以双指旋转
	public static int iRotateFingerID = -1;				//单指或有指旋转的fingerID
	
	public static Rect rectJoyStick;
	public static Rect rectSkillShow;					//技能显示区域
	public static Rect rectZoomCamera;					//双指缩放区域
	public static Rect rectRotateCamera;				//摄像机旋转区域
	
	public static Vector2 firstStartPosition = Vector2.zero;
	public static Vector2 secondStartPosition = Vector2.zero;
	
	private Vector2 firstTouchPosition;
	private Vector2 secondTouchPosition;
	private float distance;
	private float storeDistance;
	
	/// <summary>
	/// 玩家在摇杆区域之内按下时为TRUE
	/// </summary>
	public static bool isInLimitArea = false;
	
	void Awake()
	{

	}
	
	// Use this for initialization
	void Start () 
	{
		// A centred 900x450 zoom rect and a 600x450 rotate rect, with sizes scaled by the Utils
		// factors: on a 1920-wide screen with scaleX 1, the zoom rect starts at x = (1920-900)/2 =
		// 510. Both are computed only once, here.
		rectZoomCamera = new Rect((Screen.width - 900f * Utils.scaleX) / 2f,
			(Screen.height - 450f * Utils.scaleY) / 2f,
			900f * Utils.scaleX,
			450f * Utils.scaleY);
		
		rectRotateCamera = new Rect((Screen.width - 600f * Utils.scaleX) / 2f,
			(Screen.height - 450f * Utils.scaleY) / 2f,
			600f * Utils.scaleX,
			450f * Utils.scaleY);
	}
	
	void Update()
	{
		// While disabled, no flags or press times are updated.
		if(isEnable == false)
		{
			return;
		}
		
		//只有一指或者没有
		if(Input.touchCount <= 0)
		{
			// The mouse path runs only when there are no touches.
			if(Input.GetMouseButtonDown(0))
			{
				timeMouseDown = Time.time;
				
				//只要摇杆区域包含这点，就不能采用双指缩放
				if(IsStartPosInLimitArea(ScaledScreenMousePosition))
				{
					isInLimitArea = true;
				}
				else
				{
					isInLimitArea = false;
				}
				
			}
			
			if(Input.GetMouseButtonDown(1))
			{
				if(rectRotateCamera.Contains(ScaledScreenMousePosition))
				{
					isOneFingerCanRotate = true;
				}
				else
				{
					isOneFingerCanRotate = false;
				}
			}
		}
		else
		{
			for(int i=0;i<Input.touchCount;++i)
			{
				if(Input.GetTouch(i).phase == TouchPhase.Began)
				{
					// Every new touch resets the press time, so with several fingers the tap or
					// long-press check measures from the latest touch.
					timeMouseDown = Time.time;
					
					//一指按下才开始长按查询
					if(Input.touchCount == 1)
					{
						timeTouchDown = Time.time;
					}

					Vector2 tempTouch = GetScaledTouchPos(i);
					//只要摇杆区域包含这点，就不能采用双指缩放
					if(IsStartPosInLimitArea(tempTouch))
					{
						// This only ever sets the flag; it is cleared when the last finger lifts,
						// so a single joystick touch blocks zoom for the rest of the gesture.
						isInLimitArea = true;
					}

					// Start positions are stored by touch index 0 and 1, not by fingerId, and are
					// what the zoom-rect test checks.
					if(i == 0)
					{
						firstStartPosition = tempTouch;
					}
					else if(i == 1)
					{
						secondStartPosition = tempTouch;
					}

					// A touch beginning outside the rotate rect turns off one-finger rotation
					// until the fingers lift, while the two-finger flag and finger id follow
					// whichever touch began most recently.
					if(!rectRotateCamera.Contains(tempTouch))
					{
						isOneFingerCanRotate = false;
					}
					
					if(rectRotateCamera.Contains(tempTouch))
					{
						isTwoFingerCanRotate = true;
						iRotateFingerID = GetTouch(i).fingerId;
					}
					else
					{
						isTwoFingerCanRotate = false;
						iRotateFingerID = -1;
					}
				}
				
				if(Input.GetTouch(i).phase == TouchPhase.Ended)
				{
					//只有一指
					if(Input.touchCount <= 1)
					{
						isInLimitArea = false;
						isOneFingerCanRotate = true;
					}
					
					//只有一指按下才开始
					if(Input.touchCount == 1)
					{
						timeTouchCount = Time.time - timeTouchDown;
					}
					
					isTwoFingerCanRotate = false;
					iRotateFingerID = -1;
				}
				
				//双指移动
				if(Input.GetTouch(i).phase == TouchPhase.Moved)
				{
					// Current positions are refreshed only on Moved frames; they feed the pinch
					// distance below.
					if(i == 0)
					{
						firstTouchPosition = GetScaledTouchPos(i);
					}
					else if(i == 1)
					{
						secondTouchPosition = GetScaledTouchPos(i);
					}
				}
				
				if(Input.touchCount > 1)	//大于1指
				{
					//摄像机镜头拉伸，玩家在限制区域不触发
					
					if(PlayerManager.currPlayerPos != null
						&& Control.mySceneManager.mainCameraScript != null
						&& !Control.mySceneManager.mainCameraScript.LockCameraZ 
						&& !isInLimitArea 
						&& rectZoomCamera.Contains(firstStartPosition)
						&& rectZoomCamera.Contains(secondStartPosition))
					{
						isTwoFingerCanRotate = false;
						iRotateFingerID = -1;
						
						// Compares the gap between fingers with the stored gap: widening calls
						// ZoomDistance(-0.5) and narrowing calls ZoomDistance(0.5), a fixed step
						// whatever the speed. storeDistance keeps its value between gestures.
						distance = Vector2.Distance(firstTouchPosition, secondTouchPosition);
						if(distance - storeDistance > 0)
						{
							Control.mySceneManager.mainCameraScript.ZoomDistance(-0.5f);
						}
						
						if(distance - storeDistance < 0)
						{
							Control.mySceneManager.mainCameraScript.ZoomDistance(0.5f);
						}
						storeDistance = distance;
					}
				}
			}
		}

	}
	
	/// <summary>
	/// 设置是否让托管器起作用
	/// </summary>
	/// <param name='ok'>
	/// 如果为真，允许接收事件
	/// </param>
	public void SetEnable (bool ok)
	{
		// Also turns the joystick on or off, when one exists.
		isEnable = ok;
		if(moveJoystick != null)
		{
			moveJoystick.IsEnable = ok;
		}
	}
	
	/// <summary>
	/// 某个点是否落入限制区域
	/// </summary>
	/// <returns>
	/// 在限制区域，返回真
	/// </returns>
	/// <param name='start'>
	/// 触点位置
	/// </param>
	private bool IsStartPosInLimitArea (Vector2 start)
	{
		if(rectJoyStick.Contains(start))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 设置摇杆的生成和释放
	/// </summary>
	/// <param name='load'>
	/// 为真则存在
	/// </param>
	public void SetJoystickObject(bool load)
	{
		// Only creates the joystick: false returns without removing an existing one, and true does
		// nothing while one already exists.
		if(load == false)
		{
			return;
		}
		
		if(joySticks != null)
		{
			return;
		}
		
		joySticks = new GameObject("Joysticks");
		moveJoystick = joySticks.AddComponent<Joystick>();
	}
		
	/// <summary>
	/// 检查InputManager的状态
	/// </summary>
	/// <returns>
	/// 返回真则允许接收事件
	/// </returns>
	public bool GetState()
	{
		return isEnable;
	}
	
	/// <summary>
	/// 触摸手指个数
	/// </summary>
	/// <returns>
	/// 返回值0到5之间的整数
	/// </returns>
	public int GetTouchCount()
	{
		if(isEnable)
		{
			return Input.touchCount;
		}
		return 0;	
	}
	
	/// <summary>
	/// 获取手指
	/// </summary>
	/// <returns>
	/// 返回手指
	/// </returns>
	/// <param name='index'>
	/// 0到5
	/// </param>
	public Touch GetTouch(int index)
	{
		return Input.GetTouch(index);
	}
	
	/// <summary>
	/// 缩放后的触摸点
	/// </summary>
	/// <returns>
	/// 触点坐标
	/// </returns>
	/// <param name='index'>
	/// 0-5
	/// </param>
	public Vector2 GetScaledTouchPos(int index)
	{
		Vector2 pos = Input.GetTouch(index).position;
		// Flips Y from Unity's bottom-left screen origin to the top-left origin the rects use; on
		// a 1080-high screen, y 100 becomes 980.
		return new Vector2(pos.x, Screen.height - pos.y);
	}
	
	/// <summary>
	/// ScreenPos to MousePos（手指）
	/// </summary>
	/// <returns>
	/// 缩放后坐标轴Y点
	/// </returns>
	/// <param name='touch'>
	/// 触点
	/// </param>
	public Vector2 GetScaledTouchPos(Touch touch)
	{
		Vector2 pos = touch.position;
		return new Vector2(pos.x, Screen.height - pos.y);
	}
	
	/// <summary>
	/// 获取触摸状态的小分类
	/// </summary>
	/// <returns>
	/// The touch status.
	/// </returns>
	/// <param name='index'>
	/// Index.
	/// </param>
	public TouchPhase GetTouchStatus(int index)
	{
		if(Input.touchCount > 0)
		{
			return Input.GetTouch(index).phase;
		}
		// With no touches it reports Canceled rather than reading a touch.
		return TouchPhase.Canceled;
	}
		
	/// <summary>
	/// 鼠标位置
	/// </summary>
	/// <returns>
	/// 鼠标坐标
	/// </returns>
	public Vector2 MousePosition
	{
		get
		{
			return Input.mousePosition;
		}
	}
	
	/// <summary>
	/// 缩放后的鼠标位置
	/// </summary>
	/// <returns>
	/// 缩放后的Y轴坐标
	/// </returns>
	public Vector2 ScaledScreenMousePosition
	{
		get
		{
			return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		}
	}
	
	/// <summary>
	/// 获取手指移动的距离
	/// </summary>
	/// <returns>
	/// 返回距离
	/// </returns>
	public Vector2 GetDeltaPos(int index)
	{
		// Unity gives the movement since the previous frame.
		return Input.GetTouch(index).deltaPosition;
	}
	
	/// <summary>
	/// 鼠标左键/右键在刚按下
	/// </summary>
	/// <returns>
	/// 为真则是按下
	/// </returns>
	/// <param name='type'>
	/// 0左键，1右键
	/// </param>
	public bool GetMouseButtonDown(int type)
	{
		if(isEnable && Input.GetMouseButtonDown(type))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// 鼠标左键/右键在保持中
	/// </summary>
	/// <returns>
	/// 为真则是划动
	/// </returns>
	/// <param name='type'>
	/// 0左键，1右键
	/// </param>
	public bool GetMouseButton(int type)
	{
		if(isEnable && Input.GetMouseButton(type))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// 鼠标左键或者右键弹起
	/// </summary>
	/// <returns>
	/// 为真则是弹起
	/// </returns>
	/// <param name='type'>
	/// 0左键，1右键
	/// </param>
	public bool GetMouseButtonUp(int type)
	{
		if(isEnable)
		{
			return Input.GetMouseButtonUp(type);
		}
		return false;
	}
	
	/// <summary>
	/// 获取鼠标左键弹起或者是长按不弹起的事件
	/// </summary>
	/// <returns>
	/// 返回-1：不弹起，返回0：弹起，返回1：长按
	/// </returns>
	public int GetMouseButtonUpToLongTouch()
	{
		if(isEnable == false)
		{
			return NO_MOUSEBUTTON_UP;
		}
		
		bool isMouseButtonUp = false;
		if(Input.touchCount <= 0)
		{
			isMouseButtonUp = Input.GetMouseButtonUp(0);
		}
		else
		{
			// On touch input, only finger 0 ending counts as a release.
			isMouseButtonUp = Input.GetTouch(0).phase == TouchPhase.Ended;
		}
		
		if(isMouseButtonUp)
		{
			// Measured from the last press recorded by Update: a release 0.8 s after pressing
			// returns 0, and one after 2 s returns 1.
			if(Time.time - timeMouseDown < LONG_TOUCH_TIME)
			{
				return ONLY_MOUSEBUTTON_UP;
			}
			
			return LONG_MOUSEBUTTON_UP;
		}
		
		return NO_MOUSEBUTTON_UP;
	}

	public void PrintScreen(int width,int height,int x = 0,int y = 0, bool hideUIAndJoystick = false, bool isShareToOther = false)
	{
	}
	
	public void HideJoystickTex(bool isHide)
	{
		if(moveJoystick != null)
		{
			// Disables the Joystick component instead of destroying its object.
			moveJoystick.enabled = !isHide;
		}
	}
}
