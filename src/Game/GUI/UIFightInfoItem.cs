/*
 * Binds the fight panel to one target: InitAttr loads name, stats and portrait and calls Action at
 * once, Action refreshes HP and the shared screen direction each time it runs, and Free returns
 * the icon and resets that direction to zero.
 */
using UnityEngine;
using UnityEngine.UI;
using ComponentEngine;

// 战斗中的目标信息: 显示目标怪物的属性和血量, 并记下玩家到目标的屏幕方向(飘字方向用)
public class UIFightInfoItem : UIBaseItem
{
	public static Vector2 curr_target_dir;

	UIUnitAttrItem uiAttrItem;
	RawImage rimg_photo;
	DomeUnitCore target;
	string strIcon;

	public UIFightInfoItem(IGUI gui, Transform trans)
		: base(gui, trans)
	{
		uiAttrItem = new UIUnitAttrItem(trans, true);
		rimg_photo = GameTools.GetComponent<RawImage>(trans, "RImg_guaiuwtouxiangdikuang");
		GameTools.GetComponent<Button>(trans, "Btn_taopao").onClick.AddListener(delegate() { uiLayout.GUIEvent(MainGUI.EVENT_FLEE); });
	}

	public void InitAttr(DomeUnitCore unit)
	{
		target = unit;
		uiAttrItem.InitAttr(unit.strName, unit.CombatPart);
		strIcon = unit.strIcon;
		rimg_photo.texture = Resource.GetIcon(strIcon, 60, 60);
		Action();
	}

	public override void Action()
	{
		if (target == null)
		{
			return;
		}
		uiAttrItem.ModifyHp(target.CombatPart.iCurrHp, target.CombatPart.iMaxHp);
		if (Camera.main != null && target.Position != null && PlayerManager.currPlayerPos != null)
		{
			// Both positions are projected to screen space and the difference normalised; target
			// at (600, 400) and player at (400, 400) gives (1, 0), and coinciding points give
			// zero.
			Vector3 dir = Camera.main.WorldToScreenPoint(target.Position.CurrPosition) - Camera.main.WorldToScreenPoint(PlayerManager.currPlayerPos.CurrPosition);
			curr_target_dir = new Vector2(dir.x, dir.y).normalized;
		}
	}

	public override void Free()
	{
		// The null check and the reset below keep a second Free from releasing the icon twice.
		if (strIcon != null)
		{
			Resource.FreeIcon(strIcon);
		}
		strIcon = null;
		target = null;
		curr_target_dir = Vector2.zero;
	}
}
