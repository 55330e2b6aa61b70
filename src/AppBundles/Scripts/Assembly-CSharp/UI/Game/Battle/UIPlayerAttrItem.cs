/*
 * Shows a battle character's full attribute panel as UI text, and previews how a set of attribute
 * changes would alter it. The constructor binds every value and label Text by child object name
 * under one transform, and hands the same transform to a UIPlayerMainAttrItem, which owns the HP,
 * energy, experience and gold widgets. InitAttr or ModifyMainAttr refresh both parts from a
 * CombatPartComponent; extra gold, extra experience and luck are read from
 * PlayerManager.currPlayer instead. ShowAttrChange then overwrites single fields with colored
 * previews of current value plus delta, which stay until the next refresh rewrites them as plain
 * text. Free passes through to the main item.
 */
using UnityEngine.UI;
using UnityEngine;
using ComponentEngine;
using System.Collections.Generic;

public class UIPlayerAttrItem : UIBaseItem
{
    /// <summary>
    /// Child item built on the same transform as this one; it draws the bars and the HP, energy,
    /// experience and gold text, and holds every event subscription of this panel, so it must be
    /// freed along with it.
    /// </summary>
    private UIPlayerMainAttrItem mainAttrItem;

    /// <summary>
    /// Value fields are written as plain text by ModifyOtherAttr and with color tags by
    /// ShowAttrChange; each is bound to one named child object in the constructor.
    /// </summary>
    private Text txt_attack_value, txt_defense_value;
    private Text txt_attack_meta_value, txt_attack_wood_value, txt_attack_airr_value, txt_attack_fire_value, txt_attack_soil_value;
    private Text txt_defense_meta_value, txt_defense_wood_value, txt_defense_airr_value, txt_defense_fire_value, txt_defense_soil_value;
    private Text txt_magic_value, txt_crit_value, txt_dodge_value, txt_hp_recovery_value, txt_energy_recovery_value;
    private Text txt_extra_gold_value, txt_extra_exp_value, txt_lucky_value, txt_penetrate_value;

    /// <summary>
    /// Name labels whose text is set once at construction and never changed afterwards.
    /// </summary>
    private Text txt_crit_name,txt_dodge_name, txt_hp_recovery_name, txt_energy_recovery_name, txt_extra_gold_name, txt_extra_exp_name, txt_lucky_name, txt_penetrate_name;

    /// <summary>
    /// Every lookup is by child object name under trans, so renaming an object in the prefab means
    /// changing the matching string here.
    /// </summary>
    public UIPlayerAttrItem(IGUI gui, Transform trans) : base(gui, trans)
    {
        // The main item searches the same transform, so its children must also sit under this
        // panel's hierarchy.
        mainAttrItem = new UIPlayerMainAttrItem(gui, trans);
        txt_attack_value = GameTools.GetComponent<Text>(trans, "Txt_gongjizhi");    
        txt_defense_value = GameTools.GetComponent<Text>(trans, "Txt_fangyuzhi");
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

        txt_magic_value = GameTools.GetComponent<Text>(trans, "Txt_molizhi");
        txt_crit_value = GameTools.GetComponent<Text>(trans, "Txt_baojizhi");
        txt_dodge_value = GameTools.GetComponent<Text>(trans, "Txt_shanbizhi");
        txt_hp_recovery_value = GameTools.GetComponent<Text>(trans, "Txt_shengminghuifuzhi");
        txt_energy_recovery_value = GameTools.GetComponent<Text>(trans, "Txt_mofahuifuzhi");

        txt_extra_gold_value = GameTools.GetComponent<Text>(trans, "Txt_ewaihuangjinzhi");
        txt_extra_exp_value = GameTools.GetComponent<Text>(trans, "Txt_ewaijingyanzhi");
        txt_lucky_value = GameTools.GetComponent<Text>(trans, "Txt_xingyunzhi");
        txt_penetrate_value = GameTools.GetComponent<Text>(trans, "Txt_chuantouzhi");

        txt_crit_name = GameTools.GetComponent<Text>(trans, "Txt_baoji");
        txt_crit_name.text = S._("暴击率");

        txt_dodge_name = GameTools.GetComponent<Text>(trans, "Txt_shanbi");
        txt_dodge_name.text = S._("闪避率");

        txt_hp_recovery_name = GameTools.GetComponent<Text>(trans, "Txt_shengminghuifu");
        txt_hp_recovery_name.text = S._("生命回复");

        txt_energy_recovery_name = GameTools.GetComponent<Text>(trans, "Txt_mofahuifu");
        txt_energy_recovery_name.text = S._("魔法回复");

        txt_extra_gold_name = GameTools.GetComponent<Text>(trans, "Txt_ewaihuangjin");
        txt_extra_gold_name.text = S._("额外黄金");

        txt_extra_exp_name = GameTools.GetComponent<Text>(trans, "Txt_ewaijingyan");
        txt_extra_exp_name.text = S._("额外经验");

        txt_lucky_name = GameTools.GetComponent<Text>(trans, "Txt_xingyun");
        txt_lucky_name.text = S._("幸运");

        txt_penetrate_name = GameTools.GetComponent<Text>(trans, "Txt_chuantou");
        txt_penetrate_name.text = S._("穿透");
    }

