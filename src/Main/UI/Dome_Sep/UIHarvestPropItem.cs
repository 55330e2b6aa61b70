/*
 * Wraps one prop cell of the harvest list: the constructor finds the icon, quality frame,
 * selection mark, count text and click button under the given transform and hides the selection
 * mark, and the setters only push a texture, a quality sprite or a stack count into those parts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using ComponentEngine;


public class UIHarvestPropItem : UIBaseItem
{
    RawImage rimag_icon;
    Image selected_flag;
    Image quality_flag;

    Text txt_number;
    Button btn_click;

    public UIHarvestPropItem(IGUI gui, Transform trans)
        : base(gui, trans)
    {
        rimag_icon = GameTools.GetComponent<RawImage>(trans, "RImg_icon");
        quality_flag = GameTools.GetComponent<Image>(trans, "Img_quality_flag");
        selected_flag = GameTools.GetComponent<Image>(trans, "Img_selected_flag");
		txt_number = GameTools.GetComponent<Text>(trans, "Txt_number");
        btn_click = GameTools.GetComponent<Button>(trans, "Btn_click");

        selected_flag.enabled = false;
    }

    public void SetQualityIcon(Sprite sprite)
    {
        quality_flag.sprite = sprite;
    }

    public void SetIcon(Texture2D tex)
    {
        rimag_icon.texture = tex;
    }

    public void SetNumber(int value)
    {
        txt_number.text = value.ToString();
    }
}
