/*
 * Plays a footstep clip through the shared audio manager while the object keeps moving, at most
 * once per STEP_INTERVAL seconds. Update does nothing until SetClipAsset has supplied a clip and a
 * unit, or once the unit is dead.
 */
using UnityEngine;
using ComponentEngine;

// 脚步声: 角色移动时按步伐间隔播放
public class StepAudio : MonoBehaviour
{
	private const float STEP_INTERVAL = 0.35f;

	private string strClip;
	private DomeUnitCore unit;
	private Vector3 lastPos;
	private float fNextStep;

	public void SetClipAsset(string clip, DomeUnitCore unit)
	{
		strClip = clip;
		this.unit = unit;
		lastPos = transform.position;
	}

	void Update()
	{
		if (unit == null || string.IsNullOrEmpty(strClip) || unit.IsDead)
			return;

		Vector3 pos = transform.position;
		bool moving = (pos - lastPos).sqrMagnitude > 0.0001f;
		lastPos = pos;
		if (!moving)
		{
			// Resetting to zero makes the first moving frame after a stop play a step at once,
			// because that frame's subtraction already takes the timer to zero or below.
			fNextStep = 0f;
			return;
		}
		fNextStep -= Time.deltaTime;
		if (fNextStep <= 0f)
		{
			fNextStep = STEP_INTERVAL;
			Control.audioManager.PlaySound(strClip);
		}
	}
}
