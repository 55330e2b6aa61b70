/*
 * Shows a floating battle prompt that drifts away from a point and then reports itself finished.
 * One of the three InitAttr overloads must run first: combat messages build a row of digit
 * textures, normal messages fill a text line, and money messages list diamond, gold and experience
 * entries. Each overload hides the other containers, picks which RectTransform moves, and sets the
 * start position, offsets and duration. Action is then called repeatedly and tweens that
 * RectTransform until the duration passes, after which IsDone becomes true and Free removes the
 * object.
 */
using System;
using ComponentEngine;
using UnityEngine;
using UnityEngine.UI;

public class UIBattlePromptItem : UIBaseItem
{
    private UILayoutGroup combatLayoutGroup;
    private UILayoutGroup moneyLayoutGroup;
    private RectTransform moveRectTrans;

    /// <summary>
    /// Time.time when the current prompt began; -1 marks a finished prompt so Action stops moving
    /// it.
    /// </summary>
    private float fStartTime;
    public bool IsDone;

    /// <summary>
    /// Drift bounds in UI units; the int overload of Random.Range excludes its upper bound, so a
    /// left drift gets 40 to 79 on X and 30 to 59 on Y.
    /// </summary>
    private const int MAX_X = 80;
    private const int MAX_Y = 60;
    private const int MIN_X = 40;
    private const int MIN_Y = 30;
    /// <summary>
    /// Every tween runs over CURVE_TIME, but combat prompts end after DELAY_TIME, so their curves
    /// are only 70% through when IsDone is set.
    /// </summary>
    private const float CURVE_TIME = 1.0f;
    private const float DELAY_TIME = 0.7f;
    private float per;
    private float fChangeX;
    private float fChangeY;
    private float fStartX;
    private float fStartY;
    private float fCurrX;
    private float fCurrY;

    private Text txt_content;
    private EMsgType msgType;
    private float fDuration;

    private Transform combatPromptTrans;
    private Transform normalPromptTrans;
    private Transform moneyPromptTrans;

    public UIBattlePromptItem(Transform trans,bool fightInfo = false)
        : base(null, trans)
    {
        combatPromptTrans = this.trans.GetComponent<Transform>("NumberList");
        normalPromptTrans = this.trans.GetComponent<Transform>("Txt_tip");
        moneyPromptTrans = this.trans.GetComponent<Transform>("MoneyList");
        combatLayoutGroup = combatPromptTrans.GetComponent<UILayoutGroup>();
        moneyLayoutGroup = moneyPromptTrans.GetComponent<UILayoutGroup>();
        // The three containers are found by child name; moveRectTrans starts as the combat number
        // row, and the normal and money overloads point it elsewhere.
        moveRectTrans = combatLayoutGroup.gameObject.GetComponent<RectTransform>();
        txt_content = trans.GetComponentInChildren<Text>();
    }

    public void InitAttr(RectTransform parent,Vector2 point,CombatPromptMsg msg, EDriections driection)
    {
        msgType = EMsgType.ECombat;

        Texture2D[] normalTexture = CommonTexture.NumberStyleODamage;
        // Picks the digit style: a message that is not a hurt always rises straight up, and
        // iSkillType -1 selects the energy style; for hurts, crit wins over iSkillType 1, which
        // wins over a player attacker, and anything else keeps the default style.
        if (!msg.isHurt)
        {
            driection = EDriections.ETop;
            normalTexture = msg.iSkillType == -1 ? CommonTexture.NumberStyleCureEnergy : CommonTexture.NumberStyleCure;
        }
        else if (msg.isCrit)
        {
            normalTexture = CommonTexture.NumberStyleCritDamage;
        }
        else if (msg.iSkillType == 1)
        {
            normalTexture = CommonTexture.NumberStyleAttrDamage;
        }
        else if (msg.attackerType == EUnitType.EPlayer)
        {
            normalTexture = CommonTexture.NumberStyleDamage;
        }
        int number = 0;


        trans.SetParent(parent, false);
        float iWidth = 0;
        // Every digit is sized from the 0 texture, and each character of msg.value is parsed as
        // one digit to index the style array, so the value must contain only decimal digits or
        // int.Parse throws.
        float width = normalTexture[0].width;
        float height = normalTexture[0].height;
        for (int i = 0; i < msg.value.Length; i++)
        {
            number = int.Parse(msg.value.Substring(i, 1));
            GameObject obj = combatLayoutGroup.AddItem(width, height);
            obj.GetComponent<RawImage>().texture = normalTexture[number];
            iWidth += width;
        }
     
        // Centres the row on the point: for "125" with 20-wide digits, iWidth is 60 and x moves
        // left by 30.
        point.x -= iWidth * 0.5f;
        moveRectTrans.localPosition = point;
        fCurrX = point.x;
        fStartX = fCurrX;
        fCurrY = point.y;
        fStartY = point.y;
        // Left drifts to positive X and right to negative X; any other direction moves only
        // vertically.
        switch (driection)
        {
            case EDriections.ELeft:
                fChangeX = UnityEngine.Random.Range(MIN_X, MAX_X);
                fChangeY = UnityEngine.Random.Range(MIN_Y, MAX_Y);
                break;
            case EDriections.ERight:
                fChangeX = UnityEngine.Random.Range(-MAX_X, -MIN_X);
                fChangeY = UnityEngine.Random.Range(MIN_Y, MAX_Y);
                break;
            default:
                fChangeX = 0;
                fChangeY = UnityEngine.Random.Range(MIN_Y, MAX_Y);
                break;
        }
        fStartTime = Time.time;
        IsDone = false;
        txt_content.gameObject.SetActive(false);
        moneyPromptTrans.gameObject.SetActive(false);
        fDuration = DELAY_TIME;
    }

