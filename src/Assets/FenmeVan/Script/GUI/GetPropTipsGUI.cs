/*
 * Queues notices for obtained items and shows them one at a time as sliding tips. SetShowProps
 * adds a tip, triggers related guides, plays a sound, and starts a display when none is active.
 * CheckTheNext replaces the current tip with a clone of the hidden PropInfo template for the next
 * queued entry, and Action advances the active tip each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GetPropTipsGUI : IGUI
{
    //出现时间
    float fEnterTime = 0.4f;
    //消失时间
    float fLeaveTime = 0.2f;

    List<UIPropTipsItem.PropTip> listShowProps;

    float fCenterX;                        //内容中间位置
    float fEnterSpeed;                     //内容进入速度
    float fLeaveSpeed;                     //内容离开速度

    RectTransform gainModel;

    UIPropTipsItem item;

    #region 初始化
    public override void Init()
    {
        listShowProps = new List<UIPropTipsItem.PropTip>();
        // The speeds assume a 720-unit width: entering takes 0.4 s at 1800 units/s and leaving
        // takes 0.2 s at 3600 units/s. A 400-wide panel centres at (720 - 400) / 2 = 160.
        gainModel = trans.FindChild("PropInfo").GetComponent<RectTransform>();

        //内容中间位置
        fCenterX = (720f - gainModel.sizeDelta.x) * 0.5f;

        //内容进入速度
        fEnterSpeed = 720f / fEnterTime;

        //内容离开速度
        fLeaveSpeed = 720f / fLeaveTime;
    }
    #endregion

    /// <summary>
    /// 设置显示的物品
    /// </summary>
    /// <param name="p"></param>
    /// <param name="number"></param>
    public void SetShowProps(Props p, int number = -1)
    {
        //不存在数据
        if (p == null)
        {
            Close();
            return;
        }

        //设置物品信息
        if (number != -1)
        {
            // A number other than -1 overwrites the prop's stack count.
            p.iCurrStack = number;
        }

        //触发关于此物品的引导
        if (p.iTempleteId < 100 || !Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EGetProps, string.Format("{0}", p.iTempleteId), null))
        {
            // A template id of 100 or more first tries a guide keyed by that id. Ids below 100,
            // and ids for which no guide was triggered, fall back to a guide keyed by the prop's
            // big type.
            Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EGetProps, string.Format("{0}", (int)p.iBigType), null);
        }

        //获得物品的音效
        Control.audioManager.PlaySound("ui/yx_huode", 0f, 0f);

        listShowProps.Add(new UIPropTipsItem.PropTip(p));

        //当前未显示，并且无运动则显示
        if (item == null)
        {
            // Display starts only when no tip is active; otherwise the new entry waits in the
            // queue.
            CheckTheNext();
        }
    }

    /// <summary>
    /// 检测是否有下一条物品
    /// </summary>
    public void CheckTheNext()
    {
        //清除上一次
        if (item != null)
        {
            item.Free();
            item = null;
        }

        //复制第一条
        if (listShowProps.Count > 0)
        {
            // The clone is placed at the template's position, and its entry is removed from the
            // queue once shown.
            GameObject ins = (GameObject)GameObject.Instantiate(gainModel.gameObject);
            ins.gameObject.SetActive(true);
            ins.transform.SetParent(trans, false);
            item = new UIPropTipsItem(this, ins.transform);
            item.RectTrans.anchoredPosition = gainModel.anchoredPosition;

            item.SetAttr(listShowProps[0]);
            item.StartMove(fEnterSpeed, fLeaveSpeed);
            listShowProps.RemoveAt(0);
        }
    }

    public override void Action()
    {
        //关闭时不显示了
        if (gameObject == null) return;

        if (item != null)
        {
            item.Action();
        }
    }

    public override void GUIEvent(int eventType)
    {
        switch (eventType)
        {

        }
    }
}
