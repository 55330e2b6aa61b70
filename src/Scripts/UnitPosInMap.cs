/*
 * Plain data holder pairing an origin and rect with a texture, id and mark flag.
 */
using AssetEngine;
using ComponentEngine;
using UnityEngine;


public sealed class UnitPosInMap
{
    public Vector2 origion = new Vector2();

    public Rect rect;

    public Texture2D tex = null;

    public int iRealID;

    public bool mark;
};
