/*
 * CameraFollow places the camera each LateUpdate from two Euler angles, a height above the target
 * and a distance back along the view direction, with a close-up variant that ends as soon as no
 * GUI is open. CameraAnimationManager takes over the main camera for a path animation by disabling
 * the follow script, moves it along evenly timed line segments, and re-enables following at the
 * end unless told to stay.
 */
using System;
using UnityEngine;

// 主相机跟随: AngleX仰视角度, AngleY水平角度, 高度与距离
public class CameraFollow : MonoBehaviour
{
	private const float MIN_DIST = 4f;
	private const float MAX_DIST = 20f;

	private Transform target;
	private Camera cam;
	private float fAngleX = 40f;
	private float fAngleY = 0f;
	private float fHeight = 1.5f;
	private float fDist = 12.5f;

	// 界面打开时的近景(高度,横向偏移,距离),所有界面关闭后恢复
	private bool isUIView;
	private float fUIHeight, fUIOffset, fUIDist;

	public float AngleY { get { return fAngleY; } }
	public bool LockCameraZ { get { return isUIView; } }

	void Awake()
	{
		cam = GetComponent<Camera>();
	}

	public void SetTarget(Transform tr) { target = tr; }
	public void SetAngleX(float angle) { fAngleX = angle; }
	public void SetAngleY(float angle) { fAngleY = angle; }
	public void SetDist(float dist) { fDist = dist; }
	public void SetCameraHeight(float height) { fHeight = height; }

	public void SetDir(Vector3 dir)
	{
		fAngleX = dir.x;
		fAngleY = dir.y;
	}

	public void SetFieldView(float fov)
	{
		if(cam != null)
			cam.fieldOfView = fov;
	}

	public void ZoomDistance(float delta)
	{
		// Only zoom is clamped to 4 to 20; SetDist accepts any value.
		fDist = Mathf.Clamp(fDist + delta, MIN_DIST, MAX_DIST);
	}

	public void FixedUIView(float height, float offset, float dist)
	{
		isUIView = true;
		fUIHeight = height;
		fUIOffset = offset;
		fUIDist = dist;
	}

	void LateUpdate()
	{
		if(isUIView && !Control.guiManager.IsHaveOpenGUI())
			isUIView = false;
		if(target == null)
			return;
		Quaternion rot = Quaternion.Euler(fAngleX, fAngleY, 0f);
		Vector3 look = target.position + Vector3.up * (isUIView ? fUIHeight : fHeight);
		if(isUIView)
			look += rot * Vector3.right * fUIOffset;
		// Example: AngleX 40, AngleY 0, height 1.5 and distance 12.5 put the camera at target +
		// (0, 9.5, -9.6): the view direction (0, -0.64, 0.77) times 12.5 is subtracted from a
		// point 1.5 above the target.
		transform.position = look - rot * Vector3.forward * (isUIView ? fUIDist : fDist);
		transform.rotation = rot;
	}
}

// 相机动画: 沿路径点移动相机并看向朝向点
public class CameraAnimationManager : MonoBehaviour
{
	private Vector3[] path;
	private Vector3[] lookAts;
	private Transform lookTarget;
	private float fTime;
	private float fStartTime = -1f;
	private bool isLoop;
	private bool isStay;
	private Action onFinish;

	// isStay: 结束后相机停在终点,不再跟随; lookTarget不为空时看向它
	public void MoveCamera(float time, Vector3[] points, Vector3[] orientation, bool loop, bool stay, Transform lookAt, Action finish)
	{
		if(points == null || points.Length < 1 || Control.mySceneManager.mainCamera == null)
			return;
		path = points;
		lookAts = orientation;
		// The lower bound keeps the progress division in LateUpdate from dividing by zero.
		fTime = Mathf.Max(time, 0.01f);
		isLoop = loop;
		isStay = stay;
		lookTarget = lookAt;
		onFinish = finish;
		fStartTime = Time.time;
		SetFollow(false);
	}

	private void SetFollow(bool ok)
	{
		if(Control.mySceneManager.mainCameraScript != null)
			Control.mySceneManager.mainCameraScript.enabled = ok;
	}

	private static Vector3 PathPoint(Vector3[] points, float t)
	{
		if(points.Length == 1)
			return points[0];
		// Each segment gets equal time: three points at t 0.75 give f 1.5 and i 1, halfway from
		// point 1 to point 2; t of 1 or more still yields the last point because i stays at Length
		// - 2 and the fraction becomes 1.
		float f = Mathf.Clamp01(t) * (points.Length - 1);
		int i = Mathf.Min((int)f, points.Length - 2);
		return Vector3.Lerp(points[i], points[i + 1], f - i);
	}

	void LateUpdate()
	{
		if(fStartTime < 0)
			return;
		Camera cam = Control.mySceneManager.mainCamera;
		if(cam == null)
		{
			// Losing the camera cancels without re-enabling follow or calling onFinish.
			fStartTime = -1f;
			return;
		}
		float t = (Time.time - fStartTime) / fTime;
		cam.transform.position = PathPoint(path, t);
		if(lookTarget != null)
			cam.transform.LookAt(lookTarget);
		else if(lookAts != null && lookAts.Length > 0)
			cam.transform.LookAt(PathPoint(lookAts, t));
		if(t < 1f)
			return;
		// Looping restarts from the first point and never calls onFinish.
		if(isLoop)
		{
			fStartTime = Time.time;
			return;
		}
		fStartTime = -1f;
		if(!isStay)
			SetFollow(true);
		if(onFinish != null)
			onFinish();
	}
}
