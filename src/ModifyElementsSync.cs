/*
 * Reapplies changed character parts to an existing model root and ignores the character argument.
 * Unless strCategory is in the non-skin set, the skin is regenerated from elements and shadow
 * settings are reapplied to every skinned renderer. Then either every non-skin element (category
 * "all") or the single named element is attached as a model. A "wq" change on the current player's
 * unit switches it to a named combat idle animation.
 */
using UnityEngine;

using AssetEngine;
using ComponentEngine;

/// <summary>
/// 单个部件修改过程定义
/// </summary>
public class ModifyElementsSync : BornSync
{
    public GameObject root;
    public DomeUnitCore unit;
    public string strCategory = "all";
    public ModifyElementsSync() 
    {
    }

    public override void OnCharacterLoad(GameObject character)
    {

        // Nothing happens when root is null.
        if(root != null)
        {
            //皮肤部件单独处理
            if(!CharacterElement.notSkinElement.Contains(strCategory))
            {
                CharacterDownloader.Generate(root, elements);

                SkinnedMeshRenderer[] renders = root.GetComponentsInChildren<SkinnedMeshRenderer>();
                for(int i = 0; i < renders.Length; i++)
                {
                    // Shadow casting follows Config.isCastShadow, and receiving shadows is always
                    // turned off.
                    renders[i].shadowCastingMode = Config.isCastShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                    renders[i].receiveShadows = false;
                }
            }
            
            if(strCategory == "all")
            {
                foreach (CharacterElement element in elements.Values)
                {
                    if (!element.isSkinElement)
                    {
                        CharacterDownloader.GenerateModel(unit, root, element);
                    }
                }
            }
            else if(CharacterElement.notSkinElement.Contains(strCategory))
            {
                CharacterDownloader.GenerateModel(unit, root, elements[strCategory]);
            }
            //当是武器的话，切换到战斗待机
            if( strCategory == "wq" && unit != null && unit == PlayerManager.currPlayerUnit)
            {
                unit.Action.PlaySpecifiedAnimation("zhandoudaiji", 0f, false, 1f, null);
            }
        }
    }

}
