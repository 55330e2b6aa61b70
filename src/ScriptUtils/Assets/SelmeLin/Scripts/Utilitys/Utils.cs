/*
 * Static helpers for a Unity game client, grouped as plain static methods on one class. They parse
 * delimited config strings into colors and vectors, and convert between world, screen, viewport
 * and top-left GUI rectangles, including pinning an off-screen target to the screen border. They
 * also search, layer and rescale object hierarchies, edit textures and skins, format numbers and
 * times, and apply small combat formulas. The static scale fields start at zero and are filled
 * only by InitScreenScale, InitImageScale and InitFightGUIScale. Those calls must run before
 * GetFightRect or SetImageScaleToImage read the fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ComponentEngine;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using Object = UnityEngine.Object;

/// <summary>
/// Holds no instance state; every member is static, so the scale fields below are shared by all
/// callers.
/// </summary>
public class Utils
{
    private const string EFFECT_ADD_HP = "ztx_jiaxue";
    private const string EFFECT_RELIVE = "ztx_jiaxue";

    /// <summary>
    /// Written by InitScreenScale as screen size divided by the reference size passed in;
    /// SetImageScaleToImage uses them to scale rect width and height.
    /// </summary>
    public static float scaleX;
    public static float scaleY;
    public static float adjustor;
    /// <summary>
    /// Written by InitImageScale against a fixed 1280x720 reference; SetImageScaleToImage uses them
    /// to scale rect position.
    /// </summary>
    public static float imageScaleX;
    public static float imageScaleY;
    public static Color currAmbientLight;
    /// <summary>
    /// Written by InitFightGUIScale and read by GetFightRect; it stays 0 until that call, which
    /// would collapse every fight rect to zero size.
    /// </summary>
    public static float fightGUIScale;

    public static string EFFECT_ROLE_LEVEL_UP = "ztx_shengji";
    public static string EFFECT_STRENGTHEN = "ui_qianghua";

    public static string EFFECT_GET_GOLDEN = "stx_jinbi";

    #region 服务器工具
    /// <summary>
    /// 获取系统当前时间的毫秒数
    /// </summary>
    /// <returns></returns>
    public static long GetSystemMillisecond()
    {
        // The Z suffix makes Parse return a local-kind DateTime, so subtracting it from
        // DateTime.Now gives milliseconds since the Unix epoch; the long cast drops the fraction.
        DateTime beginTime = DateTime.Parse("1970-01-01T00:00Z");
        return (long)(DateTime.Now - beginTime).TotalMilliseconds;
    }
    #endregion
    #region 渲染工具
    /// <summary>
    /// 短促的移动比较顺滑
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public static float TweenExpoEaseOut(float t)
    {
        // Exponential ease-out: t=0 gives 0, t=0.5 gives 1-2^-5 = 0.96875, and t=1 gives 1-2^-10,
        // about 0.999, just short of 1.
        return 1f * (-Mathf.Pow(2f, -10f * t) + 1f);
    }
    /// <summary>
    /// 二度缓冲
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public static float TweenQuintEaseOut(float t)
    {
        // Shifting t by one turns the quintic into an ease-out: t=0 gives (-1)^5+1 = 0, t=0.5
        // gives 1-0.03125 = 0.96875, and t=1 gives exactly 1.
        t -= 1.0f;
        return t * t * t * t * t + 1f;
    }
    #endregion
    /// <summary>
    /// Discards the incoming x and y and centers the rect on screen with its size unchanged: a
    /// 400x200 rect on 1280x720 gets x=440, y=260.
    /// </summary>
    public static Rect UIRectToScreenRect(Rect rect)
    {
        rect.x = ((float)Screen.width - rect.width) * 0.5f;
        rect.y = ((float)Screen.height - rect.height) * 0.5f;
        return rect;
    }
    /// <summary>
    /// 将字符串拆分为单个字符，并返回字符数组数据
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string[] Str2Array(string s)
    {
        // Splits per UTF-16 code unit, so "abc" gives {"a","b","c"} and a surrogate pair becomes
        // two entries; a null string throws on Length.
        int length = s.Length;
        string[] array = new string[length];
        for (int i = 0; i < length; i++)
        {
            array[i] = s.Substring(i, 1);
        }
        return array;
    }
    /// <summary>
    /// 使用RecttTransform入参
    /// </summary>
    /// <param name="rectTrans"></param>
    /// <returns></returns>
    public static Rect GetScreenRect(RectTransform rectTrans)
    {
        // Adds the rect's local offset to the world position divided by lossy scale; width and
        // height stay in the rect's own unscaled units.
        return new Rect
        {
            x = rectTrans.rect.x + rectTrans.position.x / rectTrans.lossyScale.x,
            y = rectTrans.rect.y + rectTrans.position.y / rectTrans.lossyScale.y,
            width = rectTrans.rect.width,
            height = rectTrans.rect.height,
        };
    }
    public static Rect GetSpaceRect(Canvas canvas, RectTransform rect, Camera camera)
    {
        // Begins from the local rect, whose x and y are its offset from the pivot, then scales it
        // by lossyScale and moves it to the pivot's screen position.
        Rect rectScreen = rect.rect;
        Vector3 pos = GetSpacePos(rect, canvas, camera);
        rectScreen.x = rectScreen.x * rect.lossyScale.x + pos.x;
        rectScreen.y = rectScreen.y * rect.lossyScale.y + pos.y;
        rectScreen.width = rectScreen.width * rect.lossyScale.x;
        rectScreen.height = rectScreen.height * rect.lossyScale.y;
        // Flips y from Unity's bottom-left screen origin to the top-left GUI origin: on a 720-high
        // screen, y=100 with height 50 becomes 570.
        rectScreen.y = Screen.height - rectScreen.y - rectScreen.height;
        return rectScreen;
    }
    public static Vector3 GetSpacePos(RectTransform rect, Canvas canvas, Camera camera)
    {
        // In overlay mode, and when no canvas is given, the transform position is already in
        // screen pixels; any other mode projects through the camera, which must then be non-null.
        if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            return rect.position;
        }
        return camera.WorldToScreenPoint(rect.position);
    }
    /// <summary>
    /// 字符串转成颜色
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static Color Str2Color(string s)
    {
        // Channels are 0-255 values divided by 255: "255,128,0" gives (1, 0.502, 0) with alpha 1.
        string[] colors = s.Split(',');
        Color color = Color.white;
        try
        {
            color = new Color((float.Parse(colors[0]) / 255), (float.Parse(colors[1]) / 255), (float.Parse(colors[2]) / 255));
            // An optional fourth value sets alpha; if only that value fails to parse, the RGB
            // already assigned is kept with alpha 1.
            if (colors.Length > 3)
            {
                color.a = (float.Parse(colors[3]) / 255);
            }
        }
        catch (Exception)
        {
        }
        return color;
    }
    /// <summary>
    /// 根据逗号“分隔字符串，并返回Vector3数据
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static Vector3 Str2Vector3(string s)
    {
        // Split runs outside the try, so a null string throws, while a bad number falls back to
        // Vector3.one.
        string[] xyz = s.Split(',');
        Vector3 newPos = Vector3.one;
        try
        {
            // Three values map to x,y,z; two values map to x and z with y set to 0, e.g. "4,5"
            // gives (4,0,5); one value or empty text leaves Vector3.one.
            if (xyz.Length > 2)
            {
                newPos = new Vector3(float.Parse(xyz[0]), float.Parse(xyz[1]), float.Parse(xyz[2]));
            }
            else if (xyz.Length > 1)
            {
                newPos = new Vector3(float.Parse(xyz[0]), 0, float.Parse(xyz[1]));
            }
        }
        catch (Exception)
        {
            return Vector3.one;
        }
        return newPos;
    }
    /// <summary>
    /// 格式为100，0，100|20，0，23|39,3,4 
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static Vector3[] Str2Vector3Array(string s)
    {
        // Entries are separated by '|' and values by ','; a null or empty string gives null
        // instead of an empty array.
        if (s == null || s == string.Empty)
        {
            return null;
        }
        string[] pos = s.Split('|');
        if (pos == null || pos.Length < 1)
        {
            return null;
        }
        List<Vector3> posList = new List<Vector3>();
        for (int i = 0; i < pos.Length; i++)
        {
            // "100,0,100|20,23" yields (100,0,100) and (20,0,23); single-value entries add
            // nothing, so the result can be shorter than the entry count.
            string[] xyz = pos[i].Split(',');
            try
            {
                if (xyz.Length > 2)
                {
                    Vector3 newPos = new Vector3(float.Parse(xyz[0]), float.Parse(xyz[1]), float.Parse(xyz[2]));
                    posList.Add(newPos);
                }
                else if (xyz.Length > 1)
                {
                    Vector3 newPos = new Vector3(float.Parse(xyz[0]), 0, float.Parse(xyz[1]));
                    posList.Add(newPos);
                }
            }
            catch (Exception)
            {
                // An unparsable entry is skipped, not fatal, so one bad entry drops only itself.
                continue;
            }
        }
        return posList.ToArray();
    }
    /// <summary>
    /// 枚举节点信息
    /// </summary>
    /// <param name="nodes"></param>
    /// <param name="parent"></param>
    public static void EnumNode(Transform parent, ref Dictionary<string, Transform> nodes)
    {
        // Pre-order depth-first walk that includes the parent itself; the first transform seen
        // with a given name wins and later duplicates are ignored.
        if (!nodes.ContainsKey(parent.name))
        {
            nodes.Add(parent.name, parent);
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            EnumNode(child, ref nodes);
        }
    }
    /// <summary>
    /// 枚举节点信息
    /// </summary>
    /// <param name="nodes"></param>
    /// <param name="parent"></param>
    public static void EnumNode(Transform parent, ref List<Transform> nodes)
    {
        // Unlike the dictionary overload, this adds only descendants, not the parent, in
        // pre-order, and keeps duplicate names; the list must already exist.
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            nodes.Add(child);
            EnumNode(child, ref nodes);
        }
    }
    /// <summary>
    /// 获取文件MD5编码
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static string GetFileMD5(string fileName)
    {
        try
        {
            // Any failure, such as a missing or locked file, is caught below and yields null, not
            // an exception.
            FileStream file = new FileStream(fileName, FileMode.Open);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < retVal.Length; i++)
            {
                // Each hash byte becomes two lowercase hex digits, so an MD5 gives a 32-character
                // string.
                sb.Append(retVal[i].ToString("x2"));
            }

            retVal = null;
            md5 = null;

            return sb.ToString();
        }
        catch (Exception ex)
        {
            // Logs only the stack trace, then falls through to return null.
            Debug.Log(ex.StackTrace);
        }

        return null;
    }
    /// <summary>
    /// 数据显示转成万或者亿
    /// </summary>
    /// <param name="iValue"></param>
    /// <returns></returns>
    public static string ValueFormatToMillion(int iValue)
    {
        // Values under 10000, negatives included, are printed as plain integers: 9999 gives
        // "9999".
        if (iValue < 10000)
        {
            return iValue + string.Empty;
        }
        else if (iValue < 1000000)
        {
            // For 12345, value is 1 and tmp is (2345/1000) truncated to 2, giving "1.2万"; for
            // 10000 tmp is 0 and the shorter "1万" form is used.
            int value = (int)(iValue / 10000f);
            int tmp = (int)((iValue % 10000) / 1000f);
            return tmp > 0 ? string.Format(S._("{0}.{1}万"), value, tmp) : string.Format(S._("{0}万"), value);
        }
        else
        {
            // From one million up only whole units of 10000 are shown: 2500000 gives "250万".
            return string.Format(S._("{0}万"), (int)(iValue / 10000f));
        }
    }
    /// <summary>
    /// 根据父类来缩放物体和特效
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="scale"></param>
    public static void ZoomGameObject(Transform trans, Vector3 scale)
    {
        if (trans != null)
        {
            // Sets an absolute scale, not a relative one, on the root and on every active
            // ParticleSystem's transform beneath it, including the root if it has one.
            trans.localScale = scale;
            ParticleSystem[] spes = trans.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem spe in spes)
            {
                spe.transform.localScale = scale;
            }
        }
    }

    /// <summary>
    /// 根据父类来缩放物体和特效
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="scale"></param>
    public static void ZoomGameObject(Transform trans, float scale)
    {
        // Relative version: non-positive scales are ignored, and repeated calls compound, so 2
        // then 2 gives 4 times the original size.
        if (trans != null && scale > 0)
        {
            trans.localScale *= scale;
            ParticleSystem[] spes = trans.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem spe in spes)
            {
                // Start speed, size and lifetime are scaled together, so new particles travel a
                // distance scaled by scale squared.
                spe.startSpeed *= scale;
                spe.startSize *= scale;
                spe.startLifetime *= scale;
                // The buffer is sized to maxParticles so GetParticles can return every live
                // particle; their velocities are rescaled and written back with the same count.
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[spe.maxParticles];
                int particleCnt = spe.GetParticles(particles);
                for (int i = 0; i < particleCnt; i++)
                {
                    particles[i].velocity *= scale;
                }
                spe.SetParticles(particles, particleCnt);
            }
        }
    }
    /// <summary>
    /// 根据父类来设置物体和特效层级
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="layer"></param>
    public static void SetLayer(GameObject trans, int layer)
    {
        if (trans == null)
        {
            return;
        }
        // GetComponentsInChildren without includeInactive covers the root and active descendants
        // only, so inactive children keep their old layer.
        Transform[] gos = trans.GetComponentsInChildren<Transform>();
        for (int i = 0; i < gos.Length; i++)
        {
            gos[i].gameObject.layer = layer;
        }
    }
    /// <summary>
    /// 判断孩子GameObject
    /// </summary>
    /// <param name="go"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static GameObject FindGameObjectInChilds(GameObject go, string name)
    {
        if (go == null)
        {
            return null;
        }
        if (name == null || name == string.Empty)
        {
            return null;
        }

        // Checks direct children only, not deeper levels, and returns the first exact name match.
        for (int i = 0; i < go.transform.childCount; i++)
        {
            if (go.transform.GetChild(i).name == name)
            {
                return go.transform.GetChild(i).gameObject;
            }
        }

        return null;
    }
    /// <summary>
    /// 获取名称颜色
    /// </summary>
    /// <param name="unitType"></param>
    /// <param name="sameCamp">是否同阵营</param>
    /// <returns></returns>
    public static Color GetNameColor(bool local, EUnitType unitType, EMonsterType monsterType, bool sameCamp, int bCamp = 0)
    {
        // Checks run in priority order: the local unit first, then any unit outside a fuben gets
        // the OtherPlayer color before unit type is examined.
        if (local)
        {
            return CommonText.nameColors[CommonText.NameType.Player];
        }
        if (!PlayerManager.IsInFuben)
        {
            return CommonText.nameColors[CommonText.NameType.OtherPlayer];
        }
        switch (unitType)
        {
            case EUnitType.EPet://宠物
                if (sameCamp)
                {
                    return CommonText.nameColors[CommonText.NameType.TongZYPet];
                }
                else
                {
                    return CommonText.nameColors[CommonText.NameType.DiDuiZYPet];
                }
            case EUnitType.EPlayer://玩家
                if (sameCamp)
                {
                    return CommonText.nameColors[CommonText.NameType.TongZYPlayer];
                }
                else
                {
                    return CommonText.nameColors[CommonText.NameType.DiDuiZYPlayer];
                }
            case EUnitType.EMonster://怪物
                switch (monsterType)
                {
                    case EMonsterType.EBoss:
                    case EMonsterType.EWorldBoss:
                        return CommonText.nameColors[CommonText.NameType.BOSS];
                    case EMonsterType.EElite:
                        //精英怪，野外判断阵营
                        if (MySceneManager.sceneCore.eSceneType == ESceneType.EWild)
                        {
                            // Maps bCamp 101 to camp 1 and 102 to camp 2; any other value leaves
                            // 0, which skips the camp test and falls through to the elite color.
                            byte tampCamp = 0;
                            if (bCamp == 101)
                            {
                                tampCamp = 1;
                            }
                            else if (bCamp == 102)
                            {
                                tampCamp = 2;
                            }
                            if (tampCamp != 0)
                            {
                                if (tampCamp != PlayerManager.currPlayerUnit.bCamp)
                                {
                                    return CommonText.nameColors[CommonText.NameType.DiDuiZYPlayer];
                                }
                                else
                                {
                                    return CommonText.nameColors[CommonText.NameType.NPC];
                                }
                            }
                        }
                        return CommonText.nameColors[CommonText.NameType.JingYingGuaiWu];
                    case EMonsterType.ENormal:
                        return CommonText.nameColors[CommonText.NameType.PuTongGuaiWu];
                }
                break;
            case EUnitType.ENpc://NPC
                return CommonText.nameColors[CommonText.NameType.NPC];
        }
        // Also reached by monster types not listed above, through the break, and by any other unit
        // type.
        return CommonText.nameColors[CommonText.NameType.Player];
    }
    /// <summary>
    /// 飘血样式
    /// </summary>
    /// <param name="local"></param>
    /// <param name="same_camp"></param>
    /// <param name="dodge"></param>
    /// <param name="hurt">是否受伤</param>
    /// <param name="crit"></param>
    /// <returns></returns>
    public static int GetCombatPromptColor(bool local, bool same_camp, bool dodge, bool hurt, ref bool crit)
    {
        // Base style 1 covers other units, and same_camp also yields 1; only local changes it, to
        // 2.
        int style = 1;//敌方伤血
        if (local)
        {
            style = 2;
        }
        else if (same_camp)
        {
            style = 1;
        }
        // Dodge overrides both hurt and crit, and forces the caller's crit flag to true through
        // the ref parameter.
        if (dodge)//miss
        {
            style = 5;
            crit = true;
        }
        else if (!hurt)//封印
        {
            style = 4;
        }
        else if (crit)//暴击
        {
            // Crit adds 10 to the base, so a local crit gives 12 and any other crit gives 11;
            // styles 4 and 5 never get the offset.
            style += 10;
        }
        return style;
    }
    /// <summary>
    /// 获取Bone
    /// </summary>
    /// <param name="go"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static GameObject GetBodyBone(GameObject go, string name)
    {
        if (go == null)
        {
            return null;
        }
        // Includes the root and active descendants only; an exact name is searched across all of
        // them before any substring match.
        Transform[] childs = go.GetComponentsInChildren<Transform>();
        if (childs == null)
        {
            return null;
        }
        //优先获取一样的
        foreach (Transform c in childs)
        {
            if (c.name == name)
            {
                return c.gameObject;
            }
        }
        foreach (Transform c in childs)
        {
            if (c.name.Contains(name))
            {
                return c.gameObject;
            }
        }
        return null;
    }
    /// <summary>
    /// 获取子物体中的某个子物体
    /// </summary>
    /// <param name="go"></param>
    /// <param name="name">蒙皮名称，头_d_jian，头_d_jian_yxz</param>
    /// <returns></returns>
    public static GameObject GetChildrenGameObject(GameObject go, string name)
    {
        if (go == null)
        {
            return null;
        }
        // An empty name returns the object itself rather than searching.
        if (name == string.Empty)
        {
            return go;
        }
        // Passing true includes inactive descendants, unlike GetBodyBone.
        Transform[] childs = go.GetComponentsInChildren<Transform>(true);
        if (childs == null)
        {
            return null;
        }

        GameObject goTemp = null;
        // An exact match returns at once; otherwise the last substring match in traversal order is
        // kept and returned after the loop.
        foreach (Transform c in childs)
        {
            if (c.name == name)
            {
                return c.gameObject;
            }
            else if (c.name.Contains(name))
            {
                goTemp = c.gameObject;
            }
        }
        return goTemp;
    }
    /// <summary>
    /// 判断物体是否在摄像机中（摄像机的锥体）
    /// </summary>
    /// <param name="renderer"></param>
    /// <param name="camera"></param>
    /// <returns></returns>
    public static bool IsVisibleFromCamera(Renderer renderer, Camera camera)
    {
        // Tests the renderer's world bounds against the six frustum planes; occlusion is not
        // considered, so an overlapping box counts as visible.
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
        return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
    }
    /// <summary>
    /// 判断物体是否在摄像机中(视口坐标系)
    /// </summary>
    /// <param name="position"></param>
    /// <param name="camera"></param>
    /// <returns></returns>
    public static bool IsVisibleFromCamera(Vector3 position, Camera camera)
    {
        Vector3 viewPort = camera.WorldToViewportPoint(position);
        // z>0 requires the point in front of the camera; the x and y bounds are strict, so a point
        // exactly on a viewport edge counts as not visible.
        if (viewPort.z > 0 && viewPort.x > 0 && viewPort.x < 1 && viewPort.y > 0 && viewPort.y < 1)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// 获取格式化时间
    /// </summary>
    /// <param name="time">秒数</param>
    /// <param name="type">1 mm:ss 2:hh:mm:ss 3:dd:hh:mm:ss</param>
    /// <returns></returns>
    public static string GetTimeFormat(float time, byte type = 1)
    {
        // The float is truncated to whole seconds first; 90061 seconds gives day 1, hour 1, minute
        // 1, second 1.
        int day = (int)time / (3600 * 24);
        int hour = (int)time / 3600 % 24;
        int minute = (int)time / 60 % 60;
        int seccond = (int)time % 60;

        // Type 3 gives "01:01:01:01" for 90061; type 2 drops days, giving "01:01:01"; type 1 drops
        // hours too, giving "01:01"; any other type gives an empty string.
        switch (type)
        {
            case 2:
                return string.Format("{0:00}:{1:00}:{2:00}", hour, minute, seccond);
            case 3:
                return string.Format("{0:00}:{1:00}:{2:00}:{3:00}", day, hour, minute, seccond);
            case 1:
                return string.Format("{0:00}:{1:00}", minute, seccond);
        }
        return string.Empty;
    }
    #region 2D坐标转化
    /// <summary>
    ///  转换世界坐标到屏幕坐标(摄像机后面将镜像翻转)
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="targetRect"></param>
    /// <returns></returns>
    public static bool GetWorldToScreenPoint(Vector3 pos, ref Rect targetRect)
    {
        // Uses Camera.main, so a main-tagged camera must exist; the result is in bottom-left
        // screen pixels.
        Vector3 dir = Camera.main.WorldToScreenPoint(pos);

        // A point behind the camera projects mirrored, so x and y are negated to make the arrow
        // point toward the correct side.
        if (dir.z < 0)
        {
            dir.x = -dir.x;
            dir.y = -dir.y;
        }
        targetRect.x = dir.x;
        targetRect.y = dir.y;
        // An on-screen point returns false with targetRect holding raw bottom-left coordinates;
        // only off-screen points go on to be pinned to an edge.
        if (targetRect.x < 0 || targetRect.x > Screen.width || targetRect.y < 0 || targetRect.y > Screen.height)
        {
            Vector2 p1 = new Vector2(targetRect.x, targetRect.y);
            Vector2 p2 = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            Vector2 p3 = new Vector2(0, 0);
            Vector2 p4 = new Vector2(Screen.width, 0);
            // The segment from the point to the screen center is tested against the bottom, left,
            // top and right edges in that order, and the first hit wins; a line through a corner
            // exactly matches no edge and returns false.
            if (SegmentsIntr(p1, p2, p3, p4, ref targetRect))
                return true;
            p3 = new Vector2(0, 0);
            p4 = new Vector2(0, Screen.height);
            if (SegmentsIntr(p1, p2, p3, p4, ref targetRect))
                return true;
            p3 = new Vector2(0, Screen.height);
            p4 = new Vector2(Screen.width, Screen.height);
            if (SegmentsIntr(p1, p2, p3, p4, ref targetRect))
                return true;
            p3 = new Vector2(Screen.width, 0);
            p4 = new Vector2(Screen.width, Screen.height);
            if (SegmentsIntr(p1, p2, p3, p4, ref targetRect))
                return true;
        }
        return false;
    }
    /// <summary>
    /// 求线段相交
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    /// <param name="d"></param>
    /// <param name="output"></param>
    /// <returns></returns>
    private static bool SegmentsIntr(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref Rect output)
    {
        // 三角形abc 面积的2倍
        float area_abc = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);

        // 三角形abd 面积的2倍
        float area_abd = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
        // 面积符号相同则两点在线段同侧,不相交 (对点在线段上的情况,本例当作不相交处理);
        if (area_abc * area_abd >= 0)
            return false;

        // 三角形cda 面积的2倍
        float area_cda = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
        // 三角形cdb 面积的2倍
        // 注意: 这里有一个小优化.不需要再用公式计算面积,而是通过其它3个三角形的面积计算出来
        float area_cdb = area_cda + area_abc - area_abd;
        if (area_cda * area_cdb >= 0)
            return false;
        //计算交点坐标
        float t = area_cda / (area_abd - area_abc);
        // t is the fraction along a to b where the crossing lies. With a=(640,-360), b=(640,360)
        // and the bottom edge of a 1280x720 screen, area_cda=-460800 and
        // area_abd-area_abc=-921600, so t=0.5 and the hit is (640,0).
        float dx = t * (b.x - a.x);
        float dy = t * (b.y - a.y);
        output.x = a.x + dx;
        output.y = a.y + dy;

        // The hit is flipped into top-left GUI space, and the rect is clamped so its whole width
        // and height stay on screen: the (640,0) hit gets y=720 and is then pulled back to 720
        // minus the height.
        output.y = Screen.height - output.y;
        if (output.x < 0)
        {
            output.x = 0;
        }
        if (output.y < 0)
        {
            output.y = 0;
        }
        if (output.x + output.width >= Screen.width)
        {
            output.x = Screen.width - output.width;
        }
        if (output.y + output.height >= Screen.height)
        {
            output.y = Screen.height - output.height;
        }
        return true;
    }
    #endregion

    public static bool GetTerrainPos(ref Vector3 pos, float radius = 0)
    {
        // The ray starts fAbsoluteHeight units above pos so ground slightly above the input is
        // still found, and it ignores the layers in LAYER_MASK_DYNAMIC.
        Vector3 tempPos = new Vector3(pos.x, pos.y + fAbsoluteHeight, pos.z);
        //获取地形高度
        RaycastHit hit;
        //进行射线方式获取地形高度
        if (Physics.Raycast(tempPos, -Vector3.up, out hit, 1000, ~Layers.LAYER_MASK_DYNAMIC))
        {
            pos = hit.point;
            // With a radius, a capsule is swept down from 5 to 10 units above the hit, and only y
            // is replaced by the first surface that capsule meets within 10 units.
            if (radius > 0 && Physics.CapsuleCast(pos + Vector3.up * 5, pos + Vector3.up * 10, radius, -Vector3.up, out hit, 10, ~Layers.LAYER_MASK_DYNAMIC))
            {
                pos.y = hit.point.y;
            }
            return true;
        }
        else
        {
            NavMeshHit navHit;
            // When the raycast misses, the nearest NavMesh point within 10 units is tried, then
            // within 1000; pos is left unchanged if both fail.
            if (NavMesh.SamplePosition(pos, out navHit, 10, NavMesh.AllAreas))
            {
                pos = navHit.position;
                return true;
            }
            if (NavMesh.SamplePosition(pos, out navHit, 1000, NavMesh.AllAreas))
            {
                pos = navHit.position;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Height above the input position at which GetTerrainPos starts its downward ray.
    /// </summary>
    private static float fAbsoluteHeight = 20f;
    /// <summary>
    /// 获取字符串的Rect
    /// </summary>
    /// <param name="name"></param>
    /// <param name="cam"></param>
    /// <param name="position"></param>
    /// <param name="style"></param>
    /// <returns></returns>
    public static Rect GetStringRect(string name, Camera cam, Vector3 position, GUIStyle style)
    {
        if (cam == null || name == null)
        {
            return new Rect(0, 0, 0, 0);
        }
        // The text's pixel size comes from the style, and GetRect then centers that box
        // horizontally on the projected point.
        Vector2 size = style.CalcSize(new GUIContent(name));
        return GetRect(size.x, size.y, cam, position);
    }
    /// <summary>
    /// 获取创建战斗UI的Rect
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static Rect GetFightRect(Rect rect)
    {
        //增加缩放
        float _scaleX = fightGUIScale;
        float _scaleY = fightGUIScale;
        // Reference layout is 1280x720: x beyond 640 is measured from the right edge. With scale
        // 1.5 on a 1920-wide screen, x=1180 becomes 1920-1.5*100 = 1770, while x=100 becomes 150.
        if (rect.x > 640f)
        {
            rect.x = Screen.width - fightGUIScale * (1280f - rect.x);
        }
        else
        {
            rect.x *= _scaleX;
        }
        // Likewise, y beyond 360 is anchored to the bottom edge so lower-half elements keep their
        // distance from it.
        if (rect.y > 360f)
        {
            rect.y = Screen.height - fightGUIScale * (720f - rect.y);
        }
        else
        {
            rect.y *= _scaleY;
        }
        rect.width *= _scaleX;
        rect.height *= _scaleY;
        return rect;
    }
    /// <summary>
    /// 获取显示UI对应的Rect
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="cam"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    public static Rect GetRect(float width, float height, Camera cam, Vector3 position)
    {
        if (cam == null)
        {
            return new Rect(0, 0, 0, 0);
        }
        // The rect's bottom edge sits at the projected point: on a 720-high screen, a point at
        // (400,300) with a 100x20 size gives x=350, y=720-300-20 = 400.
        Vector3 pos = cam.WorldToScreenPoint(position);
        pos.y = Screen.height - pos.y - height;
        return new Rect(pos.x - width / 2f, pos.y, width, height);
    }
    /// <summary>
    /// 彩色图片转成灰度图片
    /// </summary>
    /// <param name="tex"></param>
    /// <returns></returns>
    public static Texture2D Color2Gray(Texture2D tex)
    {
        if (tex == null)
        {
            return null;
        }
        Color[] pixels = tex.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
        {
            // Plain average of the channels, not luminance weighted, so pure red (1,0,0) becomes
            // 0.333 gray; alpha is untouched.
            float gray = (pixels[i].r + pixels[i].g + pixels[i].b) / 3f;
            pixels[i].r = gray;
            pixels[i].g = gray;
            pixels[i].b = gray;
        }
        // A new texture of the same size is created, so the pixel array fits exactly; the source
        // must be CPU-readable for GetPixels to work.
        Texture2D grayTex = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
        grayTex.SetPixels(pixels);
        grayTex.Apply();
        pixels = null;
        return grayTex;
    }
    /// <summary>
    /// 按目标尺寸缩放图片（双线性采样）
    /// </summary>
    /// <param name="source"></param>
    /// <param name="targetWidth"></param>
    /// <param name="targetHeight"></param>
    /// <returns></returns>
    public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, false);
        // Samples at normalized coordinates x/targetWidth: a target width of 4 reads u = 0, 0.25,
        // 0.5, 0.75, with bilinear filtering between source pixels.
        float stepX = 1f / targetWidth;
        float stepY = 1f / targetHeight;
        for (int y = 0; y < targetHeight; y++)
        {
            for (int x = 0; x < targetWidth; x++)
            {
                Color color = source.GetPixelBilinear(x * stepX, y * stepY);
                result.SetPixel(x, y, color);
            }
        }
        result.Apply();
        return result;
    }
    /// <summary>
    /// 根据屏幕分辨率初始化比例
    /// </summary>
    /// <param name="standard_width"></param>
    /// <param name="standard_height"></param>
    public static void InitScreenScale(float standard_width, float standard_height)
    {
        // For a 1280x720 reference on a 1920x1200 screen, scaleX is 1.5 and scaleY about 1.667.
        scaleX = (float)Screen.width / standard_width;
        scaleY = (float)Screen.height / standard_height;
        adjustor = 0;
        float target_width = (float)Screen.width;
        float target_height = (float)Screen.height;
        float standard_aspect = standard_width / standard_height;
        float target_aspect = target_width / target_height;
        // adjustor is the screen aspect relative to the reference aspect: 1.6/1.778, or about 0.9,
        // in the example above.
        adjustor = target_aspect / standard_aspect;
    }
    /// <summary>
    /// 不使用原始图片的标准宽度和高度，统一使用1280*720
    /// </summary>
    public static void InitImageScale()
    {
        imageScaleX = (float)Screen.width / 1280f;
        imageScaleY = (float)Screen.height / 720f;
    }
    /// <summary>
    /// 缩放UI,1863*768
    /// </summary>
    /// <param name="w"></param>
    /// <param name="h"></param>
    public static void InitFightGUIScale(float w, float h)
    {
        // height is the reference height after fitting to screen width. If it fits, the scale is
        // Screen.width/w; otherwise it reduces to Screen.height/h, so the smaller ratio wins. A
        // 1280x720 reference gives 1.5 both on 1920x1200 and on 2400x1080.
        float height = h * Screen.width / w;
        if (height < Screen.height)
        {
            fightGUIScale = height / h;
        }
        else
        {
            fightGUIScale = w * Screen.height / h / w;
        }
    }
    public static Rect SetImageScaleToImage(Rect rect)
    {
        // Position uses the fixed 1280x720 image ratios while size uses the ratios from
        // InitScreenScale, so both init calls must have run.
        return new Rect(rect.x * imageScaleX, rect.y * imageScaleY, rect.width * scaleX, rect.height * scaleY);
    }
    /// <summary>
    /// 得到颜色的16进制
    /// </summary>
    /// <param name="clr"></param>
    /// <returns></returns>
    public static string ColorToHex(Color clr)
    {
        // Packs RGB into the top three bytes and fixes alpha at FF, truncating each channel:
        // Color(1,0.5,0) gives "#ff7f00ff"; components are expected in 0 to 1.
        uint rgb = (uint)((byte)(clr.r * 255f) << 24 | (byte)(clr.g * 255f) << 16 | (byte)(clr.b * 255f) << 8 | 0xFF);
        return "#" + rgb.ToString("x8");
    }
    /// <summary>
    /// 将字符串转化为位置
    /// </summary>
    /// <param name="strPos"></param>
    /// <returns></returns>
    public static Vector3[] ProcessPosList(string strPos)
    {
        if (strPos == null)
        {
            return null;
        }

        string[] arrString = strPos.Split('|');

        List<Vector3> vec_list = new List<Vector3>();

        for (int i = 0; i < arrString.Length; i++)
        {
            string[] arrist = arrString[i].Split(',');
            // Entries with fewer than three values are skipped; unlike Str2Vector3Array there is
            // no try, so a bad number throws to the caller.
            if (arrist.Length > 2)
            {
                vec_list.Add(new Vector3(float.Parse(arrist[0]), float.Parse(arrist[1]), float.Parse(arrist[2])));
            }
        }
        return vec_list.ToArray();
    }
    /// <summary>
    /// 将字符串转化为颜色
    /// </summary>
    /// <param name="strPos"></param>
    /// <returns></returns>
    public static Color[] ProcessColor(string strPos)
    {
        if (strPos == null)
        {
            return null;
        }
        string[] arrString = strPos.Split('|');

        Color[] colors = new Color[arrString.Length];
        int iCount = 0;
        for (int i = 0; i < arrString.Length; i++)
        {
            string[] arrist = arrString[i].Split(',');
            if (arrist.Length > 3)
            {
                // Values are used as-is in 0 to 1, not divided by 255 as in Str2Color;
                // "1,0,0,1|0.5,0.5" yields a single color.
                colors[iCount] = new Color(float.Parse(arrist[0]), float.Parse(arrist[1]), float.Parse(arrist[2]), float.Parse(arrist[3]));
                iCount++;
            }
        }
        // Valid colors are copied into an array of exact length; if none parsed, the result is
        // null instead of an empty array.
        if (iCount > 0)
        {
            Color[] _colors = new Color[iCount];
            for (int i = 0; i < iCount; i++)
            {
                _colors[i] = colors[i];
            }
            return _colors;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// 获取某个圆形内部的随机点坐标
    /// </summary>
    /// <param name="origion">圆形的中心点</param>
    /// <param name="raidus">半径</param>
    /// <returns></returns>
    public static Vector3 GetRandomPos(Vector3 origion, float raidus = 5)
    {
        // Angle and radius are each uniform, so points cluster toward the center rather than
        // spreading evenly over the area; y stays at origion.y.
        float rx = UnityEngine.Random.value * 360; //随机一个角度
        float rb = UnityEngine.Random.value * raidus; //随机一个半径

        Quaternion qua = Quaternion.Euler(0, -rx, 0);     //上方求出的角度转换成四元数  
        return origion + (qua * Vector3.forward * rb);   //起始位置 = 中心点 + 随机角度乘以随机半径
    }
    #region 换装接口
    /// <summary>
    /// 改变皮肤颜色
    /// </summary>
    /// <param name="target"></param>
    /// <param name="color"></param>
    public static void ChangeSkinColor(GameObject target, Color color)
    {
        if (target == null)
        {
            return;
        }
        SkinnedMeshRenderer[] items = target.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (items != null)
        {
            foreach (SkinnedMeshRenderer item in items)
            {
                if (item != null && item.material != null)
                {
                    // Reading .material gives each renderer its own material instance; only active
                    // SkinnedMeshRenderers are reached.
                    item.material.SetColor("_MainColor", color);
                }
            }
        }
    }
    /// <summary>
    /// 更新人物皮肤
    /// </summary>
    /// <param name="target"></param>
    /// <param name="tex"></param>
    public static void ChangeSkinTexture(GameObject target, Texture2D tex)
    {
        if (target == null || tex == null)
        {
            return;
        }
        SkinnedMeshRenderer[] items = target.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (items != null)
        {
            foreach (SkinnedMeshRenderer item in items)
            {
                //不是武器的材质才更新，20140926为了修复换皮肤时，武器特效没有了
                if (item.material.name.Contains("wuqi"))
                {
                    continue;
                }
                // Every other active skinned renderer has its main texture replaced by the same
                // texture object.
                item.material.mainTexture = tex;
            }
        }
    }
    #endregion

    /// <summary>
    /// 播放动画
    /// </summary>
    /// <param name="gb"></param>
    /// <param name="clipName"></param>
    public static void PlayAniamtion(GameObject gb, string clipName)
    {
        Animation animation = gb.GetComponent<Animation>();
        if (animation != null)
        {
            //找到动画名字,创建UI，试炼之塔，这里的clip名字和Animation列表的Clip名字不一样
            foreach (AnimationState stat in animation)
            {
                // Plays the first state whose name contains clipName, so an empty clipName matches
                // the first state.
                string btnClip = stat.name;
                if (btnClip.Contains(clipName))
                {
                    // ClampForever holds the last frame after the clip ends instead of resetting.
                    stat.wrapMode = WrapMode.ClampForever;
                    animation.Play(btnClip);
                    break;
                }
            }
        }
    }
    #region 战斗
    /// <summary>
    /// 暴击计算方程
    /// </summary>
    /// <param name="crit"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public static float CalcCritRate(int crit, CombatPartComponent target)
    {
        // crit is read in thousandths: 250 gives 0.25.
        return crit * 0.001f;
    }
    /// <summary>
    /// 计算最终伤害
    /// </summary>
    /// <param name="damage_point"></param>
    /// <param name="attacker"></param>
    /// <param name="damage_ori"></param>
    /// <param name="defense"></param>
    /// <returns></returns>
    public static int CalcFinaDamage(int damage_point, CombatPartComponent attacker, float damage_ori, int defense)
    {
        // Defense is in thousandths subtracted from the damage multiplier: 1000 points at 1.2
        // against defense 300 give 1000*0.9 = 900, truncated.
        int damage_final = (int)((float)damage_point * (damage_ori - (float)defense * 0.001f));
        // The floor of 1 means a hit always deals some damage, even when defense exceeds the
        // multiplier.
        return Math.Max(1, damage_final);
    }
    #endregion

    /// <summary>
    /// 根据蓝量回血
    /// </summary>
    /// <param name="max"></param>
    /// <param name="recovery"></param>
    /// <returns></returns>
    public static int CalcRecovery(int max, int recovery)
    {
        // recovery is in thousandths of max: max 5000 with recovery 20 gives 100, truncated toward
        // zero.
        return (int)(max * recovery * 0.001f);
    }
}
