/*
 * Drives an enchant attribute slot whose background, attribute image and value text are shown by
 * SetAttr and hidden by Nonuse.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEnchantAttrItem : UIBaseItem
{
    private Image img_bg;
    private Image img_attr;
    private Text txt_value;

    public UIEnchantAttrItem(Transform trans) : base(null,trans)
    {
        img_bg = trans.GetComponent<Image>("fumoshuxingkuang");
        img_attr = trans.GetComponent<Image>("Img_fumoshuxing");
        txt_value = trans.GetComponent<Text>("Txt_shuzhixing");
    }

    public void Nonuse()
    {
        // Only the three components are disabled; the GameObject stays active.
        img_bg.enabled = false;
        img_attr.enabled = false;
        txt_value.enabled = false;
    }

    public void SetAttr(string value)
    {
        img_bg.enabled = true;
        img_attr.enabled = true;
        txt_value.enabled = true;
        txt_value.text = value;
    }

    public Sprite GetSprite
    {
        // Returns the Img_fumoshuxing sprite as it is currently set.
        get { return img_attr.sprite; }
    }


}
