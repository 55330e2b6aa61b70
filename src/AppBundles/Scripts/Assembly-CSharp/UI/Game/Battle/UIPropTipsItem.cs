/*
 * Animates one item-pickup tip that slides in from the left, pauses, and slides back out. SetAttr
 * fills the icon, quality frame, name and main attributes and parks the panel one width left of x
 * = 0. StartMove supplies the speeds and enables the per-frame Action state machine, which runs
 * EEnter, EStay and EExit and then tells the owning GetPropTipsGUI to show the next tip.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIPropTipsItem : UIBaseItem
{

    private RawImage Tex;
    private Image img_quatility_bg;
    private Text txt_name;
    private Image img_icon;

    private string strIcon;
    private float fEnterSpeed;
    private float fLeaveSpeed;
    private float fEnterTime = 0.4f;
    /// <summary>
    /// Seconds the tip rests at the center after entering, measured from fStartTime.
    /// </summary>
    private float fStopTime = 1.5f;
    private float fCenterX;
    private bool isStart;
    private Vector2 currPos;
    private float fStartTime;
    private UILayoutGroup mainAttrLayout;

    private EStatus status;

    public UIPropTipsItem(IGUI gui, Transform trans) : base(gui, trans)
    {
        Tex = GameTools.GetComponent<RawImage>(trans, "RImg_wupintubiao");
        img_quatility_bg = GameTools.GetComponent<Image>(trans, "Img_quality");
        img_icon = GameTools.GetComponent<Image>(trans, "Img_icon");
        txt_name = GameTools.GetComponent<Text>(trans, "Txt_wupinmingcheng");
        mainAttrLayout = GameTools.GetComponent<UILayoutGroup>(trans, "Txt_main_attr");

        status = EStatus.ENone;
    }


    public void SetAttr(PropTip props)
    {
        // Template ids below 4 index CommonTexture.EconomicIcon directly and use quality sprite 2;
        // they load no icon, so strIcon is cleared and Free releases nothing.
        if (props.iTempleteId < 4)
        {
            img_quatility_bg.sprite = CommonTexture.QualityIcon[2];
            strIcon = null;
            Tex.enabled = false;
            img_icon.sprite = CommonTexture.EconomicIcon[props.iTempleteId];
        }
        else
        {

            img_icon.enabled = false;
            strIcon = props.strIcon;
            // The loaded icon's name is kept in strIcon so Free can hand it back through
            // Resource.FreeIcon.
            Tex.texture = Resource.GetIcon(strIcon,60,60,false,false);
            img_quatility_bg.sprite = CommonTexture.QualityIcon[props.Quality];
        }

        txt_name.text = string.Format("{0}", props.strName);

        currPos = rectTrans.anchoredPosition;
        // Starts the tip one full width left of x = 0; fCenterX of 0 is where the entering slide
        // stops.
        currPos.x = -rectTrans.rect.width;
        rectTrans.anchoredPosition = currPos;
        fStartTime = Time.time;
        fCenterX = 0;
        status = EStatus.EEnter;
        if (props.mainAttr != null)
        {
            UIPropsInfoItem.GeneralMainAttr(mainAttrLayout, props.mainAttr, TextAnchor.MiddleCenter, 16, 20f, false);
        }
    }

    public void StartMove(float enterSpeed, float exitSpeed)
    {
        isStart = true;
        fEnterSpeed = enterSpeed;
        fLeaveSpeed = exitSpeed;
    }

    /// <summary>
    /// Speeds are in units per second through Time.deltaTime: with a width of 300 and an enter
    /// speed of 600 the tip reaches 0 in 0.5 s, then rests for 1.5 s. Nothing moves until StartMove
    /// has been called.
    /// </summary>
    public override void Action()
    {
        if (!isStart)
        {
            return;
        }

        switch (status)
        {
            case EStatus.EEnter:
                if (currPos.x < fCenterX)
                {
                    currPos.x += Time.deltaTime * fEnterSpeed;
                    // Clamps an overshoot so the tip stops exactly at fCenterX; the switch to
                    // EStay happens on the following frame.
                    if (currPos.x >= fCenterX)
                    {
                        currPos.x = fCenterX;
                    }
                    rectTrans.anchoredPosition = currPos;
                }
                else
                {
                    status = EStatus.EStay;
                    fStartTime = Time.time;
                }
                break;
            case EStatus.EExit:
                currPos.x -= Time.deltaTime * fLeaveSpeed;
                rectTrans.anchoredPosition = currPos;
                // Once the tip is a full width past the left edge, the owner is asked for the next
                // tip and the state drops to ENone, so later frames do nothing.
                if (currPos.x <= -rectTrans.rect.width)
                {
                    ((GetPropTipsGUI)uiLayout).CheckTheNext();
                    status = EStatus.ENone;
                }
                break;
            case EStatus.EStay:
                if (Time.time - fStartTime > fStopTime)
                {
                    status = EStatus.EExit;
                    fStartTime = Time.time;
                }
                break;
        }
    }

    public override void Free()
    {
        if (strIcon != null)
        {
            Resource.FreeIcon(strIcon);
        }
        // Destroys the tip's GameObject, so the item cannot be used again after Free.
        Object.Destroy(gameObject);
    }

    public enum EStatus
    {
        ENone,
        EEnter,
        EStay,
        EExit
    }

    public class PropTip
    {
        public string strName;
        public string strIcon;
        public int iTempleteId;
        public int Quality;
        public int iCurrStack;
        public string strDes;
        public Attr[] mainAttr;
        public Texture2D tex;

        public PropTip(Props prop)
        {
            strName = prop.strName;
            strIcon = prop.strIcon;
            iTempleteId = prop.iTempleteId;
            Quality = prop.Quality;
            iCurrStack = prop.iCurrStack;
            strDes = prop.strDes;

            // Copies each main attribute into a new Attr array so the tip keeps its own entries; a
            // null source leaves mainAttr null, which SetAttr skips.
            if (prop.mainAttr != null)
            {
                mainAttr = new Attr[prop.mainAttr.Length];
                for (int i = 0; i < mainAttr.Length; i++)
                {
                    mainAttr[i] = new Attr(prop.mainAttr[i].Type, prop.mainAttr[i].iValue);
                }
            }
        }
    }
}
