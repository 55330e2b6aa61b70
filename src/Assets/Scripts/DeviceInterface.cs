using UnityEngine;

public class DeviceInterface
{
	public static string GetSDDir()
	{
		string sdcarddir = string.Empty;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		sdcarddir = jo.Call<string>("getSDcardPath");
		#endif
		return sdcarddir;
	}

	public static void GetLanguage()
	{
		string language = string.Empty;

		#if UNITY_ANDROID && !UNITY_EDITOR
		try {
			AndroidJavaClass up =
				new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo =
				up.GetStatic<AndroidJavaObject> ("currentActivity");
			language = jo.Call<string> ("getLanguage");
		} catch (UnityException) {
		}
		#else
		language = string.Empty;
		#endif
		Debuger.Log("language = " + language);
		if (language != string.Empty) {
			Config.language = language;
		}
	}

	public static bool GetNetworkConnect()
	{
		bool netWorkType = false;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		string networkType = jo.Call<string>("GetNetworkType");
		if(networkType.Equals("NO-CONNECT"))
			netWorkType = false;
		else
			netWorkType = true;
		
		#else 
		netWorkType = true;
		#endif
		return netWorkType;
	}

	public static bool GetWifiConnect()
	{
		bool wifiState = false;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		wifiState = jo.Call<bool>("getWifiConnect");
		#endif
		return wifiState;
	}

    public static string GetDeviceID()
    {
		string deviceID = "123321123";
		#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		deviceID = jo.Call<string>("GetDeviceID");
		#else
		deviceID = "0";
		#endif
		return deviceID;
    }

    public static void Pay(int id, int price, string name, string desc)
    {
		#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("pay", id, price, name, desc);
		#else
		#endif
    }

    public static void HwPay(string uuid, int guid)
    {
		#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("pay", uuid, guid.ToString());
		#else
		#endif
    }

	public static void MoreGames()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
		new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
		up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("moreGames");
		#else
		#endif
	}

	public static string GetChannelID()
	{
		string channel = "1";
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		channel = jo.Call<string>("getChannelName");
		#else
		channel = "1";
		#endif
		return channel;
	}

	public static string GetChannelNo()
	{
		string channelNo = Config.CHANNEL_ID;
		#if UNITY_ANDROID && !UNITY_EDITOR
		try {
			AndroidJavaClass up =
				new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo =
				up.GetStatic<AndroidJavaObject> ("currentActivity");
			channelNo = jo.Call<string> ("getChannelNo");
		} catch (System.Exception) {
			channelNo = Config.CHANNEL_ID;
		}
		#else
		channelNo = Config.CHANNEL_ID;
		#endif
		return channelNo;
	}

	public static void ExitSDK()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("exitSDK");
		#else
		#endif
	}

	public static string GetPackageDir()
	{
		string path = null;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		path = jo.Call<string>("getPackageDir");
		#else
		#endif
		return path;
	}

    public static string GetFontData()
    {
        string path = null;
        #if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up =
            new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo =
            up.GetStatic<AndroidJavaObject>("currentActivity");
        path = jo.Call<string>("getFontData");
        #else
        #endif
        return path;
    }

	public static int ReCrack()
	{
		return 1;
	}
		
	public static void ToLevel(int type, string info)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("toLevel", type, info);
		#else
		#endif
	}

	public static void ExitLevel(int type, string info, bool issuccess)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("exitLevel", type, info, issuccess);
		#else
		#endif
	}
		
	public static void ToStore()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("toStore");
		#else
		#endif
	}
		
	public static void ExitStore()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("exitStore");
		#else
		#endif
	}

	public static void GetSkuDetails()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("getSkuDetails");
		#else
		#endif
	}

	public static void CheckQueryPayment(string uuid)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("queryPayment", uuid);
		#endif
	}
	
	public static string GetSDKData()
	{
		string path = null;
		#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass up =
			new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo =
			up.GetStatic<AndroidJavaObject>("currentActivity");
		path = jo.Call<string>("getSDKData");
		#else
		#endif
		return path;
	}
}
