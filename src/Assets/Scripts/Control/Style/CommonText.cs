/*
 * Builds the shared text palette and label styles. Load fills an 18-entry color table, a hex
 * string for each color, a color for each name category, and arrays of GUIStyles in several sizes
 * and alignments. Every style array is indexed like textColors, so one color index picks the
 * matching style in any size. Styles copy the font and sizes from CommonFont at the moment Load
 * runs, so CommonFont.Load(true) must come first for the loaded font and scaled sizes to apply.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommonText
{
    //状态颜色
	public static Color[] textColors;

    /// <summary>
    /// Hex forms of textColors at the same indexes, produced by Utils.ColorToHex.
    /// </summary>
    public static string[] strTextColors;

    /// <summary>
    /// Keys of nameColors; Load assigns a color to all 13 members.
    /// </summary>
    public enum NameType
    {
        Player,//人物
        OtherPlayer,
        TongZYPlayer,//同资源颜色
        TongZYPet,
        DiDuiZYPlayer,//敌对资源颜色
        DiDuiZYPet,
        PuTongGuaiWu,
        JingYingGuaiWu,
        BOSS,
        GongHui,//工会图腾
        ZhenYingZhiWei,//阵营职位
        ChengHao,//称号
        NPC,
    };

    //名字颜色
    public static Dictionary<NameType, Color> nameColors;

    /// <summary>
    /// Each style array has textColors.Length entries, and entry i uses textColors[i].
    /// </summary>
    public static GUIStyle[] str16middleStyles;

    public static GUIStyle[] str22leftStyles;
    public static GUIStyle[] str22rightStyles;

    public static GUIStyle[] str24middleStyles;
    
    public static GUIStyle[] str26middleStyles;

    public static GUIStyle[] str30middleStyles;

	public static void Load(bool isLoad)
	{
        // Every call allocates new arrays and styles; anything still holding the old arrays keeps
        // their old values.
        textColors = new Color[18];
        // Converts 0–255 channel values to Unity's 0..1 range, e.g. 128 * (1/255) ≈ 0.502; the
        // three-argument Color constructor leaves alpha at 1.
        float colorScope = 1.0f / 255;
        textColors[0] = new Color(244 * colorScope, 244 * colorScope, 244 * colorScope);
        textColors[1] = new Color(63 * colorScope, 174 * colorScope, 76 * colorScope);
        textColors[2] = new Color(103 * colorScope, 118 * colorScope, 229 * colorScope);
        textColors[3] = new Color(141 * colorScope, 50 * colorScope, 171 * colorScope);
        textColors[4] = new Color(245 * colorScope, 128 * colorScope, 3 * colorScope);
        textColors[5] = new Color(219 * colorScope, 212 * colorScope, 7 * colorScope);
        textColors[6] = new Color(254 * colorScope, 112 * colorScope, 249 * colorScope);
        textColors[7] = new Color(226 * colorScope, 0, 0);
        textColors[8] = new Color(45 * colorScope, 45 * colorScope, 45 * colorScope);
        textColors[9] = new Color(138 * colorScope, 138 * colorScope, 138 * colorScope);
        textColors[10] = new Color(191 * colorScope, 191 * colorScope, 191 * colorScope);
        textColors[11] = new Color(131 * colorScope, 208 * colorScope, 69 * colorScope);
        textColors[12] = new Color(228 * colorScope, 201 * colorScope, 127 * colorScope);
        textColors[13] = new Color(140 * colorScope, 250 * colorScope, 207 * colorScope);
        textColors[14] = new Color(199 * colorScope, 160 * colorScope, 139 * colorScope);
        textColors[15] = new Color(151 * colorScope, 85 * colorScope, 85 * colorScope);
        textColors[16] = new Color(86 * colorScope, 56 * colorScope, 30 * colorScope);
        textColors[17] = new Color(255 * colorScope, 213 * colorScope, 16 * colorScope);

        // Must match textColors in length and order, since callers use the same index for both.
        strTextColors = new string[18];
        strTextColors[0] = Utils.ColorToHex(textColors[0]);
        strTextColors[1] = Utils.ColorToHex(textColors[1]);
        strTextColors[2] = Utils.ColorToHex(textColors[2]);
        strTextColors[3] = Utils.ColorToHex(textColors[3]);
        strTextColors[4] = Utils.ColorToHex(textColors[4]);
        strTextColors[5] = Utils.ColorToHex(textColors[5]);
        strTextColors[6] = Utils.ColorToHex(textColors[6]);
        strTextColors[7] = Utils.ColorToHex(textColors[7]);
        strTextColors[8] = Utils.ColorToHex(textColors[8]);
        strTextColors[9] = Utils.ColorToHex(textColors[9]);
        strTextColors[10] = Utils.ColorToHex(textColors[10]);
        strTextColors[11] = Utils.ColorToHex(textColors[11]);
        strTextColors[12] = Utils.ColorToHex(textColors[12]);
        strTextColors[13] = Utils.ColorToHex(textColors[13]);
        strTextColors[14] = Utils.ColorToHex(textColors[14]);
        strTextColors[15] = Utils.ColorToHex(textColors[15]);
        strTextColors[16] = Utils.ColorToHex(textColors[16]);
        strTextColors[17] = Utils.ColorToHex(textColors[17]);

        //名字颜色
        nameColors = new Dictionary<NameType, Color>();
        // Several name colors repeat palette values: Player matches textColors[0], OtherPlayer
        // [10], ZhenYingZhiWei [5], ChengHao [3], NPC [17]. They are separate literals, so
        // changing the palette does not change them.
        nameColors.Add(NameType.Player, new Color(244 * colorScope, 244 * colorScope, 244 * colorScope));
        nameColors.Add(NameType.OtherPlayer, new Color(191 * colorScope, 191 * colorScope, 191 * colorScope));
        nameColors.Add(NameType.TongZYPlayer, new Color(35 * colorScope, 159 * colorScope, 255 * colorScope));
        nameColors.Add(NameType.TongZYPet, new Color(9 * colorScope, 97 * colorScope, 217 * colorScope));
        nameColors.Add(NameType.DiDuiZYPlayer, new Color(236 * colorScope, 30 * colorScope, 30 * colorScope));
        nameColors.Add(NameType.DiDuiZYPet, new Color(182 * colorScope, 17 * colorScope, 17 * colorScope));
        nameColors.Add(NameType.PuTongGuaiWu, new Color(160 * colorScope, 160 * colorScope, 160 * colorScope));
        nameColors.Add(NameType.JingYingGuaiWu, new Color(174 * colorScope, 46 * colorScope, 145 * colorScope));
        nameColors.Add(NameType.BOSS, new Color(235 * colorScope, 144 * colorScope, 37 * colorScope));
        nameColors.Add(NameType.GongHui, new Color(145 * colorScope, 255 * colorScope, 19 * colorScope));
        nameColors.Add(NameType.ZhenYingZhiWei, new Color(219 * colorScope, 212 * colorScope, 7 * colorScope));
        nameColors.Add(NameType.ChengHao, new Color(141 * colorScope, 50 * colorScope, 171 * colorScope));
        nameColors.Add(NameType.NPC, new Color(255 * colorScope, 213 * colorScope, 16 * colorScope));

        //16_middle_style
        str16middleStyles = new GUIStyle[textColors.Length];
        // The style arrays differ only in font size and alignment; all of them wrap words.
        for (int i = 0; i < str16middleStyles.Length; i++)
        {
            str16middleStyles[i] = new GUIStyle();
            // Stores the CommonFont reference as it is at this moment; a font loaded later does
            // not reach these styles until Load runs again.
            str16middleStyles[i].font = CommonFont.commonFont;
            str16middleStyles[i].fontSize = CommonFont.Size16;
            str16middleStyles[i].alignment = TextAnchor.MiddleCenter;
            str16middleStyles[i].wordWrap = true;
            // Only the normal state gets the color; other states keep the GUIStyle defaults.
            str16middleStyles[i].normal.textColor = textColors[i];
        }

        //22_left_style
        str22leftStyles = new GUIStyle[textColors.Length];
        // The right-aligned array is filled in the same loop as the left one, so both must have
        // textColors.Length entries.
        str22rightStyles = new GUIStyle[textColors.Length];
        for (int i = 0; i < str22leftStyles.Length; i++)
        {
            str22leftStyles[i] = new GUIStyle();
            str22leftStyles[i].font = CommonFont.commonFont;
            str22leftStyles[i].fontSize = CommonFont.Size22;
            str22leftStyles[i].alignment = TextAnchor.MiddleLeft;
            str22leftStyles[i].wordWrap = true;
            str22leftStyles[i].normal.textColor = textColors[i];

            str22rightStyles[i] = new GUIStyle();
            str22rightStyles[i].font = CommonFont.commonFont;
            str22rightStyles[i].fontSize = CommonFont.Size22;
            str22rightStyles[i].alignment = TextAnchor.MiddleRight;
            str22rightStyles[i].wordWrap = true;
            str22rightStyles[i].normal.textColor = textColors[i];
        }

        //24_middle_style
        str24middleStyles = new GUIStyle[textColors.Length];
        // Same settings as the 16-size array, but with the size-24 font.
        for (int i = 0; i < str24middleStyles.Length; i++)
        {
            str24middleStyles[i] = new GUIStyle();
            str24middleStyles[i].font = CommonFont.commonFont;
            str24middleStyles[i].fontSize = CommonFont.Size24;
            str24middleStyles[i].alignment = TextAnchor.MiddleCenter;
            str24middleStyles[i].wordWrap = true;
            str24middleStyles[i].normal.textColor = textColors[i];
        }

        //26_middle_style
        str26middleStyles = new GUIStyle[textColors.Length];
        // Same settings as the 16-size array, but with the size-26 font.
        for (int i = 0; i < str26middleStyles.Length; i++)
        {
            str26middleStyles[i] = new GUIStyle();
            str26middleStyles[i].font = CommonFont.commonFont;
            str26middleStyles[i].fontSize = CommonFont.Size26;
            str26middleStyles[i].alignment = TextAnchor.MiddleCenter;
            str26middleStyles[i].wordWrap = true;
            str26middleStyles[i].normal.textColor = textColors[i];
        }

        //30_middle_style
        str30middleStyles = new GUIStyle[textColors.Length];
        // Same settings as the 16-size array, but with the size-30 font.
        for (int i = 0; i < str30middleStyles.Length; i++)
        {
            str30middleStyles[i] = new GUIStyle();
            str30middleStyles[i].font = CommonFont.commonFont;
            str30middleStyles[i].fontSize = CommonFont.Size30;
            str30middleStyles[i].alignment = TextAnchor.MiddleCenter;
            str30middleStyles[i].wordWrap = true;
            str30middleStyles[i].normal.textColor = textColors[i];
        }
    } 
}
