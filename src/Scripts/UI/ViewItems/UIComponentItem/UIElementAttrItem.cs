/*
 * Shows one element row: an attack sprite and value and a defense sprite and value, filled by
 * InitAttr; Free destroys the row's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 元素属性冲突抗性获取，包括角色抗性，武器抗性
/// </summary>
public class UIElementAttrItem : UIBaseItem
{
    private Image img_defense;
    private Image img_attack;
    private Text txt_attack_value;
    private Text txt_defense_value;

    public UIElementAttrItem(IGUI gui,Transform trans) : base(gui, trans)
    {
        img_attack = trans.GetComponent<Image>("Img_gongji");
        img_defense = trans.GetComponent<Image>("Img_fangyu");
        txt_attack_value = trans.GetComponent<Text>("Txt_gongjizhi");
        txt_defense_value = trans.GetComponent<Text>("Txt_fangyuzhi");
    }

    public void InitAttr(Sprite attack, Sprite defense ,int attack_value ,int defense_value)
    {
        img_attack.sprite = attack;
        img_defense.sprite = defense;
        // Values are shown as plain integer text, so -5 appears as "-5".
        txt_attack_value.text = attack_value.ToString();
        txt_defense_value.text = defense_value.ToString();
    }

    public override void Free()
    {
        // Destroys the object without detaching it from its parent first.
        GameObject.Destroy(gameObject);
    }


}
