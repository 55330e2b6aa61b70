/*
 * Loads Unity asset bundles and the assets inside them, merges requests for anything already in
 * flight, caches results with reference counts, and releases them either by count or in bulk when
 * a scene resets or is left. Init starts loading the manifest bundles for UI and actor types;
 * requests of those types that arrive before their manifest are parked and replayed once it loads.
 * A request goes through Load, then LoadAssetBundle (dependencies first, then the bundle, with
 * WaitDeps as the gate), then LoadAssetFromBundle and the DoLoadAsset coroutine, whose waiting
 * callbacks are held in the loadingAssetBundle and loadingAsset maps. Separately, Update moves one
 * character spawn queue forward each frame through CharacterDownloader: the local player first,
 * then the first wave, then other actors.
 */
using ComponentEngine;
using AssetEngine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class AssetManager : MonoBehaviour {
    /// <summary>
    /// A counter shared by reference between the dependency callbacks and WaitDeps. ++ and --
    /// change this same instance and return it, so --counter inside a lambda decrements the shared
    /// value rather than a copy. The bool conversion is true for any non-null instance, so if
    /// (counter) asks whether a manifest supplied a dependency list, not whether any dependencies
    /// remain.
    /// </summary>
    private class DependenciesCounter
    {
        public DependenciesCounter(int value)
        {
            counter = value;
        }

        /// <summary>
        /// Lets WaitDeps compare the counter directly with 0.
        /// </summary>
        public static implicit operator int(DependenciesCounter counter)
        {
            return counter.counter;
        }

        public static DependenciesCounter operator ++(DependenciesCounter counter)
        {
            ++counter.counter;
            return counter;
        }

        public static DependenciesCounter operator --(DependenciesCounter counter)
        {
            --counter.counter;
            return counter;
        }

        public static implicit operator bool(DependenciesCounter counter)
        {
            return counter != null;
        }

        private int counter;
        /// <summary>
        /// Filled with each dependency's AssetBundleInfo as it finishes; LoadAssetBundle then hands
        /// the list to the main bundle so UnLoadAssetBundle can release the dependencies
        /// recursively.
        /// </summary>
        public List<AssetBundleInfo> dependencies = new List<AssetBundleInfo>();
    }

    /// <summary>
    /// Request for a per-type manifest bundle: asset and bundle share one name, the path is that
    /// type's directory, and ENotRelease keeps the bundle out of every bulk-unload list.
    /// </summary>
    private class MainfestEvent : IAssetEvent
    {
        public MainfestEvent(EAssetType type, string asset, string bundle, string path)
            : base(asset, bundle)
        {
            file_type = type;
            FullPath = path + bundle;
            file_level = EAssetReleaseOpportunity.ENotRelease;
        }

        /// <summary>
        /// Init reads the manifest in its own bundle callback, so this asset callback has nothing
        /// to do.
        /// </summary>
        public override bool OnAssetLoad(AssetInfo asset)
        {
            return true;
        }
    }

    /// <summary>
    /// Request used by LoadScene. EFreeScene puts the bundle on the scene-exit unload list, and
    /// LoacationDir makes its dependencies load from the same directory.
    /// </summary>
    private class SceneIAssetEvent : IAssetEvent
    {
        public SceneIAssetEvent(string asset, string bundle, string path)
            : base(asset, bundle)
        {
            LoacationDir = path;
            FullPath = path + bundle;
            file_level = EAssetReleaseOpportunity.EFreeScene;
        }

        public override bool OnAssetLoad(AssetInfo asset)
        {
            return true;
        }
    }

    /// <summary>
    /// Names of bundles whose load failed. Load rejects any later request for these, so a failed
    /// bundle is not tried again while this component lives.
    /// </summary>
    private List<string> failed_asset = new List<string>();
    private delegate void AssetBundleLoadEvent(AssetBundleInfo info);
    public delegate bool AssetLoadEvent(AssetInfo info);
    private delegate void VoidDelegate();

    //需要卸载的临时资源，现阶段只有角色加载的时候产生
    private List<string> toUnloadAssetResetScene = new List<string>();                  //重置场景级别的Asset
    /// <summary>
    /// DoLoadAssetBundle and DoLoadAsset fill these four lists according to the bundle's
    /// file_level, and UnLoadAllAsset empties them. The reset-scene lists are cleared on every
    /// call; the free-scene lists are cleared only when is_reset is false.
    /// </summary>
    private List<string> toUnloadAssetBundleResetScene = new List<string>();            //重置场景级别的AssetBundle
    private List<string> toUnloadSceneAssetFreeScene = new List<string>();              //跳出场景级别的Asset
    private List<string> toUnloadSceneAssetBundleFreeScene = new List<string>();        //跳出场景级别的AssetBundle

    /// <summary>
    /// Gates the first-born queue in Update; set by FinishLoadLocalPlayer, and by ClearBornQueue,
    /// which copies is_reset into it.
    /// </summary>
    public  bool isLocalPlayerLoaded = false;
    public bool isFinishLoadFirstBorn = false;
    /// <summary>
    /// These three queues are served in priority order by Update, and only the head entry of a
    /// queue is worked on at any time.
    /// </summary>
    Queue<BornSync> localPlayerBornQueue = new Queue<BornSync>();       //每帧加载的队列
    Queue<BornSync> firstBornQueue = new Queue<BornSync>();       //每帧加载的队列
    Queue<BornSync> actorBornQueue = new Queue<BornSync>();       //每帧加载的队列

    /// <summary>
    /// Created in Init and shared by all queue processing. Each queue entry waits on its IsDone
    /// before the next entry starts.
    /// </summary>
    public static CharacterDownloader characterDownloader;

    #region 资源重用处理
    //解压后的资源管理
    private Dictionary<string, AssetBundleInfo> assetBundlePool = new Dictionary<string, AssetBundleInfo>();		//ABCache = AssetBundleName,AssetBundleInfo
	/// <summary>
	/// DoLoadAsset and the unload methods key this pool by the asset name alone. Each AssetInfo
	/// here is also stored in its bundle's own assetPool.
	/// </summary>
	private Dictionary<string, AssetInfo> assetPool = new Dictionary<string, AssetInfo>();							//AssetCache = AssetBundleName+AssetName,AssetInfo
	//正在加裁中的资源，用于判断和合并加载请求
	private Dictionary<string, List<AssetBundleLoadEvent>> loadingAssetBundle = new Dictionary<string, List<AssetBundleLoadEvent>>();
	/// <summary>
	/// Keyed by bundle name plus asset name. An entry means a DoLoadAsset coroutine is running, so
	/// later requests only add their callback, and the coroutine runs them all and removes the
	/// entry.
	/// </summary>
	private Dictionary<string, List<AssetLoadEvent>> loadingAsset = new Dictionary<string, List<AssetLoadEvent>>();
    //资源依赖树
	private Dictionary<EAssetType, string> MainfestAttrsConf = new Dictionary<EAssetType, string>();
	/// <summary>
	/// Directory prefixed to bundle names for each asset type.
	/// </summary>
	private Dictionary<EAssetType, string> AssetDirConf = new Dictionary<EAssetType, string>();
	/// <summary>
	/// A type's manifest appears here once its bundle has loaded; its presence lets LoadAssetBundle
	/// resolve that type's dependencies.
	/// </summary>
	private Dictionary<EAssetType, AssetBundleManifest> MainAsetList = new Dictionary<EAssetType, AssetBundleManifest>();
	/// <summary>
	/// Requests parked by Load until their type's manifest arrives; they are replayed from Init's
	/// manifest callback.
	/// </summary>
	private Dictionary<EAssetType, List<IAssetEvent>> waitLoadAssetList = new Dictionary<EAssetType, List<IAssetEvent>>();
	#endregion

    #region 资源处理
    private static AssetManager instance = null;
    /// <summary>
    /// Stays null until Init runs.
    /// </summary>
    public static AssetManager Instance {
        get { return instance; }
    }

	/// <summary>
	/// Must run before any load call. Only EUI and EActor get manifests; other types in
	/// AssetDirConf never enter MainAsetList, so their bundles load without dependency resolution.
	/// </summary>
	public void Init()
    {
        instance = this;
        characterDownloader = new CharacterDownloader();

        MainfestAttrsConf.Add(EAssetType.EUI, "uiAsset");
        MainfestAttrsConf.Add(EAssetType.EActor, "actorAsset"); 
        
        AssetDirConf.Add(EAssetType.EActor,Resource.ACTOR_DIR);
        AssetDirConf.Add(EAssetType.EAudio, Resource.AUDIO_DIR);
        AssetDirConf.Add(EAssetType.EEffect, Resource.EFFECT_DIR);
        AssetDirConf.Add(EAssetType.EScene, Resource.SCENE_DIR);
        AssetDirConf.Add(EAssetType.EUI, Resource.UI_DIR);        

        foreach (var kvp in MainfestAttrsConf)
        {
			// Manifest bundles go through the single-bundle path because no manifest exists yet to
			// list their dependencies.
			LoadSingleAssetBundle(new MainfestEvent(kvp.Key, kvp.Value, kvp.Value, AssetDirConf[kvp.Key]),
				(AssetBundleInfo ab_info) =>
				{
					// On failure nothing is recorded for the type.
					if (ab_info.error != null)
						return;

					MainAsetList.Add(ab_info.file_type, ab_info.assetBundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest"));
					// The manifest is now in MainAsetList, so replayed requests pass Load's
					// parking check and go on to LoadAssetBundle. Each replay creates a fresh
					// operation.
					if (waitLoadAssetList.ContainsKey(ab_info.file_type)) {
						foreach (var value in waitLoadAssetList[ab_info.file_type])
							Load(value);
						waitLoadAssetList[ab_info.file_type].Clear();					
					}
				}
			);
        }
        //加载完manifest后，加载剩下的assetBundle
    }

	/// <summary>
	/// Does nothing until the base scene has loaded. A non-empty local-player queue blocks
	/// everything else. The first-born queue runs only after the local player is loaded. The actor
	/// queue runs whenever neither earlier branch returned, which includes the time the first wave
	/// is waiting for the local player.
	/// </summary>
	private void Update()
	{
        if (Control.mySceneManager == null)
            return;

        if (!Control.mySceneManager.FinishLoadBaseScene)
            return;

        if (localPlayerBornQueue.Count > 0) {
            LoadCharacterBornQueue(localPlayerBornQueue);
            return;
        }

        if (isLocalPlayerLoaded && firstBornQueue.Count > 0)
        {
            LoadCharacterBornQueue(firstBornQueue);
            // When the last first-born entry leaves the queue this frame, the count is 0, so the
            // scene load is finished here. FinishLoadLocalPlayer covers the case where the queue
            // was already empty.
            if (firstBornQueue.Count <= 0)  {
                isFinishLoadFirstBorn = true;
                Control.mySceneManager.FinishSceneLoad();
            }
            return;
        }

        if (actorBornQueue.Count > 0)
            LoadCharacterBornQueue(actorBornQueue);
	}

	/// <summary>
	/// Two phases for the head entry. The first call starts a download and sets isload. Later calls
	/// poll characterDownloader.IsDone and then dequeue, so at most one character download from
	/// these queues is in progress at a time.
	/// </summary>
	private void LoadCharacterBornQueue(Queue<BornSync> bornQueue)
	{
		BornSync bornSync = bornQueue.Peek();
        if (!bornSync.isload)
        {
            if(bornSync is MilitaryBornSync)
            {
                MilitaryBornSync mb_sync = (MilitaryBornSync)bornSync;
                // For the local player's own sync that carries player data, the existing player
                // unit is updated in place and no download happens.
                if (mb_sync != null && mb_sync.isSetLocalPlayerData && mb_sync.iRealId == MySceneManager.sceneCore.LocalPlayerId)
                {
                    MilitaryBornSync.SetUnitData(ref PlayerManager.currPlayerUnit, mb_sync);
                    PlayerManager.currPlayerUnit.ModifyComponent();
                    bornQueue.Dequeue();
                    return;
                }
                else if (DomeSceneCore.Instance.HadExistRealId(bornSync.iRealId))
                {
                    bornQueue.Dequeue();
                    return;
                }
            }

            bool load_ret = false;
            if (bornSync is ModifyElementsSync)
                load_ret = characterDownloader.DownloadElements(bornSync.elements);
            else
                load_ret = characterDownloader.DownloadCharacter(bornSync.bigType == EUnitType.EPlayer ? EAssetReleaseOpportunity.EResetScene : EAssetReleaseOpportunity.EFreeScene, bornSync.strModelName, bornSync.strAnimations, bornSync.elements, bornSync.bornPos, new Vector3(0, 0, 0));

            // A download that could not start is dropped at once, so the next frame moves on to
            // the following entry.
            if (!load_ret)
                bornQueue.Dequeue();

            bornSync.isload = true;
        }
        else if (characterDownloader.IsDone()) {
            bornQueue.Dequeue();
            //放入对象池，不执行回调
            if (bornSync.isPreLoadAsset)
            {
                characterDownloader.FreeCurrLoadConfiguration();
            } else {
                bornSync.OnCharacterLoad(characterDownloader.GetCurrCharacterObject(bornSync.iRealId));
            }
        }
	}
    #endregion

    #region 加载资源
    /// <summary>
    /// Returns null when the bundle previously failed or the request was parked. Otherwise it
    /// returns an operation and takes one of three paths: the bundle is cached, the bundle is in
    /// flight (add a continuation), or the bundle is new (load it with its dependencies).
    /// </summary>
    private AssetLoadOperation Load(IAssetEvent asset_req)
	{
		if(failed_asset.Contains(asset_req.AssetBundleName))
			return null;

		AssetBundleLoadImp operation = new AssetBundleLoadImp();
        AssetBundleInfo tempAssetBundleInfo = null;
		if(assetBundlePool.TryGetValue(asset_req.AssetBundleName, out tempAssetBundleInfo))
		{	
            LoadAssetFromBundle(tempAssetBundleInfo, asset_req, operation);
        }
		else if(loadingAssetBundle.ContainsKey(asset_req.AssetBundleName))
		{
            loadingAssetBundle[asset_req.AssetBundleName].Add(
				(AssetBundleInfo ab_info) =>
				{
					LoadAssetFromBundle(ab_info, asset_req, operation);
                });
		}
		else
		{
			// A type with a manifest that hasn't arrived yet is parked, because loading now would
			// skip its dependencies.
			if( MainfestAttrsConf.ContainsKey(asset_req.file_type) && !MainAsetList.ContainsKey(asset_req.file_type) )
			{
				if (!waitLoadAssetList.ContainsKey(asset_req.file_type))
					waitLoadAssetList.Add(asset_req.file_type, new List<IAssetEvent>());
				waitLoadAssetList[asset_req.file_type].Add(asset_req);
				return null;
			}
			else
			{
				LoadAssetBundle(asset_req, 
					(AssetBundleInfo ab_info) =>
				    {
				           LoadAssetFromBundle(ab_info, asset_req, operation);
				    },
                    operation
                );
			}
		}

		return operation;		
	}

    /// <summary>
    /// A cached asset raises the counts on both the asset and its bundle, then calls back
    /// synchronously. Otherwise the request joins an in-flight load under the bundle+asset key, or
    /// becomes the first caller and starts DoLoadAsset with its own operation.
    /// </summary>
    private void LoadAssetFromBundle(AssetBundleInfo assetBundleInfo, IAssetEvent asset_req, AssetBundleLoadImp operation)
    {
        AssetInfo info = null;
        //如果已经有该资源，计数器加1返回 
        if (assetBundleInfo.assetPool.TryGetValue(asset_req.AssetName, out info))
        {
            assetBundleInfo.refCounter += 1;
            info.refCounter += 1;
            asset_req.OnAssetLoad(info);
        }
        //如果已经资源已经加载中，则加入回调
        else
        {
            var key = assetBundleInfo.assetBundleName + asset_req.AssetName;
            if (loadingAsset.ContainsKey(key))
                loadingAsset[key].Add(asset_req.OnAssetLoad);
            else
            {
                var calls = new List<AssetLoadEvent>();
                calls.Add(asset_req.OnAssetLoad);
                loadingAsset.Add(key, calls);
                StartCoroutine(DoLoadAsset(assetBundleInfo, asset_req.AssetName, asset_req.isCharacterElem, operation));
            }
        }
    }

    /// <summary>
    /// The scene's bundle is named after the scene. Once that bundle is ready, SceneManager loads
    /// the scene by name. The callback gets the bundle's error message on failure, or null after
    /// the scene finishes loading.
    /// </summary>
    public AssetLoadOperation LoadScene(string sceneName, LoadSceneMode mode, LoadSceneDelegate callback)
    {
        var operation = new AssetBundleLoadImp();
        LoadAssetBundle(new SceneIAssetEvent(sceneName, sceneName, AssetDirConf[EAssetType.EScene]), 
            delegate (AssetBundleInfo info) {
                if (info.error == null)
                {
                    StartCoroutine(DoLoadScene(sceneName, mode, callback, operation));

                }
                else {
                    callback(info.error);
                }
            },
            operation
        );
        return operation;
    }

    private IEnumerator DoLoadScene(string sceneName, LoadSceneMode mode, LoadSceneDelegate callback, AssetBundleLoadImp operation)
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, mode);
        while (!async.isDone) {
            operation.mProgress += async.progress * 0.5f;
            yield return async;
        }
        // Progress is forced to 1 and the operation marked done once the scene load completes,
        // whatever was accumulated during loading.
        operation.mProgress = 1.0f;
        operation.mIsDone = true;
        if (callback != null)
            callback(null);
    }

	/// <summary>
	/// per is each bundle's share of progress. With a manifest it is 1/(n+1); for example, 3
	/// dependencies give 0.25 each, and the main bundle adds its 0.25 only after all of them
	/// finish. Without a manifest per stays 0.5. Dependencies inherit the requester's release
	/// level, type and directory.
	/// </summary>
	private void LoadAssetBundle(IAssetEvent asset_req, AssetBundleLoadEvent callback, AssetBundleLoadImp operation)
	{
		float per = 0.5f;
		DependenciesCounter counter = null;

		string[] dependencies;
		if (MainAsetList.ContainsKey(asset_req.file_type))
		{
			dependencies = MainAsetList[asset_req.file_type].GetAllDependencies(asset_req.AssetBundleName);
			counter = new DependenciesCounter(dependencies.Length);
			per = 1.0f / (dependencies.Length + 1);
			foreach (string s in dependencies)
		    {
			    LoadSingleAssetBundle(asset_req.file_level, asset_req.file_type, asset_req.LoacationDir, 
                    s, delegate(AssetBundleInfo ab_info)
                    {
				        counter.dependencies.Add(ab_info);
				        --counter;
				        if( operation ) operation.mProgress += per;
                    }
                );
		    }
		}

		// The main bundle can finish before its dependencies, so WaitDeps holds the callback until
		// the counter reaches 0. Failed dependencies still decrement it, because DoLoadAssetBundle
		// runs its callbacks on error too.
		LoadSingleAssetBundle(asset_req, delegate (AssetBundleInfo ab_info)
		{
			if (counter)
			{
				StartCoroutine(WaitDeps(counter, delegate()
				{
					if (counter)
						ab_info.dependencies = counter.dependencies;
					operation.mProgress += per;
					callback(ab_info);
				})
				);
			}
			else
			{
				operation.mProgress += per;
				callback(ab_info);
			}
		});
	}

	/// <summary>
	/// The callback list is registered before StartCoroutine. The Resources path can finish without
	/// yielding when the TextAsset is missing, and draining then happens during StartCoroutine
	/// itself. A cached bundle gains one reference and calls back synchronously.
	/// </summary>
	private void LoadSingleAssetBundle(EAssetReleaseOpportunity level, EAssetType type, string path, string assetBundleName, AssetBundleLoadEvent callback)
	{
		AssetBundleInfo info = null;
		if(assetBundlePool.TryGetValue(assetBundleName, out info))
		{
			info.refCounter += 1;
			callback(info);
		}
		else if(loadingAssetBundle.ContainsKey(assetBundleName))
		{
            loadingAssetBundle[assetBundleName].Add(callback);
            Debug.Log("Insert Load AssetBundle:" + assetBundleName);
        }
		else
		{
			var calls = new List<AssetBundleLoadEvent>();
			calls.Add(callback);
			loadingAssetBundle.Add(assetBundleName, calls);
            StartCoroutine(DoLoadAssetBundle(level, type, path + assetBundleName, assetBundleName));
        }
	}

	/// <summary>
	/// Same three-way logic as the overload above, but takes the name, level, type and full path
	/// from the request.
	/// </summary>
	private void LoadSingleAssetBundle(IAssetEvent asset_req, AssetBundleLoadEvent callback)
	{
		AssetBundleInfo info = null;
		if(assetBundlePool.TryGetValue(asset_req.AssetBundleName, out info))
		{
			info.refCounter += 1;
			callback(info);
		}
		else if(loadingAssetBundle.ContainsKey(asset_req.AssetBundleName))
		{
            loadingAssetBundle[asset_req.AssetBundleName].Add(callback);
			Debug.Log("Insert Load AssetBundle:" + asset_req.AssetBundleName);
		}
		else
		{
			var calls = new List<AssetBundleLoadEvent>();
			calls.Add(callback);
			loadingAssetBundle.Add(asset_req.AssetBundleName, calls);
            StartCoroutine(DoLoadAssetBundle(asset_req.file_level, asset_req.file_type, asset_req.FullPath, asset_req.AssetBundleName));
        }
	}

	/// <summary>
	/// Loads from a file when Config.EXTERNAL_RES is set, otherwise from the bytes of a Resources
	/// TextAsset. Only a successful bundle enters assetBundlePool. Failures go to failed_asset, but
	/// waiting callbacks still run, receiving the info with error set.
	/// </summary>
	private IEnumerator DoLoadAssetBundle(EAssetReleaseOpportunity level, EAssetType type, string fullPath, string assetBundleName)
	{
		AssetBundleInfo assetBundleInfo = new AssetBundleInfo();

		// 局部变量
        assetBundleInfo.file_type = type;
        assetBundleInfo.file_level = level;
        if (Config.EXTERNAL_RES)
        {
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(fullPath);
            yield return request;

			try {
				AssetBundle assetBundle = request.assetBundle;
				if (assetBundle != null) {
					assetBundleInfo.assetBundle = assetBundle;
					assetBundleInfo.assetBundleName = assetBundleName;
					// The bundle is pooled before the callbacks run, so requests made from inside
					// a callback take the cache branch.
					assetBundlePool.Add(assetBundleName, assetBundleInfo);
				} else {
					assetBundleInfo.error = string.Format(S._("资源包:{0}加载失败"), assetBundleName);
					Debug.LogError(assetBundleInfo.error);
				}
			} catch(UnityException ex) {
				assetBundleInfo.error = ex.Message;
		        Debug.LogError(assetBundleInfo.error);
            }
        }
        else
        {
			Object data = Resources.Load(fullPath, typeof(TextAsset));
            if(data == null)
            {
                Debuger.LogWarning("空资源=" + fullPath);
                assetBundleInfo.error = string.Format(S._("资源包:{0}加载失败"), assetBundleName);
            }
            else
            {
                AssetBundleCreateRequest abRequest = AssetBundle.LoadFromMemoryAsync(((TextAsset)data).bytes);
                yield return abRequest;

                try
                {
                    AssetBundle assetBundle = abRequest.assetBundle;
                    if (assetBundle != null)
                    {
                        assetBundleInfo.assetBundle = assetBundle;
                        assetBundleInfo.assetBundleName = assetBundleName;
                        assetBundlePool.Add(assetBundleName, assetBundleInfo);
                    }
                    else
                    {
                        assetBundleInfo.error = string.Format(S._("资源包:{0}加载失败"), assetBundleName);
                        Debug.LogError(assetBundleInfo.error);
                    }
                }
                catch (UnityException ex)
                {
                    assetBundleInfo.error = ex.Message;
                    Debug.LogError(assetBundleInfo.error);
                }
            }
			// Releases the TextAsset that held the raw bytes once the bundle has been created from
			// them.
			Resources.UnloadAsset(data);
            data = null;
        }

        if (assetBundleInfo.error != null)
        {
            failed_asset.Add(assetBundleName);
        } else {
            switch (assetBundleInfo.file_level)
            {
                case EAssetReleaseOpportunity.ENotRelease:  break;
                case EAssetReleaseOpportunity.EResetScene:
                    toUnloadAssetBundleResetScene.Add(assetBundleName);
                    break;
                case EAssetReleaseOpportunity.EFreeScene:
                    toUnloadSceneAssetBundleFreeScene.Add(assetBundleName);
                    break;
            }
        }

		// Each waiting requester adds one to refCounter before its callback runs; for example,
		// three merged requests raise it by 3.
		List<AssetBundleLoadEvent> loadingCalls = null;
		if(loadingAssetBundle.TryGetValue(assetBundleName, out loadingCalls))
		{
			foreach(AssetBundleLoadEvent call in loadingCalls)
			{
				assetBundleInfo.refCounter += 1;
				call(assetBundleInfo);
            }
			loadingAssetBundle.Remove(assetBundleName);
		}
	}
    
	/// <summary>
	/// On a bundle error, or when a non-character asset is missing from the bundle, one bundle
	/// reference is released and an AssetInfo carrying the error is still passed to every waiting
	/// callback. Character elements skip the Contains check.
	/// </summary>
	private IEnumerator DoLoadAsset(AssetBundleInfo assetBundleInfo, string assetName, bool isCharacterElem, AssetBundleLoadImp operation)
	{
		AssetInfo assetInfo = new AssetInfo();

		if( assetBundleInfo.error != null )
		{
			UnLoadAssetBundle(assetBundleInfo);
			assetInfo.error = assetBundleInfo.error;
		}
		else if(!isCharacterElem && !assetBundleInfo.assetBundle.Contains(assetName))
		{
            UnLoadAssetBundle(assetBundleInfo);
			assetInfo.error = string.Format("Couldn't find assetName:{1} in assetBundle:{0}", assetName, assetBundleInfo.assetBundleName);
			Debug.LogError(assetInfo.error);
		}
		else
		{
			AssetBundleRequest assetReq = assetBundleInfo.assetBundle.LoadAssetAsync(assetName);
			while(!assetReq.isDone)
			{
				if( operation )
					operation.mProgress += assetReq.progress * 0.5f;
				yield return assetReq;
			}
			assetInfo.assetObject = assetReq.asset;
			assetInfo.assetBundleInfo = assetBundleInfo;
			assetInfo.assetName = assetName;
			assetInfo.refCounter = 0;

            // A name already in the global pool sets an error on the new info, but that info is
            // still added to the bundle's pool and handed to the callbacks.
            if (!assetPool.ContainsKey(assetName))
				assetPool.Add(assetName, assetInfo);
			else 
			{
				assetInfo.error = string.Format("Has same asset name:{0} in assetbundle:{1}", assetName, assetBundleInfo.assetBundleName);
				Debug.LogError(assetInfo.error);
			}
			assetBundleInfo.assetPool.Add(assetName, assetInfo);

			operation.mProgress = 1.0f;
			operation.mIsDone = true;

            switch (assetBundleInfo.file_level)
            {
                case EAssetReleaseOpportunity.ENotRelease: break;
                case EAssetReleaseOpportunity.EResetScene:
                    toUnloadAssetResetScene.Add(assetName);                    
                    break;
                case EAssetReleaseOpportunity.EFreeScene:
                    toUnloadSceneAssetFreeScene.Add(assetName);                    
                    break;
            }
        }

        string key = assetBundleInfo.assetBundleName + assetName;
		List<AssetLoadEvent> calls;
		if (loadingAsset.TryGetValue(key, out calls))
		{
			foreach (AssetLoadEvent call in calls)
			{
				// refCounter starts at 0, so after this loop it equals the number of merged
				// requesters.
				assetInfo.refCounter += 1;
				call(assetInfo);
			}
			loadingAsset.Remove(key);
		}

		// After the asset is loaded, a non-UI bundle is unloaded with false: the bundle's data is
		// freed and loaded objects stay alive. UI bundles stay loaded.
		if(assetBundleInfo.assetBundle != null && assetBundleInfo.file_type != EAssetType.EUI)
        {
			assetBundleInfo.assetBundle.Unload(false);
		}
	}

	/// <summary>
	/// yield return 1 waits one frame per check. A null counter passes straight through to the
	/// callback.
	/// </summary>
	private IEnumerator WaitDeps(DependenciesCounter counter, VoidDelegate callback)
	{
		while(counter && counter >0)
			yield return 1;
		callback();
	}
    #endregion

    #region 卸载资源

    /// <summary>
    /// Decrements the asset and its bundle. At 1 the asset is destroyed, so for example a count of
    /// 2 drops to 1 and the asset is kept. The bundle is unloaded with false and removed from the
    /// pool, without releasing its dependencies, unlike UnLoadAsset.
    /// </summary>
    public void UnLoadLayoutAsset(string assetName)
    {
        if (assetPool.ContainsKey(assetName))
        {
            var assetInfo = assetPool[assetName];
            if (--assetInfo.refCounter < 1)
            {
                Object.DestroyImmediate(assetInfo.assetObject, true);
                assetPool.Remove(assetName);
            }

            var assetBundleInfo = assetInfo.assetBundleInfo;
            if (--assetBundleInfo.refCounter < 1)
            {
                assetInfo.assetBundleInfo.assetBundle.Unload(false);
                assetBundlePool.Remove(assetInfo.assetBundleInfo.assetBundleName);
            }
        }
    }

    /// <summary>
    /// need_gc becomes ignore_ref, so the bundle and its dependencies are released whatever the
    /// bundle's count.
    /// </summary>
    public void UnLoadAsset(string assetName, bool need_gc = false)
	{
		if (assetPool.ContainsKey(assetName))
		{
			var assetInfo = assetPool[assetName];
			if (--assetInfo.refCounter < 1)
			{
				Object.DestroyImmediate(assetInfo.assetObject, true);
                assetPool.Remove(assetName);
			}
			UnLoadAssetBundle(assetInfo.assetBundleInfo, need_gc);
		}
	}

	/// <summary>
	/// Each dependency loses one reference through the recursive call. Only UI bundles get
	/// Unload(true) here, because non-UI bundles were already unloaded with false after their asset
	/// loaded.
	/// </summary>
	private void UnLoadAssetBundle(AssetBundleInfo assetBundleInfo, bool ignore_ref = false)
	{
		if(!assetBundleInfo)
			return;

		if (--assetBundleInfo.refCounter < 1 || ignore_ref)
		{
			foreach (var dep in assetBundleInfo.dependencies)
				UnLoadAssetBundle(dep, false);

            if (assetBundleInfo.file_type == EAssetType.EUI && assetBundleInfo.assetBundle != null)
				assetBundleInfo.assetBundle.Unload(true);

			assetBundlePool.Remove(assetBundleInfo.assetBundleName);
		}
	}

    /// <summary>
    /// Clears the spawn queues first, then destroys everything on the lists by name, ignoring
    /// reference counts. is_reset true frees only the reset-scene lists; false also frees the
    /// free-scene lists and all downloader data.
    /// </summary>
    public void UnLoadAllAsset(bool is_reset)
    {
        ClearBornQueue(is_reset);

        //卸载临时资源
        foreach (var value in toUnloadAssetResetScene) {
            if (assetPool.ContainsKey(value)) {
                Object.DestroyImmediate(assetPool[value].assetObject, true);
                assetPool.Remove(value);
            }
            characterDownloader.FreeData(value);
        }
        toUnloadAssetResetScene.Clear();

        foreach (var value in toUnloadAssetBundleResetScene) {
            // Unload(true) also destroys every object that was loaded from the bundle.
            if (assetBundlePool.ContainsKey(value)) {
                if (assetBundlePool[value].assetBundle != null)
                {
                    assetBundlePool[value].assetBundle.Unload(true);
                    Object.DestroyImmediate(assetBundlePool[value].assetBundle, true);
                }                
                assetBundlePool.Remove(value);
            }
            characterDownloader.FreeData(value);
        }
        toUnloadAssetBundleResetScene.Clear();

        if (!is_reset)
        {
            foreach (var value in toUnloadSceneAssetFreeScene)
            {
                if (assetPool.ContainsKey(value))
                {
                    Object.DestroyImmediate(assetPool[value].assetObject, true);
                    assetPool.Remove(value);
                }
            }
            toUnloadSceneAssetFreeScene.Clear();

            foreach (var value in toUnloadSceneAssetBundleFreeScene)
            {
                if (assetBundlePool.ContainsKey(value))
                {
                    if(assetBundlePool[value].assetBundle != null)
                    {
                        assetBundlePool[value].assetBundle.Unload(true);
                        Object.DestroyImmediate(assetBundlePool[value].assetBundle, true);
                    }                    
                    assetBundlePool.Remove(value);
                }
            }
            toUnloadSceneAssetBundleFreeScene.Clear();

            characterDownloader.FreeData();
        }
    }
    #endregion

    //加载指定目录的资源
    public bool LoadAsset(IAssetEvent asset_req, string target_dir = null)
    {
        asset_req.LoacationDir = target_dir;
        asset_req.FullPath = target_dir + asset_req.AssetBundleName;
        Load(asset_req);
        return true;
    }

    #region 发布场景内容
    /// <summary>
    /// Does nothing while the local-player queue still holds entries. If the first wave is already
    /// empty, the scene load finishes here; otherwise Update finishes it when that queue drains.
    /// </summary>
    public void FinishLoadLocalPlayer() {
        //玩家Asset加载完成立记该Bit为True
        if (localPlayerBornQueue.Count > 0)
            return;

        isLocalPlayerLoaded = true;

        //第一波加载完成
        if (firstBornQueue.Count <= 0)
        {
            isFinishLoadFirstBorn = true;
            Control.mySceneManager.FinishSceneLoad();
        }
    }

    public void SetLocalPlayerAsset(BornSync asset_req)
    {
        localPlayerBornQueue.Enqueue(asset_req);
    }

    public void SetFirstBornAsset(BornSync asset_req)
    {
        firstBornQueue.Enqueue(asset_req);
    }

    public void SetActorBornAsset(BornSync asset_req)
    {
        actorBornQueue.Enqueue(asset_req);
    }
    /// <summary>
    /// Passing is_reset as true leaves the local player marked loaded, so the first-born queue can
    /// run without another FinishLoadLocalPlayer call.
    /// </summary>
    public void ClearBornQueue(bool is_reset)
    {
        localPlayerBornQueue.Clear();
        firstBornQueue.Clear();
        actorBornQueue.Clear();
        isFinishLoadFirstBorn = false;
        isLocalPlayerLoaded = is_reset; 
    }

    public UnityEngine.Object GetObjectFromAssetBundle(string prefabName)
    {
        if(prefabName == null || prefabName == string.Empty)
        {
            return null;
        }

        return null;
    }
    #endregion
}
