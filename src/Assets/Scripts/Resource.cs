/*
 * Finds and caches game assets and also provides easing curves for tweens. ReadConfig loads
 * settings into Config, and CheckDir then uses Config.EXTERNAL_RES and Config.language to build
 * the folder prefixes, so ReadConfig has to run first. Icons and prefabs are cached in allResource
 * by name, and FreeIcon, FreePrefab and FreeAllResouces remove entries again.
 * LoadAllResNameFromDat fills a table from numeric resource IDs to names. The Tween classes are
 * separate pure functions of elapsed time, start value, change and duration.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AssetEngine;

public class Resource : MonoBehaviour {
    /// <summary>
    /// CheckDir overwrites this with a "file:" SD-card path for external resources, or with
    /// "AllRes/" otherwise.
    /// </summary>
    public static string R_DIR = "AllRes/";
    public static string S_DIR = Application.dataPath + "/pc_data/";
    public static string I_DIR;

    /// <summary>
    /// Each of these subfolder names turns into a full path once CheckDir prepends S_DIR.
    /// </summary>
    public static string IMAGE_DIR = "i/";
    public static string AUDIO_DIR = "au/";
    public static string DAT_DIR = "d/";
    public static string ACTOR_DIR = "a/";
    public static string SCENE_DIR = "sc/";
    public static string SKILL_DIR = "sk/";
    public static string EFFECT_DIR = "ef/";
    public static string AI_DIR = "bt/";
    public static string GUIDE_DIR = "st/";
    public static string UI_DIR = "ui/";

    /// <summary>
    /// Icon and prefab cache, keyed by icon id or prefab name; both kinds share this one
    /// dictionary.
    /// </summary>
    static Dictionary<string, GameResource> allResource = new Dictionary<string, GameResource>();
    /// <summary>
    /// Lookup from resource ID to name, filled by LoadAllResNameFromDat and read by
    /// GetResourceName.
    /// </summary>
    static Dictionary<int, string> allResName = new Dictionary<int, string>();

    public static string curLoadingTips;

    static FileStream fs;
    static byte[] data;

    /// <summary>
    /// Each call prepends S_DIR to the subfolder fields again, so the paths are correct only after
    /// a single call.
    /// </summary>
    public static void CheckDir() {
        if (Config.EXTERNAL_RES) {//资源路径设置
            string sdDir = DeviceInterface.GetSDDir();
            Debug.Log("sddir=" + sdDir);
            R_DIR = "file:" + sdDir + "/quabevel/tlbz/";//AllRes目录存在于sd卡
            S_DIR = sdDir + "/quabevel/tlbz/";
            I_DIR = sdDir + "/quabevel/tlbz/PrintScreen/";
        } else {
            R_DIR = "AllRes/";
            S_DIR = "AllRes/";
        }

        IMAGE_DIR = S_DIR + IMAGE_DIR;
        AUDIO_DIR = S_DIR + AUDIO_DIR;
        DAT_DIR = S_DIR + DAT_DIR;
        ACTOR_DIR = S_DIR + ACTOR_DIR;
        SCENE_DIR = S_DIR + SCENE_DIR;
        SKILL_DIR = S_DIR + SKILL_DIR;
        EFFECT_DIR = S_DIR + EFFECT_DIR;
        AI_DIR = S_DIR + AI_DIR;
        GUIDE_DIR = S_DIR + GUIDE_DIR;
        // For example, with S_DIR "AllRes/" and language "en", UI_DIR becomes "AllRes/ui/en/".
        UI_DIR = S_DIR + UI_DIR + Config.language + "/";//根据语言动态加载图片资源
    }

    /// <summary>
    /// The file starts with a short count, followed by that many records of two ints and a string,
    /// keyed by the first int. If an ID appears twice, the first name is kept. A read error is
    /// logged, and any records read before it stay in the table.
    /// </summary>
    public static void LoadAllResNameFromDat() {
        FileIO fio = new FileIO("ti_sucai.dat", true);
        if (fio.CheckFile()) {
            try {
                int count = fio.GetShort();
                Debug.Log("ti_sucai = " + count);
                for (int i = 0; i < count; i++) {
                    int r1 = fio.GetInt();
                    int r2 = fio.GetInt();
                    string name = fio.GetString();
                    if (!allResName.ContainsKey(r1)) {
                        allResName.Add(r1, name);
                    }
                }
            } catch (System.Exception e) {
                Debug.Log(e.ToString());
            }
            data = null;
            fio.Close();
        }
    }
    /// <summary>
    /// Hands the sprite request to AssetManager, using UI_DIR as the base folder; call receives the
    /// result when the load finishes.
    /// </summary>
    public static void LoadSprite(string strName, string assetbundle, UILoadEvent call = null, EAssetReleaseOpportunity file_level = EAssetReleaseOpportunity.EResetScene)
    {
        UIAssetEvent pUIEvent = new UIAssetEvent(file_level, strName, assetbundle, call);

        AssetManager.Instance.LoadAsset(pUIEvent, UI_DIR);

    }
    /// <summary>
    /// Tries the language folder first and then the shared folder. For example, strName "bg", dir
    /// "login/" and language "en" try "UI/login/en/bg" and then "UI/login/bg". Returns null if
    /// neither path exists.
    /// </summary>
    public static Texture2D LoadTexture2D(string strName,string dir="")
    {
        Texture2D pTexture = null;
        string sAsset = "UI/" + dir + Config.language + "/" + strName;

        pTexture = Resources.Load(sAsset, typeof(Texture2D)) as Texture2D;

        if(pTexture == null)
        {
            string ss = "UI/" + dir + strName;
            pTexture = Resources.Load(ss, typeof(Texture2D)) as Texture2D;
        }

        return pTexture;
    }
    public static void LoadLayout(string name, LayoutLoadEvent call, EAssetReleaseOpportunity file_type = EAssetReleaseOpportunity.EResetScene) {
      
        // Wraps the caller's callback so that it receives a fresh instance of the loaded object
        // rather than the loaded asset itself.
        UIAssetEvent pUIEvent = new UIAssetEvent(file_type, name, name, delegate(UnityEngine.Object ui) 
        {
            call(Instantiate(ui) as GameObject);
        });

        AssetManager.Instance.LoadAsset(pUIEvent, UI_DIR);

    }

    /// <summary>
    /// Cache hits call Process(true) on the entry before returning its texture. The file is read
    /// from disk when EXTERNAL_RES is set, and from Resources otherwise. An empty or null id
    /// returns null.
    /// </summary>
    public static Texture2D GetIcon(string id, int w = 60, int h = 60, bool minmip = false, bool istexture = false) {
        if (id == null || id == string.Empty) {
            return null;
        }
        if (allResource.ContainsKey(id)) {
            GameResource gr = allResource[id];
            gr.Process(true);
            return gr.tex;
        }
        Texture2D tex = null;
        if (Config.EXTERNAL_RES) {
            tex = ImageFile_ExtraRes(id, w, h, minmip, istexture);
        } else {
            tex = ImageFile(id, w, h, minmip, istexture);
        }
        // If the requested icon is missing, the "_icon" texture is returned in its place and
        // cached under "_icon". The missing id itself is never cached, so every later request for
        // it tries the load again.
        if (tex == null) {
            id = "_icon";
            if (allResource.ContainsKey(id)) {
                GameResource gr = allResource[id];
                gr.Process(true);
                return gr.tex;
            }
            if (Config.EXTERNAL_RES) {
                tex = ImageFile_ExtraRes(id, w, h, minmip, istexture);
            } else {
                tex = ImageFile(id, w, h, minmip, istexture);
            }
            GameResource gr1 = new GameResource(tex, 10);
            allResource.Add(id, gr1);
        } else {
            GameResource gr = new GameResource(tex, 10);
            allResource.Add(id, gr);
        }
        return tex;
    }

    /// <summary>
    /// Checks IMAGE_DIR/name.i first and then the language subfolder. Returns null if neither file
    /// exists.
    /// </summary>
    public static Texture2D ImageFile_ExtraRes(string name, int w, int h, bool minmip = false, bool istexture = false) {
        string path = IMAGE_DIR + name + ".i";
        if (!File.Exists(path)) {
            path = IMAGE_DIR + Config.language + "/" + name + ".i";
        }
        if (!File.Exists(path)) {
            Debug.Log("Resource:ImageFile:图标文件不存在！！！");
            return null;
        }

        fs = File.OpenRead(path);
        data = new byte[fs.Length];
        fs.Read(data, 0, (int)fs.Length);

        // The first eight bytes of the stored file are replaced with fixed values before LoadImage
        // decodes the buffer. A file shorter than eight bytes makes these writes throw.
        data[0] = 137;
        data[1] = 80;
        data[2] = 78;
        data[3] = 71;
        data[4] = 13;
        data[5] = 10;
        data[6] = 26;
        data[7] = 10;
        // LoadImage resizes the texture to the decoded image, so w and h only set its initial
        // size.
        Texture2D tex = new Texture2D(w, h, TextureFormat.Alpha8, minmip, istexture);
        tex.LoadImage(data);
        data = null;
        if (fs != null) {
            fs.Flush();
            fs.Dispose();
            fs.Close();
            fs = null;
        }
        return tex;
    }

    /// <summary>
    /// Uses the same lookup order and byte rewrite as ImageFile_ExtraRes, but reads a TextAsset
    /// through Resources and unloads it once decoding is done.
    /// </summary>
    public static Texture2D ImageFile(string name, int w, int h, bool minmip = false, bool istexture = false) {
        TextAsset asset = Resources.Load(IMAGE_DIR + name + ".i", typeof(TextAsset)) as TextAsset;
        if (asset == null) {
            asset = Resources.Load(IMAGE_DIR + Config.language + "/" + name + ".i", typeof(TextAsset)) as TextAsset;
            if (asset == null) {
                return null;
            }
        }
        byte[] data = asset.bytes;
        data[0] = 137;
        data[1] = 80;
        data[2] = 78;
        data[3] = 71;
        data[4] = 13;
        data[5] = 10;
        data[6] = 26;
        data[7] = 10;
        Texture2D tex = new Texture2D(w, h, TextureFormat.Alpha8, minmip, istexture);
        tex.LoadImage(data);
        data = null;
        Resources.UnloadAsset(asset);
        asset = null;
        return tex;
    }

    /// <summary>
    /// A missing prefab still gets cached, as a null entry, so later calls return null from the
    /// cache.
    /// </summary>
    public static GameObject GetPrefab(string name) {
        if (name == null || name == string.Empty) {
            return null;
        }
        if (allResource.ContainsKey(name)) {
            allResource[name].Process(true);
            return allResource[name].go;
        }
        GameObject prefab = Resources.Load("Prefab/" + name, typeof(GameObject)) as GameObject;
        GameResource gr = new GameResource(prefab, 20);
        allResource.Add(name, gr);
        return prefab;
    }
    /// <summary>
    /// Returns the literal string "null", not a null reference, when the ID is not in the table.
    /// </summary>
    public static string GetResourceName(int resID) {
        if (allResName.ContainsKey(resID)) {
            return allResName[resID];
        }
        return "null";
    }
    public static void FreeIcon(string name) {
        FreeResouce(name);
    }

    public static void FreePrefab(string name) {
        FreeResouce(name);
    }

    public static void ReadConfig() {
        //先读外部SD卡的配置文件
        bool need_res_config = false;
        string str = string.Empty;
        string sddir = DeviceInterface.GetSDDir();
        Debug.Log("sddir=" + sddir);
        str = sddir + "/quabevel/tlbz/";
        Debug.Log(str);
        // This open attempt only decides the source: if the SD-card config.txt cannot be opened,
        // the built-in "config" resource is used.
        try {
            StreamReader sr = null;
            sr = new StreamReader(str + "config.txt");
        } catch (System.Exception e) {
            Debug.LogError(e.ToString());
            need_res_config = true;
        }
        string body = null;
        if (need_res_config) {
            TextAsset oAsset = Resources.Load("config", typeof(TextAsset)) as TextAsset;
            body = oAsset.text;
            Resources.UnloadAsset(oAsset);
            oAsset = null;
        } else {
            string configPath = str + "config.txt";
            StreamReader sRead = new StreamReader(configPath);
            if (sRead != null) {
                body = sRead.ReadToEnd();
                sRead.Close();
                sRead = null;
            }
        }
        // Every key read below must be present as a string value, or the cast or lookup throws.
        // Numeric flags are true only when the text parses to exactly 1.
        Dictionary<string, object> dic = MicroJSON.Deserialize(body) as Dictionary<string, object>;
        Config.isDebugLog = int.Parse((string)dic["debug_log"]) == 1 ? true : false;
        Debuger.EnableLog = Config.isDebugLog;
        Config.ver = (string)dic["client_ver"];
        Config.resourceVer = (string)dic["res_ver"];
        Config.buildTime = (string)dic["build_time"];
        Config.CHANNEL_ID = (string)dic["channel_id"];
        Config.CHANNEL_NAME = (string)dic["channel_name"];
        Config.EXTERNAL_RES = int.Parse((string)dic["extra_res"]) == 1 ? true : false;
        Config.DEVICE_ID = DeviceInterface.GetDeviceID();
        NetManager.A_IU((string)dic["award_url"]);
        Config.enablePay = int.Parse((string)dic["enable_pay"]) == 1 ? true : false;
        MainGUI.EnableAssist = int.Parse((string)dic["enable_assit"]) == 1 ? true : false;
        Config.EnableGuide = int.Parse((string)dic["enable_guide"]) == 1 ? true : false;
        Config.language = (string)dic["lang"];
        dic = null;

        DeviceInterface.GetLanguage();//动态读取语言参数
        Debug.LogError("ExternalRes = " + Config.EXTERNAL_RES);
    }

    /// <summary>
    /// Drops every cache entry at once, without calling Process on any of them.
    /// </summary>
    public static void FreeAllResouces() {
        allResource.Clear();
    }

    /// <summary>
    /// Removes the entry only when Process(false) returns true; otherwise it stays cached.
    /// </summary>
    static void FreeResouce(string name) {
        if (name == null || name == string.Empty) {
            return;
        }
        if (allResource.ContainsKey(name)) {
            if (allResource[name].Process(false)) {
                allResource.Remove(name);
            }
        }
    }

}
/// <summary>
/// In every function, t is elapsed time, b the start value, c the change and d the duration. The
/// result is b at t=0 and b+c at t=d. A d of zero leads to float division by zero instead of an
/// exception.
/// </summary>
public class Tween
{
    public class Back
    {
        public Back()
        {
        }
        /// <summary>
        /// The s argument is ignored and set to 1.70158. The curve overshoots before settling: at
        /// t=0 the inner term is (-1)(-1)(-2.70158+1.70158)+1=0, giving b, and at t=d it is 1,
        /// giving b+c.
        /// </summary>
        public static float EaseOut(float t, float b, float c, float d, float s)
        {
            s = 1.70158f;
            float t1 = (float)c;
            t = t / d - 1;
            return (float)t1 * ((t) * t * ((s + 1) * t + s) + 1) + b;
        }

        /// <summary>
        /// t is rescaled to the range 0..2 of half-durations. The first half multiplies s by 1.525.
        /// The second half shifts t by -2, so t=d gives c/2*(0+2)+b=b+c.
        /// </summary>
        public static float EaseInOut(float t, float b, float c, float d, float s)
        {
            //t,b,c,d,s
            s = 1.70158f;
            if ((t /= (float)d / 2) < 1)
            {
                float t1 = (float)c / 2;
                float tt = (float)t * t;
                float v = (float)s * 1.525f;
                s = v;
                return t1 * (tt * ((v + 1) * t - s)) + b;
            }
            float t2 = (float)c / 2;
            float t3 = t - 2;
            t = t3;
            float t4 = t * t; ;
            float s4 = (float)s * 1.525f;
            s = s4;
            return t2 * (t4 * ((s4 + 1) * t + s) + 2) + b;

        }
    }

    public class Expo
    {
        public Expo()
        {
        }
        /// <summary>
        /// The special case is needed because the formula alone never reaches 1. With c=100, t=d
        /// would give 100*(1-1/1024), about 99.90.
        /// </summary>
        public static float EaseOut(float t, float b, float c, float d)
        {
            if (t == d)
            {
                return b + c;
            }
            return (float)c * (-Mathf.Pow(2, -10 * t / d) + 1) + b;
        }
    }

    public class Quint
    {
        /// <summary>
        /// t is shifted to the range -1..0. At t=d/2 this gives (-0.5)^5+1=0.96875, so the result
        /// is b+0.96875c.
        /// </summary>
        public static float EaseOut(float t, float b, float c, float d)
        {
            float t1 = (float)c;
            t = t / d - 1;
            return (float)t1 * ((t) * t * t * t * t + 1) + b;
        }
    }

    public class Quartic
    {
        public Quartic()
        {
        }
        /// <summary>
        /// At t=d/2 the result is b+0.0625c, since (0.5)^4=0.0625.
        /// </summary>
        public static float EaseIn(float t, float b, float c, float d)
        {
            float e = t / d;
            t = e;
            return (float)c * t * t * t * t + b;
        }
        /// <summary>
        /// At t=d/2, t becomes -0.5, and -c*(0.0625-1) gives b+0.9375c.
        /// </summary>
        public static float EaseOut(float t, float b, float c, float d)
        {
            float e = t / d - 1;
            t = e;
            return (float)-c * (t * t * t * t - 1) + b;
        }
        /// <summary>
        /// At exactly t=d/2, t becomes 1 and is not below 1, so the second branch runs. t then
        /// becomes -1, and -c/2*(1-2) gives b+c/2.
        /// </summary>
        public static float EaseInOut(float t, float b, float c, float d)
        {
            if ((t /= (float)d / 2) < 1) return (float)c / 2 * t * t * t * t + b;
            float e = t - 2;
            t = e;
            return (float)-c / 2 * (t * t * t * t - 2) + b;
        }
    }


}
