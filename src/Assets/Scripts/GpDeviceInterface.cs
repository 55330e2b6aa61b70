using UnityEngine;

public class GpDeviceInterface
{
	public const int AD_CLICKED = 0;
	public const int AD_CLOSED = 1;
	public const int AD_LOAD_SUCCEEDED = 2;
	public const int AD_SHOWN = 3;
	public const int AD_NOT_FOUNd = 4;
	
	public const int ALIGN_BOTTOM = 0;
	/** Place the ad at the top of the screen. */
	public const int ALIGN_TOP = 1;
	/** = LAYOUT_CENTER_HORIZONTAL - place the view in the center of its container 
	 * in the horizontal axis. */
	public const int CENTER_HORIZONTAL = 14;

	public static bool existVideoAd;
	public static bool existMoreGame;
	public static int playVideoAdGUI;
	public static int playInterstitalGUI;

	public static void GetSkuDetails()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = 
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call ("getSkuDetails", StoreManager.SkuDetailsList);
		#else
		#endif
	}

	public static void PostMsg(string msg)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = 
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call ("PostMsg", msg);
		#else
		#endif
	}

    public static void GetVideoAdStatus()
    {
        #if UNITY_ANDROID && !UNITY_EDITOR
        int status = 0;
        AndroidJavaClass up =
        new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
        up.GetStatic<AndroidJavaObject>("currentActivity");
        status = jo.Call<int>("GetVideoADStatus");

        existVideoAd = status == 1;
        #endif
    }

	public static void PlayVideoAD(int gui)
	{
		playVideoAdGUI = gui;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("PlayVideoAD");
		#else
		#endif
	}

	public static void SaveData(bool clear)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("SaveData", clear);
		#endif
	}

	public static int GetVideoADPlayStatus()
	{
		int status = -1;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		status = jo.Call<int>("GetVideoADPlayStatus");
		#endif
		return status;
	}
	
	public static void GoogleExitGame()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleExitGame");
		#endif
	}

	public static void PlayInterstital(int gui = -1, int status = 0)
	{
		playInterstitalGUI = gui;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleShowInterstitial", gui, status);
		#else
		#endif
	}

    public static bool GoogleHasIcon()
    {
        int ret = 0;
#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
                up.GetStatic<AndroidJavaObject>("currentActivity");
        ret = jo.Call<int>("GoogleHasIcon");
#endif
        return ret > 0;
    }

    public static void GoogleHasMoreGame()
    {
        int ret = 0;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		ret = jo.Call<int>("GoogleHasMoreGame");
		#endif
		existMoreGame = ret > 0;
    }

	public static int GoogleHasNative()
	{
		int ret = 0;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		ret = jo.Call<int>("GoogleHasNative");
		#endif
		return ret;
	}

	public static void GoogleShowNative(int width, int height, int x, int y)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleShowNative", width, height, x, y);
		#endif
	}

	public static void GoogleHideNative()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleHideNative");
		#endif
	}

    public static void GoogleShowIcon(int width, int height, int x, int y)
    {
		#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
                up.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("GoogleShowIcon", width, height, (int)(x + width * 0.5f), (int)(y + height * 0.5f));
		#endif
    }

    public static void GoogleHideIcon()
    {
		#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
                up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleHideIcon");
		#endif
    }

    public static void GoogleClickIcon()
    {
		#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
                up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleClickIcon");
		#endif
    }

	public static void GoogleShowMoreGame()
	{
		
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleShowMoreGame");
		#endif
	}
    public static void GoogleShowOffer()
    {

	#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
                up.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("GoogleShowOffer");
	#endif
    }

	public static void GoogleShowBanner(int gravity = ALIGN_BOTTOM, int algin = CENTER_HORIZONTAL)
	{
		Debuger.Log("GoogleShowBanner " + gravity);
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleShowBanner", gravity, algin);
		#else
		#endif
	}

    public static void GoogleRemoveBanner()
    {
		Debuger.Log("GoogleRemoveBanner");
		#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
                up.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("GoogleRemoveBanner");
		#else
		#endif
    }

	public static void GooglePushAd()
	{
		
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GooglePushAd");
		#endif
	}

	public static void GoogleSetLevel()
	{
		
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleSetLevel");
		#endif
	}

    public static void GoogleShare() {
		
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleShare");
		#endif
    }

    public static void GoogleLike() {
		
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("GoogleLike");
		#endif
    }

	public static void GooglePay(string iapStr, double price, string iapName)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("DoBilling", iapStr, price, iapName);
		#endif
	}
}
