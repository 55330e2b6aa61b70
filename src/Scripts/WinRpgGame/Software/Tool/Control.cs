/*
 * Boots the game and drives its top-level state machine from one persistent MonoBehaviour. Update
 * first runs LoadStart, which creates every manager into static fields, loads the persistent UI
 * layouts and wires ComponentEngine. It then moves the status through a device check and login,
 * where a coroutine either loads or creates a save record and loads all static data.
 * SetLoadingScene queues a scene name that Update loads once hadAllStaticData is set, and
 * OnSceneWasLoaded finishes camera or dungeon-layout setup. Native payment and ad results come
 * back as "tag#code#payload" strings to DeviceCallback_GP.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AssetEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
	
/**
 * 游戏逻辑的最核心控制类.
 * Debuger封装了日志打印方法,和生成补丁服务器接口通讯方法,测试功能
 * AssetEngine.Resoure  更新系统
 * AssetManager 封装了常规的资源加载方式,这种资源加载方式效率最高,可以缓存资源
 * MySceneManager 大场景切换设置和加载控制类
 * ChapterManager     副本章节管理
 * MonsterManager     游戏中怪物资源数据管理
 * AudioManager 声音管理类
 * SkillManager 技能配置资源管理
 * CameraAnimationManager  摄影镜头动画管理
 * GUIManager 游戏UI 管理
 * InputManager 输入管理
 * ShowFps  显示FPS 组件
 * EventTimerManager 游戏异步事件管理器
 * NetManager 网络基础管理器
 * MyGuideManager 新手引导资源管理器
 * */
public class Control : MonoBehaviour 
{	
	/// <summary>
	/// Each manager and GUI below is a static field that stays null until LoadStart runs, so other
	/// code can reach them only after the first Update.
	/// </summary>
	public static AssetManager 		    assetManager;
	
	public static MySceneManager   	  mySceneManager;
	public static ChapterManager	   chapterManager;
	public static MonsterManager	   monsterManager;
	public static PlayerManager		   playerManager;
	public static AudioManager		     audioManager;
	public static SkillManager		     skillManager;
	public static PropsManager		     propsManager;
	public static CameraAnimationManager  cameraAnimationManager;
	
	public static GUIManager				  guiManager;
	public static InputManager			     inputManager;
	public static ShowFps			             fps;
	public static EventTimerManager     eventTimerManager;
	public static NetManager  			      netManager;
	public static MyGuideManager 	    myGuideManager;
	public static GameObject         guiManagerGameObject;
	
	public static MainGUI mainGUI;
	public static LoadingGUI loadingGUI;
	public static GetPropTipsGUI propTipsGUI;
	public static MissionCompletedTipsGUI missionTipsGUI;
	private static LoginGUI loginGUI;
	
	public static ErrorReporter errorReporter;

    //游戏处于的状态
    public static int STATUS_INIT = 10;                      
    public static int STATUS_CHECK_COA = 12;// 检测Android平台手机Root
    public static int STATUS_NOT_COA = 9999;// 检测不通过
    public static int STATUS_LOGO = 20;               
    public static int STATUS_LOGIN = 30;              
    public static int STATUS_CREATE_CHAR = 40;         
    public static int STATUS_START_LOAD = 50;         //加载场景中
    public static int STATUS_LOADING_DATA = 60;       //加载场景数据中
    public static int STATUS_GAMELOOP = 70;         //游戏进入循环状态中

	
	//加载类型
	public static int LOADTYPE_SCENE = 1;//副本类型
	public static int LOADTYPE_PLAYER = 2; //玩家主角加载
	public static int LOADTYPE_ACTOR = 3;  //玩家其它角色加载
	public static int LOADTYPE_CREATE_ACTOR = 4;  //创建角色中
	
	/// <summary>
	/// Update compares this only by equality against the STATUS_ constants, so their numeric order
	/// carries no meaning. Because the constants are static fields rather than const, the
	/// comparisons read whatever values they currently hold.
	/// </summary>
	public static int gameStatus = STATUS_INIT;
    public static int iLastGameStatus;
	public static int iLoadType;
	
	public static bool isHadRecord;
	public static bool isHadExistFuben;
	/// <summary>
	/// Gates both the scene-load step in Update and BeginGame. LoadAllStaticDataFromDat also
	/// returns early once it is true, so the .dat tables are read at most once.
	/// </summary>
	private static bool hadAllStaticData = false;
	public static bool isHadBeginGame = false;
	public const string SCENE_MAINSCENE  = "denglu"; 
	public const string FUBEN_NULL = "fuben";
	/// <summary>
	/// Holds the scene queued by SetLoadingScene. OnSceneWasLoaded ignores scene loads while it is
	/// null or empty, which covers any load that happens before the first SetLoadingScene.
	/// </summary>
	private string strSceneName;
	public static EventSystem eventSystem;
		
