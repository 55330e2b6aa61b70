/*
 * Fills a unit's stat panel: the constructor finds every text field and the icon by child name and
 * sets the translated labels. InitAttr sends all combat values from a CombatPartComponent through
 * SetAttr, and ModifyHp updates only the health pair. SetAttr sends each attribute type to its own
 * field. Health and attack are shown as pairs, so both halves are kept in int fields and the
 * combined text is rebuilt whenever either half changes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 怪物属性信息
/// </summary>
public class UIUnitAttrItem : UIBaseItem
{
    Text txt_attack_value;
    Text txt_defense_value;
    Text txt_attack_attr_value;
    Text txt_hp_value;

    Text txt_attack_name;
    Text txt_defense_name;
    Text txt_weakness_name;
    Text txt_hp_name;

    Text txt_attack_meta_value;
    Text txt_attack_wood_value;
    Text txt_attack_airr_value;
    Text txt_attack_fire_value;
    Text txt_attack_soil_value;

    Text txt_defense_meta_value;
    Text txt_defense_wood_value;
    Text txt_defense_airr_value;
    Text txt_defense_fire_value;
    Text txt_defense_soil_value;

    Text txt_weakness_value;
    Text txt_name_value;

    Image imag_weakness;

    /// <summary>
    /// Cached so that setting one end of the range redraws "min-max". Until both are set, the other
    /// end shows its previous value, 0 at first; for example, min 5 alone shows "5-0", and then max
    /// 9 shows "5-9".
    /// </summary>
    int iMinAttack;
    int iMaxAttack;

    /// <summary>
    /// Same pairing for "current/max" health. ModifyHp sets the current value first, so the text
    /// briefly uses the old maximum before the second call corrects it.
    /// </summary>
    int iCurrHp;
    int iMaxHp;

    /// <summary>
    /// The base item is given null in place of a parent window.
    /// </summary>
    public UIUnitAttrItem(Transform trans, bool fightInfo = false)
        : base(null, trans)
    {
        txt_hp_name = GameTools.GetComponent<Text>(trans, "Txt_shengming");
        txt_hp_name.text = S._("生命:");

        txt_attack_name = GameTools.GetComponent<Text>(trans, "Txt_gongji");
        txt_attack_name.text = S._("攻击:");

        txt_defense_name = GameTools.GetComponent<Text>(trans, "Txt_fangyu");
        txt_defense_name.text = S._("防御:");

        txt_weakness_name = GameTools.GetComponent<Text>(trans, "Txt_ruodian");
        txt_weakness_name.text = S._("弱点:");
        
        txt_hp_value = GameTools.GetComponent<Text>(trans, "Txt_shengmingzhi");
        txt_name_value = GameTools.GetComponent<Text>(trans, "Txt_guaiwumingcheng");
        txt_attack_value = GameTools.GetComponent<Text>(trans, "Txt_gongjizhi");
        txt_defense_value = GameTools.GetComponent<Text>(trans, "Txt_fangyuzhi");
        txt_attack_attr_value = GameTools.GetComponent<Text>(trans, "Txt_gongsu");

        txt_attack_meta_value = GameTools.GetComponent<Text>(trans, "Txt_jingongjizhi");
        txt_attack_wood_value = GameTools.GetComponent<Text>(trans, "Txt_mugongjizhi");
        txt_attack_airr_value = GameTools.GetComponent<Text>(trans, "Txt_shuigongjizhi");
        txt_attack_fire_value = GameTools.GetComponent<Text>(trans, "Txt_huogongjizhi");
        txt_attack_soil_value = GameTools.GetComponent<Text>(trans, "Txt_tugongjizhi");

        txt_defense_meta_value = GameTools.GetComponent<Text>(trans, "Txt_jinfangyuzhi");
        txt_defense_wood_value = GameTools.GetComponent<Text>(trans, "Txt_mufangyuzhi");
        txt_defense_airr_value = GameTools.GetComponent<Text>(trans, "Txt_shuifangyuzhi");
        txt_defense_fire_value = GameTools.GetComponent<Text>(trans, "Txt_huofangyuzhi");
        txt_defense_soil_value = GameTools.GetComponent<Text>(trans, "Txt_tufangyuzhi");

        txt_weakness_value = GameTools.GetComponent<Text>(trans, "Txt_ruodianwuzhi");
        imag_weakness = GameTools.GetComponent<Image>(trans, "Img_ruodiantubiao");
    }

    /// <summary>
    /// Updates the health text only; the other fields keep their values.
    /// </summary>
    public void ModifyHp(int hp, int max)
    {
        SetAttr(ComponentEngine.EnumAttrType.iCurrHp, hp);
        SetAttr(ComponentEngine.EnumAttrType.iMaxHp, max);
    }

    public void InitAttr(string name, ComponentEngine.CombatPartComponent fightAttr)
    {
        txt_name_value.text = name;
        // The current and max values for health and attack are set one after the other, so each
        // pair's text is right once both calls have run.
        SetAttr(ComponentEngine.EnumAttrType.iCurrHp, fightAttr.iCurrHp);
        SetAttr(ComponentEngine.EnumAttrType.iMaxHp, fightAttr.iMaxHp);
        SetAttr(ComponentEngine.EnumAttrType.iMinAttack, fightAttr.iMinAttack);
        SetAttr(ComponentEngine.EnumAttrType.iMaxAttack, fightAttr.iMaxAttack);
        SetAttr(ComponentEngine.EnumAttrType.fAttackInterval, fightAttr.fAttackInterval);
        SetAttr(ComponentEngine.EnumAttrType.iDefense, fightAttr.iDefense);

        SetAttr(ComponentEngine.EnumAttrType.iMetallicityAttack, fightAttr.iMetallicityAttack);
        SetAttr(ComponentEngine.EnumAttrType.iWoodAttack, fightAttr.iWoodAttack);
        SetAttr(ComponentEngine.EnumAttrType.iAirresAttack, fightAttr.iAirresAttack);
        SetAttr(ComponentEngine.EnumAttrType.iFireAttack, fightAttr.iFireAttack);
        SetAttr(ComponentEngine.EnumAttrType.iSoilAttack, fightAttr.iSoilAttack);

        SetAttr(ComponentEngine.EnumAttrType.iMetallicityDefense, fightAttr.iMetallicityDefense);
        SetAttr(ComponentEngine.EnumAttrType.iWoodDefense, fightAttr.iWoodDefense);
        SetAttr(ComponentEngine.EnumAttrType.iAirresDefense, fightAttr.iAirresDefense);
        SetAttr(ComponentEngine.EnumAttrType.iFireDefense, fightAttr.iFireDefense);
        SetAttr(ComponentEngine.EnumAttrType.iSoilDefense, fightAttr.iSoilDefense);

        // iWeakness is set last; its case either shows "--" text or a sprite from
        // CommonTexture.WeaknessIcon.
        SetAttr(ComponentEngine.EnumAttrType.iWeakness, fightAttr.iWeakness); 
    }

    private void SetAttr(ComponentEngine.EnumAttrType attrType, int value)
    {
        // Attribute types without a case here are ignored.
        switch (attrType)
        {
            case ComponentEngine.EnumAttrType.iWeakness:
            // Zero or below shows "--" and hides the icon. A positive value picks icon value-1,
            // clamped to the array. For example, 1 gives icon 0, and with 5 icons a value of 9
            // gives clamp(8, 0, 4) = 4.
            if (value <= 0)
            {
                txt_weakness_value.enabled = true;
                txt_weakness_value.text = "--";
                imag_weakness.enabled = false;
            }
            else
            {
                value = Mathf.Clamp(value - 1, 0, CommonTexture.WeaknessIcon.Length - 1);
                txt_weakness_value.enabled = false;
                imag_weakness.enabled = true;
                imag_weakness.sprite = CommonTexture.WeaknessIcon[value];
            }
            break;
            case ComponentEngine.EnumAttrType.iCurrHp:
            iCurrHp = value;
            txt_hp_value.text = string.Format("{0}/{1}", iCurrHp, iMaxHp);
            break;
            case ComponentEngine.EnumAttrType.iMaxHp:
            iMaxHp = value;
            txt_hp_value.text = string.Format("{0}/{1}", iCurrHp, iMaxHp);
            break;
            case ComponentEngine.EnumAttrType.iMinAttack:
            iMinAttack = value;
            txt_attack_value.text = string.Format("{0}-{1}", iMinAttack, iMaxAttack);
            break;
            case ComponentEngine.EnumAttrType.iMaxAttack:
            iMaxAttack = value;
            txt_attack_value.text =  string.Format("{0}-{1}", iMinAttack, iMaxAttack);
            break;
            case ComponentEngine.EnumAttrType.fAttackInterval:
            // Clamped to 0..2 before indexing Attr.StringAttackInter, so 3 shows entry 2 and -1
            // shows entry 0.
            value = Mathf.Clamp(value, 0, 2);
            txt_attack_attr_value.text = string.Format("{0}", Attr.StringAttackInter[value]);
            break;
            case ComponentEngine.EnumAttrType.iDefense:
            txt_defense_value.text = string.Format("{0}", value);
            break;
            // The elemental attack and defense values are shown as plain numbers.
            case ComponentEngine.EnumAttrType.iMetallicityAttack:
            txt_attack_meta_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iMetallicityDefense:
            txt_defense_meta_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iWoodAttack:
            txt_attack_wood_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iWoodDefense:
            txt_defense_wood_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iAirresAttack:
            txt_attack_airr_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iAirresDefense:
            txt_defense_airr_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iFireAttack:
            txt_attack_fire_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iFireDefense:
            txt_defense_fire_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iSoilAttack:
            txt_attack_soil_value.text = value.ToString();
            break;
            case ComponentEngine.EnumAttrType.iSoilDefense:
            txt_defense_soil_value.text = value.ToString();
            break;
        }
    }
}
