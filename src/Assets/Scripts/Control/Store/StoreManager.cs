/*
 * Keeps the store catalogue as static state. It reads item records from a data file, merges in
 * per-item purchase counts and pending payment entries saved in PlayerPrefs, and writes both back
 * out when saving. A purchase starts by storing the chosen item and an optional callback in static
 * fields, then asks the device payment interface to charge it. Completion arrives as a product id,
 * which is matched first against that stored item and then against the whole list before goods are
 * granted and the count is raised. LoadAllStoreDataFromDat has to run before the lookup, icon and
 * purchase methods, because they walk the list it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreManager
{
    /// <summary>
    /// Created only by LoadAllStoreDataFromDat, and only when the data file exists; until then it
    /// is null.
    /// </summary>
    private static List<StoreData> allStoreData;
    /// <summary>
    /// Item of the purchase in progress; StartBuyStore sets it and FinishGoogleBuy checks it first.
    /// </summary>
    public static StoreData toBuyStore;
    /// <summary>
    /// Product ids of all loaded items joined by "|", in file order; for example, ids a and b give
    /// "a|b".
    /// </summary>
    public static string SkuDetailsList;
    /// <summary>
    /// Order id passed to the pay statistics; StartBuyStore regenerates it for each purchase.
    /// </summary>
    public static string CurrOrderId;
    /// <summary>
    /// Success callback for the current purchase; FinishBuyStore invokes it once and then clears
    /// it.
    /// </summary>
    public static FinishBuy succeededBuy;

    /// <summary>
    /// Pending payments, keyed by a uuid string and mapped to an item's iLinkId; persisted under
    /// BUY_RECORD.
    /// </summary>
    private static Dictionary<string, int> QueryPayments = new Dictionary<string, int>();

    public static List<StoreData> AllStore
    {
        get { return allStoreData; }
    }

    public delegate void FinishBuy(StoreData store);

    /// <summary>
    /// Returns the count of the first item with this guid, or 0 when no item matches, which reads
    /// the same as never bought.
    /// </summary>
    public static int GetStoreCurrBuyTime(int id)
    {
        foreach (StoreData store in allStoreData)
        {
            if (store.iGuid == id)
            {
                return store.iHadBuyTime;
            }
        }
        return 0;
    }

    public static StoreData GetStoreById(int id)
    {
        foreach (StoreData store in allStoreData)
        {
            if (store.iGuid == id)
            {
                return store;
            }
        }
        return null;
    }

    /// <summary>
    /// Updates every item that shares the product id, not just the first match.
    /// </summary>
    public static void SetStoreShowPrice(string linkid, string price)
    {
        foreach (StoreData store in allStoreData)
        {
            if (store.strProductId == linkid)
            {
                store.strFinalPrice = price;
            }
        }
    }

    public static void CheckQueryPayment()
    {
    }

    /// <summary>
    /// Resolves the uuid to its saved link id and returns the first item whose iLinkId equals it;
    /// returns null when the uuid is unknown or no item has that link id.
    /// </summary>
    public static StoreData GetStoreByUuid(string uuid)
    {
        if(!QueryPayments.ContainsKey(uuid))
        {
            return null;
        }
        foreach (StoreData store in allStoreData)
        {
            if (store.iLinkId == QueryPayments[uuid])
            {
                return store;
            }
        }
        return null;
    }

    public static void DelQueryPayment(string uuid, bool checkQuerypayment)
    {
        // An unknown uuid is ignored, so repeated deletes are harmless.
        if (QueryPayments.ContainsKey(uuid))
        {
            Debuger.Log("DelQueryPayment=" + uuid);
            QueryPayments.Remove(uuid);
        }

        if (checkQuerypayment)
        {
            CheckQueryPayment();
        }
    }

    /// <summary>
    /// Writes the store state as "guid,count" pairs joined by "|" for items bought at least once,
    /// e.g. guid 3 bought twice and guid 7 bought once give "3,2|7,1". With a null or empty list
    /// the old saved value is left untouched. Purchase counts are persisted only here, so
    /// FinishBuyStore's increments are lost unless this runs afterwards.
    /// </summary>
    public static void SaveHadStore()
    {
        if (allStoreData != null && allStoreData.Count >= 1)
        {
            string strstore = string.Empty;
            foreach (StoreData store in allStoreData)
            {
                if (store.iHadBuyTime > 0)
                {
                    // The separator goes only between entries, so the string never starts with
                    // "|".
                    if (strstore != string.Empty)
                    {
                        strstore += "|";
                    }
                    strstore += string.Format("{0},{1}", store.iGuid, store.iHadBuyTime);
                }
            }
            PlayerPrefs.SetString(RecordId.STORE_STATE, strstore);
        }

        //save buy fail
        if (QueryPayments.Count > 0)
        {
            // Pending payments are saved as "uuid|linkId" joined by "#"; with none pending, the
            // record is overwritten with an empty string.
            string strPurseBegin = string.Empty;
            foreach (KeyValuePair<string, int> item in QueryPayments)
            {
                if (strPurseBegin != string.Empty)
                {
                    strPurseBegin += "#";
                }
                strPurseBegin += string.Format("{0}|{1}", item.Key, item.Value);
            }
            PlayerPrefs.SetString(RecordId.BUY_RECORD, strPurseBegin);
            Debuger.Log("save query_pay=" + strPurseBegin);
        }
        else
        {
            PlayerPrefs.SetString(RecordId.BUY_RECORD, string.Empty);
        }
    }

    public static void LoadAllStoreDataFromDat()
    {
        // Saved counts are parsed before the catalogue file, so each item can pick up its count
        // while it is being built.
        Dictionary<int, int> loadHadBuy = new Dictionary<int,int>();

        if (Control.isHadRecord)
        {
            string strstore = PlayerPrefs.GetString(RecordId.STORE_STATE);
            if (strstore != null)
            {
                string[] strstores = strstore.Split('|');
                if (strstores != null || strstores.Length >= 1)
                {
                    foreach (string item in strstores)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        string[] strhad = item.Split(',');
                        // Pieces without a comma are skipped, such as the single empty piece Split
                        // returns for an empty saved string.
                        if (strhad == null || strhad.Length < 2)
                        {
                            continue;
                        }
                        // A non-numeric field, or a guid that repeats (Add throws), drops only
                        // that entry.
                        try
                        {
                            loadHadBuy.Add(int.Parse(strhad[0]), int.Parse(strhad[1]));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        LoadQueryPay();

        // Reset so that a reload does not append to the previous id list.
        SkuDetailsList = string.Empty;

        FileIO file = new FileIO("ti_zuanshi_shangcheng.dat", true);
        if (file.CheckFile())
        {
            try
            {
                // A short record count comes first; the field reads below must stay in the file's
                // order.
                int length = file.GetShort();
                // The list is replaced only when the file exists; otherwise the previous list, or
                // null, is kept.
                allStoreData = new List<StoreData>();
                Debuger.Log("ti_zuanshi_shangcheng = " + length);
                for (int i = 0; i < length; i++)
                {
                    StoreData store = new StoreData();
                    store.iGuid = file.GetInt();
                    store.iLinkId = file.GetInt();
                    store.strProductId = file.GetString();
                    store.strName = file.GetString();
                    store.strIcon = Resource.GetResourceName(file.GetInt());
                    // Values outside 0..2 are pinned to the nearest end: 5 becomes 2 and -1
                    // becomes 0.
                    store.flag = Mathf.Clamp((int)file.GetInt(), 0, 2);
                    store.hadNightModel = (file.GetByte() == 1);

                    store.toGetGoods = StoreData.InitGoods(file.GetString());
                    store.firChargeAward = StoreData.InitGoods(file.GetString());
                    store.dailyFirChargeAward = StoreData.InitGoods(file.GetString());

                    store.Price = file.GetFloat();
                    // Not read from the file; every item gets -1.
                    store.iMaxBuyTime = -1;
                    store.strDes = file.GetString();

                    //sku details
                    if (SkuDetailsList != string.Empty)
                    {
                        SkuDetailsList += "|";
                    }
                    SkuDetailsList += store.strProductId;
                    if (loadHadBuy.ContainsKey(store.iGuid))
                    {
                        store.iHadBuyTime = loadHadBuy[store.iGuid];
                    }
                    allStoreData.Add(store);
                }
            }
            catch (Exception e)
            {
                // An exception partway through keeps the items already read in both the list and
                // SkuDetailsList.
                Debuger.Log(e.ToString());
            }
            file.Close();
        }
        // Sku details are requested only after the IAP SDK initialised.
        if(Control.successfullyInitIapSDK)
        {
            GpDeviceInterface.GetSkuDetails();
        }
        loadHadBuy.Clear();

        LoadNpcStoreDataFromDat();
    }
    /// <summary>
    /// Parses the "uuid|linkId" entries written by SaveHadStore into QueryPayments. Nothing here
    /// catches exceptions, so a non-numeric link id or a repeated uuid throws to the caller.
    /// </summary>
    private static void LoadQueryPay()
    {
        string strLoadQueryPays = PlayerPrefs.GetString(RecordId.BUY_RECORD);
        if (strLoadQueryPays == null || strLoadQueryPays == string.Empty)
        {
            return;
        }
        string[] strLoadQueryPayArr = strLoadQueryPays.Split('#');
        if (strLoadQueryPayArr == null || strLoadQueryPayArr.Length < 1)
        {
            return;
        }
        for (int i = 0; i < strLoadQueryPayArr.Length; i++)
        {
            if (strLoadQueryPayArr[i] == null)
            {
                continue;
            }
            string[] strLoadQueryPay = strLoadQueryPayArr[i].Split('|');
            if (strLoadQueryPay == null || strLoadQueryPay.Length < 2)
            {
                continue;
            }
            QueryPayments.Add(strLoadQueryPay[0], int.Parse(strLoadQueryPay[1]));
        }
        Debuger.Log("load query_pay=" + strLoadQueryPays);
    }
    /// <summary>
    /// Opens the second data file, reads its short record count, and logs it.
    /// </summary>
    private static void LoadNpcStoreDataFromDat()
    {
        FileIO file = new FileIO("ti_npc_shangcheng.dat", true);
        if (file.CheckFile())
        {
            try
            {
                int length = file.GetShort();
                Debuger.Log("ti_npc_shangcheng = " + length);
                for (int i = 0; i < length; i++)
                {

                }
            }
            catch (Exception e)
            {
                Debuger.Log(e.ToString());
            }
        }
        file.Close();
    }
    /// <summary>
    /// Frees only the icons whose texture is loaded; texPhoto itself keeps its reference.
    /// </summary>
    public static void FreeIcons()
    {
        if (allStoreData.Count <= 0)
        {
            return;
        }
        foreach (StoreData sd in allStoreData)
        {
            if (sd.texPhoto != null)
            {
                Resource.FreeIcon(sd.strIcon);
            }
        }
    }

    public static void LoadIcons()
    {
        if (allStoreData.Count <= 0)
        {
            return;
        }
        foreach (StoreData sd in allStoreData)
        {
            // Loads every item's icon at 60x60; FreeIcons is the counterpart.
            sd.texPhoto = Resource.GetIcon(sd.strIcon, 60, 60, false, false);
        }
    }
    public static void Reset()
    {
        if (allStoreData.Count <= 0)
        {
            return;
        }
        foreach (StoreData sd in allStoreData)
        {
            sd.Reset();
        }
    }

    public static void StartBuyStore(StoreData store, int number = 1, FinishBuy succed = null)
    {
        if(store == null)
        {
            return;
        }

        // These statics carry the purchase across to FinishGoogleBuy/FinishBuyStore, which run
        // when the payment reports back.
        StoreManager.toBuyStore = store;

        StoreManager.succeededBuy = succed;

        // The pay-start statistic uses this id, and the next line then replaces it; the
        // replacement is what FinishBuyStore reports on success.
        StoreManager.CurrOrderId = System.Guid.NewGuid().ToString();
        Statistics.OnPay(false, CurrOrderId, store.strName, store.FinalPrice, 1, "SMS");
        CurrOrderId = System.Guid.NewGuid().ToString();
        // Price is sent in hundredths: FinalPrice is formatted to two decimals, parsed, multiplied
        // by 100 and truncated, e.g. 2.5 gives "2.50", then 250.
        GpDeviceInterface.GooglePay(store.strProductId, (int)((float.Parse(store.FinalPrice.ToString("f2"))) * 100.0f), store.strName);
    }
    /// <summary>
    /// Records only a statistics event; no purchase state is cleared.
    /// </summary>
    public static void FailedBuyStore(StoreData store)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties["FailedBuy"] = store.strOpenGUIName;
        Statistics.OnEvent(store.strName, properties);
    }

    public static void FinishGoogleBuy(string sku)
    {
        // The remembered item is preferred; otherwise the first list item with the same product id
        // is used, and an unknown sku does nothing.
        if (toBuyStore != null && toBuyStore.strProductId == sku)
        {
            FinishBuyStore(toBuyStore);
            return;
        }
        for (int i = 0; i < allStoreData.Count; i++)
        {
            if (allStoreData[i].strProductId == sku)
            {
                FinishBuyStore(allStoreData[i]);
                return;
            }
        }
    }

    /// <summary>
    /// Runs in this order: statistics, granting goods, raising the count by number, pay statistics,
    /// callback, first-charge check, achievement progress, reward statistics.
    /// </summary>
    public static void FinishBuyStore(StoreData store, int number = 1)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties["FinishBuy"] = store.strOpenGUIName;
        Statistics.OnEvent(store.strName, properties);

        store.HandleGetGoods();
        store.iHadBuyTime += number;
        Statistics.OnPay(true, StoreManager.CurrOrderId, store.strName, store.FinalPrice, 1, "SMS");
        if (StoreManager.succeededBuy != null)
        {
            StoreManager.succeededBuy(store);
            // Cleared so that a later completion without a new StartBuyStore cannot fire it again.
            StoreManager.succeededBuy = null;
        }

        PlayerManager.currRecord.CheckFirCharge(store);

        RewardManager.CheckAchieveMiisionCondition(AchievementType.ERecharge, 1, 0);

        Statistics.OnReward(1.0, store.strName);
    }
}
