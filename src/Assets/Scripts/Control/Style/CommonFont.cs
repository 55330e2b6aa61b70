using UnityEngine;

public class CommonFont
{
    static public Font commonFont;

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
            if (!commonFont)
            {
                commonFont = (Font)Resources.Load("Font/Font", typeof(Font));;
            }
            //ResolutionAdapte
            Size50 = (int)(Utils.scaleX * (float)Size50);
            Size30 = (int)(Utils.scaleX * (float)Size30);
            Size28 = (int)(Utils.scaleX * (float)Size28);
            Size26 = (int)(Utils.scaleX * (float)Size26);
            Size24 = (int)(Utils.scaleX * (float)Size24);
            Size22 = (int)(Utils.scaleX * (float)Size22);
            Size20 = (int)(Utils.scaleX * (float)Size20);
            Size18 = (int)(Utils.scaleX * (float)Size18);
            Size16 = (int)(Utils.scaleX * (float)Size16);
            Size14 = (int)(Utils.scaleX * (float)Size14);
        }
        else
        {
            commonFont = null;
        }
    }

}
