/*
 * Asset request for an effect that records type and release timing; its load callback always
 * returns true.
 */
using UnityEngine;
using AssetEngine;

public class VisualRequest : IAssetEvent
{
    public VisualRequest(string assetName, EAssetReleaseOpportunity type)
        : base(assetName, assetName)
    {
        file_level = type;
        file_type = EAssetType.EEffect;
    }

    public override bool OnAssetLoad(AssetInfo asset)
    {
        return true;
    }
}