    /// <summary>
    /// Use this for the first bind to a component: unlike ModifyMainAttr, the main item's InitAttr
    /// also subscribes to fightAttr's change event, so HP and energy keep updating on their own
    /// afterwards.
    /// </summary>
    public void InitAttr(CombatPartComponent fightAttr)
    {
        mainAttrItem.InitAttr(fightAttr);
        ModifyOtherAttr(fightAttr);
    }

    /// <summary>
    /// Full redraw without subscribing; it also clears any colored preview left by ShowAttrChange,
    /// because HP, energy and every value field are rewritten without color tags.
    /// </summary>
    public void ModifyMainAttr(CombatPartComponent fightAttr)
    {
        mainAttrItem.ModifyAttr(fightAttr);
        ModifyOtherAttr(fightAttr);
    }

    /// <summary>
    /// Writes all 21 value fields of this panel in plain text and leaves the main item alone.
    /// </summary>
    public void ModifyOtherAttr(CombatPartComponent fightAttr)
    {
        // Attack is shown as a min-max range, e.g. 12 and 18 become "12-18".
        txt_attack_value.text = string.Format("{0}-{1}", fightAttr.iMinAttack, fightAttr.iMaxAttack);
        txt_defense_value.text = string.Format("{0}", fightAttr.iDefense);
        txt_attack_meta_value.text = fightAttr.iMetallicityAttack.ToString();
        txt_defense_meta_value.text = fightAttr.iMetallicityDefense.ToString();
        txt_attack_wood_value.text = fightAttr.iWoodAttack.ToString();
        txt_defense_wood_value.text = fightAttr.iWoodDefense.ToString();
        txt_attack_airr_value.text = fightAttr.iAirresAttack.ToString();
        txt_defense_airr_value.text = fightAttr.iAirresDefense.ToString();
        txt_attack_fire_value.text = fightAttr.iFireAttack.ToString();
        txt_defense_fire_value.text = fightAttr.iFireDefense.ToString();
        txt_attack_soil_value.text = fightAttr.iSoilAttack.ToString();
        txt_defense_soil_value.text = fightAttr.iSoilDefense.ToString();
        txt_magic_value.text = fightAttr.iMagic.ToString();
        // Crit and dodge are stored in tenths of a percent: iCrit 125 gives 125 × 0.1 = 12.5,
        // shown as "12.5%"; "f1" always keeps one decimal, so 100 shows "10.0%".
        txt_crit_value.text = string.Format("{0}%", (fightAttr.iCrit * 0.1f).ToString("f1"));
        txt_dodge_value.text = string.Format("{0}%", (fightAttr.iDodge * 0.1f).ToString("f1"));
        txt_hp_recovery_value.text = fightAttr.fRecoveryHp.ToString();
        txt_energy_recovery_value.text = fightAttr.fRecoveryEnergy.ToString();
        // These three come from PlayerManager.currPlayer rather than from fightAttr.
        txt_extra_gold_value.text = PlayerManager.currPlayer.ExtraGold.ToString();
        txt_extra_exp_value.text = PlayerManager.currPlayer.ExtraExp.ToString();
        txt_lucky_value.text = PlayerManager.currPlayer.Lucky.ToString();
        txt_penetrate_value.text = fightAttr.iPenetrate.ToString();
    }

