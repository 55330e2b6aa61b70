/*
 * Drives a chapter entry: a Txt_name label, a Btn_lock child shown when the chapter is locked, and
 * the root object's Button for clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIChapterItem : UIBaseItem
{
    private Text txt_name;
    private Button btn_lock;
    private Button btn_click;

    public UIChapterItem(IGUI gui, Transform trans) : base(gui, trans)
    {
        txt_name = trans.GetComponent<Text>("Txt_name");
        btn_lock = trans.GetComponent<Button>("Btn_lock");
        btn_click = gameObject.GetComponent<Button>();
    }

    public void SetTxt(string name)
    {
        txt_name.text = name;
    }

    public bool Enable
    {
        set
        {
            // True hides the Btn_lock object and false shows it.
            if(value)
                btn_lock.gameObject.SetActive(false);
            else
                btn_lock.gameObject.SetActive(true);
        }
    }

    public void AddOnClickListen(UnityAction a)
    {
        // Listeners are added, never replaced, so each call adds another handler.
        btn_click.onClick.AddListener(a);
    }

}
