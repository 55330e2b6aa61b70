/*
 * Runs the strengthen screen, where drag and drop moves equipment between the backpack list and
 * two slots: slot 0 for the item to strengthen and slot 1 for the material. Every slot change
 * reruns CheckStrengthenCondition, which asks PropsManager for the cost and success-rate entry,
 * then shows either the cost, rate and button or an explanatory text. Strengthen pays the cost,
 * rolls through PropsManager.StrengthenEquipment, always empties the material slot and refreshes
 * the display. On close, items still in the slots go back to the backpack, except a worn main
 * item, which was never taken out of it.
 */
using UnityEngine;
using UnityEngine.UI;

// 强化界面(120): 放入要强化的装备和一件作材料的装备, 按章节查消耗和成功率, 成功则强化等级+1, 材料装备无论成败都消耗
public class StrengthenGUI : IGUI
{
	/// <summary>
	/// Event id of the strengthen button, handled in GUIEvent.
	/// </summary>
	const int EVENT_STRENGTHEN = 12001;
	const int MAX_STRENGTHEN_LEVEL = 10;	// 背包里显示为Max

	UIPackageItem packageItem;
	UIPropsInfoItem propsInfoItem;
	DragDropController dragDropController;

	RectTransform outRect;
	Vector2 clickPos;

	UIPackagePropItem mainItem;			// 强化区索引0
	UIPackagePropItem additionItem;		// 强化区索引1
	Props mainProp;
	Props additionProp;

	Button btn_strengthen;
	Text txt_des;
	Text txt_consume;
	Text txt_rate;
	Image img_consume;

	StrengthenSuccessRate successRate;
	byte consumeType;
	int consumValue;
	/// <summary>
	/// The cost is stored XORed with RandomValue and the property XORs it back. With RandomValue 5,
	/// a cost of 100 is stored as 97 and read as 100.
	/// </summary>
	int RandomValue;
	int ConsumeValue
	{
		get { return consumValue ^ RandomValue; }
		set { consumValue = value ^ RandomValue; }
	}

	Props dragProps;
	int iCurrDragDir = -1;	// 0强化区到背包 1背包到强化区
	int iDragIndex;

	public override void Init()
	{
		iUiId = GUIDef.GUI_StrengthenGUI;
		isFullScreen = true;
		// Set before CheckStrengthenCondition can write ConsumeValue.
		RandomValue = Random.Range(0, 2000);

		PlayerManager.LoadEquipmentIcon();
		Transform strengthenMoudle = trans.FindChild("StrengthenMoudle");
		propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
		packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem, true);
		packageItem.InitAttr(true, false);

		dragDropController = trans.GetComponent<DragDropController>();
		dragDropController.ModifyArea();
		dragDropController.onBeginDrag = OnBeginDrag;
		dragDropController.onDrop = OnDrop;

		outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");
		GameTools.GetComponent<Text>(strengthenMoudle, "Txt_qianghua").text = S._("装备强化");
		txt_des = GameTools.GetComponent<Text>(strengthenMoudle, "Txt_miaoshuwenzi");
		txt_consume = GameTools.GetComponent<Text>(strengthenMoudle, "Txt_xiaohao");
		txt_rate = GameTools.GetComponent<Text>(strengthenMoudle, "Txt_chenggonglv");
		img_consume = GameTools.GetComponent<Image>(strengthenMoudle, "Img_xiaohaotubiao");

		Transform area = strengthenMoudle.FindChild("StrengthenArea");
		mainItem = new UIPackagePropItem(this, area.FindChild("MainProp"));
		additionItem = new UIPackagePropItem(this, area.FindChild("AdditionProp"));
		mainItem.Nonuse();
		additionItem.Nonuse();

		btn_strengthen = GameTools.GetComponent<Button>(strengthenMoudle, "Btn_qianghuaanniu");
		btn_strengthen.onClick.AddListener(() => { GUIEvent(EVENT_STRENGTHEN); });

