/*
 * Builds the character equipment panel and keeps it in step with the player's worn equipment. It
 * combines an attribute panel, a prop info panel, a package list, a rendered player model and one
 * slot item per equipment position, each cloned from the package's item template. Equipment
 * changes reach it through `PlayerManager.onEquipmentChange`, which `Free` unsubscribes. Drag and
 * drop is split across two methods: `OnBeginDrag` records in `iCurrDragDir` whether a drag started
 * on a worn slot or in the package, and `OnDrop` uses that to either take the item off or put it
 * on. Picking a package item previews the attribute changes of wearing it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using ComponentEngine;
public class UIEquipmentItem : UIBaseItem
{
    UIPlayerAttrItem uiPlayerAttrItem;

    DragDropController dragDropController;

    /// <summary>
    /// Slot parents are needed only while the constructor builds the slot items. The constructor
    /// nulls the array afterwards.
    /// </summary>
    Transform[] equipmentTrans;

    /// <summary>
    /// Indexed by equipment slot, the same index as `PlayerManager.Equipment` and as a prop's
    /// `iSmallType`.
    /// </summary>
    UIPackagePropItem[] equipmentItem;

    UIPackageItem packageItem;

    UIPropsInfoItem propsInfoItem;

    /// <summary>
    /// A scratch player rebuilt for each equipment preview in `CalcEquipmentAttributeChange`. It is
    /// reused to avoid allocating a new one each time.
    /// </summary>
    Player tempPlayer = new Player();
    List<EnumAttrType> attr_list = new List<EnumAttrType>();
    ModelView model;
    RawImage rimg_player;
    Vector3 playerPos;

    /// <summary>
    /// Set in `OnBeginDrag`: -1 means no valid drag, 0 means a drag from a worn slot, and any other
    /// value is set by the package and means a drag from the bag.
    /// </summary>
    int iCurrDragDir = -1;

    UIPackagePropItem selectedEuqipItem;

	/// <summary>
	/// Filled by the package's `OnBeginDrag` through `ref`. `OnDrop` reads it only when the drag
	/// came from the bag.
	/// </summary>
	Props dragProps;
    int iDragIndex, iDropIndex;
    public UIEquipmentItem(IGUI gui, Transform trans) : base(gui, trans)
	{
        uiPlayerAttrItem = new UIPlayerAttrItem(gui, trans);
        uiPlayerAttrItem.InitAttr(PlayerManager.currPlayerFightAttr);
        propsInfoItem = new UIPropsInfoItem(gui, trans.FindChild("PropsInfoItem"));

        Transform equipmentList = trans.FindChild("EquipmentList");
        packageItem = new UIPackageItem(gui, trans.FindChild("PackageItem"),propsInfoItem,false);
        packageItem.onSelectedItem = new UIPackageItem.OnSelectedItem(OnPackageItemSelected);

        equipmentItem = new UIPackagePropItem[PlayerManager.MAX_EQUIPMENT_COUNT];
        equipmentTrans = new Transform[PlayerManager.MAX_EQUIPMENT_COUNT];

        equipmentTrans[0] = GameTools.GetComponent<Transform>(equipmentList, "Img_wuqidikuang"); 
        equipmentTrans[1] = GameTools.GetComponent<Transform>(equipmentList, "Img_toukuidikuang");
        equipmentTrans[2] = GameTools.GetComponent<Transform>(equipmentList, "Img_sihizhuangdikuang"); 
        equipmentTrans[3] = GameTools.GetComponent<Transform>(equipmentList, "Img_hushoudikuang");
        equipmentTrans[4] = GameTools.GetComponent<Transform>(equipmentList, "Img_xiezidikuang");
        equipmentTrans[5] = GameTools.GetComponent<Transform>(equipmentList, "Img_yaodaidikuang");
        equipmentTrans[6] = GameTools.GetComponent<Transform>(equipmentList, "Img_xiangliandikuang");
        equipmentTrans[7] = GameTools.GetComponent<Transform>(equipmentList, "Img_jiezhidikuang");
        rimg_player = GameTools.GetComponent<RawImage>(trans, "Rimg_player");
		// Each slot item is an instance of the package's item template, parented to the slot
		// transform of the same index. It starts empty, and `Index` records its slot.
		packageItem.InitAttr(false,false);

        dragDropController = gameObject.GetComponent<DragDropController>();
        dragDropController.ModifyArea();
		dragDropController.onBeginDrag = new DragDropController.OnBeginDragDelegate(OnBeginDrag);
		dragDropController.onDrop = new DragDropController.OnDropDelegate(OnDrop);

        for(int c = 0; c < equipmentItem.Length; c ++)
        {
            GameObject item = GameObject.Instantiate(packageItem.PackageBagItem);
            item.transform.SetParent(equipmentTrans[c], false);
            item.transform.localPosition = Vector3.zero;
            equipmentItem[c] = new UIPackagePropItem(uiLayout, item.transform);
            equipmentItem[c].Nonuse();
            equipmentItem[c].Index = c;
        }

        equipmentTrans = null;

        // `Free` removes this handler with a new delegate of the same target and method, which
        // delegate equality treats as the same handler.
        PlayerManager.onEquipmentChange += new PlayerManager.OnEquipmentChange(ModifyAttr);

        // The player's position when the panel opened. `Free` writes it back, and `RealPlayerPos`
        // exposes it.
        playerPos = PlayerManager.currPlayerPos.CurrPosition;
        model = new ModelView(rimg_player.rectTransform.rect , null, 0.5f, -2.5f, ViewMode.RenderBufferMode, 0.7f, 512, 512);
        model.SetModel(PlayerManager.currPlayerGameObject, 0.5f, 1f, 0f);
        rimg_player.texture = model.RenderTarget;
    }

    public void ModifyFightAttr()
    {
        uiPlayerAttrItem.ModifyOtherAttr(PlayerManager.currPlayerFightAttr);
    }
    public void ModifyAttr(Props equipment)
    {
        ModifyFightAttr();
        ModifyEquipmentList(equipment);
    }

    /// <summary>
    /// Refreshes every slot from `PlayerManager.Equipment`. Empty slots are cleared, and icons are
    /// loaded at 60x60 only when not already cached. The slot holding the prop whose `iId` matches
    /// `equipment` becomes selected without the click sound.
    /// </summary>
    public void ModifyEquipmentList(Props equipment)
    {
        for (int c = 0; c < PlayerManager.Equipment.Length; c++)
        {
            if (PlayerManager.Equipment[c] == null)
            {
                equipmentItem[c].Nonuse();
                continue;
            }
            if (PlayerManager.Equipment[c].icon == null)
            {
                PlayerManager.Equipment[c].icon = Resource.GetIcon(PlayerManager.Equipment[c].strIcon,60,60,false, false);
            }
            equipmentItem[c].baseItem = PlayerManager.Equipment[c];
            ModifyGameItemAttr(equipmentItem[c], PlayerManager.Equipment[c]);
            if (equipment != null && equipment.iId == PlayerManager.Equipment[c].iId)
            {
                SelectedItem(equipmentItem[c], PlayerManager.Equipment[c], false);
            }
        }
    }
    /// <summary>
    /// Binds the slot to its prop with two callbacks. The first selects this slot and clears the
    /// package selection. The second takes off whatever is worn in the prop's `iSmallType` slot.
    /// </summary>
    void ModifyGameItemAttr(UIPackagePropItem item, Props prop)
    {
        UIPackagePropItem.ModifyGameItemAttr(uiLayout.iUiId, item, prop, delegate ()
        {
            SelectedItem(item, prop);
            packageItem.UnSelectedItem();
        }, false, delegate ()
        {
            Control.playerManager.DemountEquipment(prop.iSmallType, false);
        });
    }
 
    /// <summary>
    /// Clears any slot selection and resets the main attributes first, so non-equipment props show
    /// no preview. For equipment, the deltas of the item worn in the same slot, flagged false, are
    /// merged with those of the candidate, flagged true. The result is then turned into final
    /// differences before it is displayed.
    /// </summary>
    void OnPackageItemSelected(Props props)
    {
        SelectedItem(null, null);
        uiPlayerAttrItem.ModifyMainAttr(PlayerManager.currPlayerFightAttr);
        if (props == null || props.iBigType != EPropType.Equipment)
        {
            return;
        }
        Dictionary<EnumAttrType, int> attr_change = new Dictionary<EnumAttrType, int>();
        if (PlayerManager.Equipment[props.iSmallType] != null)
        {
            Control.playerManager.CalcuEquipmentAttributeChange(ref attr_change, PlayerManager.Equipment[props.iSmallType], false);
        }
        Control.playerManager.CalcuEquipmentAttributeChange(ref attr_change, props, true);
        CalcEquipmentAttributeChange(ref attr_change);
        uiPlayerAttrItem.ShowAttrChange(PlayerManager.currPlayerFightAttr, attr_change);

    }

    /// <summary>
    /// Turns raw stat deltas into final deltas. It rebuilds the scratch player's attributes,
    /// without additions, at the current level, then applies the deltas and adds star-point and
    /// skill bonuses. Each entry becomes the scratch value minus the current player's value. For
    /// example, 130 against a current 120 gives 10. An empty dictionary returns early.
    /// </summary>
    void CalcEquipmentAttributeChange(ref Dictionary<EnumAttrType, int> attr_change)
    {
        if(attr_change.Count <= 0)
        {
            return;
        }
        tempPlayer.Level = PlayerManager.currPlayer.Level;
        Control.playerManager.CalcPlayerAttrWithoutAddition(ref tempPlayer);

        foreach (KeyValuePair<EnumAttrType, int> kvp in attr_change)
        {
            tempPlayer.SetAttr(kvp.Key, tempPlayer.GetAttr(kvp.Key) + kvp.Value);
        }

        Control.playerManager.CalcuStarPointAddition(ref tempPlayer);
        Control.playerManager.CalcuSkillAddition(ref tempPlayer, PlayerManager.currPlayer.hadSkills);
        attr_list.Clear();
        // The keys are copied so the loop writing new values does not enumerate the dictionary it
        // changes.
        attr_list.AddRange(attr_change.Keys);
        foreach (EnumAttrType attr in attr_list)
        {
            attr_change[attr] = tempPlayer.GetAttr(attr) - PlayerManager.currPlayer.GetAttr(attr);
        }
    }

    /// <summary>
    /// Only one slot stays selected: the previous one is unmarked first. A null item just clears
    /// the selection. The sound plays only for user clicks, and the main attributes are refreshed
    /// in every case.
    /// </summary>
    void SelectedItem(UIPackagePropItem item, Props props , bool click = true)
    {
        if(selectedEuqipItem != null)
        {
            selectedEuqipItem.SetSelected(false , false);
        }
        selectedEuqipItem = item;
        if (item != null)
        {
            propsInfoItem.ModifyProps(props);
            selectedEuqipItem.SetSelected(true , false);
            if (click)
            {
                Control.audioManager.PlaySound("ui/yx_anniu");
            }
        }       
        uiPlayerAttrItem.ModifyMainAttr(PlayerManager.currPlayerFightAttr);
    }
   

	bool OnBeginDrag(ref GameObject m_DraggingIcon, int index ,int pos,Transform clickTrans)
	{
        iCurrDragDir = -1;
        // A drag from a worn slot is refused when the slot is empty. Otherwise a raw-image icon is
        // made as the canvas's last child, so it draws above the panel.
        if (pos == DragDropController.DRAG_AREA)
        {
            if (PlayerManager.Equipment[index] == null)
            {
                return false;
            }
            iDragIndex = index;
            iCurrDragDir = 0;
			m_DraggingIcon = new GameObject("icon");
			
			// We have clicked something that can be dragged.
			// What we want to do is create an icon for this.
			m_DraggingIcon.transform.SetParent (uiLayout.Canvas.transform, false);
			m_DraggingIcon.transform.SetAsLastSibling ();
			
			RawImage image = m_DraggingIcon.AddComponent<RawImage>();
			image.raycastTarget = false;
			// The icon will be under the cursor.
			//We want it to be ignored by the event system.
            image.texture = equipmentItem[index].GetIcon();
			image.SetNativeSize();
            return true;
        }
        
		// Drags in the package area are handled by the package, which sets the direction and the
		// dragged prop through `ref`.
		return packageItem.OnBeginDrag (ref m_DraggingIcon, index , ref iCurrDragDir, ref dragProps);
        
    }
	
    void OnDrop(int index ,int pos)
	{
        // A drop after a refused drag does nothing.
        if (iCurrDragDir < 0)
		{
            return;
        }
        if (iCurrDragDir == 0)//equip
        {
            if(pos != DragDropController.DROP_AREA)
            {
                Debuger.Log("装备间拖无效");
                return;
            }
            // Taking an item off needs room in the bag, so a full bag shows a tip and leaves the
            // item worn.
            if (PropsManager.IsFull)
            {
                Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("背包已满")));
                return;
            }
            Control.playerManager.DemountEquipment(iDragIndex);
        }
        else//bag
        {
            if (pos != DragDropController.DRAG_AREA && pos != DragDropController.ALL_DRAG_AREA)
            {
                Debuger.Log("背包间拖无效");
                return;
            }
			// A dropped equipment prop is worn in its `iSmallType` slot, and that slot is selected
			// without the click sound. Non-equipment is only logged, yet it still reaches the drag
			// sound below.
			if(dragProps.iBigType == EPropType.Equipment)
			{
				Control.playerManager.EquipEquipment(dragProps);
				SelectedItem(equipmentItem[dragProps.iSmallType], PlayerManager.Equipment[dragProps.iSmallType], false);
			}
			else
			{
                Debuger.Log("需求装备");
			}
        }
		Control.audioManager.PlaySound("ui/yx_tuozhuai");
    }

	/// <summary>
	/// Frees the child panels, slot icons and model, and unsubscribes from equipment changes. The
	/// saved position is restored only if the player position object still exists.
	/// </summary>
	public override void Free()
	{
		uiPlayerAttrItem.Free();
		packageItem.Free();
		propsInfoItem.Free();
		FreeEquipmentIcon();
        PlayerManager.onEquipmentChange -= new PlayerManager.OnEquipmentChange(ModifyAttr);
        model.Free();
        if(PlayerManager.currPlayerPos != null)
        {
            PlayerManager.currPlayerPos.CurrPosition = playerPos;
        }
	}

    public Vector3 RealPlayerPos
    {
        get
        {
            return playerPos;
        }
    }

    /// <summary>
    /// Clears each worn item's cached icon and frees it by `strIcon`. `ModifyEquipmentList` reloads
    /// any icon left null.
    /// </summary>
    void FreeEquipmentIcon()
	{
		for(int a = 0;a < PlayerManager.Equipment.Length;a ++)
		{
			if(PlayerManager.Equipment[a] != null)
			{
				if(PlayerManager.Equipment[a].icon != null)
				{
					PlayerManager.Equipment[a].icon = null;
					Resource.FreeIcon(PlayerManager.Equipment[a].strIcon);
				}
			}
		}
	}


}
