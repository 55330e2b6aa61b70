/*
 * Drives one attribute row: a Txt_attr text with alignment, font size and minimum row height set
 * at construction, plus an optional Img_suoding image that InitAttr can place just after the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAttrItem : UIBaseItem
{
    private Text txt_value;
    private Image imag_lock;
    private int iMinAttack;
    private int iMaxAttack;
    private LayoutElement layoutElement;

    public UIAttrItem(Transform trans, TextAnchor alignmet= TextAnchor.MiddleLeft, int fontsize = 18, float min_height = 30)
        : base(null, trans)
    {
        layoutElement = this.trans.GetComponent<LayoutElement>();
        layoutElement.minHeight = min_height;
        txt_value = this.trans.GetComponent<Text>("Txt_attr");
        imag_lock = this.trans.GetComponent<Image>("Img_suoding");
        // Starts hidden; only InitAttr with lock_attr true shows it, and a later call with false
        // does not hide it again.
        imag_lock.enabled = false;
        txt_value.alignment = alignmet;
        txt_value.fontSize = fontsize;
    }

    public void InitAttr(string name, bool lock_attr = false)
    {
        txt_value.text = name;
        if (lock_attr)
        {
            imag_lock.enabled = true;
            // Puts the image right after the rendered text: with text x 0, rect.x -100,
            // preferredWidth 80 and image width 20, the image x is 0.
            imag_lock.rectTransform.localPosition = new Vector3(txt_value.rectTransform.localPosition.x + txt_value.preferredWidth + txt_value.rectTransform.rect.x
                + imag_lock.rectTransform.rect.width, imag_lock.rectTransform.localPosition.y, imag_lock.rectTransform.localPosition.z);
        }
    }

    public void AddOutLine()
    {
        // Adds a new Outline on each call, so calling twice stacks two outlines.
        txt_value.gameObject.AddComponent<Outline>();
    }

    public void SetTextColor(Color color)
    {
        txt_value.color = color;
    }

}
