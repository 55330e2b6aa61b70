/*
 * Drives an inventory panel. It binds scene UI elements by name, builds a fixed pool of slot
 * views, and refills them from PropsManager whenever the page tab changes or a get, use or discard
 * event fires. Tab 0 lists the player's worn equipment; every other tab shows a sorted slice of
 * all props, PROPS_COUNT_PER_PAGE per page. The batch sell and delete toggles switch slot clicks
 * from single selection to building toDelOrSell and iTotalSellGold, which the confirm button hands
 * to PropsManager. Free must be called to detach the static event handlers subscribed in the
 * constructor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class UIPackageItem : UIBaseItem {
	// 选中道具的触发
	public delegate void OnSelectedItem(Props prop);
	/// <summary>
	/// Raised only in single-selection mode, with the clicked slot's props, after the info panel
	/// has been updated.
	/// </summary>
	public            OnSelectedItem onSelectedItem;

	// gameobject
	private UILayoutGroup propsList; // 道具列表
	private UIToggleGroup pageGroup; // 背包页
	private Button        btn_oneKeySell;    // 一键出售按键
	private Button        del_sell_selected; // 点击出售or删除
	private Toggle        tg_del;            // 批量删除
	private Toggle        tg_sell;           // 批量出售
	private Image         img_diamond;       // 钻石图标
	private Image         img_gold;          // 黄金图标
	private Image         img_diamond_bg;    // 钻石背景图
	private Image         img_gold_bg;       // 黄金背景图
	private Text          txt_diamond;       // 钻石
	private Text          txt_gold;          // 黄金
	private Button        btnAddDiamond;     // 增加钻石

	/// <summary>
	/// Entry i is the prop drawn in allGameItem[i]; OnGetProps and OnBeginDrag rely on that
	/// alignment to map a slot index to its prop.
	/// </summary>
	List<Props>        currShowProps = new List<Props>(); // 当前正在显示的道具
	/// <summary>
	/// Cleared on every page redraw, so a batch selection does not survive a page switch or a props
	/// event.
	/// </summary>
	private List<Props> toDelOrSell; // 待出售的道具列表

	private UIPackagePropItem[]  allGameItem;
	private UIPropsInfoItem      propsInfoItem; // 背包Info 
	private Image                sellBg;      // 选中要删除or出售的道具的时候，包含打钩图标
	/// <summary>
	/// Sum of SellValue * iCurrStack over the picked props, kept only while the sell toggle is on;
	/// e.g. two stacks of 3 worth 10 each give 60.
	/// </summary>
	private int                  iTotalSellGold; // 出售宝石可以得到的黄金数量
	private UIPackageOptionItem[] optionItems;
	
	public int iClickOptionIndex; // 解锁的背包索引
	private Props     dropProps; // 当前拾取的道具
	/// <summary>
	/// Page last drawn; ModifyPropsList redraws this page.
	/// </summary>
	private int     iCurrIndex;
	private UIPackagePropItem selectedItem; // 选中的项目

	/// <summary>
	/// Static; an equipped prop equal to this is left out of the equipment page.
	/// </summary>
	public static Props focusEquipment;


	public UIPackageItem(IGUI gui, Transform trans, UIPropsInfoItem propsInfo, bool showMoney = true) : base(gui, trans) {
		// 更改道具信息item
		propsInfoItem                    = propsInfo;
		// 选中道具反馈
		sellBg                         = GameTools.GetComponent<Image>(trans, "Img_gouxuankuang");
		sellBg.enabled                 = false;

		propsList = GameTools.GetComponent<UILayoutGroup>(trans, "Props");
		pageGroup = GameTools.GetComponent<UIToggleGroup>(trans, "ToggleGroup");
		// 一件出售
		btn_oneKeySell = GameTools.GetComponent<Button>(trans, "Btn_yijianchushou");
		// 删除勾选
		tg_del  = GameTools.GetComponent<Toggle>(trans, "Tg_piliang_del");
		// 出售勾选
		tg_sell = GameTools.GetComponent<Toggle>(trans, "Tg_piliang_chushou");
		// 出售通知ok
		del_sell_selected = GameTools.GetComponent<Button>(trans, "Btn_piliangchushouqueren");
		// The total is read before the list goes to PropsManager, so the payout matches what was
		// selected even if a props callback redraws the page and zeroes iTotalSellGold. A copy is
		// passed because toDelOrSell is cleared below. In delete mode the total stays 0, so no
		// gold is granted.
		del_sell_selected.onClick.AddListener(() => {
			Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);

			int sellGold = iTotalSellGold;
			PropsManager.HandleSellOrDelProps(new List<Props>(toDelOrSell));
			if (sellGold > 0) {
				Control.guiManager.OpenGUI(new TipsInfoGUI(2, string.Format(S._("获得黄金 x{0}"), sellGold)));
				PropsManager.HandleGetProps(PropsManager.PROP_GOLD, sellGold, true, S._("出售物品"));
			}
			this.del_sell_selected.gameObject.SetActive(false);
			ModifyPropsList();
			toDelOrSell.Clear();
			// Turning the toggles off also runs their listeners, which hide the tick overlay and
			// redraw once more.
			this.tg_sell.isOn = false;
			this.tg_del.isOn = false;
		});
		toDelOrSell          = new List<Props>();

		btn_oneKeySell.onClick.AddListener(() => {
			Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);

			List<Props> showArr = new List<Props>();
			int goldCount = 0;
			// PropsManager only fills the list and the gold amount through the refs; the actual
			// sale is left to the OnKeySellQuestion confirmation.
			PropsManager.HandleOnkeySellPropsList(ref showArr, ref goldCount);
			Control.guiManager.OpenGUI(new QuestionGUI(S._("是否一键出售所有白色和蓝色装备？"), new OnKeySellQuestion(showArr, goldCount), PropsManager.PROP_GOLD, goldCount));
		});
		// 钻石
		btnAddDiamond = GameTools.GetComponent<Button>(trans, "Btn_zuanshijiahao");
		btnAddDiamond.onClick.AddListener(() => {
			uiLayout.GUIEvent(103);
		});

		pageGroup.onToggleGroupClick = OnToggleGroupValueChange;
		// One tab view per child of the toggle group, so tab index equals page index.
		optionItems = new UIPackageOptionItem[pageGroup.transform.childCount];
		for (int i = 0;i < optionItems.Length;i ++) {
			optionItems[i] = new UIPackageOptionItem(uiLayout, pageGroup.transform.GetChild(i));
			optionItems[i].SetAttr(false);
			optionItems[i].Index = i;
		}
		// Must run after the tab views exist; it is called again through
		// PropsManager.unlockPackage after each unlock.
		CheckPackageState();

		img_gold  = GameTools.GetComponent<Image>(trans, "Img_jinbi");
		img_diamond = GameTools.GetComponent<Image>(trans, "Img_zuanshi");
		
		img_gold_bg = GameTools.GetComponent<Image>(trans, "Img_jinbishuzhidikuang");
		img_diamond_bg = GameTools.GetComponent<Image>(trans, "Img_zuanshishuzhidikuang");
		
		txt_diamond  = GameTools.GetComponent<Text>(trans, "Txt_zuanshishuliang");
		txt_gold     = GameTools.GetComponent<Text>(trans, "Txt_jinbishuliang");
		txt_diamond.text = PlayerManager.currRecord.Diamond.ToString();
		txt_gold.text    = PlayerManager.currRecord.Gold.ToString();
		Record.onMoneyChanged += ModifyGold;

		// 如果不显示钻石和黄金
		if (!showMoney) {
			img_gold.enabled = false;
			img_diamond.enabled = false;
			img_diamond_bg.enabled = false;
			img_gold_bg.enabled = false;
			
			txt_diamond.enabled = false;
			txt_gold.enabled = false;

			btnAddDiamond.gameObject.SetActive(false);
		}


		// 背包Item初始化
		allGameItem = new UIPackagePropItem[propsList.AllItem.Length];
		// The slot pool size comes from the layout's children; the redraw loop indexes
		// PROPS_COUNT_PER_PAGE slots, so the layout needs at least that many.
		for (int ui = 0; ui < propsList.AllItem.Length; ui++) {
			allGameItem[ui] = new UIPackagePropItem(gui, propsList.AllItem[ui].transform);
			allGameItem[ui].Nonuse();
		}

		// 回调
		PropsManager.onGetProps += OnGetProps;
		PropsManager.onUseProps += OnUseProps;
		PropsManager.onDSProps  += OnDSProps;
		PropsManager.unlockPackage += CheckPackageState;

		// Switching batch mode on zeroes the sell total and drops the single-selection highlight.
		// Switching it off redraws the page, which also clears the picked list.
		tg_sell.onValueChanged.AddListener((bool ok) => {
			if (uiLayout.isOpen) {
				Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
			}
			if (ok) {
				iTotalSellGold = 0;
				if (selectedItem != null) {
					selectedItem.SetSelected(false);
				}
				sellBg.enabled = true;
			}
			else {
				sellBg.enabled = false;
				ModifyPropsList();
			}
		});
		tg_del.onValueChanged.AddListener((bool ok) => {
			if (uiLayout.isOpen) {
				Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
			}
			if (ok) {
				iTotalSellGold = 0;
				if (selectedItem != null) {
					selectedItem.SetSelected(false);
				}
				sellBg.enabled = true;
			}
			else {
				sellBg.enabled = false;
				ModifyPropsList();
			}
		});
	}

	private void CheckPackageState() {
		// Tabs 0 and 1 never get a lock button. Tab i is locked when i > CURR_PAGE_COUNT, and only
		// the next one can be clicked to unlock; e.g. with CURR_PAGE_COUNT 2 and five tabs, tabs 3
		// and 4 show a lock and only tab 3 opens the unlock dialog.
		for (int i = 2;i < optionItems.Length;i ++) {
			if (i > PropsManager.CURR_PAGE_COUNT) {
				optionItems[i].SetAttr(true);
				if (PropsManager.CURR_PAGE_COUNT + 1 == i) {
					optionItems[i].AddClickListen(() => {
						UnLockPackage();
					});
				}
			}
			else {
				optionItems[i].SetAttr(false);
			}
		}
	}

	private void UnLockPackage() {
		Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);

		int iType = 0;
		int iConsumeValue = 0;
		bool videoValid = false;
		// PropsManager fills the cost type, amount and video eligibility through the refs; the
		// video offer also needs the device to report an available video ad.
		PropsManager.GetUnlockPackageConsum(ref iType, ref iConsumeValue, ref videoValid);
		videoValid = GpDeviceInterface.existVideoAd && videoValid;
		UnlockPackageQuestion unlockEvent = new UnlockPackageQuestion(iType, iConsumeValue, videoValid);
		QuestionGUI question  = null;
		if (!videoValid) {
			question = new QuestionGUI(S._("确定开启该背包栏?本次开启花费"), unlockEvent, iType, iConsumeValue);
		}
		else {
			// The longer overload adds the free-open choice next to the paid one.
			question = new QuestionGUI(S._("确定开启该背包栏?本次开启花费"), unlockEvent, false, null, S._("免费开启"), iType, iConsumeValue);
		}
		Control.guiManager.OpenGUI(question);
	}


	// 获得道具的回调
	private void OnGetProps(Props prop, int count) {
		
		dropProps = prop;
		// The page is redrawn first so currShowProps holds the new contents before searching.
		ModifyPropsList();

		// The exact instance id is tried first, then any prop with the same template. Selection is
		// programmatic, so no sound. If the prop is not on the current page, nothing is selected.
		for (int i = 0;i < currShowProps.Count;i ++) {
			if (currShowProps[i].iId == dropProps.iId) {
				SelectedItem(allGameItem[i], currShowProps[i], false);
				return;
			}
		}
		for (int i = 0;i < currShowProps.Count;i ++) {
			if (currShowProps[i].iTempleteId == dropProps.iTempleteId) {
				SelectedItem(allGameItem[i], currShowProps[i], false);
				return;	
			}
		}
	}

	// 使用道具的回调
	private void OnUseProps(int templete, int count) {
		ModifyPropsList();
	}

	// 丢弃道具的回调
	private void OnDSProps(Props prop) {
		ModifyPropsList();
	}

	// 刷新道具列表
	public void ModifyPropsList() {
		// Redraws the current tab as though it were re-selected, without a click sound.
		OnToggleGroupValueChange(iCurrIndex, true, false);
	}

	// 设置属性
	public void InitAttr(bool show_equipment_page, bool sell) {
		tg_del.isOn  = false;
		tg_sell.isOn = false;
		
		// Sell mode shows the sell toggle and one-key sell; otherwise only the delete toggle is
		// shown.
		tg_del.gameObject.SetActive(!sell);
		tg_sell.gameObject.SetActive(sell);
		
		btn_oneKeySell.gameObject.SetActive(sell);
		
		del_sell_selected.gameObject.SetActive(false);

		// The panel always opens on tab 0, which is then disabled when the equipment page is not
		// wanted.
		pageGroup.OnValueChange(0, true);
		if (!show_equipment_page) {
			pageGroup.EnableIndex(0, false);
		}
	}

	// 释放图标
	private void FreeIcon() {
		List<Props> arr = PropsManager.AllProps;
		// Only props whose icon was loaded are released, each by its strIcon key, and the cached
		// reference is dropped so a later redraw loads it again.
		for (int j = 0; j < arr.Count; j++) {
			if (arr[j].icon != null) {
				arr[j].icon = null;
				Resource.FreeIcon(arr[j].strIcon);
			}
		}
		arr.Clear();
	}

	// 修改金币
	private void ModifyGold(int gold, int diamond) {
		txt_gold.text    = string.Format("{0}", gold);
		txt_diamond.text = string.Format("{0}", diamond);
	}


	// 得到背包的prefab
	public GameObject PackageBagItem { get { return propsList.item; } }


	// ------------------------------------------------------------------------
	// 标签改变 0为装备，其余为背包
	private void OnToggleGroupValueChange(int index, bool ok, bool click) {
		// The group also reports the tab being switched off; only the newly selected tab triggers
		// a redraw.
		if (!ok) {
			return;
		}
		if (uiLayout.isOpen && click) {
			Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
		}

		// 初始化label状态 _____________________________
		iCurrIndex  = index;

		// Every page slot is blanked first, so slots past the end of the new content stay empty.
		for (int j = 0; j < PropsManager.PROPS_COUNT_PER_PAGE; j++) {
			allGameItem[j].Nonuse();
		}
		toDelOrSell.Clear();
		iTotalSellGold = 0;
		del_sell_selected.gameObject.SetActive(false);

		currShowProps.Clear();
		int i = 0;
		// On the equipment page i counts only filled slots, so empty equipment positions and
		// focusEquipment leave no gaps and slot indices match currShowProps.
		if (iCurrIndex == 0) {
			// 玩家装备
			for (int ii = 0; ii < PlayerManager.Equipment.Length; ii++) {
				if (ii >= PlayerManager.Equipment.Length || PlayerManager.Equipment[ii] == null) {
					continue;
				}
                if (PlayerManager.Equipment[ii] == focusEquipment) {
                    continue;
                }

				currShowProps.Add(PlayerManager.Equipment[ii]);
				if (currShowProps[currShowProps.Count-1].icon == null) {
					// Icons load lazily at 60x60 and are cached on the prop, so later redraws
					// reuse them.
					currShowProps[currShowProps.Count-1].icon = Resource.GetIcon(currShowProps[currShowProps.Count-1].strIcon, 60, 60, false, false);
				}
				ModifyGameItemAttr(allGameItem[i], currShowProps[currShowProps.Count-1]);
				i++;
			}
		}
		else {
			int pageIndex = index-1;
			// Page n shows sorted props from (n-1)*PROPS_COUNT_PER_PAGE; e.g. with 20 per page,
			// tab 3 shows indices 40 to 59 and stops early at the end of the list.
			int propIndex = PropsManager.PROPS_COUNT_PER_PAGE * pageIndex;
			List<Props> props = PropsManager.AllProps;
			// Sorting before slicing makes page contents follow the Props comparison rather than
			// the list's stored order.
			props.Sort();
			for (int j = 0; j < PropsManager.PROPS_COUNT_PER_PAGE; j++) {
				if (propIndex >= props.Count) {
					break;
				}

				currShowProps.Add(props[propIndex]);
				if (currShowProps[j].icon == null) {
					currShowProps[j].icon = Resource.GetIcon(currShowProps[j].strIcon, 60, 60, false, false);
				}
				ModifyGameItemAttr(allGameItem[j], currShowProps[j]);
				propIndex++;
			}
			props.Clear();
		}
	}


	// 更改道具属性
	private void ModifyGameItemAttr(UIPackagePropItem item, Props prop) {
		// Only when hosted by PackageGUI does a double-click equip an equipment prop; other hosts
		// get single-click selection only.
		if (uiLayout is PackageGUI) {
			UIPackagePropItem.ModifyGameItemAttr(uiLayout.iUiId, item, prop, () => {
				SelectedItem(item, prop);
			}, true, () => {
				// 快捷操作
				if (prop.iBigType == EPropType.Equipment) {
					Control.playerManager.EquipEquipment(prop);
				}
			});
		}
		else {
			UIPackagePropItem.ModifyGameItemAttr(uiLayout.iUiId, item, prop, () => {
				SelectedItem(item, prop);
			}, true);
		}
	}

	public void UnSelectedItem() {
		if (selectedItem != null) {
			selectedItem.SetSelected(false);
		}
	}

	// 选中某一个游戏物品
	private void SelectedItem(UIPackagePropItem item, Props props, bool click = true) {
		if (click) {
			Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
		}
		// 批量处理道具
		if (tg_del.isOn || tg_sell.isOn) {
			// 锁定状态无法处理
			if (props.Lock) {
				return;
			}

			// 选中 批量处理道具的情况
			if (item.IsSelectedToSell) {
				item.SetSelected(false, true);
				toDelOrSell.Remove(props);
				if (tg_sell.isOn) {
					iTotalSellGold -= props.SellValue * props.iCurrStack;
				}
				if (toDelOrSell.Count < 1) {
					del_sell_selected.gameObject.SetActive(false);
				}
			}
			else {
				item.SetSelected(true, true);
				toDelOrSell.Add(props);
				// 处理出售
				if (tg_sell.isOn) {
					iTotalSellGold += props.SellValue * props.iCurrStack;
				}
				if (toDelOrSell.Count > 0) {
					del_sell_selected.gameObject.SetActive(true);
				}
			}
			// The info panel still follows the last clicked prop, whether it was added or removed.
			propsInfoItem.ModifyProps(props);
		}
		else {
			// Single mode moves the highlight from the previous slot to this one. onSelectedItem
			// is raised even when item is null.
			if (selectedItem != null) {
				selectedItem.SetSelected(false);
			}

			selectedItem = item;
			if (item != null) {
				propsInfoItem.ModifyProps(props);
                selectedItem.SetSelected(true);
            }
            if (onSelectedItem != null) {
				onSelectedItem(props);
			}
		}
	}

	// 释放GUI
	public override void Free() {
		// Every handler added in the constructor is removed here; otherwise the static events keep
		// this panel referenced and keep updating its UI.
		Record.onMoneyChanged -= ModifyGold;

		PropsManager.onGetProps -= OnGetProps;
		PropsManager.onUseProps -= OnUseProps;
		PropsManager.onDSProps  -= OnDSProps;
		PropsManager.unlockPackage -= CheckPackageState;
		FreeIcon();
	}

	/// <summary>
	/// index is a slot index. Empty slots and slots showing the no-drag overlay refuse. The
	/// floating icon is placed last on the canvas so it draws on top, and it ignores raycasts so
	/// drop targets under the pointer still receive events. The caller owns the created object, and
	/// starting a drag clears the prop's new flag.
	/// </summary>
	public bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, ref int dragDir, ref Props props) {
		props = null;
		if (currShowProps.Count <= index) {
			return false;
		}
		if (!allGameItem[index].IsCanDrag) {
			Debuger.Log("can't be dragged");
			return false;
		}

		dragDir = 1;
		m_DraggingIcon = new GameObject("icon");
		m_DraggingIcon.transform.SetParent (uiLayout.Canvas.transform, false);
		m_DraggingIcon.transform.SetAsLastSibling ();
		RawImage image = m_DraggingIcon.AddComponent<RawImage> ();
		
		image.raycastTarget = false;
		
		allGameItem[index].SetIsNew(false);
		image.texture = allGameItem[index].GetIcon();
		image.SetNativeSize();
		props = currShowProps[index];
		props.isNew = false;
		return true;
	}
}

/// <summary>
/// A page tab whose optional UnLock child is shown while the page is locked.
/// </summary>
public class UIPackageOptionItem : UIBaseItem {
	// ----------------- 背包页签
	public  Button btn_unLock;

	public UIPackageOptionItem(IGUI gui, Transform trans) : base(gui, trans) {
		btn_unLock = GameTools.GetComponent<Button>(trans, "UnLock");
	}

	public void SetAttr(bool is_lock) {
		if (btn_unLock != null) {
			btn_unLock.gameObject.SetActive(is_lock);
		}
	}

	/// <summary>
	/// Old listeners are removed first, so repeated CheckPackageState runs do not stack unlock
	/// handlers.
	/// </summary>
	public void AddClickListen(UnityEngine.Events.UnityAction action) {
		btn_unLock.onClick.RemoveAllListeners();
		btn_unLock.onClick.AddListener(action);
	}
}

/// <summary>
/// One inventory slot. Its state lives in child flag images, whose visibility is read back by
/// IsCanDrag and IsSelectedToSell.
/// </summary>
public class UIPackagePropItem : UIBaseItem {
	private RawImage  rimag_icon; // 道具
	private Image     imag_new_flag; // 新的获得装备
	private Image     imag_lock_flag; // 锁定道具
	private Image     sell_flag;    // 选中出售的标识
	private Image     selected_flag;   // 选中单个的图标
	private Image     quality_flag; // 品质修饰图片
	private Image     no_drag_flag; // 不能拖拽的head图片

	private Text      txt_number; // 道具数量
	private Text      txt_strengthen;
	private Button    btn_click;  // 点击

	public UIPackagePropItem(IGUI gui, Transform trans) : base(gui, trans) {
		rimag_icon      = GameTools.GetComponent<RawImage>(trans, "RImg_icon");
		quality_flag    = GameTools.GetComponent<Image>(trans, "Img_quality_bg");
		selected_flag   = GameTools.GetComponent<Image>(trans, "Img_selected_flag");
		imag_new_flag   = GameTools.GetComponent<Image>(trans, "Img_new_flag");
		imag_lock_flag  = GameTools.GetComponent<Image>(trans, "Img_lock");
		sell_flag       = GameTools.GetComponent<Image>(trans, "Img_sell_flag");
		no_drag_flag    = GameTools.GetComponent<Image>(trans, "Img_drag_flag");
		// The overlay must not catch pointer events, or it would block clicks on the slot button
		// beneath it.
		no_drag_flag.raycastTarget = false;
		
		txt_number      = GameTools.GetComponent<Text>(trans, "Txt_number");
		txt_strengthen   = GameTools.GetComponent<Text>(trans, "Txt_strengthen");
			
		btn_click       = GameTools.GetComponent<Button>(trans, "Btn_click");

		SetSelected(false);
	}

	// 设置不可用
	public void Nonuse() {
		// Hiding the no-drag overlay here makes empty slots report IsCanDrag true; OnBeginDrag
		// guards those with the currShowProps count.
		no_drag_flag.gameObject.SetActive(false);
		rimag_icon.gameObject.SetActive(false);
		imag_new_flag.gameObject.SetActive(false);
		sell_flag.gameObject.SetActive(false);
		selected_flag.gameObject.SetActive(false);
		quality_flag.gameObject.SetActive(false);
		txt_number.gameObject.SetActive(false);
		btn_click.gameObject.SetActive(false);
		imag_lock_flag.gameObject.SetActive(false);
		txt_strengthen.gameObject.SetActive(false);
	}

	public bool IsCanDrag {
		get { return !no_drag_flag.gameObject.activeSelf; }
	}
	/// <summary>
	/// The lock and new flag objects are activated here, but whether they show is then set through
	/// their enabled state by SetIsLock and SetIsNew.
	/// </summary>
	public void Active() {
		rimag_icon.gameObject.SetActive(true);
		quality_flag.gameObject.SetActive(true);
		txt_number.gameObject.SetActive(true);
		btn_click.gameObject.SetActive(true);
		txt_strengthen.gameObject.SetActive(true);
		imag_lock_flag.gameObject.SetActive(true);
		imag_new_flag.gameObject.SetActive(true);
	}

	// 品质图片设置
	public void SetQualityIcon(Sprite sprite) {
		quality_flag.sprite = sprite;
	}

	// 图片设置
	public void SetIcon(Texture2D tex) {
		rimag_icon.texture = tex;
	}

	// 设置是否显示
	public void SetDragFlag(bool ok) {
		no_drag_flag.gameObject.SetActive(!ok);
	}

	// 图片设置
	public void SetSpriteIcon(Sprite tex) {
		// The RawImage is destroyed immediately because Unity allows only one Graphic component
		// per GameObject, so the Image cannot be added while it exists.
		GameObject obj = rimag_icon.gameObject;
		GameObject.DestroyImmediate(rimag_icon);

		Image image   = obj.AddComponent<Image>();
		image.sprite  = tex;
	}

	// 设置是否处于锁定状态
	public void SetIsLock(bool ok) {
		imag_lock_flag.enabled = ok;
	}

	// 是否是新获得的装备
	public void SetIsNew(bool ok) {
		imag_new_flag.enabled = ok;
	}

	// 得到icon
	public Texture2D GetIcon() {
		if (rimag_icon.texture == null) {
			return null;
		}
		return rimag_icon.texture as Texture2D;
	}

	// 设置道具数量
	public void SetNumber(int value, bool equipment, bool enforce_show = false) {
		// Equipment shows its strengthen level instead of a count: 0 hides it, 1 to 9 show "+n",
		// and 10 or more show "Max"; e.g. 7 gives "+7". Other props show their stack only above 1,
		// unless enforce_show is set.
		if (equipment) {
			txt_number.enabled = false;
			if (value == 0) {
				txt_strengthen.enabled = false;
			}
			else {
				txt_strengthen.enabled = true;
				txt_strengthen.text = value >= 10 ? "Max" : string.Format("+{0}", value);
			}
		}
		else {
			txt_strengthen.enabled = false;
			if (value <= 1 && !enforce_show) {
				txt_number.enabled = false;
			}
			else {
				txt_number.enabled = true;
				txt_number.text = value.ToString();
			}
		}
	}

	public void RemoveAllListeners() {
		btn_click.onClick.RemoveAllListeners();
	}

	// 按键监听
	public void AddOnClickListen(UnityEngine.Events.UnityAction action) {
		btn_click.onClick.AddListener(action);
	}

	// 按键监听
	public void AddOnDoubleClickListen(UnityEngine.Events.UnityAction action) {
        // The first click stores the time, and any later click within DOUBLE_CLICK_TIME runs the
        // action. Every click restarts the timer, so clicks at 1.0, 1.2 and 1.4 seconds fire at
        // 1.2 and 1.4. A null action is registered but does nothing.
        btn_click.onClick.AddListener(delegate {
            if (clickTime == -1) {
                clickTime = Time.time;
            } else {
                if (Time.time - clickTime <= DOUBLE_CLICK_TIME) {
                    if (action != null) {
                        action();
                    }
                    clickTime = Time.time;
                } else {
                    clickTime = Time.time;
                }
            }
        });
	}

    // 标记点击判断
    private float clickTime = -1;
    private const float DOUBLE_CLICK_TIME = 0.3f;
    // 是否是选中出售的道具 
    public bool IsSelectedToSell {
		get {
			return selected_flag.gameObject.activeSelf && sell_flag.gameObject.activeSelf;
		}
	}

	// 设置某个item选中
	public void SetSelected(bool ok, bool to_sell = false) {
		// Without to_sell only selected_flag changes, and sell_flag keeps whatever state it had.
		if (to_sell) {
			if (ok) {
				selected_flag.gameObject.SetActive(true);
				sell_flag.gameObject.SetActive(true);
			} else {
				selected_flag.gameObject.SetActive(false);
				sell_flag.gameObject.SetActive(false);
			}
		} else {
			if (ok) {
				selected_flag.gameObject.SetActive(true);
			} else {
				selected_flag.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Fills a slot from a prop and rewires its button. First the caller's action runs, then the
	/// new flag is cleared. The prop's lock callback is reset before it may be bound to this slot,
	/// so lock changes update only the last slot that drew the prop with flags. Finally, drag
	/// permission is decided by the id of the hosting GUI.
	/// </summary>
	public static void ModifyGameItemAttr(int gui_id, UIPackagePropItem item, Props prop, UnityEngine.Events.UnityAction action, bool show_flag = false, UnityEngine.Events.UnityAction double_action = null) {
		item.Active();
		item.SetQualityIcon(CommonTexture.QualityIcon[prop.Quality]);
		item.SetIcon(prop.icon);

		prop.onLockValueChange = null;
		if (show_flag) {
			item.SetIsLock(prop.Lock);
			prop.onLockValueChange = item.SetIsLock;
			item.SetIsNew(prop.isNew);
		} else {
			item.SetIsLock(false);
			item.SetIsNew(false);
		}

		if (prop.iBigType == EPropType.Equipment) {
			item.SetNumber(prop.StrengthenLevel, true);
		} else {
			item.SetNumber(prop.iCurrStack, false);
		}

		item.RemoveAllListeners();
		item.AddOnClickListen(action);
		item.AddOnClickListen(() => {
			if (prop.isNew) {
				prop.isNew = false;
				item.SetIsNew(prop.isNew);
			}
		});
		item.AddOnDoubleClickListen(double_action);

		// Drag rules by host: the gild GUI blocks gold-or-better equipment and sundries of small
		// type 3 or 4; the enchant GUI blocks sundries; the reform GUI allows only equipment with
		// assist attributes; the strengthen GUI allows only equipment. Any other host allows every
		// prop.
		bool ok = true;
		switch (gui_id) {
			case GUIDef.GUI_GildGUI:
				switch (prop.iBigType) {
					case EPropType.Equipment:
						if (prop.Quality >= Props.QUALITY_GOLD) {
							ok = false;
						}
						break;
					case EPropType.ESundries:
						if (prop.iSmallType == 3 ||
							prop.iSmallType == 4) {
							ok = false;
						}
						break;
				}
				break;
			case GUIDef.GUI_EnchantGUI:
				switch (prop.iBigType) {
					case EPropType.ESundries:
						ok = false;
						break;
				}
				break;
			case GUIDef.GUI_ReformGUI:
				ok = false;
				if (prop.iBigType == EPropType.Equipment && prop.assistAttr != null && prop.assistAttr.Length > 0) {
					ok = true;
				}
				break;
			case GUIDef.GUI_StrengthenGUI:
				ok = (prop.iBigType == EPropType.Equipment);
				break;
		}
		item.SetDragFlag(ok);
	}
}
