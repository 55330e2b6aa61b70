/*
 * Wraps a UI asset request so that, once the asset engine finishes loading, the loaded object is
 * passed to a UILoadEvent callback.
 */
using AssetEngine;
/// <summary>
/// UI资源加载回调
/// </summary>
public class UIAssetEvent : IAssetEvent
{
    /// <summary>
    /// Invoked only after a load with no error; a null callback would throw at that point.
    /// </summary>
    private UILoadEvent loadEvent;  
    //构造函数   
    public UIAssetEvent(AssetEngine.EAssetReleaseOpportunity file_level, string asset, string assetBundle, UILoadEvent call)
        : base(asset, assetBundle)
    {
        //设置资源类型
        file_type = AssetEngine.EAssetType.EUI;
        // Tags the request as an EUI asset with the given release opportunity.
        this.file_level = file_level;
        loadEvent = call; //将参数中的回调赋值给成员回调
    }
    /// <summary>
    ///  回调重写
    ///  需要实现资源加载下载完成的回调处理
    /// </summary>
    public override bool OnAssetLoad(AssetInfo asset)
    {
        //资源创建错误
        if (asset.error != null)
            return false;   
        //成功之后,执行回调
        loadEvent(asset.assetObject);
        // A failed load returns false above without invoking the callback.
        return true;
    }
}