		Control.mySceneManager.mainCameraScript.FixedUIView(1f, 0.8f, 6f);
		CheckStrengthenCondition();
	}

	void CheckStrengthenCondition()
	{
		// Reset first so that Strengthen refuses whenever any of the checks below stops early;
		// their order decides which message the player sees.
		successRate = null;
		if (mainProp == null)
		{
			ShowStrengthenInfo(S._("请放入装备"));
			return;
		}
		if (mainProp.StrengthenLevel >= MAX_STRENGTHEN_LEVEL)
		{
			ShowStrengthenInfo(S._("装备已强化到最高等级"));
			return;
		}
		if (additionProp == null)
		{
			ShowStrengthenInfo(S._("请放入作为材料的装备"));
			return;
		}

		byte type = 0;
		int value = 0;
		successRate = PropsManager.CheckStrengthenConsume(mainProp, additionProp, ref type, ref value);
		if (successRate == null || value <= 0)
		{
			successRate = null;
			ShowStrengthenInfo(S._("该材料不能强化这件装备"));
			return;
		}
		// The clamped type both selects the icon and serves later as the template id that is paid.
		// With 3 icons, a type of 5 becomes 2.
		consumeType = (byte)Mathf.Clamp(type, 0, CommonTexture.EconomicIcon.Length - 1);
		ConsumeValue = value;
		img_consume.sprite = CommonTexture.EconomicIcon[consumeType];
		txt_consume.text = value.ToString();
		// ShowRate is in per-mille, so 750 is shown as 75%.
		txt_rate.text = string.Format(S._("成功率:{0}%"), successRate.ShowRate(mainProp.StrengthenLevel) * 0.1f);
		ShowStrengthenInfo(null);
	}

	// des为空时显示消耗和强化按钮, 否则显示说明
	void ShowStrengthenInfo(string des)
	{
		// A null des shows the cost, rate and button, and hides the text.
		bool ok = des == null;
		btn_strengthen.gameObject.SetActive(ok);
		txt_consume.enabled = ok;
		txt_rate.enabled = ok;
		img_consume.enabled = ok;
		txt_des.enabled = !ok;
		if (!ok)
		{
			txt_des.text = des;
		}
	}

	void Strengthen()
	{
		// Affordability is checked again at click time, because the player's money may have
		// changed since the display was built.
		if (successRate == null || !PropsManager.CheckHadEnoughProps(consumeType, ConsumeValue, true))
		{
			return;
		}
		PropsManager.HandleUsePropsByTemplateId(consumeType, ConsumeValue, S._("强化装备"), true);
		// mainProp is passed by ref, so StrengthenEquipment may replace it; the refresh below uses
		// whatever it leaves.
		bool success = PropsManager.StrengthenEquipment(ref mainProp, successRate);

		// The material is used up whether the roll succeeds or fails.
		additionItem.Nonuse();
		additionProp = null;
		if (success)
		{
			// The achievement check receives the new strengthen level.
			RewardManager.CheckAchieveMiisionCondition(AchievementType.EStrengthenCount, mainProp.StrengthenLevel);
			Control.audioManager.PlaySound("ui/sg_yx_shengji");
			Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("强化成功!")));
		}
		else
		{
			Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("强化失败!")));
		}
		ModifyGameItemAttr(mainItem, mainProp);
		CheckStrengthenCondition();
	}

	void ModifyGameItemAttr(UIPackagePropItem item, Props prop)
	{
		UIPackagePropItem.ModifyGameItemAttr(iUiId, item, prop, () => { propsInfoItem.ModifyProps(prop); }, false);
		propsInfoItem.ModifyProps(prop);
	}

	bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, int pos, Transform clickTrans)
	{
		// Returns whether a drag starts. From the backpack, UIPackageItem fills dragProps and the
		// direction; from a slot, index selects main or material, an empty slot refuses, and the
		// direction is 0.
		iCurrDragDir = -1;
		iDragIndex = index;
		if (pos == DragDropController.DRAG_AREA)
		{
			// 从背包拖出
			return packageItem.OnBeginDrag(ref m_DraggingIcon, index, ref iCurrDragDir, ref dragProps);
		}
		// 从强化区拖出
		dragProps = index == 0 ? mainProp : additionProp;
		if (dragProps == null)
		{
			return false;
		}
		iCurrDragDir = 0;
		m_DraggingIcon = new GameObject("icon");
		// The icon is placed last under the canvas so it draws on top, and it is not a raycast
		// target so the area under the pointer gets the drop.
		m_DraggingIcon.transform.SetParent(Canvas.transform, false);
		m_DraggingIcon.transform.SetAsLastSibling();
		RawImage image = m_DraggingIcon.AddComponent<RawImage>();
		image.raycastTarget = false;
		image.texture = dragProps.icon;
		image.SetNativeSize();
		return true;
	}

	void OnDrop(int index, int pos)
	{
		// No drag was started, or it was refused.
		if (iCurrDragDir < 0)
		{
			return;
		}
		if (iCurrDragDir == 1)
		{
			// 背包到强化区
			if (pos != DragDropController.DROP_AREA || dragProps.iBigType != EPropType.Equipment)
			{
				return;
			}
			// A drop on slot 0, or on any slot while main is empty, fills the main slot and gives
			// a non-worn previous main back to the backpack. Worn equipment stays in the backpack
			// and is only marked as focusEquipment; other equipment is removed from the backpack.
			if (index == 0 || mainProp == null)
			{
				if (mainProp != null && !mainProp.hadEquipment)
				{
					PropsManager.HandleGetProps(mainProp, false);
				}
				mainProp = dragProps;
				ModifyGameItemAttr(mainItem, mainProp);
				if (!mainProp.hadEquipment)
				{
					UIPackageItem.focusEquipment = null;
					PropsManager.DelProp(dragProps);
				}
				else
				{
					UIPackageItem.focusEquipment = mainProp;
				}
			}
			else
			{
				// 穿着的装备不能作材料
				if (dragProps.hadEquipment)
				{
					return;
				}
				additionProp = PropsManager.HandleEnchantOrGildPropsChange(additionProp, dragProps);
				ModifyGameItemAttr(additionItem, additionProp);
			}
			// The backpack list is rebuilt after any change to the slots.
			packageItem.ModifyPropsList();
		}
		else
		{
			// 强化区到背包
			if (pos == DragDropController.DROP_AREA)
			{
				return;
			}
			// iDragIndex was set in OnBeginDrag. A worn main item never left the backpack, so only
			// its focus mark is cleared.
			if (iDragIndex == 0)
			{
				mainItem.Nonuse();
				if (!mainProp.hadEquipment)
				{
					PropsManager.HandleGetProps(mainProp, false);
				}
				else
				{
					UIPackageItem.focusEquipment = null;
					packageItem.ModifyPropsList();
				}
				mainProp = null;
			}
			else
			{
				additionItem.Nonuse();
				// The material is always handed back, because worn equipment is never accepted
				// into this slot.
				PropsManager.HandleGetProps(additionProp, false);
				additionProp = null;
			}
		}
		Control.audioManager.PlaySound("ui/yx_tuozhuai");
		CheckStrengthenCondition();
	}

	// 把放在强化区的道具还回背包
	public void HandleTempProp()
	{
		// A worn main item is skipped because it is still in the backpack.
		if (mainProp != null && !mainProp.hadEquipment)
		{
			PropsManager.HandleGetProps(mainProp, false);
		}
		if (additionProp != null)
		{
			PropsManager.HandleGetProps(additionProp, false);
		}
		mainProp = null;
		additionProp = null;
		mainItem.Nonuse();
		additionItem.Nonuse();
	}

	public override void Action()
	{
		if (gameObject == null || !isFocus)
		{
			return;
		}
		if (Control.inputManager.GetMouseButtonDown(0))
		{
			clickPos = Control.inputManager.MousePosition;
			// A left click whose screen point lies inside outRect closes the screen.
			if (RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
			{
				GUIEvent(Constant.GUIEVENT_CLOSE);
			}
		}
	}

	public override void GUIEvent(int eventType)
	{
		Control.audioManager.PlaySound("ui/yx_anniu");
		switch (eventType)
		{
			case Constant.GUIEVENT_CLOSE:
				Control.guiManager.CloseGUI(iUiId);
				break;
			case 103:
				Control.guiManager.OpenGUI(new StoreGUI(null));
				break;
			case EVENT_STRENGTHEN:
				Strengthen();
				break;
		}
	}

	public override void Open()
	{
		base.Open();
		Control.audioManager.PlaySound("ui/yx_jiemian");
	}

	public override void Close()
	{
		propsInfoItem.Free();
		packageItem.Free();
		// Slot items are handed back before the player's attributes are recalculated, so the new
		// totals use the final strengthen levels.
		HandleTempProp();
		UIPackageItem.focusEquipment = null;
		PlayerManager.FreeEquipmentIcon();
		Control.playerManager.CalcPlayersAttr(ref PlayerManager.currPlayer);
		Control.audioManager.PlaySound("ui/yx_jiemian");
	}
}