	private static AssetBundleLoadImp async_operation;
	
	public GameObject eventSystemObject;
	public GameObject logoBgObject;
	public GameObject targetPos;	// 跳转地点构想
	
	/// <summary>
	/// Accumulates 20 after each of five loading steps in LoadAllStaticDataFromDat, reaching 100
	/// after one full pass.
	/// </summary>
	private float CURR_LOADING_BAR_VALUE;
	private Props showProps;
	
	private static bool isPause;
		
	/// <summary>
	/// Pause works as a counter so that overlapping requests nest. For example, two callers each
	/// add 1 (count 2), one subtracts (count 1, still paused), and the other subtracts (count 0,
	/// unpaused).
	/// </summary>
	private static int iPauseNumber;
	public static bool IsPause
	{
		get
		{
			return isPause;	
		}

	}
	
	/// <summary>
	/// Negative values are clamped to 0, so setting -2 gives a count of 0 and IsPause false. Any
	/// count above 0 makes IsPause true.
	/// </summary>
	public static int Pause
	{
		get
		{
			return iPauseNumber;
		}
		set
		{
			iPauseNumber = value;
			if(iPauseNumber<0)
			{
				iPauseNumber = 0;
			}
			if(iPauseNumber>0)
			{
				isPause = true;
			}
			else
			{
				isPause = false;
			}
		}
	}
	
	
	/// <summary>
	/// 相机参数信息
	/// 水平方向角度,垂直方向角度,相机离地面高度,相机离地面球体半径
	/// </summary>
	public static float[] InitCameraInfo;
	public static Vector3 InitBornPos;
	public static string InitMusic;

    //google BIlLing 全局变量
	public static bool hadGetSkuDetials = false;

	//google bv广告初始化完毕
	private static bool hadInitIapSDK = false;
	
	//google  pay
	public static bool successfullyInitIapSDK = false;
	/// <summary>
	/// Set when an "init_ad" callback reports code 0.
	/// </summary>
	public static bool existAd = false;
	public static bool sameDay = false;
	/// <summary>
	/// Parsed from the saved exit-time string in LoadRecord; sameDay depends on it.
	/// </summary>
	public static DateTime lastExitTime;
	
	//--------------------------------------------------------------------------------------
	void Awake()
	{
		//----保证整个游戏MONO中数据常驻-------
		DontDestroyOnLoad(this);
		// DontDestroyOnLoad keeps this object and every component later added to it alive across
		// scene loads. That is what lets the managers attached in LoadStart persist.
		Application.runInBackground = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 30;

		Shader.WarmupAllShaders();
		
        // With vSyncCount at 0, Unity honours the targetFrameRate of 30 set above instead of
        // syncing to the display refresh.
        QualitySettings.vSyncCount = 0;
		gameStatus = STATUS_INIT;
		
		// Every scene load, including ones started outside this class, routes through
		// OnSceneWasLoaded.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneWasLoaded;
	}
	
