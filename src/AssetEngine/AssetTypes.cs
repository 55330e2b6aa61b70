namespace AssetEngine
{
	// 资源分类: 决定资源所在目录与依赖清单(manifest)
	public enum EAssetType
	{
		EUI,
		EActor,
		EAudio,
		EEffect,
		EScene,
		ESkill,
	}

	// 资源释放时机
	public enum EAssetReleaseOpportunity
	{
		ENotRelease,	//常驻
		EResetScene,	//重置场景时释放
		EFreeScene,		//离开场景时释放
	}

	// 场景物件加载方式: 一次全部加载, 或按观察者所在区域加载
	public enum SceneLoadMode
	{
		Once,
		BaseArea,
	}

	public delegate void SceneLoadDoneCallFunc();
}

// 异步加载的句柄, AssetManager.Load/LoadScene 返回它
public abstract class AssetLoadOperation
{
}

// 滑动方向
public enum SlideType
{
	UpDown,
	LeftRight,
}
