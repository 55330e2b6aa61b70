/*
 * Holds the global fight state: a static skill table keyed by skill id, the list of locally
 * controlled units, and hook delegates the game can fill in to replace the built-in recovery,
 * damage and crit maths. CalculatorValue evaluates a data-driven formula string with the nested
 * recursive-descent Formula parser. That parser reads attacker and target attributes and calls
 * back into the singleton's hooks for rec, final and crit. Any exception during parsing or
 * evaluation is logged and replaced by the passed-in value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	// 战斗: 技能表 (按 id), 技能范围, 数值公式与游戏填入的计算钩子
	public sealed class FightManager
	{
		private static FightManager instance;
		/// <summary>
		/// The table is static, so registrations are shared by every use of the instance; a later
		/// AddSkill with the same id replaces the earlier entry.
		/// </summary>
		private static Dictionary<int, Skill> skills = new Dictionary<int, Skill>();

		public LinkedList<DomeUnitCore> Actors = new LinkedList<DomeUnitCore>();	// 本地操控的单位
		public Func<int, int, int> CalcRecovery;									// (最大值, 千分比) -> 回复量
		public Func<int, CombatPartComponent, float, int, int> CalcFinalDamage;		// (伤害点, 攻击者, 伤害系数, 防御) -> 最终伤害
		public Func<int, CombatPartComponent, float> CalcCritRate;					// (暴击, 目标) -> 暴击率
		public OnShiftEndDelegate OnShiftEnd;

		public static FightManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new FightManager();
				}
				return instance;
			}
		}

		// 技能资源加载完成后登记
		public static void AddSkill(Skill skill)
		{
			if (skill != null)
			{
				skills[skill.id] = skill;
			}
		}

		public static Skill GetSkill(int skill_id)
		{
			Skill skill;
			skills.TryGetValue(skill_id, out skill);
			return skill;
		}

		/// <summary>
		/// When the id is unknown, min_range and max_range are left untouched, so the caller's
		/// defaults survive.
		/// </summary>
		public void GetSkillRange(int skill_id, ref float min_range, ref float max_range)
		{
			Skill skill = GetSkill(skill_id);
			if (skill != null)
			{
				min_range = skill.min_range;
				max_range = skill.max_range;
			}
		}

		// 数值公式: 数字, + - * / ( ), V 传入值, A.属性 攻击者 / T.属性 目标 (EnumAttrType 名或 iLevel),
		// 函数 min(a,b) max(a,b) rand(a,b) rec(最大值,千分比) final(伤害) crit()
		public static double CalculatorValue(string formula, DomeUnitCore attack, DomeUnitCore target, SkillHelper skill, Bullet bullet, int value)
		{
			// A null or empty formula means no change: the input value comes back as is.
			if (string.IsNullOrEmpty(formula))
			{
				return value;
			}
			Formula f = new Formula(formula, attack, target, value);
			try
			{
				// Parser errors (unknown names, stray characters, malformed numbers, too few
				// function arguments) all land in the catch below.
				return f.Parse();
			}
			catch (Exception e)
			{
				if (ComponentDebuger.LogError != null)
				{
					ComponentDebuger.LogError(string.Format("formula {0}: {1}", formula, e.Message));
				}
				return value;
			}
		}

		private class Formula
		{
			private string s;
			private int pos;
			private DomeUnitCore attack;
			private DomeUnitCore target;
			private int value;

			public Formula(string s, DomeUnitCore attack, DomeUnitCore target, int value)
			{
				this.s = s;
				this.attack = attack;
				this.target = target;
				this.value = value;
			}

			public double Parse()
			{
				// Precedence runs Sum (+ -) over Product (* /) over Unary. For example, "2+3*4"
				// reads Product 2, then '+' reads Product 3*4=12, giving 14.
				double v = Sum();
				Skip();
				// Anything left after the top-level sum is an error: "2 3" stops after 2 and
				// throws on '3'.
				if (pos < s.Length)
				{
					throw new FormatException("unexpected '" + s[pos] + "'");
				}
				return v;
			}

			private void Skip()
			{
				while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				{
					pos++;
				}
			}

			private bool Take(char c)
			{
				Skip();
				if (pos < s.Length && s[pos] == c)
				{
					pos++;
					return true;
				}
				return false;
			}

			private double Sum()
			{
				double v = Product();
				while (true)
				{
					if (Take('+')) v += Product();
					else if (Take('-')) v -= Product();
					else return v;
				}
			}

			private double Product()
			{
				double v = Unary();
				while (true)
				{
					if (Take('*')) v *= Unary();
					else if (Take('/'))
					{
						double d = Unary();
						// Division by zero yields 0 instead of infinity, so "5/(V-V)" evaluates to
						// 0.
						v = d == 0 ? 0 : v / d;
					}
					else return v;
				}
			}

			private double Unary()
			{
				// Minus recurses on itself, so "--3" is 3.
				if (Take('-')) return -Unary();
				if (Take('('))
				{
					double v = Sum();
					// A missing closing parenthesis is tolerated, because the result of Take is
					// ignored.
					Take(')');
					return v;
				}
				Skip();
				int start = pos;
				// Numbers are runs of digits and dots parsed with the invariant culture; a run
				// like "1.2.3" makes double.Parse throw.
				if (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.'))
				{
					while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.')) pos++;
					return double.Parse(s.Substring(start, pos - start), System.Globalization.CultureInfo.InvariantCulture);
				}
				while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '.')) pos++;
				// The run just read may contain dots, so "A.iCrit" is a single name at this point.
				// An empty run, such as an operator where an operand belongs, is an error.
				string name = s.Substring(start, pos - start);
				if (name.Length == 0)
				{
					throw new FormatException("missing operand");
				}
				// Only uppercase V is the passed-in value. Every other plain name goes to Call in
				// lowercase, so function names are case-insensitive.
				if (name == "V")
				{
					return value;
				}
				if (name.StartsWith("A.") || name.StartsWith("T."))
				{
					return Attr(name[0] == 'A' ? attack : target, name.Substring(2));
				}
				return Call(name.ToLower());
			}

			/// <summary>
			/// A missing unit or combat part reads as 0. Apart from iLevel, the text must match an
			/// EnumAttrType member exactly or the formula fails.
			/// </summary>
			private double Attr(DomeUnitCore unit, string attr)
			{
				if (unit == null)
				{
					return 0;
				}
				if (attr == "iLevel")
				{
					return unit.iLevel;
				}
				EnumAttrType type;
				if (!Enum.TryParse(attr, out type))
				{
					throw new FormatException("unknown attribute " + attr);
				}
				return unit.CombatPart ? unit.CombatPart.GetAttr(type) : 0;
			}

			private double Call(string name)
			{
				List<double> args = new List<double>();
				// An empty "()" or no parentheses at all gives an empty argument list. That is
				// enough for crit, but min, max, rand, rec and final then index past the end and
				// throw.
				if (Take('(') && !Take(')'))
				{
					do
					{
						args.Add(Sum());
					} while (Take(','));
					Take(')');
				}
				FightManager fm = Instance;
				CombatPartComponent a = attack ? attack.CombatPart : null;
				CombatPartComponent t = target ? target.CombatPart : null;
				switch (name)
				{
					case "min":
						return Math.Min(args[0], args[1]);
					case "max":
						return Math.Max(args[0], args[1]);
					case "rand":
						return UnityEngine.Random.Range((float)args[0], (float)args[1]);
					case "rec":
						// Without a hook, recovery is the maximum times the per-mille rate:
						// rec(1000,150) gives 150.
						return fm.CalcRecovery != null ? fm.CalcRecovery((int)args[0], (int)args[1]) : args[0] * args[1] * 0.001;
					case "final":
						// The hook is used only when both sides have a combat part; otherwise the
						// raw damage argument passes through unchanged.
						if (fm.CalcFinalDamage != null && a != null && t != null)
						{
							return fm.CalcFinalDamage((int)args[0], a, 1f, t.iDefense);
						}
						return args[0];
					case "crit":
						if (a == null)
						{
							return 0;
						}
						// Without a hook, crit is the attacker's per-mille value as a fraction:
						// iCrit 250 gives 0.25. The target part may be null here.
						return fm.CalcCritRate != null ? fm.CalcCritRate(a.iCrit, t) : a.iCrit * 0.001;
				}
				throw new FormatException("unknown function " + name);
			}
		}
	}
}
