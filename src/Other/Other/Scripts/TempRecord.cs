/*
 * Holds the pending level, experience and gold gains, spent gold, rune additions and the origion*
 * snapshot fields in static state, and persists all of it to PlayerPrefs. The three gain counters
 * are kept XORed with RandomValue, and their properties undo the XOR on read and raise
 * onTempValueChange on every write. Save writes the scalars as one '|' joined string and each
 * collection as '|' joined entries, deleting a collection's key when it is empty. Load reads
 * everything back by fixed position. The collection loaders append to what is already held, so
 * ClearData is meant to run first.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class TempRecord
{
	public delegate void OnTempValueChange();

	/// <summary>
	/// Drawn once at class initialisation, in the range 1 to int.MaxValue - 1. Save reads through
	/// the getters, so stored values are not masked and a new draw on the next run changes nothing.
	/// </summary>
	public static int RandomValue = UnityEngine.Random.Range(1, int.MaxValue);

	/// <summary>
	/// Backing fields hold value ^ RandomValue, so touch them only through the properties below.
	/// Example: with RandomValue 6, storing 5 keeps 3, and the getter returns 3 ^ 6 = 5.
	/// </summary>
	private static int toAddLevel; //ToAddLevel
	private static int toAddExp;   //ToAddExp
	private static int toAddGold;	//ToAddGold

	public static int toUseGold;   //实际使用的金币
	/// <summary>
	/// Saved as "key,value" pairs and reloaded by the int overload of LoadDictionary.
	/// </summary>
	public static Dictionary<int,int> toAddRune;	//ToAddRune

	public static List<long> chapterState;

	public static int origionStatpoint;	//origionStatpoint
	public static Dictionary<int,int> origionStat;		//origionStat
	public static Dictionary<long,int> origionTree;		//origionTree
	public static Dictionary<byte,int> origionStatState;		//origionStatState

    public static int origionLevel;	//origionLevel
    public static bool origionGetShowStatpoint;	//origionGetShowStatpoint
	public static int origionExp;	//origionExp
	public static int origionGold;	//origionGold

	public static OnTempValueChange onTempValueChange;

	/// <summary>
	/// Each write fires onTempValueChange, including the zero writes in ClearData and the ones in
	/// Load.
	/// </summary>
	public static int ToAddGold
	{
		get
		{
			return toAddGold ^ RandomValue;
		}
		set
		{
			toAddGold = value ^ RandomValue;
			if (onTempValueChange != null)
				onTempValueChange();
		}
	}
	public static int ToAddExp
	{
		get
		{
			return toAddExp ^ RandomValue;
		}
		set
		{
			toAddExp = value ^ RandomValue;
			if (onTempValueChange != null)
				onTempValueChange();
		}
	}
	public static int ToAddLevel
	{
		get
		{
			return toAddLevel ^ RandomValue;
		}
		set
		{
			toAddLevel = value ^ RandomValue;
			if (onTempValueChange != null)
				onTempValueChange();
		}
	}


	/// <summary>
	/// Field initialisers, including RandomValue, run before this body, so the zero writes below
	/// are masked with the final value. The collections are created only here; ClearData and Load
	/// reuse the same instances.
	/// </summary>
	static TempRecord()
	{
		ToAddExp = 0;
		ToAddGold = 0;
		ToAddLevel = 0;

		toUseGold = 0;
		toAddRune = new Dictionary<int, int>();
		origionStat = new Dictionary<int, int>();
		origionTree = new Dictionary<long, int>();
		origionStatState = new Dictionary<byte, int>();
		chapterState = new List<long>();
	}
	
	/// <summary>
	/// Empties the collections in place. Call it before Load: the loaders add to existing contents,
	/// and Dictionary.Add throws on a duplicate key, which the catch turns into a skipped entry.
	/// </summary>
	public static void ClearData()
	{
		ToAddExp = 0;
		ToAddGold = 0;
		ToAddLevel = 0;

		toUseGold = 0;
		toAddRune.Clear();
		
		origionExp = 0;
		origionGold = 0;
		origionLevel = 0;
		origionStatpoint = 0;
		origionTree.Clear();
		origionStat.Clear();
		origionStatState.Clear();
		chapterState.Clear();
	}
	
	/// <summary>
	/// The first string holds nine fields in a fixed order: the level, exp and gold gains,
	/// origionStatpoint, origionLevel, origionExp, origionGold, the show flag as 1 or 0, and
	/// toUseGold. Load parses these same positions by index, so any change must be made in both
	/// places.
	/// </summary>
	public static void Save()
	{
		//记录经验，等级
		PlayerPrefs.SetString(RecordId.TEMP_RECORD_INT, string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}",
		                                                        ToAddLevel,
		                                                        ToAddExp,
		                                                        ToAddGold,
		                                                        origionStatpoint,
		                                                        origionLevel,
		                                                        origionExp,
		                                                        origionGold,
		                                                        (origionGetShowStatpoint == true) ? 1 : 0,
		                                                        toUseGold));

		string save;
		// Example: toAddRune {3:5, 7:1} is saved as "3,5|7,1". An empty dictionary deletes the
		// key, so Load finds an empty string and leaves the collection unchanged.
		if (toAddRune.Count > 0)
		{
			save = string.Empty;
			foreach (KeyValuePair<int, int> v in toAddRune)
			{
				// The separator is placed before every entry but the first, so there is no leading
				// or trailing '|'.
				if (save != string.Empty)
					save += "|";
				save += string.Format("{0},{1}", v.Key, v.Value);
			}
			PlayerPrefs.SetString(RecordId.TEMP_RECORD_ADDRUNE, save);
		}
		else
			PlayerPrefs.DeleteKey(RecordId.TEMP_RECORD_ADDRUNE);
		if (origionStat.Count > 0)
		{
			save = string.Empty;
			foreach (KeyValuePair<int, int> v in origionStat)
			{
				if (save != string.Empty)
					save += "|";
				save += string.Format("{0},{1}", v.Key, v.Value);
			}
			PlayerPrefs.SetString(RecordId.TEMP_RECORD_ORIGIONSTAT, save);
		}
		else
			PlayerPrefs.DeleteKey(RecordId.TEMP_RECORD_ORIGIONSTAT);

		if (origionStatState.Count > 0)
		{
			save = string.Empty;
			foreach (KeyValuePair<byte, int> v in origionStatState)
			{
				if (save != string.Empty)
					save += "|";
				save += string.Format("{0},{1}", v.Key, v.Value);
			}
			PlayerPrefs.SetString(RecordId.TEMP_RECORD_ORIGIONSTAT_STATE, save);
		}
		else
			PlayerPrefs.DeleteKey(RecordId.TEMP_RECORD_ORIGIONSTAT_STATE);

		if (origionTree.Count > 0)
		{
			save = string.Empty;
			foreach (KeyValuePair<long, int> v in origionTree)
			{
				if (save != string.Empty)
					save += "|";
				save += string.Format("{0},{1}", v.Key, v.Value);
			}
			Debuger.Log("TEMP_RECORD_ORIGIONTREE ==   " + save);
			PlayerPrefs.SetString(RecordId.TEMP_RECORD_ORIGIONTREE, save);
		}
		else
			PlayerPrefs.DeleteKey(RecordId.TEMP_RECORD_ORIGIONTREE);
		
		// Chapter ids are joined by '|' with no comma, which is the format LoadChapterState reads
		// rather than LoadDictionary.
		if (chapterState.Count > 0)
		{
			save = string.Empty;
			foreach (long id in chapterState )
			{
				if ( save != string.Empty )
					save += "|";
				save += id;
			}
			PlayerPrefs.SetString(RecordId.TEMP_RECORD_CHAPTER, save);
		}
		else
			PlayerPrefs.DeleteKey(RecordId.TEMP_RECORD_CHAPTER);
	}
	
	/// <summary>
	/// Expects Save to have run: these int.Parse calls are not caught, so a missing or short string
	/// throws before any collection is loaded.
	/// </summary>
	public static void Load()
	{
		string getInt = PlayerPrefs.GetString(RecordId.TEMP_RECORD_INT);
		string[] parms = getInt.Split('|');
		ToAddLevel = int.Parse(parms[0]);
		ToAddExp = int.Parse(parms[1]);
		ToAddGold = int.Parse(parms[2]);

		origionStatpoint = int.Parse(parms[3]);
		origionLevel = int.Parse(parms[4]);
		origionExp = int.Parse(parms[5]);
		origionGold = int.Parse(parms[6]);
		origionGetShowStatpoint = (int.Parse(parms[7]) == 1);
		toUseGold = int.Parse(parms[8]);

		// Each loader appends, so without ClearData first, chapter ids would appear twice.
		LoadChapterState();
		LoadDictionary(RecordId.TEMP_RECORD_ORIGIONTREE, ref origionTree);
		LoadDictionary(RecordId.TEMP_RECORD_ORIGIONSTAT, ref origionStat);
		LoadDictionary(RecordId.TEMP_RECORD_ADDRUNE, ref toAddRune);
		LoadDictionary(RecordId.TEMP_RECORD_ORIGIONSTAT_STATE, ref origionStatState);
	}
	
	static void LoadChapterState()
	{
		string load = PlayerPrefs.GetString(RecordId.TEMP_RECORD_CHAPTER);
		if (load == null || load == string.Empty)
			return;
		string[] parms = load.Split('|');
		if (parms == null || parms.Length < 1)
			return;
		
		for (int i = 0; i < parms.Length; i++)
		{
			// An unparsable id is skipped and the rest still load.
			try	//捕获转换失败的异常
			{
				chapterState.Add(long.Parse(parms[i]));
			}
			catch (System.Exception)
			{
			}
		}
	}
	
	/// <summary>
	/// The three overloads differ only in key type. Each entry is split on ','. A missing value, an
	/// unparsable number, a byte key above 255 or a duplicate key throws, and the catch drops that
	/// entry.
	/// </summary>
	static void LoadDictionary(string key, ref Dictionary<byte, int> target)
	{
		string load = PlayerPrefs.GetString(key);
		if (load == null || load == string.Empty)
			return;
		string[] item = load.Split('|');
		if (item == null || item.Length < 1)
			return;
		string[] val;
		for (int i = 0; i < item.Length; i++)
		{
			val = item[i].Split(',');
			try
			{
				target.Add(byte.Parse(val[0]), int.Parse(val[1]));
			}
			catch (System.Exception)
			{
			}
		}
	}
	
	static void LoadDictionary(string key, ref Dictionary<int, int> target)
	{
		string load = PlayerPrefs.GetString(key);
		if (load == null || load == string.Empty)
			return;
		string[] item = load.Split('|');
		if (item == null || item.Length < 1)
			return;
		string[] val;
		for (int i = 0; i < item.Length; i++)
		{
			val = item[i].Split(',');
			try
			{
				target.Add(int.Parse(val[0]), int.Parse(val[1]));
			}
			catch (System.Exception)
			{
			}
		}
	}
	
	static void LoadDictionary(string key, ref Dictionary<long, int> target)
	{
		string load = PlayerPrefs.GetString(key);
		if (load == null || load == string.Empty)
			return;
		string[] item = load.Split('|');
		if (item == null || item.Length < 1)
			return;
		string[] val;
		for (int i = 0; i < item.Length; i++)
		{
			val = item[i].Split(',');
			try
			{
				target.Add(long.Parse(val[0]), int.Parse(val[1]));
			}
			catch (System.Exception)
			{
			}
		}
	}
}
