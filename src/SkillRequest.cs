/*
 * Asset request for a skill whose asset name is its numeric id; a successful load parses that id
 * and passes the Skill object and release level to the skill manager.
 */
using UnityEngine;
using AssetEngine;
using ComponentEngine;

public class SkillRequest : IAssetEvent
{
    public SkillRequest(string assetName, EAssetReleaseOpportunity type = EAssetReleaseOpportunity.EResetScene)
        : base(assetName, assetName)
    {
        file_level = type;
        file_type = EAssetType.ESkill;
    }

    public override bool OnAssetLoad(AssetInfo asset)
    {
        // A load error returns false and does not notify the skill manager.
        if(asset.error != null)
        {
            return false;
        }

        int skillId = int.Parse(AssetName);
        Control.skillManager.FinishLoadSkillResData(skillId, (Skill)asset.assetObject, file_level);
        return true;
    }
}
