/*
 * Drives one consumable or skill slot and applies the item when it is used. The constructor finds
 * the icon, selection flag, count text and button under the given transform, and it starts the
 * slot unselected. `SetIcon` and `SetNumber` share a cached colour texture and a lazily built gray
 * copy. In the equipment group, that gray copy replaces the icon once the count drops to zero or
 * below. The static `HandleUseEquipProp` reads the item's `Type`, count and affect value and
 * dispatches to player, scene or shop managers.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIEquipPropItem : UIBaseItem
{

    const float DOUBLE_CLICK_TIME = 0.3f;


    RawImage rimag_icon;

    Image imag_flag;

    Text txt_number;

    Button btn_click;


    /// <summary>
    /// Set once by the constructor. Only when it is true does a non-positive count switch the icon
    /// to its gray copy.
    /// </summary>
    bool inEquipgroup; 
    Texture2D grayTex;
    Texture2D tex;
    public int iTemplate;
    public int iCount;
    public ESundriesType Type;
    public int iAffectValue;
    /// <summary>
    /// Read only by the reset-station and extra-exp/gold branches of `HandleUseEquipProp`, which
    /// use its `iTemplate`. It must be non-null for those types.
    /// </summary>
    public UICanEquipPropsItem.Consumable currConsumbale;

    /// <summary>
    /// -1 means no first click is pending. Otherwise it holds `Time.time` of the last click seen by
    /// the double-click handler.
    /// </summary>
    float clickTime = -1f;
    public UIEquipPropItem(IGUI gui, Transform trans, bool equip) : base(gui, trans)
    {
        rimag_icon = GameTools.GetComponent<RawImage>(trans, "RImg_icon");
        imag_flag = GameTools.GetComponent<Image>(trans, "Img_selected_flag");
        txt_number = GameTools.GetComponent<Text>(trans, "Txt_number");
        btn_click = GameTools.GetComponent<Button>(trans, "Btn_click");
		btn_click.gameObject.SetActive (true);
		rimag_icon.gameObject.SetActive (true);
		imag_flag.gameObject.SetActive (true);
		txt_number.gameObject.SetActive (true);
        inEquipgroup = equip;
           
        SetSelected(false);
    }

    /// <summary>
    /// Hides the icon, flag and count, but leaves the button active. Setting `iTemplate` to -1
    /// marks the slot empty.
    /// </summary>
    public void Nonuse()
    {
        rimag_icon.gameObject.SetActive(false);
        imag_flag.gameObject.SetActive(false);
        txt_number.gameObject.SetActive(false);
		iTemplate = -1;
    }

    /// <summary>
    /// Restores only the icon and count. The selection flag stays under `SetSelected`'s control.
    /// </summary>
    public void Active()
    {
        rimag_icon.gameObject.SetActive(true);
        txt_number.gameObject.SetActive(true);
    }

    /// <summary>
    /// `Type` must be set before this call. Skill items stop after assigning the texture, so their
    /// cached colour texture and gray copy are left untouched.
    /// </summary>
    public void SetIcon(Texture2D tex)
    {
        rimag_icon.enabled = true;
        rimag_icon.texture = tex;
        if (Type == ESundriesType.ESkill)
        {
            return;
        }
        // A new texture makes the old gray copy stale. It is destroyed here, and `SetNumber`
        // rebuilds it from the new texture on demand.
        if (this.tex != tex && grayTex != null)
        {
            UnityEngine.Object.Destroy(grayTex);
            grayTex = null;
        }
        this.tex = tex;
    }

    /// <summary>
    /// For skill items the count is drawn green and centred, because `HandleUseEquipProp` uses it
    /// as an energy cost. Other items get white, right-aligned text.
    /// </summary>
    public void SetNumber(int value)
    {
        txt_number.text = value.ToString();
        iCount = value;
        if (Type == ESundriesType.ESkill)
        {
            txt_number.alignment = TextAnchor.MiddleCenter;
            txt_number.color = Color.green;
            return;
        }
        txt_number.color = Color.white;
        txt_number.alignment = TextAnchor.MiddleRight;
        // For example, an equipment-group slot set to 0 converts `tex` once and reuses that gray
        // copy until `SetIcon` changes the texture. This relies on `SetIcon` having stored `tex`
        // first.
        if (inEquipgroup && value <= 0)
        {
            if (grayTex == null)
            {
                grayTex = Utils.Color2Gray(tex);
            }
            rimag_icon.texture = grayTex;
        }
        else
        {
            rimag_icon.texture = tex;
        }
    }

    /// <summary>
    /// Clears earlier listeners, including any added by `AddOnDoubleClickListen`, so it must be
    /// called before that method, not after.
    /// </summary>
    public void AddOnClickListen(UnityAction action)
    {
        btn_click.onClick.RemoveAllListeners();
        btn_click.onClick.AddListener(action);
    }

    public void AddOnDoubleClickListen(UnityAction action)
	{
		// A click with no pending first click only records the time. A later click fires `action`
		// when it comes within `DOUBLE_CLICK_TIME`. For example, clicks at 1.00 and 1.25 fire, and
		// a third click at 1.40 fires again, because the time is reset on every click.
		btn_click.onClick.AddListener (delegate {
			if (clickTime == -1f) {				
				clickTime = Time.time;
				return;
			}
			
			if (Time.time - clickTime <= DOUBLE_CLICK_TIME) {
				if(action != null)
				{
					action();
				}
				clickTime = Time.time;
			} else {
				clickTime = Time.time;
			}
		});
	}

    public void SetSelected(bool ok)
    {
        if (ok)
        {
            imag_flag.gameObject.SetActive(true);
        }
        else
        {
            imag_flag.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Destroys the gray copy, which this class created, along with the slot's GameObject. The
	/// colour texture is left alone.
	/// </summary>
	public override void Free()
	{
		if(grayTex != null)
			UnityEngine.Object.Destroy(grayTex);
		UnityEngine.Object.Destroy (gameObject);
	}

	public static void HandleUseEquipProp(UIEquipPropItem bagItem)
	{
		// Set before any check, so even a refused use still counts as a GUI button touch.
		MySceneManager.isTouchGUIButton = true;

		if(PlayerManager.currPlayerUnit != null && PlayerManager.currPlayerUnit.IsDead)
		{
			return;
		}

		// Items with zero or fewer left do nothing, not even the button sound.
		if(bagItem.iCount > 0)
		{
            Control.audioManager.PlaySound("ui/yx_anniu");
			switch(bagItem.Type)
			{
				case ESundriesType.EHp:
				{
					// When health is already at maximum, a tip is shown and the item is not
					// consumed. Otherwise one item is consumed and `iAffectValue` is added to
					// current health.
					if(PlayerManager.currPlayerFightAttr.iMaxHp <= PlayerManager.currPlayerFightAttr.iCurrHp)
					{
						Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("满血状态!")));
                        return;
					}
                    Control.audioManager.PlaySound("ui/sg_yx_shengji");
					PlayerManager.currPlayerFightAttr.ChangeAttribute(ComponentEngine.EnumAttrType.iCurrHp, bagItem.iAffectValue, false);
                    ComponentEngine.VisualManager.Instance.PlaySpecialEffectBundle(PlayerManager.currPlayerPos.Transform, Config.EFFECT_ADD_HP, string.Empty, PlayerManager.currPlayerGameObject.name, 3f);
                    Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new ComponentEngine.CombatPromptMsg(bagItem.iAffectValue,ComponentEngine.EUnitType.EPlayer, 1, false, false));
                    PropsManager.HandleUsePropsByTemplateId(bagItem.iTemplate, 1);
                }break;
				case ESundriesType.EEnergy:
				{
					if(PlayerManager.currPlayerFightAttr.iMaxEnergy <= PlayerManager.currPlayerFightAttr.iCurrEnergy)
					{
						Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("满魔法状态!")));
                        return;
					}
                    Control.audioManager.PlaySound("ui/sg_yx_shengji");
					PlayerManager.currPlayerFightAttr.ChangeAttribute(ComponentEngine.EnumAttrType.iCurEnergy, bagItem.iAffectValue, false);
                    ComponentEngine.VisualManager.Instance.PlaySpecialEffectBundle(PlayerManager.currPlayerPos.Transform, Config.EFFECT_ADD_ENERGY, string.Empty, PlayerManager.currPlayerGameObject.name, 3f);
                    Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new ComponentEngine.CombatPromptMsg(bagItem.iAffectValue, ComponentEngine.EUnitType.EPlayer, -1, false, false));
                    PropsManager.HandleUsePropsByTemplateId(bagItem.iTemplate, 1);
                }break;
				case ESundriesType.EBackToTown:
				{
					// Returning to town and the other scene-changing types below are ignored while
					// the scene core reports a battle.
					if(MySceneManager.sceneCore != null && MySceneManager.sceneCore.isInBattle)
					{
						return;
					}
					// Nothing is consumed here. The question dialog carries the template id for
					// `BackToTownQuestion` to act on.
					Control.guiManager.OpenGUI(new QuestionGUI(
						S._("确认返回小镇？\n<color=red>只能带出金色及以上品质物品！</color>"),
						new BackToTownQuestion(bagItem.iTemplate, true)
						));
				}
				break;
				case ESundriesType.EIce:
				{
					if(MySceneManager.sceneCore != null && MySceneManager.sceneCore.isInBattle)
					{
						return;
                    }

                    SceneLayout.showMark = false;
                    Control.audioManager.PlaySound("ui/sg_yx_shengji");
                    PropsManager.HandleUsePropsByTemplateId(bagItem.iTemplate, 1);
                }break;
				case ESundriesType.ESkill:
				{
					if(MySceneManager.sceneCore != null && MySceneManager.sceneCore.isInBattle)
					{
						return;
					}
					// For skill items, `iCount` is the energy cost. With 30 energy and a cost of
					// 40, only the red prompt appears.
					if(PlayerManager.currPlayerFightAttr.iCurrEnergy < bagItem.iCount)
					{
						Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new ComponentEngine.NormalPromptMsg(S._("能量不足"), Color.red, false));
					}
					else
					{
						Control.mySceneManager.OnSpecialElem(bagItem.iAffectValue, bagItem.iCount);
                    }
				}
				break;
                case ESundriesType.EResetStation:
                    {
                        Control.playerManager.BuySpecialMedicine(PropsManager.CreateProps(bagItem.currConsumbale.iTemplate), bagItem.iTemplate, 1);
                    }
                    break;
                case ESundriesType.EExtraExp:
                case ESundriesType.EExtraGold:
                    {
                        // A second extra-exp or extra-gold item is bought only while none of that
                        // type is already active.
                        if (!Control.playerManager.ExistSpecialMedicine(bagItem.Type))
                        {
                            Control.playerManager.BuySpecialMedicine(PropsManager.CreateProps(bagItem.currConsumbale.iTemplate), bagItem.iTemplate, 1);
                        }
                    }
                    break;
			}
		}
	}
}