	/// <summary>
	/// Runs once, from the first Update in STATUS_INIT, because it switches the status to
	/// STATUS_CHECK_COA before returning.
	/// </summary>
	void LoadStart()
	{
		Resource.ReadConfig();
		Resource.CheckDir();
		Statistics.OnStart();
		Statistics.SetAccount(Statistics.GetDeviceID(),"dungeonraid","evlatix");
		Statistics.OnEnable(!Config.language.Equals(Config.LANGUAGES[0]));
		// Screen and image scales must be computed here, before InitComponentEngine copies
		// Utils.imageScaleX, imageScaleY, scaleX and scaleY.
		Utils.InitScreenScale(720f, 1280f);
		Utils.InitImageScale();
		Utils.InitFightGUIScale(720f,1280f);
		
		Config.InitSystem();
		
		if(Config.isDebugLog)
		{
			this.gameObject.AddComponent<UnityGuiConsole>();	
		}
		
		
		// The asset manager is created and initialised before the layouts below, whose callbacks
		// call UnLoadLayoutAsset on it.
		assetManager = this.gameObject.AddComponent<AssetManager>();
		assetManager.Init();
		
		netManager = new NetManager();
		
		guiManagerGameObject = new GameObject("UIManager");
		// The event system and, later, the logo background are reparented under the UIManager
		// object together with every loaded layout.
		eventSystemObject.transform.SetParent(guiManagerGameObject.transform);
		
		eventSystem = eventSystemObject.GetComponent<EventSystem>();
		guiManager = guiManagerGameObject.AddComponent<GUIManager>();
		mySceneManager = this.gameObject.AddComponent<MySceneManager>();
		inputManager = this.gameObject.AddComponent<InputManager>();
		audioManager = this.gameObject.AddComponent<AudioManager>();
        mySceneManager.SetControlObject(this);

		chapterManager = new ChapterManager();
		
		eventTimerManager = this.gameObject.AddComponent<EventTimerManager>();
		fps			      = guiManagerGameObject.AddComponent<ShowFps>();
		fps.IsShowFPS = true;
		
		cameraAnimationManager = this.gameObject.AddComponent<CameraAnimationManager>();
		playerManager = new PlayerManager();
		monsterManager = new MonsterManager();
		skillManager = new SkillManager();
		propsManager = new PropsManager();
		
		errorReporter = new ErrorReporter();
		myGuideManager = new MyGuideManager();
		
		CommonTexture.Load(true);
		
		// Set before the layout loads so that the next Update runs the device check, even if the
		// layout callbacks have not fired yet.
		gameStatus = STATUS_CHECK_COA;
		
		logoBgObject.transform.SetParent(guiManagerGameObject.transform);
		loginGUI = new LoginGUI(this,false);
		Resource.LoadLayout("LoginGUI",delegate(GameObject ui)
			{
				ui.transform.SetParent(guiManagerGameObject.transform);
				loginGUI.GameObject = ui;
				// The sorting orders stack the canvases from back to front: main at -10, login at
				// -1, the two tip layouts at 3 and loading at 4.
				loginGUI.Canvas.sortingOrder = -1;
                loginGUI.Init();
                loginGUI.Open();
			},AssetEngine.EAssetReleaseOpportunity.ENotRelease);
		
		mainGUI = new MainGUI();
		Resource.LoadLayout("MainGUI",delegate(GameObject ui)
			{
				ui.transform.SetParent(guiManagerGameObject.transform);
				mainGUI.GameObject = ui;
				mainGUI.Canvas.sortingOrder = -10;
				mainGUI.Init();
				// After the instance exists, each layout's asset is unloaded, except LoginGUI,
				// whose asset is released later in FreeLoginGUI.
				assetManager.UnLoadLayoutAsset("MainGUI");
				
				// The payment-failure notice is logged only if an "init_pay" callback has already
				// arrived with a failure by the time this layout finishes loading.
				if(hadInitIapSDK && !successfullyInitIapSDK)
				{
					Debuger.Log(S._("支付系统初始化失败,将无法购买商品!请确保网络正常后重试!"));
				}
				
			},AssetEngine.EAssetReleaseOpportunity.ENotRelease);
		
		loadingGUI = new LoadingGUI();
		Resource.LoadLayout("LoadingGUI",delegate(GameObject ui)
			{
				ui.transform.SetParent(guiManagerGameObject.transform);
				loadingGUI.GameObject = ui;
				loadingGUI.Canvas.sortingOrder = 4;
				loadingGUI.Init();
				// The loading screen is initialised but hidden. It is shown later by
				// CheckLoadingGUI or SetLoadingScene.
				loadingGUI.Close();
				assetManager.UnLoadLayoutAsset("LoadingGUI");
			},AssetEngine.EAssetReleaseOpportunity.ENotRelease);

		propTipsGUI = new GetPropTipsGUI();
		Resource.LoadLayout("GainGUI",delegate(GameObject ui)
			{
				ui.transform.SetParent(guiManagerGameObject.transform);
				propTipsGUI.GameObject = ui;
				propTipsGUI.Canvas.sortingOrder = 3;
				propTipsGUI.Init();
				propTipsGUI.Open();
				assetManager.UnLoadLayoutAsset("GainGUI");
			},AssetEngine.EAssetReleaseOpportunity.ENotRelease);
		
		missionTipsGUI = new MissionCompletedTipsGUI();
		Resource.LoadLayout("MissionCompletedTipsGUI",delegate(GameObject ui)
			{
				ui.transform.SetParent(guiManagerGameObject.transform);
				missionTipsGUI.GameObject = ui;
				missionTipsGUI.Canvas.sortingOrder = 3;
				missionTipsGUI.Init();
				missionTipsGUI.Open();
				assetManager.UnLoadLayoutAsset("MissionCompletedTipsGUI");
			},AssetEngine.EAssetReleaseOpportunity.ENotRelease);
		
		// Must run last in this method because it reads audioManager and the Utils scales set up
		// above.
		InitComponentEngine();
	}

