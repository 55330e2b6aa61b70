/*
 * Shows a monster card: UIUnitAttrItem receives the name and combat part, and two texts show the
 * experience and gold the monster drops. InitAttr loads the portrait by icon name at 60 by 60 and
 * remembers that name so Free can release the icon; before InitAttr, Free releases nothing.
 */
using UnityEngine;
using UnityEngine.UI;

using ComponentEngine;

public class UIMonsterInfoItem : UIBaseItem
{

    UIUnitAttrItem uiAttrItem;
    Text txt_gold;
    Text txt_exp;
    RawImage iamg_photo;

    string strIcon;
    public UIMonsterInfoItem(IGUI gui, Transform trans)
        : base(gui, trans)
    {
        // Passes false to UIUnitAttrItem together with the card's own transform.
        uiAttrItem = new UIUnitAttrItem(trans, false);
        txt_gold = GameTools.GetComponent<Text>(trans, "Txt_jinbishuliang");
        txt_exp = GameTools.GetComponent<Text>(trans, "Txt_jingyanzhi");
        iamg_photo = GameTools.GetComponent<RawImage>(trans, "RImg_guaiuwtouxiangdikuang");

    }

    public void InitAttr(DomeUnitCore unit)
    {
        uiAttrItem.InitAttr(unit.strName, unit.CombatPart);
        txt_exp.text = unit.iDropExp.ToString();
        txt_gold.text = unit.iDropGold.ToString();
        strIcon = unit.strIcon;
        iamg_photo.texture = Resource.GetIcon(strIcon, 60, 60);
    }

    public override void Free()
    {
        if (strIcon != null)
            Resource.FreeIcon(strIcon);
    }
}
