/*
 * Draws the text stack above a unit's head with IMGUI. Each frame Updated computes namePos and
 * hides the stack when the unit is dead, out of display distance, or behind the camera. OnGUI then
 * stacks lines upward through Line, which shares one lazily built GUIStyle and an offset that
 * grows by each line's height. The Modify methods only store what later OnGUI calls read, loading
 * icon textures at that time. Updated does nothing until Init has set the unit.
 */
using UnityEngine;

namespace ComponentEngine
{
	// 头顶的字: 名字(新手, VIP), 称号, 阵营职位, 公会, 血量与喊话; 字体字号取 ComponentConfig, OnGUI 里画
	public sealed class DrawComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent, DomeSceneRenderUIEvent
	{
		private DomeUnitCore unit;
		private bool isDeath;
		private bool inUiShowDis = true;
		private bool isShowName = true;
		private bool hasMount;
		private bool hasWing;

		private bool isFreshman;
		private byte bVipLevel;
		private string strCamp;
		private string[] strTitles;
		/// <summary>
		/// Its length follows the icon array passed in, not strTitles, which is why OnGUI checks
		/// the index before using it.
		/// </summary>
		private Texture2D[] titleIcons;
		private string strGuild;
		private Texture2D guildIcon;
		private string strChat;
		private float fChatEnd;

		private bool isVisible;
		private Vector3 namePos;
		private GUIStyle style;

		public override void Activated()
		{
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			DomeComponentMeta.UnRegistryObject(this);
		}

		public void Init(DomeUnitCore unit)
		{
			this.unit = unit;
			isShowName = unit.isShowName;
			hasMount = unit.HasMount;
			hasWing = unit.HasWing;
		}

		public bool IsDeath
		{
			set { isDeath = value; }
		}

		// 在显示距离内 (UnitDisplayManager 判断)
		public bool InUiShowDis
		{
			set { inUiShowDis = value; }
		}

		public bool IsShowName
		{
			set { isShowName = value; }
		}

		public void SetMount(bool mount)
		{
			hasMount = mount;
		}

		public void SetWing(bool wing)
		{
			hasWing = wing;
		}

		public void ModifyFreshman(bool freshman)
		{
			isFreshman = freshman;
		}

		public void ModifyVipLevel(byte vip)
		{
			bVipLevel = vip;
		}

		public void ModifyProfessionCamp(byte camp, string duty)
		{
			// Camp 0 clears the camp line.
			strCamp = camp > 0 ? duty : null;
		}

		public void ModifyTitleInfo(string[] names, string[] icons)
		{
			strTitles = names;
			// A null icon array gives an empty array. An empty icon name leaves a null slot, and
			// that title is drawn without an icon.
			titleIcons = new Texture2D[icons != null ? icons.Length : 0];
			for (int i = 0; i < titleIcons.Length; i++)
			{
				titleIcons[i] = string.IsNullOrEmpty(icons[i]) ? null : ComponentResource.LoadUI(icons[i], string.Empty);
			}
		}

		public void ModifyGuildInfo(string name, string duty, string flag_icon)
		{
			// Name "A" with duty "B" gives "A B". An empty name gives no guild text even when a
			// duty is set.
			strGuild = string.IsNullOrEmpty(name) ? null : (string.IsNullOrEmpty(duty) ? name : name + " " + duty);
			guildIcon = string.IsNullOrEmpty(flag_icon) ? null : ComponentResource.LoadUI(flag_icon, string.Empty);
		}

		// 怪物喊话, 显示 duration 秒
		public void UpdateMonsterChat(string msg, float duration)
		{
			strChat = msg;
			fChatEnd = Time.time + duration;
		}

		// 名字所在的世界坐标 (骑乘, 翅膀时更高)
		public void GetNameRect(ref Vector3 pos)
		{
			// A mount adds 1 unit and wings add 0.3, so a unit with both sits 1.3 above NamePos.
			pos = unit.NamePos + Vector3.up * ((hasMount ? 1f : 0f) + (hasWing ? 0.3f : 0f));
		}

