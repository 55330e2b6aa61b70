/*
 * Represents one store slot that can hold a ware or sit empty. Nonuse hides every part of the slot
 * and Active shows them again with the selection mark off, leaving the new-flag untouched; the
 * setters fill the icon, quality frame, price, currency sprite and count. SetSelected has two
 * modes: a plain selection toggles only the selection mark, while a sell selection toggles the
 * mark and the currency icon together. Free detaches and destroys the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using ComponentEngine;

public class UINpcStorePropItem : UIBaseItem
{
    RawImage rimag_icon;
    Image imag_new_flag;
    Image money_flag;
    Image selected_flag;
    Image quality_flag;

    Text txt_number;
    Text txt_money;
    Button btn_click;
    public Wares wares;
    public UINpcStorePropItem(IGUI gui, Transform trans)
        : base(gui, trans)
    {
        rimag_icon = GameTools.GetComponent<RawImage>(trans, "RImg_icon");
        quality_flag = GameTools.GetComponent<Image>(trans, "Img_quality_bg"); 
        selected_flag = GameTools.GetComponent<Image>(trans, "Img_selected_flag");
        imag_new_flag = GameTools.GetComponent<Image>(trans, "Img_flag");
        money_flag = GameTools.GetComponent<Image>(trans, "Img_jinbi");
        txt_number = GameTools.GetComponent<Text>(trans, "Txt_number");
        txt_money = GameTools.GetComponent<Text>(trans, "Txt_jiage");
        btn_click = GameTools.GetComponent<Button>(trans, "Btn_click");
        // With to_sell false only the selection mark is hidden; the currency icon keeps its prefab
        // state.
        SetSelected(false, false);
    }

    public void Nonuse()
    {
        rimag_icon.gameObject.SetActive(false);
        imag_new_flag.gameObject.SetActive(false);
        money_flag.gameObject.SetActive(false);
        selected_flag.gameObject.SetActive(false);
        quality_flag.gameObject.SetActive(false);
        txt_number.gameObject.SetActive(false);
        btn_click.gameObject.SetActive(false);
        txt_money.gameObject.SetActive(false);

    }

    /// <summary>
    /// The new-flag is not shown here, so after Nonuse it stays hidden.
    /// </summary>
    public void Active()
    {
        rimag_icon.gameObject.SetActive(true);
        money_flag.gameObject.SetActive(true);
        selected_flag.gameObject.SetActive(false);
        quality_flag.gameObject.SetActive(true);
        txt_number.gameObject.SetActive(true);
        btn_click.gameObject.SetActive(true);
        txt_money.gameObject.SetActive(true);
    }

    public void SetQualityIcon(Sprite sprite)
    {
        quality_flag.sprite = sprite;
    }

    public void SetPrice(int value)
    {
        txt_money.text = value.ToString();
    }

    public void SetIcon(Texture2D tex)
    {
        rimag_icon.texture = tex;
    }

    /// <summary>
    /// flag indexes CommonTexture.EconomicIcon to pick the currency sprite.
    /// </summary>
    public void SetSellFlag(int flag)
    {
        money_flag.sprite = CommonTexture.EconomicIcon[flag];
    }

    /// <summary>
    /// Returns null when no texture is set, otherwise the texture cast to Texture2D as SetIcon
    /// stores it.
    /// </summary>
    public Texture2D GetIcon()
    {
        if (rimag_icon.texture == null)
            return null;
        return (Texture2D)rimag_icon.texture;
    }

    public void SetNumber(string value)
    {
        txt_number.text = value;
    }

    /// <summary>
    /// Replaces earlier listeners, so each click runs only the latest action.
    /// </summary>
    public void AddOnClickListen(UnityEngine.Events.UnityAction action)
    {
        btn_click.onClick.RemoveAllListeners();
        btn_click.onClick.AddListener(action);
    }

    /// <summary>
    /// True only while both the selection mark and the currency icon are active.
    /// </summary>
    public bool IsSelectedToSell
    {
        get { return selected_flag.gameObject.activeSelf && money_flag.gameObject.activeSelf; }
    }
    public void SetSelected(bool ok,bool to_sell = false)
    {
        // Sell mode shows or hides the selection mark and currency icon together and returns
        // without the plain branch.
        if(to_sell)
        {
            if(ok)
            {
                selected_flag.gameObject.SetActive(true);
                money_flag.gameObject.SetActive(true);
            }
            else
            {
                selected_flag.gameObject.SetActive(false);
                money_flag.gameObject.SetActive(false);
            }
            return;
        }
        
        if (ok)
        {
            selected_flag.gameObject.SetActive(true);
        }
        else
        {
            selected_flag.gameObject.SetActive(false);
        }
    }

    
    public override void Free()
    {
        // Detaching first takes the slot out of its parent immediately, since Unity destroys the
        // object only at the end of the frame.
        trans.SetParent(null);
        GameObject.Destroy(this.gameObject);
    }
}