	void Update()
    {
        if (gameStatus == STATUS_INIT)
        {
            LoadStart();
        }
       else if(gameStatus == STATUS_CHECK_COA)
       {
			// A result of 1 moves on to login. Any other value parks the status at STATUS_NOT_COA,
			// which has no branch here, so the flow does not advance past it.
			int ret = DeviceInterface.ReCrack();
			if(ret == 1)
			{
            	IntoLoginStatus();
			}
			else
			{
				gameStatus = STATUS_NOT_COA;
			}
       }
       else if(gameStatus == STATUS_START_LOAD)
       {
       		// The scene queued by SetLoadingScene waits here, frame after frame, until the record
       		// coroutine has set hadAllStaticData.
       		if(!hadAllStaticData)
			{
				return;
			}
			async_operation = (AssetBundleLoadImp)assetManager.LoadScene(strSceneName,LoadSceneMode.Single,
				delegate(string error)
				{
					if(error != null)
					{
                        Debuger.Log(error);
					}
					
				});

			 // Moving to STATUS_LOADING_DATA, whose branch is empty, keeps LoadScene from being
			 // called again on later frames.
			 gameStatus = STATUS_LOADING_DATA;
       }
       else if(gameStatus == STATUS_LOADING_DATA)
       {

       }
       
       	// On Android the Escape key saves all player data before asking the device layer to exit.
       	// Its answer returns as an "exit" callback.
       	if(Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
		{
			if(playerManager != null)
			{
				playerManager.SaveAllPlayerData();	
			}
			GpDeviceInterface.GoogleExitGame();
		}
		// The network manager is ticked every frame, whatever the status.
		netManager.Update();
    }

	/// <summary>
	/// 初始化UI组件的配置
	/// </summary>
	private void InitComponentEngine()
	{
		//全局配置
		ComponentEngine.ComponentConfig.commonFont 				= CommonFont.commonFont;

		/**角色名字大小**/
		ComponentEngine.ComponentConfig.MasterNameSize 			= CommonFont.Size16; 
		/**其它玩家名字大小**/
		ComponentEngine.ComponentConfig.OtherPlayerNameSize 	= CommonFont.Size22;
		/**玩家名字大小**/
		ComponentEngine.ComponentConfig.LocalPlayerNameSize 	= CommonFont.Size22;
		/**阵营名字大小**/
		ComponentEngine.ComponentConfig.CampNameSize 			= CommonFont.Size18;
		/**消息泡泡字体大小**/
		ComponentEngine.ComponentConfig.MsgBubbleSize 			= CommonFont.Size24;
		/**聊天内容字体大小**/
		ComponentEngine.ComponentConfig.MyTextViewSize 			= CommonFont.Size28;
		/**是否启用省阴影投射**/
		ComponentEngine.ComponentConfig.isSupportShadow 		= Config.isCastShadow;
		/**语言版本**/
		ComponentEngine.ComponentConfig.language				= Config.language;
		/**声音音量**/
		ComponentEngine.ComponentConfig.fSoundVolume 			= audioManager.soundVolume;

		//绘制纹理
		ComponentEngine.ComponentGraphics.DrawScaleTexture 		= Graphics.DrawScaleTexture;

		//资源
		ComponentEngine.ComponentConfig.EXTERNAL_RES 			= Config.EXTERNAL_RES;
		// These assignments copy the current values and method references into ComponentEngine's
		// static slots. Value fields such as fSoundVolume and the scales are snapshots, so later
		// changes on this side do not reach ComponentEngine.
		ComponentEngine.ComponentResource.GetResourceName 		= Resource.GetResourceName;
		ComponentEngine.ComponentResource.GetIcon 		        = Resource.GetIcon;
		ComponentEngine.ComponentResource.FreeIcon 		        = Resource.FreeIcon;
		ComponentEngine.ComponentResource.LoadUI 		        = Resource.LoadTexture2D;
		ComponentEngine.ComponentResource.GetPrefab             = Resource.GetPrefab;
		ComponentEngine.ComponentResource.R_DIR 				= Resource.R_DIR;
		ComponentEngine.ComponentResource.S_DIR 				= Resource.S_DIR;
		ComponentEngine.ComponentResource.I_DIR 				= Resource.I_DIR;
		ComponentEngine.ComponentResource.AI_DIR 				= Resource.AI_DIR;
		ComponentEngine.ComponentResource.SKILL_DIR 			= Resource.SKILL_DIR;
		ComponentEngine.ComponentResource.IMAGE_DIR 			= Resource.IMAGE_DIR;
		ComponentEngine.ComponentResource.AUDIO_DIR 			= Resource.AUDIO_DIR;
		ComponentEngine.ComponentResource.DAT_DIR 				= Resource.DAT_DIR;
		ComponentEngine.ComponentResource.ACTOR_DIR 			= Resource.ACTOR_DIR;
		ComponentEngine.ComponentResource.SCENE_DIR 			= Resource.SCENE_DIR;
		ComponentEngine.ComponentResource.EFFECT_DIR 			= Resource.EFFECT_DIR;
		ComponentEngine.ComponentResource.GUIDE_DIR 			= Resource.GUIDE_DIR;
	
		//其它
		ComponentEngine.ComponentUtils.LoadAsset                = assetManager.LoadAsset;
		ComponentEngine.ComponentUtils.UnLoadAsset              = assetManager.UnLoadAsset; 
		ComponentEngine.ComponentUtils.imageScaleX              = Utils.imageScaleX;
		ComponentEngine.ComponentUtils.imageScaleY              = Utils.imageScaleY;
		ComponentEngine.ComponentUtils.gui_scale                = new Vector2(Utils.scaleX,Utils.scaleY);
		ComponentEngine.ComponentUtils.GetStringRect            = Utils.GetStringRect;
		ComponentEngine.ComponentUtils.GetRect                  = Utils.GetRect;
		ComponentEngine.ComponentUtils.ZoomGameObject           = Utils.ZoomGameObject;
		ComponentEngine.ComponentUtils.GetTerrainPos            = Utils.GetTerrainPos;
		ComponentEngine.ComponentUtils.GetWorldToScreenPoint    = Utils.GetWorldToScreenPoint;
		ComponentEngine.ComponentUtils.FindGameObjectInChilds   = Utils.FindGameObjectInChilds;
		ComponentEngine.ComponentUtils.GetBodyBone              = Utils.GetBodyBone;
		ComponentEngine.ComponentUtils.EnumNode                 = Utils.EnumNode;
		ComponentEngine.ComponentUtils.TweenExpoEaseOut         = Utils.TweenExpoEaseOut;
		ComponentEngine.ComponentUtils.GetCombatPromptColor     = Utils.GetCombatPromptColor;
		ComponentEngine.ComponentConfig.MsgBubbleBgTex			= FadeInOut.fadeOutTexture;

		//调试
		ComponentEngine.ComponentDebuger.Log                    = Debuger.Log;
		ComponentEngine.ComponentDebuger.LogError               = Debuger.LogError;
		ComponentEngine.ComponentDebuger.LogWarning             = Debuger.LogWarning;
	}
	
	void OnGUI()
	{
	}
	
	public void IntoLoginStatus()
	{
		gameStatus = STATUS_LOGIN;         //登录
        // The IS_EXIST_RECORD key decides the path. When it is absent a new record is created;
        // when it is present the banner is shown, data saving is triggered and the existing record
        // is loaded.
        isHadRecord = PlayerPrefs.HasKey(RecordId.IS_EXIST_RECORD);
        if (!isHadRecord)
       	{
            StartCoroutine(CreateRecord());
       	}
       	else
       	{
	       	GpDeviceInterface.GoogleShowBanner(0,14);
	       	GpDeviceInterface.SaveData(false);
       		 StartCoroutine(LoadRecord());
       	}
	}
	
	/// <summary>
	/// 加载大场景信息数据
	/// </summary>
	private void InitMainSceneData()
	{
		// InitCameraInfo needs at least four entries. Index 3 feeds the distance and index 2 the
		// height, matching the documented order (horizontal angle, vertical angle, height,
		// radius).
		mySceneManager.mainCameraScript.SetAngleX(InitCameraInfo[0]);
		mySceneManager.mainCameraScript.SetAngleY(InitCameraInfo[1]);
		mySceneManager.mainCameraScript.SetDist(InitCameraInfo[3]);
		mySceneManager.mainCameraScript.SetCameraHeight(InitCameraInfo[2]);
	}
	
	/// <summary>
	/// 加载存档
	/// </summary>
	/// <returns>The record.</returns>
    private IEnumerator LoadRecord()
    {
        // Yielding one frame defers the heavy loading until after the frame that started the
        // coroutine.
        yield return 0;
		
		//判断是否是同一天
		sameDay = false;
		// sameDay is true only when the stored exit time falls on the same year, month and day as
		// DateTime.Now. It is later passed to the guide data loader.
		if(PlayerPrefs.HasKey(RecordId.LAST_EXIT_TIME))
		{
			string exitTime = PlayerPrefs.GetString(RecordId.LAST_EXIT_TIME);
			if(exitTime != null && exitTime != string.Empty)
			{
				// DateTime.Parse throws on a string it cannot read, which would end this coroutine
				// before any data loads.
				lastExitTime = DateTime.Parse(exitTime);
				DateTime nowTime = DateTime.Now;
				if(nowTime.Year == lastExitTime.Year
					&& nowTime.Month == lastExitTime.Month
					&& nowTime.Day == lastExitTime.Day)
				{
					sameDay = true;
				}
			}
		}
		
        // The static tables must be loaded before the record data and the per-GUI records that
        // build on them.
        LoadAllStaticDataFromDat();
        playerManager.LoadRecordData();
	    playerManager.InitPlayersData();
	    EquipStoreGUI.LoadRecord();
	    UIFubenInfoItem.LoadRecord();
	    AdGUI.LoadRecord();
	    // This is set before InitSceneCore and LoginScene, so any scene queued during login can
	    // proceed. CreateRecord sets it only after LoginScene.
	    hadAllStaticData = true;
	    mySceneManager.InitSceneCore();
		mySceneManager.BornPos	=  InitBornPos;
		 
	    mySceneManager.LoginScene(SCENE_MAINSCENE,0);
    }

    private IEnumerator CreateRecord()
    {
        yield return null;
		LoadAllStaticDataFromDat();
        playerManager.CreateRecord();
	    mySceneManager.InitSceneCore();
	    // The story is opened here only if BeginGame has already marked the game as begun.
	    // Otherwise BeginGame opens it itself when no record exists.
	    if(isHadBeginGame)
	    {
			EnterStoryShow();
	    }
		mySceneManager.BornPos	=  InitBornPos;
	    mySceneManager.LoginScene(SCENE_MAINSCENE,0);
	    hadAllStaticData = true;
    }
    
    private static void EnterStoryShow()
    {
	    StoryGUI storyGUI = new StoryGUI();
		guiManager.OpenGUI(storyGUI);
    }
    
	/// <summary>
	/// 加载通用数据,所有角色共用的基础数据
	/// </summary>
	private void LoadAllStaticDataFromDat()
	{
		// LoadRecord and CreateRecord both call this, and the guard makes a second call a no-op.
		if(hadAllStaticData)
		{
			return;	
		}
		
        Resource.LoadAllResNameFromDat();
        chapterManager.LoadSetupInfo();
        CURR_LOADING_BAR_VALUE += 20;
        propsManager.LoadBasePropsFromDat();
        PotionStoreGUI.LoadPotionDataFromDat();
        CURR_LOADING_BAR_VALUE += 20;
        monsterManager.LoadAllMonsterFromDat();
        CURR_LOADING_BAR_VALUE += 20;
        // isHadRecord decides whether player and chapter data load as a fresh game or as an
        // existing save.
        playerManager.LoadPlayerData(isHadRecord);
        CURR_LOADING_BAR_VALUE += 20;
        skillManager.LoadSkillInfosFromDat();
        CURR_LOADING_BAR_VALUE += 20;
        StoreManager.LoadAllStoreDataFromDat();//load all store data;
        // sameDay must already be computed, which LoadRecord does before calling this method.
        myGuideManager.LoadGuideDataFromDat(sameDay);
        NpcWaresManager.LoadAllStoreDataFromDat();
        chapterManager.LoadAllChapterFromDat(isHadRecord);
        mySceneManager.LoadAllSceneLayoutFromDat();//load all scene layout
        RewardManager.LoadMissionInfo();
        CommonSound.UI_LOGIN_MUSIC = InitMusic;
	}
	
	/// <summary>
	/// Statistics.OnEnd runs before Application.Quit so the session is closed first.
	/// </summary>
	public static void QuitGame()
	{
		Statistics.OnEnd();
		Application.Quit();
	}
	
	/// <summary>
	/// 销毁登录UI
	/// </summary>
	public static void FreeLoginGUI()
	{
		// Must run at most once, because loginGUI is nulled here and a second call would
		// dereference null.
		loginGUI.Close();
		loginGUI.GameObject.transform.SetParent(null);
		GameObject.Destroy(loginGUI.GameObject);
		loginGUI =null;
		assetManager.UnLoadAsset("LoginGUI",false);
	}
	
	/// <summary>
	/// 点击屏幕进入游戏
	/// </summary>
	public void BeginGame()
	{
		// The logo is destroyed on the first tap, even when the data is not ready yet and the
		// method returns right after.
		if(this.logoBgObject!=null)
		{
			GameObject.DestroyObject(this.logoBgObject);	
		}
		
		if(!hadAllStaticData)
		{
			return;	
		}
		
		// With a record, the login UI is released, the game is marked begun, scene loading is
		// finished and the loading screen is shown if needed. Without a record, the story opens
		// instead.
		if(isHadRecord)
		{
			FreeLoginGUI();
			isHadBeginGame = true;
			if(hadAllStaticData)
			{
				mySceneManager.FinishSceneLoad();	
			}
			
			CheckLoadingGUI();
		}
		else
		{
			EnterStoryShow();	
		}
	}
	
	/// <summary>
	/// 显示等待加载场景
	/// </summary>
	public static void CheckLoadingGUI()
	{
		// The loading screen opens unless the status is already STATUS_GAMELOOP.
		if (gameStatus != STATUS_GAMELOOP)
        {
            loadingGUI.Open();
        }
	}
	
	public void SetLoadingScene(string name)
	{
		iLoadType           = LOADTYPE_SCENE;
        // The previous status is kept in iLastGameStatus before switching to STATUS_START_LOAD,
        // which Update then acts on.
        iLastGameStatus     = gameStatus;
		strSceneName =  name;
        gameStatus          = STATUS_START_LOAD;
		if(isHadBeginGame)
		{
			loadingGUI.Open();
        }
		
		if(isHadBeginGame)
		{
			mySceneManager.SetLoadingScene(true);
		}
		// OnExtraSceneWasLoaded sets this back to true once the scene arrives.
		mySceneManager.FinishLoadBaseScene = false;
	}
	

	/// <summary>
	/// 加载到场景后初始化常量
	/// </summary>
	private void OnSceneWasLoaded(Scene scene,LoadSceneMode mode)
	{
		Debuger.Log("OnSceneWasLoaded  "+scene.name);
		// A scene load with no queued name is logged and otherwise ignored.
		if(strSceneName==null || strSceneName==string.Empty)
		{
			return;	
		}
		// Camera, loading flag and main-scene setup run for every queued scene before the
		// name-specific handling below.
		OnExtraSceneWasLoaded();
		if(strSceneName.Equals(Control.SCENE_MAINSCENE))
		{
			
		}
		else if(strSceneName.Equals(Control.FUBEN_NULL))
		{
			// In the dungeon scene, a pending continue state takes priority. Otherwise the current
			// chapter's layer layout is built.
			if(mySceneManager.toContinueDetails == null)
			{
				mySceneManager.LoadSceneLayout(ChapterManager.currChapter.CurrLayerDetails);
			}
			else
			{
				mySceneManager.LoadContinueScene();
			}
			skillManager.LoadCommonVisual();
		}
	}
	
	/// <summary>
	/// 设置场景附加的信息
	/// </summary>
	private void OnExtraSceneWasLoaded()
	{
		mySceneManager.GetCamera();
		mySceneManager.SetLoadingScene(false);

		mySceneManager.FinishLoadBaseScene = true;
		// The saved camera angles and distance are applied only outside a dungeon.
		if(!PlayerManager.IsInFuben)
		{
			InitMainSceneData();
		}
	}

 	/// <summary>
 	/// Unity calls this both when pausing and when resuming. The argument is ignored, so data is
 	/// saved in both cases.
 	/// </summary>
 	void OnApplicationPause(bool pause)
    {  //暂停
        if (playerManager != null)
        {
            playerManager.SaveAllPlayerData();
        }
        Debug.LogError(" -------OnApplicationPause----------");
    }
 
    void OnApplicationQuit()
    {  //退出
        if (playerManager != null)
        {
            playerManager.SaveAllPlayerData();
        }
    }
	
	/// <summary>
	/// 支付回调函数
	/// </summary>
	/// <param name="info"> callback result </param>
	public void DeviceCallback_GP(string info)
	{
		// Expects "tag#code#payload" with exactly three parts; anything else is dropped. Where the
		// code field is parsed with int.Parse, it must be an integer.
		Debuger.Log("DeviceCallback_Google=" + info);
		string[] infoArr = info.Split(new char[]{'#'});
		if(infoArr == null || infoArr.Length != 3)
		{
			return ;
		}
		
		switch(infoArr[0])
		{
		// Code 0 marks video ads as available, -1 logs the payload, and other codes are ignored.
		case "init_ad":
			switch(int.Parse(infoArr[1]))
			{
			case 0:
				existAd = true;
				GpDeviceInterface.existVideoAd = true;
				break;
			case -1:
				Debuger.Log(string.Format("init_ad : {0}",infoArr[2]));
				break;
			}
			break;
		case "init_pay":
			// Any "init_pay" result sets hadInitIapSDK, so the MainGUI callback can tell a failed
			// init from one that has not reported yet.
			hadInitIapSDK = true;//必须要经历一次初始化,哪怕失败了也要调用
			if(infoArr[1] == "0")
			{
				Debuger.Log(string.Format("init_pay : {0}",infoArr[2]));
				successfullyInitIapSDK = true;
				// SKU details are requested only if the static data is already loaded.
				if(hadAllStaticData)
				{
					GpDeviceInterface.GetSkuDetails();		
				}
			}
			else
			{
				successfullyInitIapSDK = false;
			}
			break;
		case "pay":
			// A "pay" callback with an empty payload is ignored. Otherwise it shows a result tip
			// (code 0 also completes the purchase and saves) and then removes the pending payment
			// query.
			if(infoArr[2] == string.Empty)
			{
				return;	
			}
			switch(int.Parse(infoArr[1]))
			{
			case 0:
				StoreManager.FinishGoogleBuy(infoArr[2]);
				playerManager.SaveAllPlayerData();
				guiManager.OpenGUI(new TipsInfoGUI(-1f,S._("购买成功！")));
				break;
			case -1:
				guiManager.OpenGUI(new TipsInfoGUI(-1f,S._("购买失败！")));
				break;
			case -2:
				guiManager.OpenGUI(new TipsInfoGUI(-1f,S._("购买取消了！")));
				break;
			case -3:
				guiManager.OpenGUI(new TipsInfoGUI(-1f,S._("其它错误！请稍后重试!")));
				break;
			default:
				break;
			}
			StoreManager.DelQueryPayment(infoArr[2], false);
			break;
		case "log":
			Debuger.Log(infoArr[2]);
			break;
		case "exit":
			// Code "0" quits immediately. Any other code asks the player to confirm first.
			if(infoArr[1] == "0")
			{
				QuitGame();
			}
			else
			{
				QuestionGUI questionGUI = new QuestionGUI(S._("确定离开游戏?"), new ExistGameQuestion(), false, null, null, 0, 0);
				guiManager.OpenGUI(questionGUI);
			}
			break;
		case "playVideoAD":
			switch(int.Parse(infoArr[1]))
			{
			case 1:
				// After a successful video ad (code 1), the reward is routed by the GUI id stored
				// in playVideoAdGUI.
				switch(GpDeviceInterface.playVideoAdGUI)
				{
				case 132:
				   EquipStoreGUI equipStore = (EquipStoreGUI)guiManager.FindGUI(132);
				   if(equipStore != null)
				   {
						equipStore.RefreshEquipments();
				   }
				   break;
				case 125:
					AdGUI.HandleGetAward();
					break;
				case 130:
					InventoryGUI.HanleUnlockPackage();
					break;
				case 116:
					PropsManager.HanleUnlockPackage();
					break;
				case 121:
					playerManager.HandleRelivePlayer(true);
				break; 
				case 101:
					mainGUI.RefreshFreeDiamond();
					// AdAwardDiamond is "|"-separated "kind,count" entries, and a null, empty or
					// "-1" value means there is no reward.
					if(MainGUI.AdAwardDiamond == null 
						|| MainGUI.AdAwardDiamond == "-1" 
						|| MainGUI.AdAwardDiamond == string.Empty)
					{
						return;
					}
					// For example, "1,50|-1" skips the "-1" entry and adds 50 diamonds through
					// ModifyDiamond, because kind 1 is credited as diamonds. Other kinds go
					// through HandleGetProps.
					string[] awardArr = MainGUI.AdAwardDiamond.Split(new char[]{'|'});
					if(awardArr == null || awardArr.Length < 1)
					{
						return;
					}
					string[] tmpArr = null;
					int propKind,num;
					List<UIPropTipsItem.PropTip> propTips = new List<UIPropTipsItem.PropTip>();
					Props prop;
					for (int i = 0;i<awardArr.Length;i++)
					{
						if(awardArr[i] == "-1")
						{
							continue;
						}
						tmpArr = awardArr[i].Split(new char[]{','});
						// A malformed entry, such as one missing its comma, is skipped by the
						// empty catch while the other entries are still granted.
						try
						{
							propKind = int.Parse(tmpArr[0]);
							num = int.Parse(tmpArr[1]);
							prop = PropsManager.CreateProps(propKind,num,false);
							
							if(propKind == 1)
							{
								PlayerManager.currRecord.ModifyDiamond(num, S._("视频广告"));
							}
							else
							{
								PropsManager.HandleGetProps(prop,true, S._("视频广告"));		
							}
							
							propTips.Add(new UIPropTipsItem.PropTip(prop));
						}
						catch(Exception){}
					}
					// Tips are collected only for entries that parsed, so the gain window opens
					// only when at least one reward was granted.
					if(propTips.Count > 0)
					{
						GainPropsGUI gainPropsGUI = new GainPropsGUI(propTips,null);
						guiManager.OpenGUI(gainPropsGUI);
						propTips.Clear();
					}
					break;
				case 119:
//挑战				
					break;
				}
				break;
			case 0:
			case 3:
			case 4:
				break;
			}
			break;
		case "playInterstitial":
			switch(int.Parse(infoArr[1]))
			{
			case 1:
				switch(GpDeviceInterface.playInterstitalGUI)
				{
				case 125:
					break;
				}
				break;
			case 0:
			case 3:
			case 4:
				break;
			}
			break;
		case "skudetail":
			// Code 0 marks SKU details as received. A payload of at least two comma-separated
			// parts, such as "a,b", sets the shown store price from its first two values. Other
			// codes log the payload.
			int result = int.Parse(infoArr[1]);
			if(result == 0)
			{
				hadGetSkuDetials = true;
				string[] priceArr = infoArr[2].Split(new char[]{','});
				if(priceArr == null || priceArr.Length < 2)
				{
					break;
				}
				StoreManager.SetStoreShowPrice(priceArr[0],priceArr[1]);
			}
			else 
				Debuger.Log(string.Format("getSkudetail : {0}",infoArr[2]));
			break;
		default:
			break;
		}
	}
}