    /// <summary>
    /// This item subscribes to nothing itself; freeing the main item removes the panel's event
    /// handlers.
    /// </summary>
    public override void Free()
    {
        mainAttrItem.Free();
    }

    /// <summary>
    /// Previews attr_list as signed deltas on top of fightAttr's current values without changing
    /// fightAttr: each nonzero entry rewrites its field as current plus delta inside a rich-text
    /// color tag, green for a gain and red for a loss. Zero entries and types with no case leave
    /// fields as they are. Example: iDefense 40 with an entry of +5 shows
    /// "&lt;color=green&gt;45&lt;/color&gt;".
    /// </summary>
    public void ShowAttrChange(CombatPartComponent fightAttr, Dictionary<EnumAttrType, int> attr_list)
    {
        if (attr_list.Count <= 0)
        {
            return;
        }

        string _color = "white";

        foreach (var item in attr_list)
        {
            if (item.Value == 0)
            {
                continue;
            }

            if (item.Value > 0)
            {
                _color = "green";
            }
            else
            {
                _color = "red";
            }

            switch (item.Key)
            {
                case EnumAttrType.iMaxHp:
                    // HP and energy previews go through the main item, which tints the whole
                    // "current/max" text with the maximum raised by the delta while the current
                    // value stays as it is.
                    mainAttrItem.ModifyHp(fightAttr.iCurrHp, fightAttr.iMaxHp + item.Value, _color);
                    break;
                case EnumAttrType.iMaxEnergy:
                    mainAttrItem.ModifyEnergy(fightAttr.iCurrEnergy, fightAttr.iMaxEnergy + item.Value, _color);
                    break;
                case EnumAttrType.iMaxAttack:
                    // Min and max attack share one Text, so when both deltas are present each
                    // branch redraws both ends with their own colors; when both are nonzero the
                    // two branches build the same string, so enumeration order does not matter.
                    // Example: 12-18 with min -2 and max +3 shows a red 10 and a green 21.
                    if (attr_list.ContainsKey(EnumAttrType.iMinAttack))
                    {
                        txt_attack_value.text = string.Format("<color={0}>{1}</color>-<color={2}>{3}</color>",
                                attr_list[EnumAttrType.iMinAttack] > 0 ? "green" : "red", fightAttr.iMinAttack + attr_list[EnumAttrType.iMinAttack],
                                _color, fightAttr.iMaxAttack + item.Value);
                    }
                    else
                    {
                        // Only the max end changes here, so the min end stays uncolored at its
                        // current value.
                        txt_attack_value.text = string.Format("{0}-<color={1}>{2}</color>", fightAttr.iMinAttack, _color, fightAttr.iMaxAttack + item.Value);
                    }
                    break;
                case EnumAttrType.iMinAttack:
                    if (attr_list.ContainsKey(EnumAttrType.iMaxAttack))
                    {
                        txt_attack_value.text = string.Format("<color={0}>{1}</color>-<color={2}>{3}</color>",
                                _color, fightAttr.iMinAttack + item.Value,
                                attr_list[EnumAttrType.iMaxAttack] > 0 ? "green" : "red", fightAttr.iMaxAttack + attr_list[EnumAttrType.iMaxAttack]);
                    }
                    else
                    {
                        txt_attack_value.text = string.Format("<color={0}>{1}</color>-{2}", _color, fightAttr.iMinAttack + item.Value, fightAttr.iMaxAttack);
                    }
                    break;
                // Shifts both ends by the same delta in one color, e.g. +4 on 12-18 shows 16-22 in
                // green; if the list also has iMinAttack or iMaxAttack, whichever entry is
                // enumerated last decides the shared Text.
                case EnumAttrType.iAttack:
                    txt_attack_value.text = string.Format("<color={0}>{1}</color>-<color={2}>{3}</color>",
                            _color, fightAttr.iMinAttack + item.Value,
                            _color, fightAttr.iMaxAttack + item.Value);
                    break;
                case EnumAttrType.iPenetrate:
                    txt_penetrate_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iPenetrate + item.Value);
                    break;
                // Same tenths-of-a-percent scaling as ModifyOtherAttr: iCrit 125 with +30 gives
                // 155 × 0.1, shown as "15.5%".
                case EnumAttrType.iCrit:
                    txt_crit_value.text = string.Format("<color={0}>{1}</color>",
                            _color, string.Format("{0}%", ((fightAttr.iCrit + item.Value) * 0.1f).ToString("f1")));
                    break;
                case EnumAttrType.iDefense:
                    txt_defense_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iDefense + item.Value);
                    break;
                case EnumAttrType.iDodge:
                    txt_dodge_value.text = string.Format("<color={0}>{1}</color>",
                            _color, string.Format("{0}%", ((fightAttr.iDodge + item.Value) * 0.1f).ToString("f1")));
                    break;
                // As in ModifyOtherAttr, these three add the delta to PlayerManager.currPlayer
                // values, not to fightAttr.
                case EnumAttrType.iExtraExp:
                    txt_extra_exp_value.text = string.Format("<color={0}>{1}</color>", _color, PlayerManager.currPlayer.ExtraExp + item.Value);
                    break;
                case EnumAttrType.iExtraGold:
                    txt_extra_gold_value.text = string.Format("<color={0}>{1}</color>", _color, PlayerManager.currPlayer.ExtraGold + item.Value);
                    break;
                case EnumAttrType.iLucky:
                    txt_lucky_value.text = string.Format("<color={0}>{1}</color>", _color, PlayerManager.currPlayer.Lucky + item.Value);
                    break;
                case EnumAttrType.iMagic:
                    txt_magic_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iMagic + item.Value);
                    break;
                case EnumAttrType.iMetallicityAttack:
                    txt_attack_meta_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iMetallicityAttack + item.Value);
                    break;
                case EnumAttrType.iMetallicityDefense:
                    txt_defense_meta_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iMetallicityDefense + item.Value);
                    break;
                case EnumAttrType.iSoilAttack:
                    txt_attack_soil_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iSoilAttack + item.Value);
                    break;
                case EnumAttrType.iSoilDefense:
                    txt_defense_soil_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iSoilDefense + item.Value);
                    break;
                case EnumAttrType.iWoodAttack:
                    txt_attack_wood_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iWoodAttack + item.Value);
                    break;
                case EnumAttrType.iWoodDefense:
                    txt_defense_wood_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iWoodDefense + item.Value);
                    break;
                // These three types have no field on this panel, so their entries change nothing.
                case EnumAttrType.fAttackInterval:
                    break;
                case EnumAttrType.fCritHurtRate:
                    break;
                case EnumAttrType.fMoveSpeed:
                    break;
                case EnumAttrType.fRecEnergy:
                    // The float recovery values take an int delta, e.g. fRecoveryHp 2.5 with +1
                    // shows 3.5.
                    txt_energy_recovery_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.fRecoveryEnergy + item.Value);
                    break;
                case EnumAttrType.fRecoveryHp:
                    txt_hp_recovery_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.fRecoveryHp + item.Value);
                    break;
                case EnumAttrType.iAirresAttack:
                    txt_attack_airr_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iAirresAttack + item.Value);
                    break;
                case EnumAttrType.iAirresDefense:
                    txt_defense_airr_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iAirresDefense + item.Value);
                    break;
                case EnumAttrType.iFireAttack:
                    txt_attack_fire_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iFireAttack + item.Value);
                    break;
                case EnumAttrType.iFireDefense:
                    txt_defense_fire_value.text = string.Format("<color={0}>{1}</color>", _color, fightAttr.iFireDefense + item.Value);
                    break;
                default:
                    break;
            }
        }
    }
}
