/*
 * Shared game plumbing: delegate types for asset, layout and scene loading callbacks, a static
 * Config whose three player switches are read from and written back to PlayerPrefs, a log gate
 * that can silence debug and warning output but not errors, and a translation hook that returns
 * its input unchanged. FileIO flattens a tab-separated text table from Resources into one field
 * array that the Get* readers consume in order, so callers must read columns in exactly the
 * table's layout. A_B turns Base64 text into a hex string, and GameResource keeps a use count for
 * a cached texture or prefab.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// 资源与界面加载回调
public delegate void LayoutLoadEvent(GameObject ui);
public delegate void UILoadEvent(UnityEngine.Object asset);
public delegate void LoadSceneDelegate(string error);
public delegate void OnUIClose();
public delegate void OnProgressModify(string progress);

/// <summary>
/// 全局配置: config.txt 读入的发布信息, 玩家的设置(存于 PlayerPrefs)
/// </summary>
public static class Config
{
	public static string[] LANGUAGES = { "cn", "en" };
	/// <summary>
	/// Static initializers run in textual order, so LANGUAGES above is already built when this
	/// reads its first entry.
	/// </summary>
	public static string language = LANGUAGES[0];
	public static string ver;
	public static string resourceVer;
	public static string buildTime;
	public static string CHANNEL_ID;
	public static string CHANNEL_NAME;
	public static string DEVICE_ID;
	public static bool EXTERNAL_RES;
	public static bool enablePay;
	public static bool EnableGuide;
	public static bool isDebugLog;
	public static bool isCastShadow;

	// 设置
	public static bool isMusic = true;
	public static bool isSoundEffect = true;
	public static bool isShowQuestionWhenGoToNext = true;
	const string KEY_MUSIC = "config_music";
	const string KEY_SOUND = "config_sound";
	const string KEY_NEXT_QUESTION = "config_next_question";

	// 特效
	public const string EFFECT_ADD_HP = "ztx_jiaxue";
	public const string EFFECT_ADD_ENERGY = "ztx_jialan";
	public const string EFFECT_LEVEL_UP = "ztx_shengji";
	public const string EFFECT_RELIVE = "ztx_jiaxue";

	public static string CHANNEL_NO { get { return DeviceInterface.GetChannelNo(); } }

	public static void InitSystem()
	{
		// The default of 1 means a player with no saved preference starts with all three switches
		// on.
		isMusic = PlayerPrefs.GetInt(KEY_MUSIC, 1) == 1;
		isSoundEffect = PlayerPrefs.GetInt(KEY_SOUND, 1) == 1;
		isShowQuestionWhenGoToNext = PlayerPrefs.GetInt(KEY_NEXT_QUESTION, 1) == 1;
	}

	public static void SetIsMusic(bool ok)
	{
		// The field and PlayerPrefs are updated together so InitSystem restores the same value on
		// the next launch.
		isMusic = ok;
		PlayerPrefs.SetInt(KEY_MUSIC, ok ? 1 : 0);
	}

	public static void SetIsSoundEffect(bool ok)
	{
		isSoundEffect = ok;
		PlayerPrefs.SetInt(KEY_SOUND, ok ? 1 : 0);
	}

	public static void SetIsShowQuestionWhenGoToNext(bool ok)
	{
		isShowQuestionWhenGoToNext = ok;
		PlayerPrefs.SetInt(KEY_NEXT_QUESTION, ok ? 1 : 0);
	}
}

/// <summary>
/// 日志: 调试日志由 config.txt 的 debug_log 开关, 错误总是打印
/// </summary>
public static class Debuger
{
	public static bool EnableLog = true;

	public static void Log(object message)
	{
		if (EnableLog)
			Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		if (EnableLog)
			Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}
}

/// <summary>
/// 多语言(Translate): S._(原文) 取译文; 文本即中文原文, 没有译表时原样返回
/// </summary>
public static class S
{
	public static string _(string text)
	{
		return text;
	}
}

/// <summary>
/// 数据表: Resource.DAT_DIR 下的文本表, 首行为行数, 每行一条, 字段以制表符分隔, Get* 依次取下一个字段
/// </summary>
public class FileIO
{
	private string[] fields;
	private int iIndex;

	public FileIO(string name, bool encrypted)
	{
		// 表以明文发布, encrypted 不需解密
		TextAsset asset = Resources.Load(Resource.DAT_DIR + name, typeof(TextAsset)) as TextAsset;
		// A missing asset leaves fields null, which CheckFile reports as false; callers must check
		// before reading.
		if (asset == null)
			return;
		List<string> list = new List<string>();
		// A leading byte-order mark is dropped, Windows line endings are trimmed, blank lines are
		// skipped and every tab-separated field of every row goes into one list, so row boundaries
		// disappear: a count in the first field followed by rows of 7 fields is read as 1 + 7n
		// fields.
		foreach (string line in asset.text.TrimStart('\uFEFF').Split('\n'))
		{
			string row = line.TrimEnd('\r');
			if (row.Length > 0)
				list.AddRange(row.Split('\t'));
		}
		fields = list.ToArray();
	}

	public bool CheckFile()
	{
		return fields != null;
	}

	public void Close()
	{
		fields = null;
	}

	private string Next()
	{
		// Advances the shared cursor; reading past the last field or after Close throws.
		return fields[iIndex++];
	}

	/// <summary>
	/// Invariant culture keeps parsing independent of the device locale, so "1.5" reads as 1.5
	/// everywhere; text that is not a number throws FormatException.
	/// </summary>
	public byte GetByte() { return byte.Parse(Next(), CultureInfo.InvariantCulture); }
	public short GetShort() { return short.Parse(Next(), CultureInfo.InvariantCulture); }
	public int GetInt() { return int.Parse(Next(), CultureInfo.InvariantCulture); }
	public float GetFloat() { return float.Parse(Next(), CultureInfo.InvariantCulture); }
	public string GetString() { return Next(); }
}

/// <summary>
/// 隐藏的字符串(统计的 appkey, 日志签名的盐): Base64 存放的密文
/// </summary>
public static class Method_A
{
	// 原密文的密钥不在工程中: 解出密文字节, 以其十六进制串作为该串的值
	public static string A_B(string hidden)
	{
		// Valid Base64 becomes its bytes as lowercase hex without separators, e.g. "AQI=" gives
		// "0102"; anything that fails to parse as Base64 is returned unchanged.
		try
		{
			return BitConverter.ToString(Convert.FromBase64String(hidden)).Replace("-", string.Empty).ToLowerInvariant();
		}
		catch (FormatException)
		{
			return hidden;
		}
	}
}

/// <summary>
/// Resource 缓存的图标和预设: 每次取用 +1, 释放 -1, 减到 0 时移出缓存
/// </summary>
public class GameResource
{
	public Texture2D tex;
	public GameObject go;
	private int iLife;	// 新建时的保留次数(图标 10, 预设 20)

	public GameResource(Texture2D texture, int life)
	{
		tex = texture;
		iLife = life;
	}

	public GameResource(GameObject prefab, int life)
	{
		go = prefab;
		iLife = life;
	}

	// 返回是否已无人使用
	public bool Process(bool use)
	{
		// Example: created with life 10, one extra use makes 11 and eleven releases bring it to 0,
		// at which point this returns true and the caller can drop the entry.
		iLife += use ? 1 : -1;
		return iLife <= 0;
	}
}
