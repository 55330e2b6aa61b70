/*
 * Forwards game analytics to the TalkingData SDK through static wrappers, and the isEnable flag
 * gates every reporting method except SetLevel. OnStart opens the session and then registers an
 * account keyed by the SDK's device ID. SetLevel updates that stored account later, so it does
 * nothing until SetAccount has run while enabled. AssetBundleLoadImp is a separate holder whose
 * public fields back its read-only isDone and progress properties.
 */
using UnityEngine;
using System.Collections.Generic;

public class Statistics
{
    private static TDGAAccount account;
    /// <summary>
    /// Defaults to true, so reporting stays on unless OnEnable(false) is called first.
    /// </summary>
    private static bool isEnable = true;

    private static string temp = "YUIeETVCjjiQpAIcD4Ot49UMDbEe5RpfcvkpmXjQZ7DBS18iAhzBGw2KQWCbHLkk";

    public static void OnEnable(bool ok)
    {
        isEnable = ok;	
    }

    public static void OnStart()
    {
        if (!isEnable)
        {
            return;
        }
        // temp goes through Method_A.A_B and the result becomes OnStart's first argument. The
        // channel number comes from the Android side, or from Config.CHANNEL_ID when that is
        // unavailable.
        TalkingDataGA.OnStart(Method_A.A_B(temp), DeviceInterface.GetChannelNo());
        // The device ID serves as both the account id and the account name.
        SetAccount(GetDeviceID(), "quabevel.gp", GetDeviceID());
    }

    public static void OnEnd()
    {
        if (!isEnable)
        {
            return;
        }
        Debuger.Log("Tk End");
        TalkingDataGA.OnEnd();
        TalkingDataGA.OnKill();
    }

    public static string GetDeviceID()
    {
        return TalkingDataGA.GetDeviceId();
    }

    public static void OnEvent(string id, Dictionary<string, object> eventData)
    {
        if (!isEnable)
        {
            return;
        }
        Debug.Log("Statistics, OnEvent--------------" + id);
        TalkingDataGA.OnEvent(id, eventData);
    }

    public static void SetAccount(string id, string server, string name)
    {
        if (!isEnable)
        {
            return;
        }
        // If no account comes back, the field stays null and later SetLevel calls are skipped.
        account = TDGAAccount.SetAccount(id);
        if(account != null)
        {
            account.SetGameServer(server);
            account.SetAccountType(AccountType.REGISTERED);
            account.SetAccountName(name);
        }
    }

    /// <summary>
    /// Not gated by isEnable. It stays silent only because account remains null when SetAccount
    /// never ran while enabled.
    /// </summary>
    public static void SetLevel(int level)
    {
        Debuger.Log("Tk SetLevel");
        if(account != null)
        {
            account.SetLevel(level);
        }
    }

    public static void OnPay(bool status, string orderid, string name, float amount1, int amount2, string paytype)
    {
        if (!isEnable)
        {
            return;
        }
        Debuger.Log("Tk OnPay");
        // false records a charge request priced in CNY, and true records success for the same
        // orderid, so one purchase takes two calls.
        if(!status)
        {
            TDGAVirtualCurrency.OnChargeRequest(orderid, name, amount1, "CNY", amount2, paytype);
        }
        else
        {
            TDGAVirtualCurrency.OnChargeSuccess(orderid);
        }
    }

    public static void OnReward(double amount, string info)
    {
        if (!isEnable)
        {
            return;
        }
        Debuger.Log("Tk OnReward");
        TDGAVirtualCurrency.OnReward(amount, info);
    }

    public static void UseCoins(string name, int number, string coinname, double amount)
    {
        if (!isEnable)
        {
            return;
        }
        Debuger.Log("Tk UseCoins");
        // For example, "Sword" and "gold" are reported as the item "Sword(gold)".
        TDGAItem.OnPurchase(name + "(" + coinname + ")", number, amount);
    }

    public static void UseItem(string name, int number)
    {
        if (!isEnable)
        {
            return;
        }
        Debuger.Log("Tk UseItem");
        TDGAItem.OnUse(name, number);
    }

    public static void OnMission(int type, string name, string info)
    {
        if (!isEnable)
        {
            return;
        }
        Debuger.Log("Tk OnMission");
        // 1 begins and 2 completes; any other value, such as 0, marks the mission failed with info
        // as the reason.
        if(type == 1)
        {
            TDGAMission.OnBegin(name);
        }
        else if(type == 2)
        {
            TDGAMission.OnCompleted(name);
        }
        else
        {
            TDGAMission.OnFailed(name, info);
        }
    }
}

public class AssetBundleLoadImp : AssetLoadOperation
{
    public bool mIsDone;
    public float mProgress;

    public bool isDone {
        get { return mIsDone; }
    }

    public float progress
    {
        get { return mProgress; }
    }

    /// <summary>
    /// Lets an instance be tested directly in a condition. It is true for any non-null reference,
    /// whatever mIsDone holds.
    /// </summary>
    public static implicit operator bool(AssetBundleLoadImp value)
    {
        return (value != null);
    }
}
