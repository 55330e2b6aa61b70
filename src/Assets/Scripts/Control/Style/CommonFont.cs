/*
 * Holds the shared UI font and a set of font sizes. Load(true) loads the font once from Resources
 * and rescales each size from its base value by Utils.scaleX; Load(false) only drops the font
 * reference.
 */
using UnityEngine;

public class CommonFont
{
    static public Font commonFont;

    /// <summary>
    /// Base sizes, in effect until Load(true) runs.
    /// </summary>
    static public int Size50 = 50;
    static public int Size30 = 30;
    static public int Size28 = 28;
    static public int Size26 = 26;
    static public int Size24 = 24;
    static public int Size22 = 22;
    static public int Size20 = 20;
    static public int Size18 = 18;
    static public int Size16 = 16;
    static public int Size14 = 14;

    static public void Load(bool isLoad)
    {
        if (isLoad)
        {
            // Loaded only when not already held, so repeated calls reuse it.
            if (!commonFont)
            {
                commonFont = (Font)Resources.Load("Font/Font", typeof(Font));;
            }
            //ResolutionAdapte
            Size50 = (int)(Utils.scaleX * 50f);
            // Each size is computed from its literal base, so repeat calls don't compound; results
            // truncate, e.g. scaleX 0.75 turns 30 into 22.
            Size30 = (int)(Utils.scaleX * 30f);
            Size28 = (int)(Utils.scaleX * 28f);
            Size26 = (int)(Utils.scaleX * 26f);
            Size24 = (int)(Utils.scaleX * 24f);
            Size22 = (int)(Utils.scaleX * 22f);
            Size20 = (int)(Utils.scaleX * 20f);
            Size18 = (int)(Utils.scaleX * 18f);
            Size16 = (int)(Utils.scaleX * 16f);
            Size14 = (int)(Utils.scaleX * 14f);
        }
        else
        {
            commonFont = null;
        }
    }

}
