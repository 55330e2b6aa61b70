/*
 * Shop item holding a template ID, currency type, price and counts, with the numeric values stored
 * XORed against a per-instance random value. Each constructor picks RandomValue first and then
 * assigns through the properties, and HandleBuy grants the goods and charges the price.
 */
using System;

using UnityEngine;
using ComponentEngine;

public class Wares : IComparable
{
    public int iTempleteId;
    //商品数据加密
    int iMaxCount, iSurplusCount;

    public EComsumeType comsumeType;

    int iPrice;
    
    //商品信息
    public Props prop;   
    
    //加密随机值
    public int RandomValue;
    //构造灵药
    public Wares(Potion potion)
    {
        // RandomValue must be set before any property is assigned, since the setters XOR with it.
        // The zero assignments matter: an unset field reads back as RandomValue itself, while
        // Price = 0 stores RandomValue so it reads 0.
        RandomValue = UnityEngine.Random.Range(1, Int32.MaxValue);

        Price = 0;
        MaxCount = 0;
        SurplusCount = 0;
        Price = potion.Price;
        comsumeType = potion.comsumeType;
        // Potion wares keep MaxCount at 0 and offer a single unit.
        SurplusCount = 1;
        prop = potion.link_prop;

    }
public Wares(int templete,EComsumeType type, int price, int count)
    {
        RandomValue = UnityEngine.Random.Range(1, Int32.MaxValue);

        Price = 0;
        MaxCount = 0;
        SurplusCount = 0;
        iTempleteId = templete;

        Price = price;
        MaxCount = count;
        comsumeType = type;
        SurplusCount = MaxCount;

        prop = PropsManager.CreateProps(iTempleteId, 1, false);
    }
    public Wares(BsWares bs, EComsumeType type)
    {
        RandomValue = UnityEngine.Random.Range(1, Int32.MaxValue);

        Price = 0;
        MaxCount = 0;
        SurplusCount = 0;

        iTempleteId = bs.iTempleteId;
        Price = bs.iPrice;
        MaxCount = bs.iMaxCount;
        SurplusCount = MaxCount;
        comsumeType = type;

        prop = PropsManager.CreateProps(iTempleteId, 1, false);
    }

    //处理购买，并返回是否商品已经购完
    public bool HandleBuy(int count)
    {
        PropsManager.HandleGetProps(iTempleteId, count, true,S._("神秘商店购买"));
       
        // The count is taken from MaxCount: with MaxCount 3, buying 3 leaves 0 and the method
        // returns true.
        MaxCount -= count;

        // Charges Price times count from the prop whose template ID is the comsumeType value; a
        // price of 50 for 2 units charges 100.
        PropsManager.HandleUsePropsByTemplateId((int)comsumeType, Price*count, S._("神秘商店购买道具"), true);

        if (MaxCount <= 0)
            return true;

        return false;
    }
    #region   properties 属性
    //售价
    public int Price
    {
        // XOR undoes itself: storing v^R and reading (v^R)^R gives v back.
        get { return iPrice^RandomValue; }
        set { iPrice = (value^RandomValue); }
    }
    //最大数量
    public int MaxCount
    {
        get { return iMaxCount^RandomValue; }
        set { iMaxCount = (value^RandomValue); }
    }
    //剩余数量
    public int SurplusCount
    {
        get { return iSurplusCount^RandomValue; }
        set { iSurplusCount = (value^RandomValue); }
    }
    #endregion

    public int CompareTo(object obj)
    {
        // Ordering follows the props; obj must be a Wares, or the cast throws.
        return prop.CompareTo(((Wares)obj).prop);
    }

}
