/*
 * Holds the player's saved profile and moves it to and from PlayerPrefs: gold, diamonds,
 * achievement and stat points, charge-award flags, chest open counts, stat points spent per type,
 * and per-source gold tallies. LoadRecord reads every key, undoes the stored XOR on the currency
 * values before assigning them, and fills the dictionaries from "key,value|key,value" strings.
 * Save writes the same keys back in the same formats. ModifyGold and ModifyDiamond are the routes
 * that change currency. They report to Statistics and, while PlayerManager.IsInFuben is true,
 * collect per-source gold tallies, which TkGold reports and ClearTkGold empties. RecordId supplies
 * the key strings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Record
{
    //如果玩家在副本，这个币的数值需要调用Temp中间存储着，一个小记录而已
    private int iDiamond;
    private int iGold;
    private int iStatpoint;
    private int iAchievement;
    /// <summary>
    /// This is the per-instance XOR key for the four currency properties. Changing it after they
    /// are set changes what they read back, so it must be assigned before any of them is written,
    /// as the constructor does.
    /// </summary>
    public int RandomValue;
    /// <summary>
    /// This is the running total of gold spent. It grows by the absolute value of every negative
    /// ModifyGold amount and is saved unencoded under PLAYER_USED_GOLD.
    /// </summary>
    public int iUsedGold;
    /// <summary>
    /// This is the running total of diamonds spent. It grows by the absolute value of every
    /// negative ModifyDiamond amount.
    /// </summary>
    public int iUsedDiamond;
    public int iKillEliteTime;
    /// <summary>
    /// This is persisted as 1 or 0 under HAD_STARTED_CHAPTER. A missing key reads as 0, so the flag
    /// loads false.
    /// </summary>
    public bool hadStartedChapter;

    //是否激活了首冲奖励
    public bool hadGainFirChargeAward;
    //是否获取了首冲奖励
    public bool hadGetFirChargeAward;
    //是否激活了每日首冲奖励
    public bool hadGainDailyFirChargeAward;
    //是否获取了每日首冲奖励
    public bool hadGetDailyFirChargeAward;

    /// <summary>
    /// A fresh Player is created per Record. LoadRecord does not replace it.
    /// </summary>
    public Player currPlayer;

    //key:宝箱ID
    //value:宝箱已开启次数
    public Dictionary<int, int> chests_state = new Dictionary<int, int>();

    /// <summary>
    /// The key is a stat-point type as a byte and the value is the points spent on it. It is filled
    /// by LoadStatpointState and HandleUseStatpoint, and GetUseStatpoint sums it for types that
    /// have no entry.
    /// </summary>
    private Dictionary<byte, int> statpoint_state = new Dictionary<byte, int>();

    public delegate void OnFirChargeChange();
    /// <summary>
    /// This fires from CheckFirCharge only when one of the two award flags actually changed during
    /// that call.
    /// </summary>
    public OnFirChargeChange onFirChargeChange;

    public delegate void OnUseStatpoint();
    /// <summary>
    /// This fires at the end of HandleUseStatpoint, after the tally, the Statpoint deduction and
    /// the skill-tree check.
    /// </summary>
    public OnUseStatpoint onUseStatpoint;

    public bool toShowGetStatpoint;

    public delegate void OnMoneyChanged(int gold, int diamond);
    /// <summary>
    /// This is static, so every Record instance raises the same subscribers. It receives the
    /// decoded Gold and Diamond after a change has been clamped.
    /// </summary>
    public static OnMoneyChanged onMoneyChanged;

    /// <summary>
    /// These are static and are set both by CheckFirCharge and by loading. A day that is not
    /// Control.sameDay leaves the daily id with whatever value it already had.
    /// </summary>
    public static int iFirstChargeStoreId;
    public static int iDailyFriChargeStoreId;

    /// <summary>
    /// This is loaded as true whenever the GILD_TIPS_STATE key exists, whatever its value. Save
    /// only ever sets that key and never deletes it, so once true it stays true across loads.
    /// </summary>
    public static bool hadShowGildTips;

    public bool isHadRate;
    /// <summary>
    /// This is compared against showRateTime in CheckToRate and persisted unchanged under
    /// SAVE_DATA_TIME.
    /// </summary>
    public int savePlayerDataTime;
    /// <summary>
    /// These are the savePlayerDataTime values at which CheckToRate returns true. The last entry
    /// also marks rating as done.
    /// </summary>
    private static List<int> showRateTime = new List<int>()
    {
        2
    };

    public Record()
    {
        // The int overload of Random.Range excludes its upper bound, so the key is between 1 and
        // int.MaxValue - 1 and is never zero. It is assigned first because the property setters
        // below use it.
        RandomValue = UnityEngine.Random.Range(1, int.MaxValue);
        // These go through the setters, so each backing field starts as 0 ^ RandomValue, which
        // reads back as 0.
        Gold = 0;
        Diamond = 0;
        Statpoint = 0;
        Achievement = 0;
        currPlayer = new Player();
        // The four tally dictionaries exist only from here on. TkGold, ClearTkGold and the loaders
        // rely on them being non-null.
        get_gold_value = new Dictionary<string, int>();
        use_gold_value = new Dictionary<string, int>();
        get_gold_time = new Dictionary<string, int>();
        use_gold_time = new Dictionary<string, int>();
    }

    /// <summary>
    /// This adds entries to dictionaries with Add, so it is meant to run once on a freshly
    /// constructed Record. A repeated call would throw on duplicate keys.
    /// </summary>
    public void LoadRecord()
    {
        // A missing key leaves isHadRate and savePlayerDataTime at their current values, false and
        // 0 on a new instance.
        if (PlayerPrefs.HasKey(RecordId.HAD_RATE))
        {
            isHadRate = PlayerPrefs.GetInt(RecordId.HAD_RATE) == 1;
        }
        if (PlayerPrefs.HasKey(RecordId.SAVE_DATA_TIME))
        {
            savePlayerDataTime = PlayerPrefs.GetInt(RecordId.SAVE_DATA_TIME);
        }
        hadShowGildTips = PlayerPrefs.HasKey(RecordId.GILD_TIPS_STATE);
        // GetInt returns 0 for a missing key. So on a first run the flag is false and the used
        // totals are 0.
        hadStartedChapter = PlayerPrefs.GetInt(RecordId.HAD_STARTED_CHAPTER) == 1;
        iUsedGold = PlayerPrefs.GetInt(RecordId.PLAYER_USED_GOLD);
        iUsedDiamond = PlayerPrefs.GetInt(RecordId.PLAYER_USED_DIAMOND);
        //用保存的随机数异或来载入钱，避免被编辑器修改
        int achievement = PlayerPrefs.GetInt(RecordId.PLAYER_CURR_ACHIEVEMENT);
        int gold = PlayerPrefs.GetInt(RecordId.PLAYER_CURR_GOLD);
        int diamond = PlayerPrefs.GetInt(RecordId.PLAYER_CURR_DIAMOND);
        // Save writes every currency value XORed with the RandomValue of its instance and stores
        // that key too. XOR is its own inverse, so this recovers the plain numbers. For example,
        // stored 97 with key 5 gives 97 ^ 5 = 100. Without the key, the raw ints are used as they
        // stand.
        if (PlayerPrefs.HasKey(RecordId.PLAYER_MONEY_RANDOM))
        {
            gold ^= PlayerPrefs.GetInt(RecordId.PLAYER_MONEY_RANDOM);
            diamond ^= PlayerPrefs.GetInt(RecordId.PLAYER_MONEY_RANDOM);
            achievement ^= PlayerPrefs.GetInt(RecordId.PLAYER_MONEY_RANDOM);
        }

        // The stored format is "gain|get|storeId", for example "1|0|105", which gives gained true,
        // collected false and store id 105. Fewer than three parts throws
        // IndexOutOfRangeException, and a non-numeric id makes int.Parse throw.
        string firstChargeState = PlayerPrefs.GetString(RecordId.FIRST_CHARGE_STATE);
        if (firstChargeState != null && firstChargeState != string.Empty)
        {
            string[] fir_datas = firstChargeState.Split('|');
            hadGainFirChargeAward = fir_datas[0].Equals("1");
            hadGetFirChargeAward = fir_datas[1].Equals("1");
            iFirstChargeStoreId = int.Parse(fir_datas[2]);
        }

        // The daily charge flags are read only when Control.sameDay is true. On any other day they
        // keep their false defaults, so the daily award can be earned again.
        if (Control.sameDay)
        {
            firstChargeState = PlayerPrefs.GetString(RecordId.DAILY_FIR_CHARGE_STATE);
            if (firstChargeState != null && firstChargeState != string.Empty)
            {
                string[] fir_datas = firstChargeState.Split('|');
                hadGainDailyFirChargeAward = fir_datas[0].Equals("1");
                hadGetDailyFirChargeAward = fir_datas[1].Equals("1");
                iDailyFriChargeStoreId = int.Parse(fir_datas[2]);
            }
        }

        iKillEliteTime = PlayerPrefs.GetInt(RecordId.KILL_ELITE_TIME);
        // The plain values are assigned through the setters, which re-XOR them with this
        // instance's own RandomValue. That key differs from the stored one, and the next Save
        // writes the new key.
        Achievement = achievement;
        Gold = gold;
        Diamond = diamond;
        // Stat points are saved unencoded, so no stored key is applied here. The setter still
        // encodes the value in memory.
        Statpoint = PlayerPrefs.GetInt(RecordId.STAT_POINT);

        // These run last and fill dictionaries that are empty when the object is created.
        LoadChestsState();
        LoadStatpointState();
        LoadGoldUseState();
        LoadGoldRewardState();
    }

    /// <summary>
    /// This returns true once per qualifying save count. With showRateTime {2}, a
    /// savePlayerDataTime of 2 returns true and sets isHadRate, because 2 is the last entry. Every
    /// later call then returns false at the first check.
    /// </summary>
    public bool CheckToRate()
    {
        if (isHadRate)
        {
            return false;
        }

        if (!showRateTime.Contains(savePlayerDataTime))
        {
            return false;
        }

        // Only a match with the final entry marks rating done. A match with an earlier entry would
        // return true and leave the prompt able to show again.
        isHadRate = savePlayerDataTime == showRateTime[showRateTime.Count - 1];
        return true;
    }

    //检查首充奖励
    public void CheckFirCharge(StoreData store)
    {
        // Each call handles at most one award, the lifetime first-charge award if it has not been
        // gained, otherwise the daily one. Once both flags are set, nothing changes and no event
        // fires.
        bool had_change = false;
        //检查是否领取过首冲奖励
        if (!hadGainFirChargeAward)
        {
            had_change = true;
            hadGainFirChargeAward = true;
            // The purchased store's id is stored and saved alongside the flags as the third field
            // of FIRST_CHARGE_STATE.
            iFirstChargeStoreId = store.iGuid;
            //处理首冲奖励
            if (store.firChargeAward != null) for (int i = 0; i < store.firChargeAward.Length; i++)
                {
                    // Only entries whose iGoods is 1 are turned into props and handed to
                    // PropsManager. All other entries are skipped.
                    if (store.firChargeAward[i].iGoods != 1)
                    {
                        continue;
                    }
                    Props firAward = PropsManager.CreateProps(store.firChargeAward[i].iGoods, store.firChargeAward[i].iCount, false);
                    PropsManager.HandleGetProps(firAward, true, S._("首充奖励"));
                }
        }
        else if (!hadGainDailyFirChargeAward)
        {
            had_change = true;
            hadGainDailyFirChargeAward = true;
            // The daily branch mirrors the lifetime one, recording the store id in the static
            // iDailyFriChargeStoreId and granting only entries whose iGoods is 1.
            iDailyFriChargeStoreId = store.iGuid;
            //处理首冲奖励
            if (store.dailyFirChargeAward != null) for (int i = 0; i < store.dailyFirChargeAward.Length; i++)
                {
                    if (store.dailyFirChargeAward[i].iGoods != 1)
                    {
                        continue;
                    }
                    Props firAward = PropsManager.CreateProps(store.dailyFirChargeAward[i].iGoods, store.dailyFirChargeAward[i].iCount, false);
                    PropsManager.HandleGetProps(firAward, true, S._("每日首充奖励"));
                }
        }
        if (had_change && onFirChargeChange != null)
        {
            onFirChargeChange();
        }
    }

    /// <summary>
    /// This parses "id,count|id,count" into chests_state. An empty or missing string leaves the map
    /// empty. A malformed pair or a duplicate id throws from int.Parse or Dictionary.Add.
    /// </summary>
    private void LoadChestsState()
    {
        string value = PlayerPrefs.GetString(RecordId.CHEST_STATE);
        if (value == null || value == string.Empty)
        {
            return;
        }
        string[] array_value = value.Split('|');
        if (array_value == null)
        {
            return;
        }

        string[] kv = null;
        for (int i = 0; i < array_value.Length; i++)
        {
            kv = array_value[i].Split(',');
            chests_state.Add(int.Parse(kv[0]), int.Parse(kv[1]));
        }
    }

    /// <summary>
    /// This rebuilds the per-source earned-gold tallies that Save wrote while
    /// PlayerManager.IsInFuben was true. Amounts and counts come from two separate keys in the same
    /// "name,int|name,int" format, so both maps must end up with the same names for TkGold to index
    /// the counts.
    /// </summary>
    private void LoadGoldRewardState()
    {
        string value = PlayerPrefs.GetString(RecordId.GOLD_REWARD_VALUE_STATE);
        if (value != null && value != string.Empty)
        {
            string[] array_value = value.Split('|');
            if (array_value != null)
            {
                string[] kv = null;
                for (int i = 0; i < array_value.Length; i++)
                {
                    kv = array_value[i].Split(',');
                    get_gold_value.Add(kv[0], int.Parse(kv[1]));
                }
            }
        }

        value = PlayerPrefs.GetString(RecordId.GOLD_REWARD_TIME_STATE);
        if (value != null && value != string.Empty)
        {
            string[] array_value = value.Split('|');
            if (array_value != null)
            {
                string[] kv = null;
                for (int i = 0; i < array_value.Length; i++)
                {
                    kv = array_value[i].Split(',');
                    get_gold_time.Add(kv[0], int.Parse(kv[1]));
                }
            }
        }
    }

    /// <summary>
    /// This is the spending counterpart of LoadGoldRewardState. The stored amounts are negative,
    /// because ModifyGold records the signed amount.
    /// </summary>
    private void LoadGoldUseState()
    {
        string value = PlayerPrefs.GetString(RecordId.GOLD_USE_VALUE_STATE);
        if (value != null && value != string.Empty)
        {
            string[] array_value = value.Split('|');
            if (array_value != null)
            {
                string[] kv = null;
                for (int i = 0; i < array_value.Length; i++)
                {
                    kv = array_value[i].Split(',');
                    use_gold_value.Add(kv[0], int.Parse(kv[1]));
                }
            }
        }

        value = PlayerPrefs.GetString(RecordId.GOLD_USE_TIME_STATE);
        if (value != null && value != string.Empty)
        {
            string[] array_value = value.Split('|');
            if (array_value != null)
            {
                string[] kv = null;
                for (int i = 0; i < array_value.Length; i++)
                {
                    kv = array_value[i].Split(',');
                    use_gold_time.Add(kv[0], int.Parse(kv[1]));
                }
            }
        }
    }

    /// <summary>
    /// This copies the current tallies into the caller's dictionary with Add. The caller should
    /// pass an empty dictionary, because a key already present throws ArgumentException.
    /// </summary>
    public void BackupCurrStatpointState(ref Dictionary<byte, int> state)
    {
        foreach (var pair in statpoint_state)
        {
            state.Add(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Clearing the tallies does not return the points to Statpoint. Any refund is up to the
    /// caller.
    /// </summary>
    public void ResetStatpointUse()
    {
        statpoint_state.Clear();
    }

    /// <summary>
    /// This replaces the tallies wholesale with a copy of the given dictionary. It is typically
    /// paired with a dictionary filled by BackupCurrStatpointState.
    /// </summary>
    public void RecoveryStatpointState(Dictionary<byte, int> state)
    {
        statpoint_state.Clear();
        foreach (var pair in state)
        {
            statpoint_state.Add(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// This parses "type,points|type,points" into statpoint_state. Each type must fit in a byte, 0
    /// to 255, or byte.Parse throws.
    /// </summary>
    private void LoadStatpointState()
    {
        string value = PlayerPrefs.GetString(RecordId.PLAYER_USED_STATPOINT);
        if (value == null || value == string.Empty)
        {
            return;
        }
        string[] array_value = value.Split('|');
        if (array_value == null)
        {
            return;
        }

        string[] kv = null;
        for (int i = 0; i < array_value.Length; i++)
        {
            kv = array_value[i].Split(',');
            statpoint_state.Add(byte.Parse(kv[0]), int.Parse(kv[1]));
        }
    }

    /// <summary>
    /// A stored type returns its own tally. A missing type above 1 returns the total spent on every
    /// lower type. For example, with {0:3, 1:5}, GetUseStatpoint(2) returns 8, while a missing type
    /// of 0 or 1 returns 0.
    /// </summary>
    public int GetUseStatpoint(byte type)
    {
        if (statpoint_state.ContainsKey(type))
        {
            return statpoint_state[type];
        }
        else
        {
            if (type > 1)
            {
                //从近战开始，所有已经精通的技能树
                int result = 0;
                foreach (var pair in statpoint_state)
                {
                    if (pair.Key < type)
                    {
                        result += pair.Value;
                    }
                }
                return result;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// A chest seen for the first time is inserted with start_time as its count, and that value is
    /// returned. Later calls return the stored count and ignore start_time.
    /// </summary>
    public int GetChestOpenedCount(int chest_id, int start_time)
    {
        if (chests_state.ContainsKey(chest_id))
        {
            return chests_state[chest_id];
        }
        else
        {
            chests_state.Add(chest_id, start_time);
            return start_time;
        }
    }

    //修改宝箱开启次数
    public void ModifyChestOpenCount(int chest_id)
    {
        // A chest with no entry starts at 1, as if its first open was just recorded.
        if (chests_state.ContainsKey(chest_id))
        {
            chests_state[chest_id]++;
        }
        else
        {
            chests_state.Add(chest_id, 1);
        }
    }

    //使用天赋点
    public void HandleUseStatpoint(byte type, int value)
    {
        // The value is added to the type's tally and subtracted from Statpoint. A negative value
        // does the reverse, and nothing here stops Statpoint going below zero.
        if (!statpoint_state.ContainsKey(type))
        {
            statpoint_state.Add(type, value);
        }
        else
        {
            statpoint_state[type] += value;
        }
        Statpoint -= value;

        // This runs after the tally and Statpoint have changed. The onUseStatpoint subscribers are
        // notified after that.
        SkillManager.CheckSkillTreeActive();
        if (onUseStatpoint != null)
        {
            onUseStatpoint();
        }
    }

    /// <summary>
    /// 写入档案
    /// </summary>
    public void Save()
    {
        // The currency ints are written XORed with the current RandomValue, and that key is
        // written next to them so LoadRecord can undo it. The three must be saved together.
        PlayerPrefs.SetInt(RecordId.IS_EXIST_RECORD, 1);
        PlayerPrefs.SetInt(RecordId.HAD_RATE, isHadRate ? 1 : 0);
        PlayerPrefs.SetInt(RecordId.SAVE_DATA_TIME, savePlayerDataTime);
        PlayerPrefs.SetInt(RecordId.HAD_STARTED_CHAPTER, hadStartedChapter ? 1 : 0);
        // This uses DateTime.Now.ToString(), so the stored text follows the device's current
        // culture format.
        PlayerPrefs.SetString(RecordId.LAST_EXIT_TIME, DateTime.Now.ToString());
        PlayerPrefs.SetInt(RecordId.PLAYER_CURR_GOLD, Gold ^ RandomValue);
        PlayerPrefs.SetInt(RecordId.PLAYER_CURR_ACHIEVEMENT, Achievement ^ RandomValue);
        PlayerPrefs.SetInt(RecordId.PLAYER_CURR_DIAMOND, Diamond ^ RandomValue);
        PlayerPrefs.SetInt(RecordId.PLAYER_MONEY_RANDOM, RandomValue);
        PlayerPrefs.SetInt(RecordId.PLAYER_USED_GOLD, iUsedGold);
        PlayerPrefs.SetInt(RecordId.PLAYER_USED_DIAMOND, iUsedDiamond);
        PlayerPrefs.SetInt(RecordId.STAT_POINT, Statpoint);
        PlayerPrefs.SetInt(RecordId.KILL_ELITE_TIME, iKillEliteTime);

        // The two charge states use the same "gain|get|storeId" layout that LoadRecord splits on
        // '|'.
        PlayerPrefs.SetString(RecordId.FIRST_CHARGE_STATE, string.Format("{0}|{1}|{2}",
            hadGainFirChargeAward ? 1 : 0, hadGetFirChargeAward ? 1 : 0, iFirstChargeStoreId));
        PlayerPrefs.SetString(RecordId.DAILY_FIR_CHARGE_STATE, string.Format("{0}|{1}|{2}",
            hadGainDailyFirChargeAward ? 1 : 0, hadGetDailyFirChargeAward ? 1 : 0, iDailyFriChargeStoreId));

        if (hadShowGildTips)
        {
            PlayerPrefs.SetInt(RecordId.GILD_TIPS_STATE, 1);
        }

        // Dictionaries are flattened to "key,value" pairs joined by '|', for example {3:1, 7:2}
        // becomes "3,1|7,2". An empty chest map leaves the stored CHEST_STATE as it was, while the
        // tallies below delete their keys when empty.
        if (chests_state.Count > 0)
        {
            string chest_value = string.Empty;
            foreach (var pair in chests_state)
            {
                if (chest_value != string.Empty)
                {
                    chest_value += "|";
                }
                chest_value = string.Format("{0}{1}", chest_value, string.Format("{0},{1}", pair.Key, pair.Value));
            }
            PlayerPrefs.SetString(RecordId.CHEST_STATE, chest_value);
        }

        if (statpoint_state.Count > 0)
        {
            string statpoint_value = string.Empty;
            foreach (var pair in statpoint_state)
            {
                if (statpoint_value != string.Empty)
                {
                    statpoint_value += "|";
                }
                statpoint_value = string.Format("{0}{1}", statpoint_value, string.Format("{0},{1}", pair.Key, pair.Value));
            }
            PlayerPrefs.SetString(RecordId.PLAYER_USED_STATPOINT, statpoint_value);
        }
        else
        {
            PlayerPrefs.DeleteKey(RecordId.PLAYER_USED_STATPOINT);
        }

        // The count map is written in the same block as the amount map. So both are saved or
        // deleted based only on whether get_gold_value has entries.
        if (get_gold_value.Count > 0)
        {
            string gold_value = string.Empty;
            foreach (var pair in get_gold_value)
            {
                if (gold_value != string.Empty)
                {
                    gold_value += "|";
                }
                gold_value = string.Format("{0}{1}", gold_value, string.Format("{0},{1}", pair.Key, pair.Value));
            }
            PlayerPrefs.SetString(RecordId.GOLD_REWARD_VALUE_STATE, gold_value);
            gold_value = string.Empty;
            foreach (var pair in get_gold_time)
            {
                if (gold_value != string.Empty)
                {
                    gold_value += "|";
                }
                gold_value = string.Format("{0}{1}", gold_value, string.Format("{0},{1}", pair.Key, pair.Value));
            }
            PlayerPrefs.SetString(RecordId.GOLD_REWARD_TIME_STATE, gold_value);
        }
        else
        {
            PlayerPrefs.DeleteKey(RecordId.GOLD_REWARD_VALUE_STATE);
            PlayerPrefs.DeleteKey(RecordId.GOLD_REWARD_TIME_STATE);
        }

        // Spending tallies follow the same rule, with use_gold_value deciding whether both keys
        // are written or deleted.
        if (use_gold_value.Count > 0)
        {
            string gold_value = string.Empty;
            foreach (var pair in use_gold_value)
            {
                if (gold_value != string.Empty)
                {
                    gold_value += "|";
                }
                gold_value = string.Format("{0}{1}", gold_value, string.Format("{0},{1}", pair.Key, pair.Value));
            }
            PlayerPrefs.SetString(RecordId.GOLD_USE_VALUE_STATE, gold_value);
            gold_value = string.Empty;
            foreach (var pair in use_gold_time)
            {
                if (gold_value != string.Empty)
                {
                    gold_value += "|";
                }
                gold_value = string.Format("{0}{1}", gold_value, string.Format("{0},{1}", pair.Key, pair.Value));
            }
            PlayerPrefs.SetString(RecordId.GOLD_USE_TIME_STATE, gold_value);
        }
        else
        {
            PlayerPrefs.DeleteKey(RecordId.GOLD_USE_VALUE_STATE);
            PlayerPrefs.DeleteKey(RecordId.GOLD_USE_TIME_STATE);
        }
    }

    /// <summary>
    /// A positive amount is reported as a reward, and a negative one adds its absolute value to
    /// iUsedDiamond and is reported as spending. Zero reports nothing but still plays the sound and
    /// raises onMoneyChanged.
    /// </summary>
    public void ModifyDiamond(int diamond, string name = "")
    {
        if (diamond > 0)
        {
            Statistics.OnReward(diamond, name);
        }
        else if (diamond < 0)
        {
            iUsedDiamond += Mathf.Abs(diamond);
            Statistics.UseCoins(name, 1, "水晶", Mathf.Abs(diamond));
            //记录一次钻石的消耗
        }
        Control.audioManager.PlaySound("ui/yz_huobi", 0, 0);
        Diamond += diamond;
        // Mathf.Clamp with a minimum of 0 raises any negative result to 0. For example, 3 diamonds
        // with ModifyDiamond(-5) gives -2, which clamps to 0, while iUsedDiamond still grows by 5.
        Diamond = Mathf.Clamp(Diamond, 0, Diamond);
        if (onMoneyChanged != null)
        {
            onMoneyChanged(Gold, Diamond);
        }
    }

    /// <summary>
    /// These are keyed by source name. The value maps hold summed amounts, with spending kept
    /// negative, and the time maps hold how many changes each source made. ModifyGold fills them
    /// only while PlayerManager.IsInFuben is true.
    /// </summary>
    private Dictionary<string, int> get_gold_value;
    private Dictionary<string, int> use_gold_value;

    private Dictionary<string, int> get_gold_time;
    private Dictionary<string, int> use_gold_time;

    /// <summary>
    /// This sends one "黄金获得统计" event whose parameters carry the total, the source name, and
    /// per-source amount and count entries keyed by the source name.
    /// </summary>
    private void OnGoldReward(int value, int time, string name)
    {
        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms[S._("总获得")] = value;
        parms[S._("途径分配")] = name;
        parms[string.Format(S._("途径-{0}:总数量"), name)] = value;
        parms[string.Format(S._("途径-{0}:总次数"), name)] = time;

        Statistics.OnEvent("黄金获得统计", parms);
    }

    /// <summary>
    /// Mathf.Abs lets this accept either sign, so the negative tallies from in-fuben spending are
    /// reported as positive amounts.
    /// </summary>
    private void OnUseGold(int value, int time, string name)
    {
        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms[S._("总消耗")] = Mathf.Abs(value);
        parms[S._("途径分配")] = name;
        parms[string.Format(S._("途径-{0}:总数量"), name)] = Mathf.Abs(value);
        parms[string.Format(S._("途径-{0}:总次数"), name)] = time;

        Statistics.OnEvent("黄金消耗统计", parms);
    }

    /// <summary>
    /// This reports each collected source once, with its summed amount and count. Each name in a
    /// value map must also exist in the matching time map, or the indexer throws
    /// KeyNotFoundException. It does not clear the tallies, so ClearTkGold is needed to avoid
    /// reporting them twice.
    /// </summary>
    public void TkGold()
    {
        if(get_gold_value.Count > 0)
        foreach (var pair in get_gold_value)
        {
            OnGoldReward(pair.Value, get_gold_time[pair.Key], pair.Key);
        }

        if (use_gold_value.Count > 0)
        foreach (var pair in use_gold_value)
        {
            OnUseGold(pair.Value, use_gold_time[pair.Key], pair.Key);
        }
    }

    /// <summary>
    /// All four maps are emptied together, so the next Save deletes their PlayerPrefs keys.
    /// </summary>
    public void ClearTkGold()
    {
        get_gold_value.Clear();
        use_gold_value.Clear();
        get_gold_time.Clear();
        use_gold_time.Clear();
    }

    /// <summary>
    /// 修改玩家的金币数量
    /// </summary>
    /// <param name="gold">正数为获得，负数为付出，凡是会导致金价数量变化的都要经过此处</param>
    public void ModifyGold(int gold, string name = "", bool can_recovery = true)
    {
        // Outside the fuben, gains are reported at once, but only when Control.isHadRecord is
        // true. Inside, they are tallied per source and added to a TempRecord field, ToAddGold
        // when can_recovery is true and origionGold otherwise.
        if (gold > 0)
        {
            if (!PlayerManager.IsInFuben)
            {
                if (Control.isHadRecord)
                {
                    OnGoldReward(gold, 1, name);
                }
            }
            else
            {
                // 当玩家处于副本内，此时的改变只是记录到临时的数据上
                //使用这个功能的是金币的奖励，会计入临时的全局变量，当副本非正常结束时会把这些记录还原回去
                if (get_gold_value.ContainsKey(name))
                {
                    // Repeated gains from the same source add up. For example, two ModifyGold(10,
                    // "box") calls inside give get_gold_value["box"] = 20 and get_gold_time["box"]
                    // = 2.
                    get_gold_value[name] += gold;
                    get_gold_time[name]++;
                }
                else
                {
                    get_gold_value.Add(name, gold);
                    get_gold_time.Add(name, 1);
                }
                //在副本内得到的金币中，可以复原的金币数量
                if (can_recovery)
                    TempRecord.ToAddGold += gold;
                else
                    TempRecord.origionGold += gold;
            }
            // The achievement check receives every positive amount, inside or outside the fuben.
            RewardManager.CheckAchieveMiisionCondition(AchievementType.EGetGold, gold);
        }
        else if (gold < 0)
        {
            //如果使用的金币数量小于 0，那也是一种付出，需要分开传入
            iUsedGold += Mathf.Abs(gold);
            // The signed negative amount is added here, so toUseGold decreases. This happens
            // whether or not the player is in the fuben.
            TempRecord.toUseGold += gold;
            if (PlayerManager.IsInFuben)
            {
                if (use_gold_value.ContainsKey(name))
                {
                    // Spending is stored signed. For example, two ModifyGold(-30, "shop") calls
                    // inside give use_gold_value["shop"] = -60 with a count of 2.
                    use_gold_value[name] += gold;
                    use_gold_time[name]++;
                }
                else
                {
                    use_gold_value.Add(name, gold);
                    use_gold_time.Add(name, 1);
                }
            }
            else
            {
                OnUseGold(Mathf.Abs(gold), 1, name);
            }
        }
        Control.audioManager.PlaySound("ui/yz_huobi", 0, 0);
        Gold += gold;
        // As with diamonds, the clamp only raises a negative result to 0. Any amount beyond the
        // balance is still counted in iUsedGold and in the tallies.
        Gold = Mathf.Clamp(Gold, 0, Gold);
        if (onMoneyChanged != null)
        {
            onMoneyChanged(Gold, Diamond);
        }
    }

    /// <summary>
    /// 属性点
    /// </summary>
    public int Statpoint
    {
        get
        {
            // XOR with the same key both ways returns what was set. For example, setting 100 with
            // key 5 stores 97, and reading gives 97 ^ 5 = 100.
            return iStatpoint ^ RandomValue;
        }
        set
        {
            iStatpoint = value ^ RandomValue;
        }
    }

    /// <summary>
    /// 金币
    /// </summary>
    public int Gold
    {
        get
        {
            return iGold ^ RandomValue;
        }
        set
        {
            iGold = value ^ RandomValue;
        }
    }

    /// <summary>
    /// 成就点
    /// </summary>
    public int Achievement
    {
        get
        {
            return iAchievement ^ RandomValue;
        }
        set
        {
            iAchievement = value ^ RandomValue;
        }
    }

    /// <summary>
    /// 钻石
    /// </summary>
    public int Diamond
    {
        get
        {
            return iDiamond ^ RandomValue;
        }
        set
        {
            iDiamond = value ^ RandomValue;
        }
    }
}

/// <summary>
/// 永久性记录的ID
/// </summary>
public static class RecordId
{
    /// <summary>
    /// 是否存在存档记录
    /// </summary>
    public static string IS_EXIST_RECORD = "is_exist_record";
    /// <summary>
    /// 是否已经进行了评价
    /// </summary>
    public static string HAD_RATE = "had_rate";

    /// <summary>
    /// 商店中的东西
    /// </summary>
    public static string SURPLUS_REFRESH_EQUIP = "refresh_equip_time";
    /// <summary>
    /// The RecordId fields are static strings that are not readonly, so an assignment anywhere
    /// would change the key used by every reader and writer. Save and LoadRecord depend on each
    /// name mapping to one stable string.
    /// </summary>
    public static string SURPLUS_REFRESH_FREEDIAMOND = "refresh_free_diamond_time";
    public static string EQUIPSTORE_WARES = "equipstore_wares";

    /// <summary>
    /// 保存时所用的时间
    /// </summary>
    public static string SAVE_DATA_TIME = "save_data_time";

    /// <summary>
    /// 首次充值完后的记录
    /// </summary>
    public static string FIRST_CHARGE_STATE = "first_charge_state";
    /// <summary>
    /// Save and LoadRecord store this as "gain|get|storeId" for the daily award. LoadRecord reads
    /// it back only when Control.sameDay is true.
    /// </summary>
    public static string DAILY_FIR_CHARGE_STATE = "daily_first_charge_state";

    /// <summary>
    /// 玩家属性的ID，同时也是SeriablizeTable中的类型
    /// </summary>
    public static string PLAYER_ATTR_DATA = "player_attr";

    /// <summary>
    /// 在玩家界面中消耗掉的金钱
    /// </summary>
    public static string PLAYER_USED_GOLD = "used_gold";
    /// <summary>
    /// 已经使用的属性点
    /// </summary>
    public static string PLAYER_USED_STATPOINT = "used_statpoint";
    /// <summary>
    /// 玩家的金币
    /// </summary>
    public static string PLAYER_CURR_GOLD = "player_curr_gold";
    /// <summary>
    /// 玩家的成就点
    /// </summary>
    public static string PLAYER_CURR_ACHIEVEMENT = "player_curr_achievement";
    /// <summary>
    /// 在商店/抽技能的时候消耗掉的钻石的记录
    /// </summary>
    public static string PLAYER_USED_DIAMOND = "used_diamond";
    /// <summary>
    /// 玩家的钻石
    /// </summary>
    public static string PLAYER_CURR_DIAMOND = "player_curr_diamond";
    /// <summary>
    /// 游戏中的钱都用这个值异或了一次
    /// </summary>
    public static string PLAYER_MONEY_RANDOM = "player_money_random";

    /// <summary>
    /// 关卡中宝箱的开启状态
    /// </summary>
    public static string CHEST_STATE = "chest_state";

    /// <summary>
    /// 背包里，物品的状态（数量）
    /// </summary>
    public static string PROPS_STATE = "props_state";

    /// <summary>
    /// 玩家背包里物品的设置
    /// </summary>
    public static string INVENTORY_PROPS_STATE = "inventory_props_state";

    /// <summary>
    /// 背包中装备槽里的物品
    /// </summary>
    public static string INVENTORY_STATE = "inventory_state";

    /// <summary>
    /// 仓库中的物品的UGID
    /// </summary>
    public static string PACKAGE_STATE = "package_count";

    /// <summary>
    /// 设备的状态
    /// </summary>
    public static string EQUIPMENT_STATE = "equipment_state";

    /// <summary>
    /// 设备属性的状态
    /// </summary>
    public static string EQUIP_PROP_STATE = "equip_prop_state";
    /// <summary>
    /// 符文的状态
    /// </summary>
    public static string RUNE_STATE = "rune_state";
    /// <summary>
    /// 药剂的状态
    /// </summary>
    public static string POTION_STATE = "potion_state";

    /// <summary>
    /// 技能的状态
    /// </summary>
    public static string SKILL_STATE = "skill_state";

    /// <summary>
    /// 商店的状态
    /// </summary>
    public static string STORE_STATE = "store_state";

    /// <summary>
    /// 关卡保存的状态
    /// </summary>
    public static string CHAPTER_STATE = "chapter_state";

    /// <summary>
    /// 教程引导的状态
    /// </summary>
    public static string LAYER_GUIDE_STATE = "layer_guide_state";

    /// <summary>
    /// 两个奖励过的关卡的记录
    /// </summary>
    public static string AWARD_CHAPTER_STATE = "chapter_award_state";

    //是否有可继续的存档记录
    public static string EXIST_CONTINUE_CHAPTER = "exist_continue_chapter";

    /// <summary>
    /// 关卡中存储的各个场景的状态
    /// </summary>
    public static string CONTINUE_SCENE_STATE = "continue_scene_state";

    /// <summary>
    /// 关卡中场景的单位信息
    /// </summary>
    public static string CONTINUE_SCENE_UNIT_DETAILS = "continue_scene_unit_details";

    public static string CONTINUE_SCENE_DETAITS = "continue_scene__details";

    /// <summary>
    /// 关卡中场景的地图状态，即哪些是障碍
    /// </summary>
    public static string CONTINUE_SCENE_MAP_STATE = "continue_scene_map_state";

    /// <summary>
    /// 可以在关卡中带出去的物品
    /// </summary>
    public static string CONTINUE_PROPS_STATE = "continue_props_state";

    /// <summary>
    /// 属性点的状态
    /// </summary>
    public static string STATPOINT_STATE = "statpoint_state";

    /// <summary>
    /// 角色的属性点数
    /// </summary>
    public static string STAT_POINT = "stat_point";

    /// <summary>
    /// 杀死精英的数量
    /// </summary>
    public static string KILL_ELITE_TIME = "kill_elite_time";

    /// <summary>
    /// 是否读取过存档
    /// </summary>
    public static string HAD_STARTED_CHAPTER = "had_started_chapter";

    /// <summary>
    /// 获取金币途径的状态
    /// </summary>
    public static string GOLD_REWARD_VALUE_STATE = "gold_reward_value_state";
    /// <summary>
    /// 消耗金币途径的状态
    /// </summary>
    public static string GOLD_USE_VALUE_STATE = "gold_use_value_state";
    /// <summary>
    /// 获取金币时间途径的状态
    /// </summary>
    public static string GOLD_REWARD_TIME_STATE = "gold_reward_time_state";
    /// <summary>
    /// 消耗金币时间途径的状态
    /// </summary>
    public static string GOLD_USE_TIME_STATE = "gold_use_time_state";
    /// <summary>
    /// 金币兑换提示用的标签
    /// </summary>
    public static string GILD_TIPS_STATE = "gild_tips_state";

    /// <summary>
    /// These four keys and their TEMP_ counterparts below are paired by name. Neither set is read
    /// or written in Record.
    /// </summary>
    public static string MISSION_BUILDER_STATE = "mission_builder_state";
    public static string MISSION_BUILDER_INDEX = "mission_builder_index";
    public static string MISSION_STATE = "mission_state";
    public static string ACHIEVEMENT_STATE = "achievement_state";

    /// <summary>
    /// 玩广告获取奖励的模板ID
    /// </summary>
    public static string PLAYAD_AWARD_TEMPLATE = "playad_award_templateid";
    /// <summary>
    /// 玩广告获取奖励使用的次数记录
    /// </summary>
    public static string PLAYAD_AWARD_COUNT = "playad_award_count";

    /// <summary>
    /// This sits beside PLAYAD_AWARD_COUNT under a separate key string. Record itself does not use
    /// it.
    /// </summary>
    public static string PLAYAD_AWARD_USE_COUNT = "playad_award_use_count";

    /// <summary>
    /// 玩家在副本内获得的临时信息
    /// </summary>
    public static string TEMP_RECORD_INT = "temp_record_int";
    /// <summary>
    /// 玩家在副本中获得的临时符文
    /// </summary>
    public static string TEMP_RECORD_ADDRUNE = "temp_record_add_rune";
    /// <summary>
    /// 玩家进入副本前的属性点
    /// </summary>
    public static string TEMP_RECORD_ORIGIONSTAT = "temp_record_origion_stat";
    /// <summary>
    /// 玩家进入副本前的属性点状态
    /// </summary>
    public static string TEMP_RECORD_ORIGIONSTAT_STATE = "temp_record_origion_stat_state";
    /// <summary>
    /// 玩家进入副本前的技能树状态
    /// </summary>
    public static string TEMP_RECORD_ORIGIONTREE = "temp_record_origion_tree";
    /// <summary>
    /// 玩家进入副本前的章节状态
    /// </summary>
    public static string TEMP_RECORD_CHAPTER = "temp_record_chapter_state";
    /// <summary>
    /// 玩家进入副本前的装备状态
    /// </summary>
    public static string TEMP_RECORD_EQUIPMENT = "temp_record_equipment_state";
    /// <summary>
    /// 玩家进入副本前的物品状态
    /// </summary>
    public static string TEMP_RECORD_PROPS = "temp_record_prop_state";
    /// <summary>
    /// These TEMP_ keys mirror MISSION_BUILDER_STATE through ACHIEVEMENT_STATE under distinct
    /// strings, so the two sets never overwrite each other in PlayerPrefs.
    /// </summary>
    public static string TEMP_MISSION_BUILDER_STATE = "temp_mission_builder_state";
    public static string TEMP_MISSION_BUILDER_INDEX = "temp_mission_builder_index";
    public static string TEMP_MISSION_STATE = "temp_mission_state";
    public static string TEMP_ACHIEVEMENT_STATE = "temp_achievement_state";

    /// <summary>
    /// 上一次退出游戏的时间
    /// </summary>
    public static string LAST_EXIT_TIME = "last_exit_time";

    /// <summary>
    /// Save writes no value under this key.
    /// </summary>
    public static string GUIDE_STATE = "guide_state";

    /// <summary>
    /// The constant's name and its stored string differ. Code that looks it up must use the field,
    /// not a guess at the string.
    /// </summary>
    public static string BUY_RECORD = "query_pay";
}
