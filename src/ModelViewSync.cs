/*
 * Prepares a loaded preview model: it names it, scales it by fSize, plays an idle animation and
 * swaps in a skin texture when one is given.
 */
using UnityEngine;
using ComponentEngine;
using AssetEngine;

public class ModelViewSync : BornSync
{
    public int iInGUI;
    public int iModelId;
    public float fSize;

    public ModelViewSync()
    {
    }

    public override void OnCharacterLoad(GameObject character)
    {
        if (character == null)
            return;

        character.name = strName;
        Utils.ZoomGameObject(character.transform, fSize);
        Utils.PlayAniamtion(character, "daiji1");
        // The texture is skipped when strSkinTex is null, empty or the literal "null"; otherwise
        // it is fetched as a 60x60 icon.
        if(strSkinTex != null && strSkinTex != string.Empty && strSkinTex != "null")
        {
            Texture2D tex = Resource.GetIcon(strSkinTex, 60, 60, false, false);
            Utils.ChangeSkinTexture(character, tex);
        }
    }
}