    public void InitAttr(RectTransform parent, Vector2 point, NormalPromptMsg msg)
    {
        msgType = EMsgType.ENormal;
       
        txt_content.gameObject.SetActive(true);
        txt_content.text = msg.needTranslate ? S._(msg.strContent) : msg.strContent;
        txt_content.color = msg.color;

        trans.SetParent(parent, false);
        fStartTime = Time.time;
        IsDone = false;
        moneyPromptTrans.gameObject.SetActive(false);
        combatPromptTrans.gameObject.SetActive(false);
        // Movement now applies to the text itself; centring by preferredWidth happens only when
        // point.x is non-zero, so a zero x stays unshifted.
        moveRectTrans = txt_content.rectTransform;
        moveRectTrans.anchoredPosition = point;
        if (point.x != 0)
        {
            point.x -= txt_content.preferredWidth * 0.5f;
            moveRectTrans.anchoredPosition = point;
        }
        fCurrX = point.x;
        fChangeX = 0;
        fStartX = fCurrX;
        // Normal and money prompts rise 60 to 119 units over the full CURVE_TIME with no sideways
        // drift.
        fChangeY = UnityEngine.Random.Range(MAX_Y,120);
        fStartY = point.y;
        fDuration = CURVE_TIME;
    }


    public void InitAttr(RectTransform parent, Vector2 point, MoneyPromptMsg msg)
    {
        // Money prompts use the ENormal branch of Action.
        msgType = EMsgType.ENormal;
        float width = 0;
        // Entries are added in the order diamond, gold, experience, each only for a positive
        // amount, using EconomicIcon slots 1, 2 and 3; width sums their LayoutElement minimum
        // widths.
        if (msg.iDiamond > 0)
        {
            GameObject obj = moneyLayoutGroup.AddItem(-1, -1);
            obj.GetComponentInChildren<Image>().sprite = CommonTexture.EconomicIcon[1];
            obj.GetComponentInChildren<Text>().text = string.Format("x{0}",msg.iDiamond);
            width += obj.GetComponent<LayoutElement>().minWidth;
        }
        if (msg.iGold > 0)
        {
            GameObject obj = moneyLayoutGroup.AddItem(-1, -1);
            obj.GetComponentInChildren<Image>().sprite = CommonTexture.EconomicIcon[2];
            obj.GetComponentInChildren<Text>().text = string.Format("x{0}", msg.iGold);
            width += obj.GetComponent<LayoutElement>().minWidth;
        }
        if (msg.iExp > 0)
        {
            GameObject obj = moneyLayoutGroup.AddItem(-1, -1);
            obj.GetComponentInChildren<Image>().sprite = CommonTexture.EconomicIcon[3];
            obj.GetComponentInChildren<Image>().SetNativeSize();
            obj.GetComponentInChildren<Text>().text = string.Format("x{0}", msg.iExp);
            width += obj.GetComponent<LayoutElement>().minWidth;
        }
        trans.SetParent(parent, false);
        // Shifts left by a quarter of the summed width: two entries of minimum width 100 move x by
        // 50.
        point.x -= width * 0.25f;
        fCurrX = point.x;
        fStartX = fCurrX;
        fStartY = point.y;
        fChangeX = 0;
        fChangeY = UnityEngine.Random.Range(MAX_Y, 120);
        fStartTime = Time.time;
        IsDone = false;
        moveRectTrans = moneyLayoutGroup.gameObject.GetComponent<RectTransform>();
        moveRectTrans.anchoredPosition = point;
        fCurrX = point.x;
        normalPromptTrans.gameObject.SetActive(false);
        combatPromptTrans.gameObject.SetActive(false);
        fDuration = CURVE_TIME;
    }


    public override void Action()
    {
        if (fStartTime != -1)
        {
            // per is the number of seconds since the prompt started.
            per = Time.time - fStartTime;

            if (per >= fDuration)
            {
                fStartTime = -1;
                IsDone = true;
            }
            else
            {
                switch (msgType)
                {
                    case EMsgType.ECombat:
                        fCurrX = fStartX + Tween.Quint.EaseOut(per, 0, fChangeX, CURVE_TIME);
                        // Combat Y begins at fStartY plus the full offset and subtracts the
                        // back-eased value with overshoot 1.70158, while X eases out by the drift.
                        fCurrY = fStartY + fChangeY - Tween.Back.EaseInOut(per, 0, fChangeY, CURVE_TIME, 1.70158f);
                        break;
                    case EMsgType.ENormal:
                    case EMsgType.EMoney:
                        fCurrY = fStartY + Tween.Quartic.EaseOut(per, 0, fChangeY, CURVE_TIME);
                        break;
                }
               
                moveRectTrans.anchoredPosition = new Vector2(fCurrX, fCurrY);
            }
        }
    }

    public override void Free()
    {
        // Destroy takes effect later in the frame, so detaching first removes the object from its
        // parent's children immediately.
        trans.SetParent(null);
        GameObject.Destroy(gameObject);
    }

}
