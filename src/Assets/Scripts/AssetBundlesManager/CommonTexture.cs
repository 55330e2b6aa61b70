/*
 * Holds shared textures and sprites in static arrays that other code reads by index, and fills
 * them from Resource when Load is called. Load runs five loaders in a fixed order, and only the
 * fight number textures depend on its flag. LoadTexture2D returns its texture, so the number and
 * minimap arrays are filled directly. The sprite loaders instead allocate each array first and let
 * LoadSprite callbacks write clones into fixed slots. Each loader call allocates new arrays, so
 * code holding a reference to an earlier array keeps the old contents.
 */
using System;
using UnityEngine;

public class CommonTexture
{
    /// <summary>
    /// One of six ten-slot arrays that only LoadFightTexture allocates and fills, and only when its
    /// flag is true; until then each field is null.
    /// </summary>
    public static Texture2D[] NumberStyleCure;
    public static Texture2D[] NumberStyleCureEnergy;
    public static Texture2D[] NumberStyleCritDamage;
    public static Texture2D[] NumberStyleODamage;
    public static Texture2D[] NumberStyleAttrDamage;
    public static Texture2D[] NumberStyleDamage;
    public static Sprite[] EconomicIcon;
    /// <summary>
    /// Allocated with EconomicIcon in the same method, so slot n holds the label for the icon in
    /// EconomicIcon[n].
    /// </summary>
    public static string[] EconomicName;
    public static Sprite[] QualityIcon;
    public static Sprite[] WeaknessIcon;
    public static Sprite[] ElementAttackIcon;
    public static Sprite[] ElementDefenseIcon;
    /// <summary>
    /// Seventeen slots, of which only some are assigned (see LoadMiniMapFlag); readers must expect
    /// null entries.
    /// </summary>
    public static Texture2D[] MinimapFlag;
    /// <summary>
    /// Same length and indices as MinimapFlag, holding Utils.Color2Gray copies; null wherever
    /// MinimapFlag is null.
    /// </summary>
    public static Texture2D[] MinimapGrayFlag;
    /// <summary>
    /// The flag reaches only LoadFightTexture; the icon and minimap loaders run on every call and
    /// replace their arrays each time.
    /// </summary>
    public static void Load(bool load)
    {
        LoadFightTexture(load);
        LoadQualityIcon();
        LoadWeaknessIcon();
        LoadEconomicIcon();
        LoadMiniMapFlag();

    }
    static void LoadMiniMapFlag()
    {
        // Only indices 0 to 5, 8, 10, 11, 12 and 14 are assigned, so 6, 7, 9, 13, 15 and 16 stay
        // null. Slots 1 to 4 each load the same asset name with a separate call.
        MinimapFlag = new Texture2D[17];
        MinimapFlag[0] = Resource.LoadTexture2D("zhujiao", "Map/minimap/");
        MinimapFlag[1] = Resource.LoadTexture2D("guaiwu", "Map/minimap/");
        MinimapFlag[2] = Resource.LoadTexture2D("guaiwu", "Map/minimap/");
        MinimapFlag[3] = Resource.LoadTexture2D("guaiwu", "Map/minimap/");
        MinimapFlag[4] = Resource.LoadTexture2D("guaiwu", "Map/minimap/");
        MinimapFlag[5] = Resource.LoadTexture2D("xiangzi", "Map/minimap/");
        MinimapFlag[8] = Resource.LoadTexture2D("xiacengrukou", "Map/minimap/");
        MinimapFlag[10] = Resource.LoadTexture2D("taociguandaoju", "Map/minimap/");
        MinimapFlag[11] = Resource.LoadTexture2D("fumotai", "Map/minimap/");
        MinimapFlag[12] = Resource.LoadTexture2D("dujintai", "Map/minimap/");
        MinimapFlag[14] = Resource.LoadTexture2D("fumodaoju", "Map/minimap/");
        // Sized from MinimapFlag so both arrays share indices. The null check leaves a gray slot
        // null instead of handing null to Color2Gray.
        MinimapGrayFlag = new Texture2D[MinimapFlag.Length];
        for (int i = 0; i < MinimapFlag.Length; i++)
        {
            if (MinimapFlag[i] == null) continue;
            MinimapGrayFlag[i] = Utils.Color2Gray(MinimapFlag[i]);
        }
    }
    static void LoadEconomicIcon()
    {
        // Each slot is written only inside its callback, so it stays null until that callback
        // runs. Instantiate stores a clone of the loaded sprite, and "as Sprite" yields null if
        // the clone is not a Sprite. Every LoadSprite in this class passes ENotRelease.
        EconomicIcon = new Sprite[4];

        Resource.LoadSprite("zhujiemian_shuijing", "common_res", (ui) => { EconomicIcon[0] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("shuijinghuobi", "common_res", (ui) => { EconomicIcon[1] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("jinhuobi", "common_res", (ui) => { EconomicIcon[2] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("exp", "common_res", (ui) => { EconomicIcon[3] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        EconomicName = new string[4];
        // Slot 0 is a literal string, while slots 1 to 3 go through S._.
        EconomicName[0] = "RMB";
        EconomicName[1] = S._("水晶");
        EconomicName[2] = S._("黄金");
        EconomicName[3] = S._("经验");
    }
    static void LoadQualityIcon()
    {
        // Same callback pattern as LoadEconomicIcon, with four slots in call order from 0 to 3.
        QualityIcon = new Sprite[4];

        Resource.LoadSprite("bai", "common_res", (ui) => { QualityIcon[0] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("lan", "common_res", (ui) => { QualityIcon[1] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("jin", "common_res", (ui) => { QualityIcon[2] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("fen", "common_res", (ui) => { QualityIcon[3] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
    }
    static void LoadWeaknessIcon()
    {
        WeaknessIcon = new Sprite[5];

        Resource.LoadSprite("jinpt", "common_res", (ui) => { WeaknessIcon[0] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("mupt", "common_res", (ui) => { WeaknessIcon[1] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("shuipt", "common_res", (ui) => { WeaknessIcon[2] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("huopt", "common_res", (ui) => { WeaknessIcon[3] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("tupt", "common_res", (ui) => { WeaknessIcon[4] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);

        // Five slots in the same order and callback pattern as WeaknessIcon, so index n in all
        // three arrays refers to the same position.
        ElementAttackIcon = new Sprite[5];
        Resource.LoadSprite("jingong", "common_res", (ui) => { ElementAttackIcon[0] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("mugong", "common_res", (ui) => { ElementAttackIcon[1] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("shuigong", "common_res", (ui) => { ElementAttackIcon[2] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("huogong", "common_res", (ui) => { ElementAttackIcon[3] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("tugong", "common_res", (ui) => { ElementAttackIcon[4] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);

        // Mirrors ElementAttackIcon slot for slot.
        ElementDefenseIcon = new Sprite[5];
        Resource.LoadSprite("jinfang", "common_res", (ui) => { ElementDefenseIcon[0] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("mufang", "common_res", (ui) => { ElementDefenseIcon[1] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("shuifang", "common_res", (ui) => { ElementDefenseIcon[2] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("huofang", "common_res", (ui) => { ElementDefenseIcon[3] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
        Resource.LoadSprite("tufang", "common_res", (ui) => { ElementDefenseIcon[4] = UnityEngine.Object.Instantiate(ui) as Sprite; }, AssetEngine.EAssetReleaseOpportunity.ENotRelease);
    }
    public static void LoadFightTexture(bool load)
    {
        // With load false nothing is touched, so the arrays keep whatever an earlier call stored,
        // or stay null if none did.
        if (load)
        {
            NumberStyleCure = new Texture2D[10];
            NumberStyleCureEnergy = new Texture2D[10];
            NumberStyleCritDamage = new Texture2D[10];
            NumberStyleDamage = new Texture2D[10];
            NumberStyleODamage = new Texture2D[10];
            NumberStyleAttrDamage = new Texture2D[10];
            // The loop bound 10 matches the size of each array, and every array gets one texture
            // per index.
            for (int i = 0; i < 10; i++)
            {
                // Names are built by appending the index, e.g. i = 3 loads "ziyu3" from "Number/"
                // into NumberStyleCure[3]. All six arrays use the same index for each step.
                NumberStyleCure[i] = Resource.LoadTexture2D("ziyu" + i, "Number/");
                NumberStyleCureEnergy[i] = Resource.LoadTexture2D("lan" + i, "Number/");
                NumberStyleODamage[i] = Resource.LoadTexture2D("hong" + i, "Number/");
                NumberStyleAttrDamage[i] = Resource.LoadTexture2D("zi" + i, "Number/");
                NumberStyleCritDamage[i] = Resource.LoadTexture2D("bao" + i, "Number/");
                NumberStyleDamage[i] = Resource.LoadTexture2D("shanghai" + i, "Number/");

            }
        }
    }
}
