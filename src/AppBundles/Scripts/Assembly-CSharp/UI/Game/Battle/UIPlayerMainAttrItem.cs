/*
 * Keeps the HP, energy, experience and gold widgets of the attribute panel current. Experience and
 * gold update by themselves through PlayerManager.expChangeDelegate and Record.onMoneyChanged,
 * both subscribed in the constructor; HP and energy follow the combat component only after
 * InitAttr subscribes to its change event. Free removes these handlers and must be called before
 * the item is dropped.
 */
using UnityEngine.UI;
using UnityEngine;
using ComponentEngine;

public class UIPlayerMainAttrItem : UIBaseItem
{
    private Text txt_hp, txt_energy, txt_exp, txt_gold;
    private Image imag_hp, imag_energy, imag_exp;
    private Toggle btn_exp;
    /// <summary>
    /// Level, iCurrExp and iUpdateExp cache the last experience values so the toggle handler can
    /// redraw the text without waiting for a new event.
    /// </summary>
    private int Level;
    private int iCurrExp;
    private int iUpdateExp;

    public UIPlayerMainAttrItem(IGUI gui, Transform trans) : base(gui, trans)
    {
        txt_hp = GameTools.GetComponent<Text>(trans, "Txt_xueliangshuzhi");
        txt_energy = GameTools.GetComponent<Text>(trans, "Txt_mofashuzhi");
        txt_exp = GameTools.GetComponent<Text>(trans, "Txt_jingyanshuzhi");
        txt_gold = GameTools.GetComponent<Text>(trans, "Txt_jinbishuzhi");

        imag_hp = GameTools.GetComponent<Image>(trans, "Img_xuetiao");
        imag_energy = GameTools.GetComponent<Image>(trans, "Img_mofatiao");
        imag_exp = GameTools.GetComponent<Image>(trans, "Img_jingyantiao");

        PlayerManager.expChangeDelegate += ModifyExp;
        Record.onMoneyChanged += ModifyGold;

        btn_exp = txt_exp.gameObject.GetComponentInChildren<Toggle>();
        // The toggle swaps the experience text between "Lv.N" when on and "current/next" when off;
        // an iUpdateExp of -1 shows the fixed S._ text instead of numbers.
        btn_exp.onValueChanged.AddListener((ok) =>
        {
            if (!ok)
            {
                if (iUpdateExp == -1)
                {
                    txt_exp.text = S._("已满级");
                }
                else
                {
                    txt_exp.text = string.Format("{0}/{1}", iCurrExp, iUpdateExp);
                }
            }
            else
            {
                txt_exp.text = string.Format("Lv.{0}", Level);
            }
        });
    }

    public void InitAttr(CombatPartComponent fightAttr)
    {
        ModifyAttr(fightAttr);
        fightAttr.CombatAttrChangeDelegate += UnitCombatAttrChangeDelegate;
    }

    public void ModifyAttr(CombatPartComponent fightAttr)
    {
        ModifyHp(fightAttr.iCurrHp, fightAttr.iMaxHp);
        ModifyEnergy(fightAttr.iCurrEnergy, fightAttr.iMaxEnergy);
        ModifyExp(PlayerManager.currPlayer.CurExperience, PlayerManager.currPlayer.UpdateExperience, PlayerManager.currPlayer.Level);
        ModifyGold(PlayerManager.currRecord.Gold, PlayerManager.currRecord.Diamond);
    }

    /// <summary>
    /// One handler serves both bars: for energy types the currhp and maxhp arguments carry current
    /// and maximum energy.
    /// </summary>
    void UnitCombatAttrChangeDelegate(DomeUnitCore unit, EnumAttrType type, int currhp, int maxhp)
    {
        switch (type)
        {
            case EnumAttrType.iCurrHp:
            case EnumAttrType.iMaxHp:
                ModifyHp(currhp, maxhp);
                break;
            case EnumAttrType.iCurEnergy:
            case EnumAttrType.iMaxEnergy:
                ModifyEnergy(currhp, maxhp);
                break;
        }
    }

    /// <summary>
    /// Fills the bar as curr/max, e.g. 30 of 120 gives 0.25; a max of 0 leaves the fill unchanged,
    /// so a zero maximum never yields a NaN or infinite fill.
    /// </summary>
    private void ModifyExp(int curr, int max, int level)
    {
        iCurrExp = curr;
        iUpdateExp = max;
        Level = level;

        if (!btn_exp.isOn)
        {
            if (max == -1)
            {
                txt_exp.text = S._("已满级");
            }
            else
            {
                txt_exp.text = string.Format("{0}/{1}", curr, max);
            }
        }
        else
        {
            txt_exp.text = string.Format("Lv.{0}", level);
        }

        if (max != 0)
        {
            imag_exp.fillAmount = (float)curr / max;
        }
    }

    /// <summary>
    /// The color argument lets ShowAttrChange tint the whole "current/max" text, while other
    /// callers get white; unlike ModifyEnergy, missing widgets are skipped.
    /// </summary>
    public void ModifyHp(int curr, int max, string color = "white")
    {
        if (txt_hp != null)
        {
            txt_hp.text = string.Format("<color={0}>{1}/{2}</color>", color, curr, max);
        }

        if (max != 0 && imag_hp != null)
        {
            imag_hp.fillAmount = (float)curr / max;
        }
    }

    public void ModifyEnergy(int curr, int max, string color = "white")
    {
        txt_energy.text = string.Format("<color={0}>{1}/{2}</color>", color, curr, max);
        if (max != 0)
        {
            imag_energy.fillAmount = (float)curr / max;
        }
    }

    /// <summary>
    /// Only gold is shown; the diamond argument is needed to match Record.onMoneyChanged and is
    /// ignored.
    /// </summary>
    void ModifyGold(int gold, int diamond)
    {
        txt_gold.text = string.Format("{0}", gold);
    }

    /// <summary>
    /// The combat handler is removed from PlayerManager.currPlayerFightAttr, so this only detaches
    /// it when that is the component that was passed to InitAttr.
    /// </summary>
    public override void Free()
    {
        if (PlayerManager.currPlayerFightAttr != null)
        {
            PlayerManager.currPlayerFightAttr.CombatAttrChangeDelegate -= UnitCombatAttrChangeDelegate;
        }
        PlayerManager.expChangeDelegate -= ModifyExp;
        Record.onMoneyChanged -= ModifyGold;
    }

}
