/*
 * Keeps a list of consumable entries, built from sundry props and from primary consumable skills,
 * and mirrors it in a multi-item scroller. Each list index matches a scroller item index.
 * AddNewConsume appends an entry and asks the scroller for a new item, whose creation callback
 * AddItem builds a UIEquipPropItem bound to that entry; OnUseProps removes an entry from the list
 * and the scroller together. After InitAttr seeds the list, PropsManager events for gains, uses
 * and removals keep it current, and Free releases icons and views and unsubscribes. Clicking a
 * view shows its name and description, and OnBeginDrag makes a floating drag icon.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class UICanEquipPropsItem : UIBaseItem
{
    /// <summary>
    /// Raised by AddNewConsume with the entry it just appended.
    /// </summary>
    public delegate void OnAddConsumable(Consumable consumbale);

    /// <summary>
    /// One consumable row, built from a Props stack or from a SkillItem; changes to Count are
    /// reported through onValueChange.
    /// </summary>
    public class Consumable
    {
        public delegate void OnValueChange(int value);

        public int iTemplate;
        private int iCount;
        public string strIcon;
        public string strName;
        public Texture2D icon;
        public string strDes;
        public ESundriesType Type;
        public int Value;
        public OnValueChange onValueChange;


        public Consumable(Props prop, int count)
        {
            iTemplate = prop.iTempleteId;

            // Goes through the Count setter, but onValueChange is still null here, so nothing is
            // notified.
            Count = count;
            Type = (ESundriesType)prop.iSmallType;
            strIcon = prop.strIcon;
            strName = prop.strName;
            Value = prop.iFirParm;
            strDes = prop.strDes;
            // Loaded at 60 by 60; released by strIcon when the entry is removed in OnUseProps or
            // in Free.
            icon = Resource.GetIcon(strIcon, 60, 60);
        }

        public Consumable(SkillItem prop)
        {
            iTemplate = prop.iId;
            // A skill entry uses the skill's Comsume value as its count.
            Count = prop.Comsume;
            Type = ESundriesType.ESkill;
            strIcon = prop.strIcon;
            strName = prop.strName;
            Value = prop.bEffect;
            strDes = prop.strDes;
            icon = Resource.GetIcon(strIcon, 60, 60);
        }

        public int Count
        {
            get { return iCount; }
            set
            {
                // Notifies with every new value, including zero or negative ones, before
                // OnUseProps checks whether to remove the entry.
                iCount = value;
                if (onValueChange != null)
                    onValueChange(value);
            }
        }
    }

    private Text txt_name;
    private Text txt_des;
    private UIMultiScroller multiScroller;
    public OnAddConsumable onAddConsumable;

    /// <summary>
    /// Index i here is the scroller item index i: AddItem reads entries by item.Index, and
    /// OnUseProps removes at the same i from both.
    /// </summary>
    private List<Consumable> propsList;
    /// <summary>
    /// Views in the order the scroller created them; RemoveItem finds a view here by reference.
    /// </summary>
    private List<UIEquipPropItem> equipBagItemList;

    private DragDropController controller;
    private UIEquipPropItem selectedItem;

    public UICanEquipPropsItem(IGUI gui, Transform trans) : base(gui, trans)
    {
        multiScroller = trans.GetComponent<UIMultiScroller>("Props_List");
        txt_des = trans.GetComponent<Text>("Txt_gongjujieshao");
        txt_name = trans.GetComponent<Text>("Txt_gongjumingcheng");
        txt_name.text = string.Empty;
        txt_des.text = string.Empty;
        equipBagItemList = new List<UIEquipPropItem>();
        // These callbacks must be set before AddNewConsume asks the scroller for items.
        multiScroller.onAddItem = AddItem;
        multiScroller.onDelItem = RemoveItem;
        propsList = new List<Consumable>();
    }

    /// <summary>
    /// Write-only; once set, list changes in AddNewConsume and OnUseProps also call ModifyArea.
    /// </summary>
    public DragDropController DragDropController
    {
        set
        {
            controller = value;
            multiScroller.dragDropController = controller;
        }
    }

    public void InitAttr()
    {
        // Props pass through OnGetProps, so only ESundries props are kept and repeated templates
        // merge; skills are kept only if they are both Primary and Consumable.
        List<Props> list = PropsManager.AllProps;
        for (int i = 0; i < list.Count; i++)
        {
            OnGetProps(list[i], list[i].iCurrStack);
        }
        List<SkillItem> skilllist = PlayerManager.CurrSkillList;
        if (skilllist.Count > 0)
        {
            for (int i = 0; i < skilllist.Count; i++)
            {
                if (skilllist[i].bigType != ESkillCategory.Primary)
                    continue;
                if (skilllist[i].smallType != ESkillCategory.Consumable)
                    continue;

                AddNewConsume(new Consumable(skilllist[i]));
            }
        }
        // Subscribes after seeding; calling InitAttr again adds these handlers a second time.
        PropsManager.onGetProps += OnGetProps;
        PropsManager.onUseProps += OnUseProps;
        PropsManager.onDSProps += OnDsProps;
    }



    /// <summary>
    /// Linear search returning the first entry with the template, or null if there is none.
    /// </summary>
    public Consumable GetConsumable(int template)
    {
        for (int i = 0; i < propsList.Count; i++)
        {
            if (propsList[i].iTemplate == template)
            {
                return propsList[i];
            }
        }
        return null;
    }

    private void AddItem(UIMultiScrollItem item)
    {
        // Scroller callback for a new item: binds the view to propsList[item.Index] and copies its
        // fields.
        UIEquipPropItem bagItem = new UIEquipPropItem(uiLayout, item.trans, false);
        bagItem.Index = item.Index;
        item.uiBaseItem = bagItem;
        bagItem.currConsumbale = propsList[item.Index];
        bagItem.iTemplate = propsList[item.Index].iTemplate;
        bagItem.iCount = propsList[item.Index].Count;
        bagItem.Type = propsList[item.Index].Type;
        bagItem.iAffectValue = propsList[item.Index].Value;
        // Later Count changes on this entry update the view's number.
        propsList[item.Index].onValueChange += bagItem.SetNumber;
        bagItem.SetIcon(propsList[item.Index].icon);
        bagItem.SetNumber(propsList[item.Index].Count);
        // The entry is looked up when the view is clicked, using item.Index as it is at that
        // moment.
        bagItem.AddOnClickListen(() => { SelectedItem(bagItem, propsList[item.Index]); });
        bagItem.AddOnDoubleClickListen(() => { UIEquipPropItem.HandleUseEquipProp(bagItem); });
        equipBagItemList.Add(bagItem);
    }

    private void SelectedItem(UIEquipPropItem item, Consumable props)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        // Only one view is selected at a time; a null item or entry clears the selection and
        // empties the name and description.
        if (selectedItem != null)
        {
            selectedItem.SetSelected(false);
        }
        selectedItem = item;
        if (item != null)
        {
            selectedItem.SetSelected(true);
        }
        if (props != null)
        {
            ModifyName(props.strName, props.strDes);
        }
        else
        {
            ModifyName(string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Scroller callback for a removed item; if the removed view was selected, the first remaining
    /// view is selected together with propsList[0], or the selection is cleared.
    /// </summary>
    private void RemoveItem(UIMultiScrollItem item)
    {
        for (int i = 0; i < equipBagItemList.Count; i++)
        {
            if (equipBagItemList[i] == item.uiBaseItem)
            {
                equipBagItemList.RemoveAt(i);
                if (selectedItem == item.uiBaseItem)
                {
                    if (equipBagItemList.Count > 0)
                    {
                        SelectedItem(equipBagItemList[0], propsList[0]);
                    }
                    else
                    {
                        SelectedItem(null, null);
                    }
                }
                break;
            }
        }
    }

    private void ModifyName(string name, string des)
    {
        txt_name.text = name;
        txt_des.text = des;
    }

    public float PosY
    {
        get { return rectTrans.anchoredPosition.y; }
        // Moves vertically only, keeping the current x.
        set { rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, value); } 
    }

    public float Height
    {
        get { return rectTrans.rect.height; }
    }

    private void OnGetProps(Props prop,int count)
    {
        // Merges by template: an entry at count 3 that receives 2 becomes 5 and notifies its view;
        // an unknown template becomes a new entry.
        if (prop.iBigType == EPropType.ESundries)
        {
           
            for (int i = 0; i < propsList.Count; i++)
            {
                if (propsList[i].iTemplate == prop.iTempleteId)
                {
                    propsList[i].Count += count;
                    return;
                }
            }
            AddNewConsume(new Consumable(prop, count));
         
        }
    }

    public void AddNewConsume(Consumable consume)
    {
        // The entry must be appended before the scroller call, because the scroller's AddItem
        // callback reads propsList at that last index.
        propsList.Add(consume);
        multiScroller.AddItem(propsList.Count - 1);
        if (controller != null)
        {
            controller.ModifyArea();
        }
        if(onAddConsumable != null)
            onAddConsumable(propsList[propsList.Count-1]);
    }

    private void OnDsProps(Props prop)
    {
        // A removal counts as using the whole current stack.
        OnUseProps(prop.iTempleteId, prop.iCurrStack);
    }

    private void OnUseProps(int templete,int number)
    {
        for (int i = 0; i < propsList.Count; i++)
        {
            if (propsList[i].iTemplate == templete)
            {
                // Only the first matching entry changes: with count 3, using 5 gives -2, so the
                // entry is removed, its icon freed, and the scroller item at the same index
                // deleted.
                propsList[i].Count -= number;
                if (propsList[i].Count <= 0)
                {
                    Resource.FreeIcon(propsList[i].strIcon);
                    propsList.RemoveAt(i);
                    multiScroller.DelItem(i);
                    if (controller != null)
                    {
                        controller.ModifyArea();
                    }
                }
                break;
            }
        }
    }


    public bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, ref Consumable props)
    {
        // Returns false, leaving both refs untouched, only when index is at or past the end of the
        // list.
        if (propsList.Count <= index) return false;
        m_DraggingIcon = new GameObject("icon");
        m_DraggingIcon.transform.SetParent(uiLayout.Canvas.transform, false);
        // The icon is parented to the canvas and placed last so it draws above the other UI; it
        // belongs to the caller from here.
        m_DraggingIcon.transform.SetAsLastSibling();

        var image = m_DraggingIcon.AddComponent<RawImage>();
        // Turning off raycastTarget stops the icon from catching pointer raycasts while it follows
        // the drag.
        image.raycastTarget = false;
        props = propsList[index];
        image.texture = propsList[index].icon;
        image.SetNativeSize();
        return true;
    }

    /// <summary>
    /// Frees icons only for entries that loaded one, frees every view, removes the PropsManager
    /// handlers and clears the scroller.
    /// </summary>
    public override void Free()
    {

        if (propsList != null && propsList.Count > 0)
        {
            for (int i = 0; i < propsList.Count; i++)
            {
                if (propsList[i].icon != null)
                {
                    Resource.FreeIcon(propsList[i].strIcon);
                }
            }
        }

        if (equipBagItemList != null)
        {
            for (int i = 0; i < equipBagItemList.Count; i++)
            {
                if (equipBagItemList[i] != null)
                {
                    equipBagItemList[i].Free();
                }
            }
        }

        PropsManager.onGetProps -= OnGetProps;
        PropsManager.onUseProps -= OnUseProps;
        PropsManager.onDSProps -= OnDsProps;
        multiScroller.Clear();
    }
}
