/*
 * Drives each dungeon floor and the town scene in the running game: it builds a floor's layout
 * under a fresh parent object, restores or creates its units, places the camera and then hands
 * play to the DomeSceneCore simulation. InitSceneCore must run before any loader, because
 * FinishSceneLoad, Update and FixedUpdate all call into the static sceneCore. Loading ends in
 * FinishSceneLoad, which only starts the game loop once assets, layout and game start are all
 * ready. While a floor runs, the class feeds touch and joystick input to the core, tracks placed
 * units and their nav nodes for saving and special abilities, and handles unit deaths. FreeScene
 * and LoginScene tear a scene down before the next one is built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ComponentEngine;
using UnityEngine;
using UnityEngine.UI;

public class MySceneManager : MonoBehaviour
{

    /// <summary>
    /// Distance constant kept with the scene settings; nothing in this class reads it.
    /// </summary>
    public const float VIEW_DIS = 20;
    /// <summary>
    /// Reasons for returning to town, stored in BackToTownType by LoginScene; BackToTown picks one
    /// of them.
    /// </summary>
    public const int LOGIN_GOTO_TOWN = 0;
    public const int DEATH_BACKTO_TOWN = 1;
    public const int SAVEDATA_BACKTO_TOWN = 2;
    public const int FUBEN_BACKTO_TOWN = 3;
    /// <summary>
    /// Delay constant that nothing in this class reads.
    /// </summary>
    private const int SUMMON_MONSTER_DELAY = 0;

    /// <summary>
    /// Shared simulation core, replaced on every InitSceneCore call; most per-frame work is
    /// forwarded to it.
    /// </summary>
    public static DomeSceneCore sceneCore;
    public static int BackToTownType = LOGIN_GOTO_TOWN;
    public static string DEFAULT_TIPS = S._("当你感觉吃力的时候强化装备是一个不错的选择。");
    public static float MonsterHideDistance = 25f;
    public static float BOSSHideDistance = 20f;

    SceneData currSceneData = null;
    /// <summary>
    /// Accumulates elapsed time in FixedUpdate so the core advances in whole 0.1 second steps.
    /// </summary>
    float fix_duratin = 0;
    private int iCurrReliveTime = 0;
    public GameObject cameraGameObject;
    public Camera mainCamera;
    public CameraFollow mainCameraScript;

    private bool hadFinishLoadBaseScene = false;
    private bool hadFinishLoadScene = false;
    private Control myControl;
    private FadeInOut fadeInout;
    public static bool isTouchGUIButton;
    public static bool hadFinishFuben = false;

    /// <summary>
    /// Ids of special abilities handled by OnSpecialElem; RANDOM_TRANSFER is 4 and ASSIGN_TRANSFER
    /// is 5.
    /// </summary>
    public const int RELIEVE_TRAP = 1;
    public const int SHOW_CHEST = 2;
    public const int OPEN_CHEST = 3;
    public const int ASSIGN_TRANSFER = 5;
    public const int RANDOM_TRANSFER = 4;
    /// <summary>
    /// Layouts read with mode 0; specialLayout below holds every other mode, and when both hold an
    /// id the special one is preferred.
    /// </summary>
    private Dictionary<int, SceneLayout> allLayout = new Dictionary<int, SceneLayout>();
    List<int> allLayoutIdList = new List<int>();
    Dictionary<int, SceneEvent> allSceneEvent = new Dictionary<int, SceneEvent>();


    /// <summary>
    /// Working copy of allLayoutIdList; CurrLayoutList creates it lazily and RemoveLayoutId shrinks
    /// it.
    /// </summary>
    List<int> allCurrLayoutIdList = null;
    Dictionary<int, SceneLayout> specialLayout = new Dictionary<int, SceneLayout>();

    public static SceneLayout currSceneLayout = null;//当前地图信息
    /// <summary>
    /// Checked by FinishSceneLoad; the loaders set it true and FreeScene sets it false.
    /// </summary>
    public bool hadFinisnLayout = true;
    /// <summary>
    /// Root object under which the current floor's geometry is built; it is destroyed and recreated
    /// on every load.
    /// </summary>
    GameObject scene_parent = null;
    int touch_hit_layer;
    /// <summary>
    /// While true, Update ignores touches, so the player can't tap to move during combat.
    /// </summary>
    bool isInBattle = false;

    public List<int> CurrLayoutList
    {
        // When the working list is missing or used up, it is refilled from allLayoutIdList, so
        // removing every id starts a new full cycle on the next read.
        get
        {
            if (allCurrLayoutIdList == null || allCurrLayoutIdList.Count < 1)
            {
                allCurrLayoutIdList = new List<int>(allLayoutIdList);
            }
            return allCurrLayoutIdList;
        }
    }

    /// <summary>
    /// Call only after CurrLayoutList has been read, since only that getter creates the list; ids
    /// that are absent are ignored.
    /// </summary>
    public void RemoveLayoutId(int id)
    {
        if (allCurrLayoutIdList.Contains(id))
        {
            allCurrLayoutIdList.Remove(id);
        }
    }

    /// <summary>
    /// Set elsewhere to ask for the next floor; FixedUpdate consumes it once and clears it.
    /// </summary>
    public DomeUnitCore gotoNextLayer = null;//要进入下一层

    public string strBgMusic = null;
    private long startLoadTime = 0;
    public Vector3 BornPos;
    public Vector3 BornDir;


    #region gameobject parent
    /// <summary>
    /// Creates the fade component and fresh collections before any loader can run.
    /// </summary>
    void Awake()
    {
        fadeInout = this.gameObject.AddComponent<FadeInOut>();
        allLayout = new Dictionary<int, SceneLayout>();
        allLayoutIdList = new List<int>();
        specialLayout = new Dictionary<int, SceneLayout>();
        unit_list = new Dictionary<DomeUnitCore, NavNode>();
        un_trigger_chests = new List<DomeUnitCore>();
        // Bitmask selecting physics layers 10, 14 and 18; every touch raycast in this class tests
        // only these layers.
        this.touch_hit_layer = 1 << 10 | 1 << 14 | 1 << 18;
    }

    /// <summary>
    /// Rebuilds an interrupted floor from toContinueDetails, which LoadContinueLayerDetails must
    /// have filled first; the layout id is looked up in specialLayout before allLayout.
    /// </summary>
    public void LoadContinueScene()
    {
        if (scene_parent != null)
        {
            GameObject.Destroy(scene_parent);
        }
        if (this.specialLayout.ContainsKey(toContinueDetails.iLayoutId))
        {
            currSceneLayout = specialLayout[toContinueDetails.iLayoutId];
        }
        else if (allLayout.ContainsKey(toContinueDetails.iLayoutId))
        {
            currSceneLayout = allLayout[toContinueDetails.iLayoutId];
        }
        scene_parent = new GameObject("scene_parent");
        // The floor is built 100 units above the origin.
        scene_parent.transform.position = new Vector3(0, 100, 0);
        startLoadTime = Utils.GetSystemMillisecond();
        // Restores the revive count saved with the interrupted run.
        ChapterManager.iCurrReliveTime = toContinueDetails.iReliveTime;
        currSceneLayout.BuildScene(scene_parent.transform,ChapterManager.currChapter.CurrLayerDetails.iLayerIndex);
        // A boss floor whose boss was still alive gets its units built fresh from the chapter's
        // layer data, so the fight starts over; any other floor restores the saved units and spawn
        // point.
        if (toContinueDetails.iLayerIndex == Chapter.LAYER_INDEX_BOSS && !toContinueDetails.isBossDeath)
        {
            currSceneLayout.BuildUnits(ChapterManager.currChapter.CurrLayerDetails, null);
        }
        else
        {
            currSceneLayout.BuildUnits(toContinueDetails);
            currSceneLayout.bornPos = toContinueDetails.bornPos;
        }
        BornPos = currSceneLayout.bornPos;
        strBgMusic = ChapterManager.currChapter.CurrLayerDetails.strMusic;
        // Camera settings come from the chapter's current layer, not from the saved data.
        Control.mySceneManager.mainCameraScript.SetFieldView(60);
        Control.mySceneManager.mainCameraScript.SetAngleX(ChapterManager.currChapter.CurrLayerDetails.fCameraAngleX);
        Control.mySceneManager.mainCameraScript.SetAngleY(ChapterManager.currChapter.CurrLayerDetails.fCameraAngleY);
        Control.mySceneManager.mainCameraScript.SetDist(ChapterManager.currChapter.CurrLayerDetails.fCameraDis);
        Control.mySceneManager.mainCameraScript.SetCameraHeight(ChapterManager.currChapter.CurrLayerDetails.fCameraHeight);
        Debuger.Log("finish LoadRandomScener  time=  " + (Utils.GetSystemMillisecond() - startLoadTime));

        // The layout is ready, so FinishSceneLoad can complete if assets are already loaded.
        hadFinisnLayout = true;
        FinishSceneLoad();
    }

    /// <summary>
    /// Frees the previous layout, picks the layout for the given layer, builds geometry and units,
    /// sets the camera and then tries to finish loading.
    /// </summary>
    public void LoadSceneLayout(LayerDetails layerDetails)
    {
        if (currSceneLayout != null)
        {
            currSceneLayout.FreeScene();
            currSceneLayout = null;
        }
        GuideLayerDetails guideLayerDetails = ChapterManager.GetGuideLayerDetails(layerDetails.iLayerId);

        // A tutorial layer takes its layout only from allLayout; the layer's own layout id is used
        // only when no tutorial layout was found.
        if (guideLayerDetails != null)
        {//引导关卡关卡情况
            if (allLayout.ContainsKey(guideLayerDetails.iLayoutId))
            {
                currSceneLayout = allLayout[guideLayerDetails.iLayoutId];
            }
        }

        if (currSceneLayout == null)
        {
            // A layout id present in both tables resolves to the special one.
            if (specialLayout.ContainsKey(layerDetails.iLayoutId))
            {
                currSceneLayout = specialLayout[layerDetails.iLayoutId];
            }
            else if (allLayout.ContainsKey(layerDetails.iLayoutId))
            {
                currSceneLayout = allLayout[layerDetails.iLayoutId];
            }
        }


        if (scene_parent != null)
        {
            GameObject.Destroy(scene_parent);
        }
        scene_parent = new GameObject("scene_parent");
        scene_parent.transform.position = new Vector3(0, 100, 0);
        startLoadTime = Utils.GetSystemMillisecond();
        currSceneLayout.BuildScene(scene_parent.transform, layerDetails.iLayerIndex);
        // guideLayerDetails is null for ordinary layers and is passed on to BuildUnits as it is.
        currSceneLayout.BuildUnits(layerDetails, guideLayerDetails);
        BornPos = currSceneLayout.bornPos;
        // Music comes from the chapter's current layer, while the camera values come from the
        // layerDetails argument.
        strBgMusic = ChapterManager.currChapter.CurrLayerDetails.strMusic;
        Control.mySceneManager.mainCameraScript.SetFieldView(60);
        Control.mySceneManager.mainCameraScript.SetAngleX(layerDetails.fCameraAngleX);
        Control.mySceneManager.mainCameraScript.SetAngleY(layerDetails.fCameraAngleY);
        Control.mySceneManager.mainCameraScript.SetDist(layerDetails.fCameraDis);
        Control.mySceneManager.mainCameraScript.SetCameraHeight(layerDetails.fCameraHeight);

        Debuger.Log("finish LoadRandomScener  time=  " + (Utils.GetSystemMillisecond() - startLoadTime));

        hadFinisnLayout = true;
        FinishSceneLoad();
    }

    /// <summary>
    /// Reads every layout record from the data file: a short count, then per record an int id, a
    /// byte mode, two strings and a float travel scale.
    /// </summary>
    public void LoadAllSceneLayoutFromDat()
    {
        allLayout.Clear();
        FileIO fileIO = new FileIO("ti_scene_layout.dat", true);
        if (fileIO.CheckFile())
        {
            try
            {
                int iNumber = fileIO.GetShort();
                Debug.Log("ti_scene_layout = " + iNumber);
                for (int i = 0; i < iNumber; ++i)
                {
                    SceneLayout layout = new SceneLayout();
                    // The four Init arguments are evaluated left to right, which is the order the
                    // fields sit in the file.
                    layout.Init(fileIO.GetInt(), fileIO.GetByte(), fileIO.GetString(), fileIO.GetString());
                    layout.fTravelScale = fileIO.GetFloat();
                    // Records without modules are dropped; mode 0 goes to allLayout, any other
                    // mode to specialLayout.
                    if (layout.modules != null && layout.modules.Length > 0)
                    {
                        if (layout.bMode == 0)
                        {
                            // Dictionary.Add throws on a repeated id; the catch below then logs it
                            // and every later record is skipped.
                            allLayout.Add(layout.iId, layout);
                            allLayoutIdList.Add(layout.iId);
                        }
                        else
                        {
                            // Repeated special ids are ignored, so the first record with an id is
                            // kept.
                            if (!specialLayout.ContainsKey(layout.iId))
                            {
                                specialLayout.Add(layout.iId, layout);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
            // Close runs after the catch, so the file is closed even when a record fails to parse.
            fileIO.Close();
        }
    }

    #endregion

    public bool FinishLoadBaseScene
    {
        get { return hadFinishLoadBaseScene; }
        set { hadFinishLoadBaseScene = value; }
    }

    public bool FinishLoadScene
    {
        get { return hadFinishLoadScene; }
    }

    /// <summary>
    /// Switches from loading to play. It returns with no effect until the game has begun, the
    /// first-spawn assets are loaded and the layout is built; nothing here retries, so it has to be
    /// called again once those conditions hold.
    /// </summary>
    public void FinishSceneLoad()
    {

        if (!Control.isHadBeginGame)
        {
            return;
        }
        if (Control.assetManager.isFinishLoadFirstBorn)
        {
            if (!hadFinisnLayout)
            {
                return;
            }
            // Closes loading, enters the game loop, places the player at BornPos and fades in.
            Control.loadingGUI.Close();
            Control.gameStatus = Control.STATUS_GAMELOOP;
            PlayerManager.currPlayerPos.CurrPosition = BornPos;
            FadeInOut(true);
            hadFinishLoadScene = true;
            Control.inputManager.SetJoystickObject(true);

            Debuger.Log("FinishLoadScene  time=  " + (Utils.GetSystemMillisecond() - startLoadTime));
            // strBgMusic may list several tracks split by '|'; the core's music mode and interval
            // decide how they alternate.
            Control.audioManager.SetSceneMusics(strBgMusic.Split('|'), null, (EMUSIC_PLAY_MODE)sceneCore.bMusicMode, sceneCore.fMusicInterval);
            Control.audioManager.PlayMusic(EMUSIC_TYPE.EMUSIC_SCENE);

            // With a chapter, the scene light and fog take the chapter colours and the core's base
            // id becomes the current layer id, which is also reported to statistics.
            if (ChapterManager.currChapter != null)
            {
                Light light = GameObject.FindObjectOfType<Light>();
                if (light != null)
                {
                    light.color = ChapterManager.currChapter.lightColor;
                }
                RenderSettings.fogColor = ChapterManager.currChapter.fogColor;
                sceneCore.iBaseId = ChapterManager.currChapter.CurrLayerDetails.iLayerId;
                Statistics.OnMission(1, string.Format("关卡:{0}", sceneCore.iBaseId), string.Empty);
                startLoadTime = Utils.GetSystemMillisecond();
            }
            else
            {
                // Without a chapter, the core's base id is fixed at 10000.
                sceneCore.iBaseId = 10000;
            }

            Control.mainGUI.Open();
            // isDeath keeps the player from being set to stand-by below, so a replayed death isn't
            // overridden; guideTrigger is cleared whenever a dialog opens instead.
            bool isDeath = false;
            bool guideTrigger = true;

            if (PlayerManager.IsInFuben)
            {
                PlayerManager.currPlayerPos.Transform.eulerAngles = currSceneLayout.bornDir;
                Control.mainGUI.ModifyLayerInfo(ChapterManager.currChapter.CurrLayerDetails.iLayerIndex, ChapterManager.currChapter.CurrLayerDetails.strName);
                RewardManager.CheckMissionCondition(TaskType.EFinishLayer, ChapterManager.currChapter.CurrLayerDetails.iLayerId.ToString(), 1);
                if (AdGUI.toGetAward)
                {
                    AdGUI.GetAward();
                }
                // Saved run state is applied once and then cleared, so a later floor load doesn't
                // replay it.
                if(toContinueDetails != null)
                {
                    if (toContinueDetails.isDeath)
                    {
                        // The death is scheduled 3 frames ahead of the core's current frame, so
                        // the core applies it on a later step instead of the one now running.
                        FrameDeathSync msg = new FrameDeathSync(PlayerManager.currPlayerUnit.iRealId, (uint)(DomeSceneCore.Instance.iCurrSelfFrameNumber + 3));
                        msg.iBigType = 1;
                        isDeath = true;
                        PlayerManager.currPlayerUnit.DoAction(msg, DomeSceneCore.Instance);
                        SceneLayout.curr_enter_battle_pos = new Vector3(toContinueDetails.curr_target_dir.x, 0, toContinueDetails.curr_target_dir.z);
                    }
                    else
                    {
                        // A living player gets the saved HP back.
                        PlayerManager.currPlayerFightAttr.SetAttribute(EnumAttrType.iCurrHp, toContinueDetails.iHp);
                    }
                    SceneLayout.LoadMarkTex();
                    toContinueDetails = null;
                }
                
            }
            else
            {
                //中断副本询问
                Control.mainGUI.SetSceneCameraAngleY(180);
                // In town, an interrupted run takes priority over the rating prompt; the flag is
                // cleared so the question is asked only once.
                if (Control.isHadExistFuben)
                {
                    guideTrigger = false;
                    Control.guiManager.OpenGUI(new QuestionGUI(S._("检测到有中断存档,是否继续?"), new ContinueLastChapterQuestion()));
                    Control.isHadExistFuben = false;
                }
                else
                {
                    if (PlayerManager.currRecord.CheckToRate())
                    {
                        guideTrigger = false;
                        Control.guiManager.OpenGUI(new RateGUI());
                    }
                }
            }
            if (!isDeath)
            {
                PlayerManager.currPlayerUnit.StandBy();
            }
            if (guideTrigger)
            {
                // The enter-scene guide is keyed by the core's base id as text.
                Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EEnterScene, sceneCore.iBaseId.ToString());
            }
        }
    }



    // Update is called once per frame
    void Update()
    {
        // Nothing runs until a scene has finished loading and the game has started.
        if (!hadFinishLoadScene || !Control.isHadBeginGame)
        {
            return;
        }
        if (sceneCore != null)
        {
            // The core is paused whenever the game is paused or not in the game loop.
            sceneCore.GamePause = Control.IsPause || Control.gameStatus != Control.STATUS_GAMELOOP;
            if(InputManager.moveJoystick != null)
            {
                sceneCore.JoystickInput(InputManager.moveJoystick.position.x, InputManager.moveJoystick.position.y);
            }
            sceneCore.Update();
        }
        // Touch handling below only runs outside battle and when no dialog or dungeon info panel
        // is open.
        if (currSceneLayout != null)
            currSceneLayout.UpdatePlayerPos();
        if (mainCamera != null && !isInBattle && currSceneLayout != null)
        {
            if (Control.guiManager.IsHaveOpenGUI())
            {
                return;
            }
            if (Control.mainGUI.HadOpenFubenInfo())
            {
                return;
            }
            // A press inside the skill area is left to the skill buttons; any other press starts
            // the long-press timer.
            if (Control.inputManager.GetMouseButtonDown(0))
            {
                if (CheckTouchZone())
                {
                    return;
                }
                else
                {
                    touchTime = Time.time;
                }
            }
            else if (Control.inputManager.GetMouseButton(0))
            {
                // Holding for more than 0.5 seconds over a node that carries a monster opens that
                // monster's info instead of moving.
                if(Time.time - touchTime > 0.5f)
                {
                    ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out hit, float.PositiveInfinity, touch_hit_layer))
                    {
                        NavNode node = currSceneLayout.GetNavNodeInPos(hit.point);
                        if(node != null && node.unitCore != null)
                        {
                            if(node.unitCore.uType == EUnitType.EMonster)
                            {
                                Control.mainGUI.OpenMonsterInfo(node.unitCore);
                                return;
                            }
                        }
                    }
                }
            }
            else if(Control.inputManager.GetMouseButtonUp(0))
            {
                // A release that a GUI button already handled only clears the flag; any other
                // release that hits a walkable layer starts pathing there.
                if(isTouchGUIButton)
                {
                    isTouchGUIButton = false;
                    return;
                }
                ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, float.PositiveInfinity,touch_hit_layer))
                {
                    currSceneLayout.WayToPoint(PlayerManager.currPlayerPos.CurrPosition, hit.point,Vector3.zero);
                }
            }
        }
    }

    int up_state = 0;
    float touchTime;
    RaycastHit hit;
    Ray ray;
    /// <summary>
    /// Moves the player toward whatever the given screen point hits on the touch layers; there is
    /// no move when no layout is loaded or nothing is hit.
    /// </summary>
    public void HandleScreenPointToRay(Vector3 pos)
    {
        ray = mainCamera.ScreenPointToRay(pos);
        if (currSceneLayout != null && Physics.Raycast(ray, out hit, float.PositiveInfinity, touch_hit_layer))
        {
            currSceneLayout.WayToPoint(PlayerManager.currPlayerPos.CurrPosition, hit.point, Vector3.zero);
        }
    }

    void LateUpdate()
    {
        if (sceneCore != null)
        {
            sceneCore.LateUpdate();
        }
    }

    public static bool isSlowMotion = false;
    public static float fSlowMotionStartTime = 0;

    /// <summary>
    /// Runs the core in fixed 0.1 second steps only during the game loop. For example, 0.25 s of
    /// elapsed time gives two steps and leaves 0.05 s for the next call.
    /// </summary>
    void FixedUpdate()
    {
        if (Control.gameStatus != Control.STATUS_GAMELOOP)
        {
            return;
        }
        fix_duratin += Time.deltaTime;
        while (fix_duratin > 0.1f)
        {
            fix_duratin -= 0.1f;
            sceneCore.FixedUpdate();
            // The frame number counts these fixed steps, which is what the 3-frame offset in
            // FinishSceneLoad refers to.
            sceneCore.iCurrSelfFrameNumber++;

            if (InputManager.moveJoystick != null)
            {
                float a = InputManager.moveJoystick.position.x;
                float b = InputManager.moveJoystick.position.y;
                if (a != 0 || b != 0)
                {
                    // Joystick input is turned into a world direction through the camera,
                    // flattened onto the ground and normalized, so moving feels the same at any
                    // camera angle.
                    Vector3 direction = Control.mySceneManager.mainCameraScript.transform.TransformDirection(new Vector3(a, 0, b));
                    direction.y = 0;
                    direction.Normalize();
                    // Step length is move speed times 0.001 per fixed step; a speed of 3000 moves
                    // 3 units each step.
                    direction = direction * (PlayerManager.currPlayerFightAttr.fMoveSpeed * 0.001f);
                    if (sceneCore != null)
                    {
                        sceneCore.ReceiveMoveInput(PlayerManager.currPlayerPos.CurrPosition, (PlayerManager.currPlayerPos.CurrPosition + direction), EMoveType.EWalk, false);
                    }
                }
            }
        }
        // The next-floor request is taken after the fixed steps, either through a confirm dialog
        // or at once, depending on the config flag.
        if (gotoNextLayer != null)
        {
            if (Config.isShowQuestionWhenGoToNext)
            {
                Control.guiManager.OpenGUI(new QuestionGUI(S._("是否进入下一层?"), new GotoNextLayerQuestion(gotoNextLayer)));
            }
            else
            {
                Control.chapterManager.GotoNextLayer();
            }
            gotoNextLayer = null;
        }
    }

    private static System.Comparison<DomeUnitCore> dl;
    /// <summary>
    /// Draws only on repaint events and only during the game loop.
    /// </summary>
    void OnGUI()
    {
        if (Event.current.type != EventType.Repaint)
            return;
        if (Control.gameStatus != Control.STATUS_GAMELOOP)
        {
            return;
        }
        // Unit overlays are hidden while a dialog or the dungeon info panel is open; the map is
        // hidden only by a full-screen dialog.
        if (!Control.guiManager.IsHaveOpenGUI() && !Control.mainGUI.HadOpenFubenInfo())
        {
            if (sceneCore != null)
            {
                sceneCore.DrawUI();
            }
        }

        if (Control.guiManager.IsHaveFullScreenOpenGUI())
        {
            return;
        }
        if (currSceneLayout != null)
            currSceneLayout.DrawMap();
    }

    /// <summary>
    /// True when the scaled pointer lies inside the skill display rectangle.
    /// </summary>
    private bool CheckTouchZone()
    {
        if (InputManager.rectSkillShow.Contains(Control.inputManager.ScaledScreenMousePosition))
        {
            return true;
        }

        return false;
    }

    public void SetControlObject(Control cont)
    {
        myControl = cont;
    }

    /// <summary>
    /// Always returns 1 and reads no camera state.
    /// </summary>
    public float GetCameraDist()
    {
        return 1;
    }
    public void SetCamera(Vector3 pos, Vector3 dir)
    {
        if (cameraGameObject != null)
        {
            cameraGameObject.transform.position = pos;
            cameraGameObject.transform.eulerAngles = dir;
        }
    }
    public void SetCamera(Transform transform, float dist, Vector3 vector3)
    {
        mainCameraScript.SetTarget(transform);
        mainCameraScript.SetDist(dist);
        mainCameraScript.SetDir(vector3);
    }

    public void SetCameraTarget(Transform tr)
    {
        mainCameraScript.SetTarget(tr);
    }

    public void SetLoadingScene(bool ok)
    {
        if (ok)
        {
        }
    }

    /// <summary>
    /// Does nothing until GetCamera has found a camera and added the follow script.
    /// </summary>
    public void FadeInOut(bool isin)
    {
        Debuger.Log("FadeinOut::" + isin);
        if (mainCamera == null || mainCameraScript == null)
        {
            return;
        }
        if (isin)
        {
            // SendMessage calls the named method on every component of this GameObject, which
            // includes the FadeInOut component added in Awake.
            this.gameObject.SendMessage("FadeIn");
        }
        else
        {
            this.gameObject.SendMessage("FadeOut");
        }
    }
    //获得摄像机
    public void GetCamera()
    {
        cameraGameObject = GameObject.FindWithTag("MainCamera");
        if (cameraGameObject != null)
        {
            mainCamera = cameraGameObject.GetComponent<Camera>();
            mainCamera.fieldOfView = 60;
            mainCamera.farClipPlane = 300f;
            mainCameraScript = cameraGameObject.AddComponent<CameraFollow>();
        }
    }

    /// <summary>
    /// Clears per-scene state before another scene loads. When isReset is false, skill and player
    /// data are freed as well; when it is true, the core changes line and the player unit is added
    /// back to the core and the layout.
    /// </summary>
    public void FreeScene(bool isReset)
    {
        iCurrReliveTime = 0;
        Control.Pause = 0;
        hadFinishFuben = false;
        Control.guiManager.CloseAllGUI();
        isInBattle = false;
        hadFinisnLayout = false;
        hadFinishLoadScene = false;

        if (!isReset)
        {
            Control.skillManager.FreeSkillDatas();
            Control.playerManager.FreeeScene();
        }
        else
        {
            if (sceneCore != null)
            {
                sceneCore.ChangeLine();
            }
            sceneCore.AddUnit(PlayerManager.currPlayerUnit);
            SceneLayout.AddOtherUnit(PlayerManager.currPlayerUnit);
        }
        Control.assetManager.UnLoadAllAsset(isReset);
        Control.audioManager.ClearAllAudio();
        Control.eventTimerManager.Clear();

        // Unit tracking is emptied here, so nodes saved or used by special abilities never carry
        // over between scenes.
        unit_list.Clear();
        un_trigger_chests.Clear();
        hadSortUntriggerChests = false;
        // Unused assets are unloaded and a collection is forced after the managers let go of their
        // references.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Starts a 4 second slow-motion timer and a camera move that goes 3 units forward and back
    /// again while looking at a point 4 units ahead.
    /// </summary>
    public void DisplaySlowMotion(bool finish)
    {
        FubenSlowMotionTimer timer = new FubenSlowMotionTimer(finish, 4, true);
        Control.eventTimerManager.Add(timer);
        Vector3[] points = new Vector3[3];
        points[0] = mainCamera.transform.position;
        points[1] = mainCamera.transform.position + mainCamera.transform.forward * 3;
        points[2] = mainCamera.transform.position;
        Vector3[] orientation = new Vector3[1];
        orientation[0] = mainCamera.transform.position + mainCamera.transform.forward * 4;
        Control.cameraAnimationManager.MoveCamera(1, points, orientation, false, false, null, null);
    }

    /// <summary>
    /// Shows the dungeon-complete effect at most once per dungeon; hadFinishFuben stays set until
    /// FreeScene clears it.
    /// </summary>
    public void DisplayCompleteFuben()
    {
        if (!PlayerManager.IsInFuben)
        {
            return;
        }
        if (hadFinishFuben)
        {
            return;
        }
        hadFinishFuben = true;
        // A slow motion that is already playing isn't started a second time.
        if (!isSlowMotion)
        {
            DisplaySlowMotion(true);
        }
         
        sceneCore.CheckCondition(EConditionType.EFinishFuben, null);
    }

    /// <summary>
    /// 进入副本之前初始化
    /// </summary>
    public void InitSceneCore()
    {
        // Every call builds a new core, so delegates from an earlier core aren't carried over; the
        // damage, crit and recovery formulas go into the core's fight manager.
        sceneCore = new DomeSceneCore(true);
        DomeSceneCore.UI_BOSS_DIS = 7;
        sceneCore.fCloseToDeathRatio = 0.5f;
        sceneCore.unitDeathDelegate += SceneUnitDeath;
        sceneCore.LocalPlayerId = PlayerManager.currPlayer.iActorId;
        // Units are hidden beyond MonsterHideDistance, which is 25 unless changed.
        sceneCore.unitDisplayManager.Init(MonsterHideDistance, MonsterHideDistance, -1, 6);
        sceneCore.strBgMusic = string.Empty;
        sceneCore.strSpMusic = string.Empty;
        sceneCore.guideTrigger += Control.myGuideManager.DoGuide;
        sceneCore.unitPromptMsg = Control.mainGUI.AppendUnitPromptMsg;
        DomeSceneCore.fightManager.CalcRecovery = Utils.CalcRecovery;
        DomeSceneCore.fightManager.CalcFinalDamage = Utils.CalcFinaDamage;
        DomeSceneCore.fightManager.CalcCritRate = Utils.CalcCritRate;
    }

    /// <summary>
    /// 登陆，普通切换页面
    /// </summary>
    public bool LoginScene(string name,int back_to_town_type = 0)
    {
        if(sceneCore != null)
            sceneCore.FreeData();
        FreeScene(false);
        InitSceneCore();
        Control.mainGUI.Close();
        if (name.Equals("denglu"))
        {
            BackToTownType = back_to_town_type;
            MysteryStoreGUI.wareList = null;
            ChapterManager.currChapter = null;
            strBgMusic = Control.InitMusic;
            PlayerManager.IsInFuben = false;
            if (currSceneLayout != null)
            {
                currSceneLayout.FreeScene();
                currSceneLayout = null;
            }
            hadFinisnLayout = true;
            BornPos = Control.InitBornPos;
        }
        else
        {
            PlayerManager.IsInFuben = true;
        }

        myControl.SetLoadingScene(name);
        // Players are placed at BornPos, so a dungeon load keeps whatever BornPos the last layout
        // load left.
        Control.playerManager.LoadScenePlayers(BornPos,Vector3.forward);
        Resource.curLoadingTips = DEFAULT_TIPS;
        // Cleared so Update stays idle until FinishSceneLoad runs for the new scene.
        hadFinishLoadScene = false;
        return true;
    }

    //回到城镇
    public void BackToTown(bool save,bool death)
    {
        if (save)
        {
            PlayerManager.currRecord.savePlayerDataTime++;
            RewardManager.CheckAchieveMiisionCondition(AchievementType.EFinishLayer, 1, 0);
        }

        HandleCurrChapterToGet(save);
        // Saving takes priority over death: save=true with death=true still gives
        // SAVEDATA_BACKTO_TOWN, and neither flag gives FUBEN_BACKTO_TOWN.
        int back_to_town_type = 0;
        if (save)
        {
            back_to_town_type = MySceneManager.SAVEDATA_BACKTO_TOWN;
        }
        else if (death)
        {
            back_to_town_type = MySceneManager.DEATH_BACKTO_TOWN;
        }
        else
        {
            back_to_town_type = MySceneManager.FUBEN_BACKTO_TOWN;
        }
        Control.mySceneManager.LoginScene("denglu", back_to_town_type);
    }

    /// <summary>
    /// Settles the run's gains; without a save, mission progress is rolled back before player, item
    /// and ad rewards are settled.
    /// </summary>
    public void HandleCurrChapterToGet(bool save)
    {
        if (!save)
        {
            RewardManager.RecoveryMissionData();
        }
        //回得把变化限制的变回去
        Control.playerManager.BackToTown(save);
        PropsManager.BackToTown(save);
        AdGUI.CheckAdAward(save);
    }

    /// <summary>
    /// 进入战斗
    /// </summary>
    public void EnterBattle()
    {
        // Marks combat both here, to stop tap-to-move, and in the core.
        isInBattle = true;
        sceneCore.isInBattle = true;
    }

    /// <summary>
    /// 退出战斗
    /// </summary>
    public void ExitBattle()
    {
        // Clears combat in both places and ends the battle UI; monster and player deaths both call
        // it.
        isInBattle = false;
        sceneCore.isInBattle = false;
        Control.mainGUI.EndBattle();
    }



    public void CheckCondition(EConditionType type, double[] parm)
    {
        if (sceneCore != null)
        {
            sceneCore.CheckCondition(type, parm);
        }
    }

    /// <summary>
    /// Only the player's HP changes are handled. The ratio is turned into a truncated percentage,
    /// for example 0.456 becomes 45, for the HP condition check before the core gets the new
    /// values.
    /// </summary>
    public void UnitHpChangeDelegate(DomeUnitCore unit, EnumAttrType type, int currhp, int maxhp)
    {
        float currHpRatio = unit.CombatPart.CurrHpRatio;
        if (unit.uType == EUnitType.EPlayer)
        {
            CheckCondition(EConditionType.EHpMoreThan, new double[] { (int)(currHpRatio * 100) });
            sceneCore.ModifyLocalPlayerHp(currhp, maxhp);
        }
    }


    Dictionary<DomeUnitCore, NavNode> unit_list = new Dictionary<DomeUnitCore, NavNode>();
    List<DomeUnitCore> un_trigger_chests = new List<DomeUnitCore>();
    bool hadSortUntriggerChests = false;

    /// <summary>
    /// Registered as the core's unit-death delegate in InitSceneCore; other unit types are ignored.
    /// </summary>
    private void SceneUnitDeath(DomeUnitCore unit, Vector3 pos, int relivecd)
    {
        switch (unit.uType)
        {
            case EUnitType.EMonster:
                // A monster kill drops its award, gives the player the configured energy and HP
                // recovery, frees its node and ends the battle.
                Control.monsterManager.ProduceAward(unit.iBaseId, unit.iAssignDropId, unit.NamePos);
                PlayerManager.currPlayerFightAttr.ChangeAttribute(EnumAttrType.iCurEnergy, PlayerManager.currPlayerFightAttr.fRecoveryEnergy, false);
                PlayerManager.currPlayerFightAttr.ChangeAttribute(EnumAttrType.iCurrHp, PlayerManager.currPlayerFightAttr.fRecoveryHp, false);
                if (PlayerManager.currPlayerFightAttr.fRecoveryHp > 0)
                {
                    Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new CombatPromptMsg(PlayerManager.currPlayerFightAttr.fRecoveryHp, EUnitType.EPlayer, 1, false, false));
                }
                if (PlayerManager.currPlayerFightAttr.fRecoveryEnergy > 0)
                {
                    Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit, new CombatPromptMsg(PlayerManager.currPlayerFightAttr.fRecoveryEnergy, EUnitType.EPlayer, -1, false, false));
                }
                UnitDeath(unit);
                ExitBattle();
                RewardManager.CheckAchieveMiisionCondition(AchievementType.EKillMonster, 1, unit.iBaseId);
                RewardManager.CheckMissionCondition(TaskType.EKillMonster, unit.iBaseId.ToString(), 1);
                break;
            case EUnitType.EPlayer:
                // Player death opens the revive dialog after a 3 second timer. If a death guide
                // takes over, the guide runs this callback when it finishes; otherwise it runs at
                // once. isInBattle is read when the callback runs.
                MyGuideManager.FinishGuide relive = delegate()
                {
                    Control.eventTimerManager.Add(new OpenReliveGUITimer(3, true, isInBattle));
                    ExitBattle();
                };
                if (Control.myGuideManager.TriggerGuide(MyGuide.ETrigger.EPlayerDie, null, relive))
                {
                    return;
                }
                relive();
                break;
        }
    }

    #region  记录
    /// <summary>
    /// Set by LoadContinueLayerDetails, read by LoadContinueScene and cleared by FinishSceneLoad
    /// once applied.
    /// </summary>
    public ContinueLayerDetails toContinueDetails = null;

    /// <summary>
    /// Parses the saved run state, 11 fields split by '|'. A parse error is logged and fields read
    /// before it keep their values; spawn point and unit data are still loaded afterwards.
    /// </summary>
    public ContinueLayerDetails LoadContinueLayerDetails()
    {
        toContinueDetails = new ContinueLayerDetails();
        string state = PlayerPrefs.GetString(RecordId.CONTINUE_SCENE_STATE);
        try
        {
            string[] strs = state.Split('|');
            toContinueDetails.refid = long.Parse(strs[0]);
            toContinueDetails.iLayerIndex = int.Parse(strs[1]);
            toContinueDetails.iLayoutId = int.Parse(strs[2]);
            toContinueDetails.iDungeonId = int.Parse(strs[3]);
            toContinueDetails.dungeon_active = int.Parse(strs[4]) == 1 ? true : false;
            toContinueDetails.iHp = int.Parse(strs[5]);
            toContinueDetails.iReliveTime = int.Parse(strs[6]);
            toContinueDetails.isDeath = strs[7].Equals("1");
            toContinueDetails.curr_target_dir = new Vector3(float.Parse(strs[8]), 0, float.Parse(strs[9]));
            toContinueDetails.isBossDeath = strs[10].Equals("1");
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
        //中断位置
        toContinueDetails.InitBornPos(PlayerPrefs.GetString(RecordId.CONTINUE_SCENE_DETAITS));
        //单位信息
        toContinueDetails.InitSceneUnitList(PlayerPrefs.GetString(RecordId.CONTINUE_SCENE_UNIT_DETAILS));

        return toContinueDetails;
    }

    /// <summary>
    /// Saves every tracked unit as "x,y,type#extra", with entries joined by '|'; the extra part
    /// depends on the trigger type. When no units are tracked, the unit record is left unchanged.
    /// The player position is always saved.
    /// </summary>
    public void SaveContinueLayerDetails()
    {
        if(unit_list.Count > 0)
        {
            string detail_data = string.Empty;
            string scene_unit_data = string.Empty;
            ITrigger trigger = null;
            foreach (KeyValuePair<DomeUnitCore, NavNode> val in unit_list)
            {
                if (!string.IsNullOrEmpty(detail_data))
                {
                    detail_data += "|";
                }
                trigger = val.Value.Trigger;
                // Only x and y of the node point are saved, followed by the trigger type as a
                // number.
                scene_unit_data = string.Format("{0},{1},{2}", val.Value.point.x,val.Value.point.y,(int)trigger.Type);
                trigger = val.Value.Trigger;
                switch(trigger.Type){
                    case ETriggerType.EColliection:
                        scene_unit_data = scene_unit_data + "#" + string.Format("{0},{1},{2},{3},{4}", 
                            ((ColliectionTrigger)trigger).iPropsId,((ColliectionTrigger)trigger).iCount,((ColliectionTrigger)trigger).strModel,val.Key.iSmallType,val.Key.fBodyScale);
                        break;
                    case ETriggerType.ETrap:
                        scene_unit_data = scene_unit_data + "#" + string.Format("{0}", ((TrapTrigger)trigger).trap.iId);
                        break;
                    case ETriggerType.EOpenDungeon:
                        break;
                    case ETriggerType.ETravel:
                        break;
                    case ETriggerType.ERune:
                        scene_unit_data = scene_unit_data + "#" + string.Format("{0}", ((RuneTrigger)trigger).rune.iId);
                        break;
                    case ETriggerType.EChests:
                        scene_unit_data = scene_unit_data + "#" + string.Format("{0},{1},{2}", ((ChestsTrigger)trigger).treasureChest.iId,((ChestsTrigger)trigger).hadTrigger ? 1 : 0,val.Key.iAssignDropId);
                        break;
                    case ETriggerType.EMonster:
                        scene_unit_data = scene_unit_data + "#" + string.Format("{0},{1}", ((MonsterTrigger)trigger).iMonsterId, val.Key.iAssignDropId);
                        break;
                    case ETriggerType.EOpenUI:
                        // A unit using the overgild table model whose "texiao" child is missing or
                        // inactive is saved with "-1" in place of its model.
                        if(((OpenUITrigger)trigger).strModel == ChapterManager.overgild_table_model)
                        {
                            Transform transform = val.Key.Transform;
                            Transform texiao_transform = transform.FindChild("texiao");
                            if (texiao_transform == null || !texiao_transform.gameObject.activeSelf)
                            {
                                scene_unit_data = scene_unit_data + "#" + string.Format("{0},{1}", ((OpenUITrigger)trigger).iUI, "-1");
                                break;
                            }
                        }
                        scene_unit_data = scene_unit_data + "#" + string.Format("{0},{1}", ((OpenUITrigger)trigger).iUI,((OpenUITrigger)trigger).strModel);
                        break;
                }
                detail_data = string.Format("{0}{1}", detail_data, scene_unit_data);
            }
            PlayerPrefs.SetString(RecordId.CONTINUE_SCENE_UNIT_DETAILS, detail_data);
        }
        Vector3 currPlayerPos = PlayerManager.currPlayerPos.CurrPosition;
        // While the package GUI is open, the position it holds is saved instead of the current
        // one.
        PackageGUI packageGUI = (PackageGUI)Control.guiManager.FindGUI(GUIDef.GUI_PackageGUI);
        if (packageGUI != null)
        {
            currPlayerPos = packageGUI.RealPlayerPos;
        }
        PlayerPrefs.SetString(RecordId.CONTINUE_SCENE_DETAITS, string.Format("{0},{1},{2}", currPlayerPos.x, currPlayerPos.y, currPlayerPos.z));
     }
    #endregion

    #region sceneleyou
    /// <summary>
    /// Links a unit to its nav node, ignoring units already linked; units with small type 5, 10 or
    /// 14 are also listed for the show-chest ability.
    /// </summary>
    public void AddLinkUnit(NavNode node,DomeUnitCore unit)
    {
        if (!unit_list.ContainsKey(unit))
        {
            unit_list.Add(unit, node);
            switch (unit.iSmallType)
            {
                case 5:
                case 10:
                case 14:
                    un_trigger_chests.Add(unit);
                    break;
            }
        }
    }

    /// <summary>
    /// Frees the unit's node and any shared nodes, so the space becomes blank, then drops the unit
    /// from tracking and from the layout.
    /// </summary>
    public void UnitDeath(DomeUnitCore unit)
    {
        if (unit_list.ContainsKey(unit))
        {
            unit_list[unit].State = ENodeStatus.EBlank;
            unit_list[unit].unitCore = null;
            if (unit_list[unit].shareNode != null)
            {
                for(int i = 0;i < unit_list[unit].shareNode.Count;i++)
                {
                    unit_list[unit].shareNode[i].unitCore = null;
                    unit_list[unit].shareNode[i].State = ENodeStatus.EBlank;
                }
            }
            unit_list.Remove(unit);
        }

        RemoveTriggeredUnit(unit);

        SceneLayout.RemoveUnit(unit.iRealId);
    }

    public void RemoveTriggeredUnit(DomeUnitCore unit)
    {
        if (un_trigger_chests.Contains(unit))
        {
            un_trigger_chests.Remove(unit);
        }
    }

    /// <summary>
    /// Applies a special ability. Each handled case here takes the energy cost; OPEN_CHEST and
    /// ASSIGN_TRANSFER only hand the choice to the dungeon info item with a prompt.
    /// </summary>
    public void OnSpecialElem(int id, int energy)
    {
        switch (id)
        {
            case RELIEVE_TRAP:
                // Visible units of small type 7 are collected first, so nothing is removed from
                // the core while unit_list is being enumerated.
                List<int> list = new List<int>();
                foreach (KeyValuePair<DomeUnitCore, NavNode> val in unit_list)
                {
                    if (val.Key.iSmallType != 7)
                    {
                        continue;
                    }
                    if (!val.Key.IsVisibleToCamera)
                    {
                        continue;
                    }
                    list.Add(val.Key.iRealId);
                }
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        sceneCore.RemoveUnit(list[i]);
                    }
                }
                PlayerManager.currPlayerFightAttr.ChangeAttribute(EnumAttrType.iCurEnergy, -energy, false);
                break;
            case SHOW_CHEST:
                // With no chest left, nothing happens and no energy is spent.
                if (un_trigger_chests.Count <= 0)
                {
                    break;
                }
                if (!hadSortUntriggerChests)
                {
                    // Orders by small type ascending, then by level descending within a type, so
                    // the first entry is the lowest type with the highest level.
                    un_trigger_chests.Sort((obj1, obj2) =>
                    {
                        if (obj1.iSmallType == obj2.iSmallType)
                        {
                            return obj2.iLevel.CompareTo(obj1.iLevel);
                        }
                        return obj1.iSmallType.CompareTo(obj2.iSmallType);
                    });
                }
                // The chosen chest is taken off the list, so repeated use reveals a different
                // chest each time.
                DomeUnitCore output = un_trigger_chests[0];
                un_trigger_chests.RemoveAt(0);
                currSceneLayout.MarkUnTriggerChestUnit(output);
                PlayerManager.currPlayerFightAttr.ChangeAttribute(EnumAttrType.iCurEnergy, -energy, false);
                Control.guiManager.OpenGUI(new MapGUI(false));
                break;
            case OPEN_CHEST:
                UIFubenInfoItem.OnSpecialElem(id, energy, S._("请选择一个箱子!"));
                break;
            case ASSIGN_TRANSFER:
                UIFubenInfoItem.OnSpecialElem(id, energy, S._("请选择一个位置"));
                break;
            case RANDOM_TRANSFER:
                // Fades out, moves the player to a random node from the layout and fades back in.
                FadeInOut(false);
                PlayerManager.currPlayerPos.CurrPosition = currSceneLayout.GetRandomNodePos(PlayerManager.currPlayerPos.CurrPosition);
                FadeInOut(true);
                PlayerManager.currPlayerFightAttr.ChangeAttribute(EnumAttrType.iCurEnergy, -energy, false);
                break;
        }
    }
    #endregion
}