		public void Updated(DomeSceneCore scene)
		{
			isVisible = false;
			if (unit == null || isDeath || !inUiShowDis || Camera.main == null)
			{
				return;
			}
			GetNameRect(ref namePos);
			// The z from WorldToScreenPoint is depth in front of the camera. Zero or less means
			// behind it, and then nothing is drawn.
			isVisible = Camera.main.WorldToScreenPoint(namePos).z > 0;
		}

		// 自下而上一行行画在名字位置的上方, icon 画在字的左边, bg 垫在字下
		private void Line(ref float offset, string text, int size, Color color, Texture icon, Texture bg)
		{
			if (style == null)
			{
				style = new GUIStyle();
				style.alignment = TextAnchor.MiddleCenter;
				style.font = ComponentConfig.commonFont;
			}
			if (size > 0)
			{
				style.fontSize = size;
			}
			style.normal.textColor = color;
			// Empty text is measured as a space, so a line with only an icon still gets a height.
			Rect rect = ComponentUtils.GetStringRect(string.IsNullOrEmpty(text) ? " " : text, Camera.main, namePos, style);
			// Each line is raised by the total height of the lines drawn before it: the first sits
			// at the name point, the second one line height above.
			rect.y -= offset;
			offset += rect.height;
			if (bg != null)
			{
				// The background reaches 8 px past the text on each side and 4 px above and below.
				ComponentGraphics.DrawScaleTexture(new Rect(rect.x - 8f, rect.y - 4f, rect.width + 16f, rect.height + 8f), bg);
			}
			if (icon != null)
			{
				// The icon is a square the height of the line, placed just left of the text.
				ComponentGraphics.DrawScaleTexture(new Rect(rect.x - rect.height, rect.y, rect.height, rect.height), icon);
			}
			if (!string.IsNullOrEmpty(text))
			{
				GUI.Label(rect, text, style);
			}
		}

		// 血量, 名字, 阵营职位, 公会, 称号, 喊话
		public void OnGUI(DomeSceneCore scene)
		{
			if (!isVisible)
			{
				return;
			}
			float offset = 0f;
			if (unit.isShowHp && unit.CombatPart)
			{
				Line(ref offset, string.Format("{0}/{1}", unit.CombatPart.iCurrHp, unit.CombatPart.iMaxHp), ComponentConfig.MasterNameSize, Color.red, null, null);
			}
			if (isShowName)
			{
				string name = unit.strName;
				if (bVipLevel > 0)
				{
					name = string.Format("VIP{0} {1}", bVipLevel, name);
				}
				if (isFreshman)
				{
					name = "[新手] " + name;
				}
				// The local player, other players and everything else each get their own name size
				// from ComponentConfig.
				int size = unit.iRealId == scene.LocalPlayerId ? ComponentConfig.LocalPlayerNameSize
					: unit.uType == EUnitType.EPlayer ? ComponentConfig.OtherPlayerNameSize : ComponentConfig.MasterNameSize;
				Line(ref offset, name, size, unit.myNameColor, null, null);
				if (strCamp != null)
				{
					Line(ref offset, strCamp, ComponentConfig.CampNameSize, unit.campNameColor, null, null);
				}
				if (unit.isShowGuildName && (strGuild != null || guildIcon != null))
				{
					Line(ref offset, strGuild, ComponentConfig.CampNameSize, unit.guildNameColor, guildIcon, null);
				}
				if (unit.isShowTitles && strTitles != null)
				{
					for (int i = 0; i < strTitles.Length; i++)
					{
						Line(ref offset, strTitles[i], ComponentConfig.CampNameSize, unit.titleNameColor, i < titleIcons.Length ? titleIcons[i] : null, null);
					}
				}
			}
			// Chat shows until fChatEnd even when names are hidden. It is drawn last, so it sits
			// at the top of the stack.
			if (strChat != null && Time.time < fChatEnd)
			{
				Line(ref offset, strChat, ComponentConfig.MsgBubbleSize, Color.white, null, ComponentConfig.MsgBubbleBgTex);
			}
		}
	}
}
