/*
 * Holds the stick direction with its length capped at 1, e.g. (3, 4) is stored as (0.6, 0.8);
 * toggling IsEnable either way clears it, so re-enabling never resumes an old direction.
 */
using UnityEngine;

// 移动摇杆: position为摇杆方向(长度不超过1),禁用时为零
public class Joystick : MonoBehaviour
{
	private Vector2 dir;
	private bool isEnable = true;

	public Vector2 position
	{
		get { return isEnable ? dir : Vector2.zero; }
		set { dir = Vector2.ClampMagnitude(value, 1f); }
	}

	public bool IsEnable
	{
		get { return isEnable; }
		set
		{
			isEnable = value;
			dir = Vector2.zero;
		}
	}
}
