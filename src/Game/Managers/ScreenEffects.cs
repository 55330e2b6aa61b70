/*
 * Holds a GUI event code, a helper that draws a texture at a rect scaled by Utils.scaleX and
 * Utils.scaleY, and a full-screen fade that tints one shared 1×1 black texture by an alpha moving
 * toward 0 or 1 each frame.
 */
using UnityEngine;

public static class Constant
{
	public const int GUIEVENT_CLOSE = 0;	// 界面事件: 关闭
}

// 按界面缩放绘制纹理,由Control交给引擎的ComponentGraphics
public static class Graphics
{
	public static void DrawScaleTexture(Rect rect, Texture tex)
	{
		GUI.DrawTexture(new Rect(rect.x * Utils.scaleX, rect.y * Utils.scaleY, rect.width * Utils.scaleX, rect.height * Utils.scaleY), tex);
	}
}

// 场景淡入淡出,由MySceneManager用SendMessage("FadeIn"/"FadeOut")驱动
public class FadeInOut : MonoBehaviour
{
	public static Texture2D fadeOutTexture;
	private const float FADE_SPEED = 1.5f;
	private float fAlpha;
	private int iFadeDir;	// -1 淡入, 1 淡出

	void Awake()
	{
		if(fadeOutTexture == null)
		{
			fadeOutTexture = new Texture2D(1, 1);
			fadeOutTexture.SetPixel(0, 0, Color.black);
			fadeOutTexture.Apply();
		}
	}

	void FadeIn()
	{
		fAlpha = 1f;
		iFadeDir = -1;
	}

	void FadeOut()
	{
		iFadeDir = 1;
	}

	void Update()
	{
		// At 1.5 a second a whole fade takes about 0.67 s. FadeOut leaves fAlpha where it is, so
		// from 0 it climbs to 1, while FadeIn jumps to 1 first and then falls.
		fAlpha = Mathf.Clamp01(fAlpha + iFadeDir * FADE_SPEED * Time.deltaTime);
	}

	void OnGUI()
	{
		if(fAlpha <= 0f)
			return;
		GUI.depth = -1000;
		GUI.color = new Color(1f, 1f, 1f, fAlpha);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeOutTexture);
		GUI.color = Color.white;
	}
}
