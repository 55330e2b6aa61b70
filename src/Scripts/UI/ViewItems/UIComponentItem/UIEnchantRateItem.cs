/*
 * Drives one enchant rate cell that can be shown or hidden, resized in width, moved along x, and
 * given a value text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 附魔概率公式组件
/// </summary>
public class UIEnchantRateItem : UIBaseItem
{
    private Image img_bg;
    private Text txt_value;
    public UIEnchantRateItem(Transform trans) : base(null,trans)
    {
        img_bg = trans.GetComponent<Image>();
        txt_value = trans.GetComponent<Text>("Txt_value");
    }

    //设置为不可用显示
    public void Nonuse()
    {
        // Deactivates the whole GameObject, including its children, until Active runs.
        trans.gameObject.SetActive(false);
    }

    /// <summary>
    /// 设置可用显示
    /// </summary>
    public void Active()
    {
        trans.gameObject.SetActive(true);
    }

    /// <summary>
    /// 设置宽度
    /// </summary>
    public void SetWidth(float width)
    {
        // Changes only the width; the height in sizeDelta stays as it is.
        rectTrans.sizeDelta = new Vector2(width, rectTrans.sizeDelta.y);
    }

    /// <summary>
    /// 设置属性
    /// </summary>
    public void SetAttr(string value)
    {
        txt_value.text = value;
    }

    /// <summary>
    /// 设置X值
    /// </summary>
    public void SetX(float x)
    {
        // Sets the local x and keeps the local y and z as they are.
        trans.localPosition = new Vector3(x, trans.localPosition.y, trans.localPosition.z);
    }
}
