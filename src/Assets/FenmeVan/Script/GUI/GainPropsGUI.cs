/*
 * Shows a dialog of received items laid out in rows of up to five, with a confirm button that
 * closes it. Entries with template ids below 4 use a currency sprite; the others get a loaded
 * 60x60 texture. Close releases those textures before calling the optional onClose callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GainPropsGUI : IGUI
{
    public delegate void OnClose();
    OnClose onClose;
    const int MAX_HORIZONTAL_COUNT = 5;
    List<UIPropTipsItem.PropTip> listShowProps;
    RectTransform gainModel;

    VerticalLayoutGroup propsGroup; //贴联布局

    UILayoutGroup verticalGroup; //纵向自动布局

    Button btn_queren;

    IGUIEvent guievent;

    public GainPropsGUI(List<UIPropTipsItem.PropTip> list, OnClose close = null)
    {
        // Copies the entries into a list of its own, so later additions to or removals from the
        // caller's list do not change what is shown.
        listShowProps = new List<UIPropTipsItem.PropTip>();
        for(int i = 0; i < list.Count; ++i)
        {
            listShowProps.Add(list[i]);
        }
        onClose = close;
    }

    /// <summary>
    /// 加载图标
    /// </summary>
    void LoadIcon()
    {
        for(int i = 0; i < listShowProps.Count; ++i)
        {
            //基础物品不加载
            if (listShowProps[i].iTempleteId < 4) continue;

            listShowProps[i].tex = Resource.GetIcon(listShowProps[i].strIcon,
                60, 60, false, false);
        }
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_GainPropsGUI;

        propsGroup = GameTools.GetComponent<VerticalLayoutGroup>(trans, "PropsList");
        verticalGroup = GameTools.GetComponent<UILayoutGroup>(trans, "PropsList");
        btn_queren = GameTools.GetComponent<Button>(trans, "Btn_queren");
        btn_queren.onClick.AddListener(delegate ()
        {
            GUIEvent(Constant.GUIEVENT_CLOSE);
        });

        LoadIcon();

        // When there is more than one row's worth of items, the outer group aligns to the lower
        // centre.
        if (listShowProps.Count > MAX_HORIZONTAL_COUNT)
        {
            //设置组件对齐
            propsGroup.childAlignment = TextAnchor.LowerCenter;
        }

        // Rows fill left to right, and a new row starts once a row holds five items, so 12 items
        // give rows of 5, 5 and 2.
        GameObject objHorizontalAutoLayout = verticalGroup.AddItem(-1f,-1f);
        UILayoutGroup hLayoutGroup = objHorizontalAutoLayout.GetComponent<UILayoutGroup>();
        UIPackagePropItem item = null;
        int iCount = 0;
        for (int i = 0; i < listShowProps.Count; ++i)
        {
            if(iCount >= MAX_HORIZONTAL_COUNT)
            {
                objHorizontalAutoLayout = verticalGroup.AddItem(-1f, -1f);
                hLayoutGroup = objHorizontalAutoLayout.GetComponent<UILayoutGroup>();
                iCount = 0;
            }

            item = new UIPackagePropItem(this, hLayoutGroup.AddItem(-1f, -1f).transform);

            item.Active();
            item.SetIsLock(false);
            item.SetIsNew(false);

            if (listShowProps[i].iTempleteId < 4)
            {
                item.SetSpriteIcon(CommonTexture.EconomicIcon[listShowProps[i].iTempleteId]);
            }
            else
            {
                item.SetIcon(listShowProps[i].tex);
            }
            item.SetNumber(listShowProps[i].iCurrStack, false, false);
            item.SetQualityIcon(CommonTexture.QualityIcon[listShowProps[i].Quality]);
            iCount++;
        }
    }

    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);

        switch (eventType)
        {
            //关闭
            case Constant.GUIEVENT_CLOSE:
                {
                    Control.guiManager.CloseGUI(iUiId);
                }
                break;
            }
    }

    /// <summary>
    /// 获得界面销毁
    /// </summary>
    public override void Close()
    {
        //释放加载 
        for (int i = 0; i < listShowProps.Count; ++i)
        {
            // Only entries whose texture was loaded are freed, which skips the currency-sprite
            // entries.
            if (listShowProps[i].tex != null)
            {
                Resource.FreeIcon(listShowProps[i].strIcon);
            }
        }

        // onClose runs after the icons are released.
        if (onClose != null)
        {
            onClose();
        }
    }
}
