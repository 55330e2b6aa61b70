/*
 * Plain data for floating text above units: a base carrying the message kind and two subclasses
 * whose constructors fill their fields and set that kind, ECombat for numbers and ENormal for
 * text.
 */
using UnityEngine;

namespace ComponentEngine
{
	// 单位头顶的飘字消息, 由MainGUI.AppendUnitPromptMsg按msgType显示
	public class PromptMsg
	{
		public EMsgType msgType;
	}

	// 伤害/治疗数字
	public class CombatPromptMsg : PromptMsg
	{
		public string value;			// 数字(逐位取图)
		public EUnitType attackerType;
		public int iSkillType;			// 1属性伤害或回血, -1回魔
		public bool isCrit;
		public bool isHurt;				// false为治疗

		public CombatPromptMsg(int number, EUnitType attacker, int skill_type, bool crit, bool hurt)
		{
			// Only the magnitude is stored, so -125 and 125 both show "125"; isHurt tells damage
			// from healing.
			value = Mathf.Abs(number).ToString();
			attackerType = attacker;
			iSkillType = skill_type;
			isCrit = crit;
			isHurt = hurt;
			msgType = EMsgType.ECombat;
		}
	}

	// 文字提示
	public class NormalPromptMsg : PromptMsg
	{
		public string strContent;
		public Color color;
		public bool needTranslate;

		public NormalPromptMsg(string content, Color c, bool translate)
		{
			strContent = content;
			color = c;
			needTranslate = translate;
			msgType = EMsgType.ENormal;
		}
	}
}
