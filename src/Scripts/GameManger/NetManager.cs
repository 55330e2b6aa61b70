/*
 * Talks to an HTTP backend for two jobs: redeeming an exchange code and posting usage log events.
 * A_E starts a worker thread that posts the code, parses the JSON reply into a NetReq and queues
 * it. Update, called from the game loop, drains the queue on the main thread, and A_HCB grants
 * items or shows an error tip. A_SL builds a signed log body and posts it on its own thread
 * without reading the reply. A_IU must be called before either, since it prefixes both endpoint
 * paths with the server address.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using LitJson;
using UnityEngine;
using System.Threading;
using System.Security.Cryptography;

public class NetManager
{
    public class NetReq
    {
        public const int EXCHANGE = 1;

        /// <summary>
        /// 请求类型
        /// </summary>
        public int iType;
		
		/// <summary>
		/// Prop template ID mapped to count, filled from the reply only when iResult is 0.
		/// </summary>
		public Dictionary<int,int> props;
		
		/// <summary>
		/// 0 for success, -1 when the reply could not be read, and other negatives as sent by the
		/// server.
		/// </summary>
		public int iResult;

        public NetReq(int type)
        {
            iType = type;
        }
    }

    public enum LogType:byte
    {
        ENull=0,

        ERegister=1,
        ELogin=2,
        EExit=3,
        EPay=4
    }


    /// <summary>
    /// Set by A_E and cleared by Update once a queued result is handled, so only one exchange
    /// request runs at a time.
    /// </summary>
    public bool isReq = false;

    private Thread processThread;

    /// <summary>
    /// Exchange code handed from A_E to the worker thread.
    /// </summary>
    private string currKey;

    private string curContent;

    /// <summary>
    /// Fixed seed for HashSign, computed once from constant bytes with seed 0.
    /// </summary>
    public static uint str_sign_seed = MurmurHash2(Encoding.UTF8.GetBytes("www.sign-seed.example"), 0);
    private int reset_flag;
    /// <summary>
    /// Results are enqueued by worker threads and dequeued by Update on the main thread.
    /// </summary>
    private Queue<NetReq> netReqs;

    public static string EXCHANGE_URL = "use_sncode/";
    public static string SEND_LOG_URL = "send_log/";
    
    public static void A_IU(string url)
    {
        // Each call prepends to the current value, so a second call stacks a second prefix.
        EXCHANGE_URL = string.Format("{0}{1}", url, EXCHANGE_URL);
        SEND_LOG_URL = string.Format("{0}{1}", url, SEND_LOG_URL);
    }
    

    public NetManager()
    {
        netReqs = new Queue<NetReq>();
    }

    public void Update()
    {
        // While a request is in flight the queue stays empty and isReq stays true; the flag is
        // cleared only after at least one result has been handled.
        if (!isReq)
            return;

        if (netReqs.Count > 0)
        {
            while (netReqs.Count > 0)
            {
                A_HCB(netReqs.Dequeue());
            }
            isReq = false;
        }
    }
    /// <summary>
    ///  处理请求回调
    /// </summary>
    /// <param name="req"></param>
    public void A_HCB(NetReq req)
    {
        if (req == null)
            return;
        string info = string.Empty;
        // Only EXCHANGE has a handler; other types still reset the exchange screen.
        switch (req.iType)
        {
            case NetReq.EXCHANGE:
                HandleExchangeResult(req,ref info);
                break;
        }

        // An open exchange screen is reset whatever the result.
        ExchangeGUI gt = (ExchangeGUI)Control.guiManager.FindGUI(GUIDef.GUI_ExchangeGUI);
        if (gt != null)
            gt.ResetExchange();

        // An empty info string, as on success or an unlisted result code, shows no tip.
        if(info != string.Empty)
            Control.guiManager.OpenGUI(new TipsInfoGUI(3,info));
    }


    
    #region 1.Exchange Code 激活码兑换数据

    //激活码
    public void A_E(string key)
    {
        // Calls made while a request is running are dropped.
        if (isReq)
            return;
        currKey = key;
        isReq = true;
        processThread = new Thread(RequestExchange);
        processThread.Start();

    }
    void RequestExchange()
    {
        // The body is a form field named kwargs carrying JSON; the code is inserted as typed, and
        // empty_bags is sent as the string "20000".
        string JSONData = "kwargs={\"sncode\":\"" + currKey + "\",\"playerid\":\"" + Config.DEVICE_ID +"\",\"empty_bags\":\""+ 20000 +"\"}";
        Debuger.Log(JSONData);
        string resultData = GetResponseData(JSONData, EXCHANGE_URL);
        NetReq req = new NetReq(NetReq.EXCHANGE);
        // Any failure while reading the reply, including a missing result field, lands in the
        // catch and queues the request with iResult -1, so Update gets exactly one result per
        // call.
        try
        {
            JsonData jd = JsonMapper.ToObject(resultData);
            req.iResult = (int)jd["result"];

            req.props = new Dictionary<int, int>();
            Debuger.Log("Exange Result= "+req.iResult);
            if(req.iResult == 0)
            {
                //     处理 获取道具
                ICollection<string> keys = jd["jiang_lis"].Keys;
                // Each key under jiang_lis is a prop template ID and its value the count; an entry
                // that fails to convert is logged and skipped without failing the whole reply.
                foreach (string proId in keys)
                {
                    Debuger.LogError("key= "+proId+"  value= "+jd["jiang_lis"][proId]);
                    try
                    {
                        req.props.Add(int.Parse(proId),(int)jd["jiang_lis"][proId]);
                    }
                    catch (Exception e)
                    {
                        Debuger.LogError( e.ToString());

                    }
                }
            }
            netReqs.Enqueue(req);
        }
        catch(Exception e)
        {
            req.iResult = -1;
            netReqs.Enqueue(req);
            Debuger.LogError(e.ToString());
        }
    }
    void HandleExchangeResult(NetReq req ,ref string info)
    {
        switch (req.iResult)
        {
            case 0:
              
                // Props that CreateProps cannot build are skipped; the rest are granted and listed
                // together in one GainPropsGUI.
                if (req.props != null && req.props.Count > 0)
                {
                    List<UIPropTipsItem.PropTip> allPropTips = new List<UIPropTipsItem.PropTip>();
                    //     处理 获取道具
                    foreach(KeyValuePair<int,int> pair in req.props)
                    {
                        Props pro = PropsManager.CreateProps(pair.Key, pair.Value, false);
                        if (pro == null)
                        {
                            Debuger.LogError("not exist prop id= " + pair.Key);
                            continue;
                        }
                        pro.isNewHarvest = false;
                        allPropTips.Add(new UIPropTipsItem.PropTip(pro));
                        PropsManager.HandleGetProps(pro, true, S._("激活码兑换"));
                    }
                    if(allPropTips != null && allPropTips.Count > 0)
                    {
                        Control.guiManager.OpenGUI(new GainPropsGUI(allPropTips));
                        allPropTips.Clear();
                    }
                }
                break;

            case -1:   // 请求错误
                info = S._("请求错误");
                break;
            case -2:   // 服务器错误
                info = S._("服务器错误");
                break;
            case -3:   // 该兑换码未激活或已被使用
                info = S._("该兑换码未激活或已被使用");
                break;
            case -4:    // 该兑换码已过期
                info = S._("该兑换码已过期");
                break;
            case -5:   // 该类型兑换码使用次数已用完
                info = S._("该类型兑换码使用次数已用完");
                break;
            case -6:    // 无效兑换码
                info = S._("无效兑换码");
                break;
            case -7:   //背包空闲位置不足
                info = S._("背包空闲位置不足!");
                break;
        }
    }
#endregion
    #region  2. 发送log日志统计
    public void A_SL(LogType type, int time = 0,byte cost_type = 1,float cost_value = 1,string cost_content="")
    {
        // The body is built into st now and passed as the thread's start argument, so a later A_SL
        // that overwrites st does not change what this thread sends.
        Log(type, time,cost_type,cost_value,cost_content);
        Thread sendLogThread = new Thread(PostLog);
        sendLogThread.Start(st);  
    }
    string st = string.Empty;
    string aTemp = "p42z4PiNOoELxOrxoDBwzIG8y+HFGGhJKHJaLTqVRJKQQiFSmNgFh60Bax8uogf2";
    string bTemp = @"+cRbdacZPbYPv6y5zJzjfKg2yNPXE7MWNzf7INx8GfdrDUmt0HSCnma1i3bZ2FrZ";
    string cTemp = @"0lEC9HxB1og8AKiZUbaKaV0GZVlZDjOoOSIyeZgerCoCJlYeJOtRwsQtSPdS0Nu62duEWxXHp92DUTGn5E/9sQ==";
    void Log(LogType type, int time = 0, byte cost_type = 1, float cost_value = 1, string cost_content = "")
    {        
        // aa, bb and cc come from the stored strings through Method_A.A_B and are mixed into the
        // two hashes below.
        string aa = Method_A.A_B(aTemp);
        string bb = Method_A.A_B(bTemp);
        string cc = Method_A.A_B(cTemp);

        // A new GUID per event makes both the field name and the signature differ for each post.
        string token = Guid.NewGuid().ToString();

        string param = GetMd5(((byte)type).ToString() + token + aa);
        // The signature's JSON key is the 9 hex characters starting at index 9 of the 32-character
        // MD5 of type, token and aa.
        param = param.Substring(9, 9);

        string sign = GetMd5(Config.DEVICE_ID + token + bb) + cc;
        // sign is the hash of the MD5 of device ID, token and bb with cc appended, seeded by
        // str_sign_seed and written as lowercase hex without leading zeros.
        sign = HashSign(Encoding.UTF8.GetBytes(sign), str_sign_seed).ToString("x");

        // Values are joined into the kwargs JSON as they are; the last pair uses param as its key
        // and sign as its value.
        st = @"kwargs={""type"":""" + ((byte)type).ToString() + @""",""str_playerid"":""" + Config.DEVICE_ID + 
            @""",""str_qudao"":""" + Config.CHANNEL_NO +
            @""",""shi_chang"":""" + time.ToString() +
            @""",""xiaofei_type"":""" + cost_type.ToString() +
            @""",""xiaofei_value"":""" + cost_value.ToString() +
            @""",""str_des"":""" + cost_content +
            @""",""token"":""" + token + @""",""" + param + @""":""" + sign + @"""}";
	}

    void PostLog(object body)
    {
        // Waits at most 4000 ms for the reply and ignores it.
        GetResponseData((string)body, SEND_LOG_URL, 4000);
    }

    /// <summary>
    /// 通过MD5实现，不可逆的哈希算法，将任意长度的信息数据”压缩”成一固定长度（128位）的摘要，故可查看文件完整性  
    /// </summary>
    /// <param name="content">待摘要字符串</param>
    /// <returns></returns>
    static string GetMd5(string content)
    {
        string str = content;   // 数据源       

        string result = string.Empty;
        System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] bytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str)); // 计算某数据的摘要(需将string转换为byte[])
        // Each byte becomes two lowercase hex digits, giving 32 characters for the 16-byte digest.
        for (int i = 0; i < bytes.Length; i++)
        {
            result += bytes[i].ToString("x2");  // 数据摘要
        }
        return result;
    }

    static uint HashSign(byte[] key, uint seed)
    {
        uint h = MurmurHash2(key, seed);
        return h;
    }

    static uint MurmurHash2(byte[] key, uint seed)
    {
        // unchecked lets the uint multiplications wrap modulo 2^32, which the mixing relies on.
        unchecked
        {
            uint m = 0x5bd1e995;
			uint one = 1;
			uint two = 2;
			uint three= 3;
			 
            uint len = (uint)key.Length;

            uint i = 0;

            uint h = seed ^ len;

            // Whole 4-byte blocks are read little-endian and mixed into h; a 6-byte key runs this
            // loop once and leaves 2 bytes for the tail.
            while (len - i >= 4)
            {
                uint k = (((uint)key[i] | ((uint)key[i + 1]) << 8) | ((uint)key[i + 2]) << 16) | ((uint)key[i + 3] << 24);

                k *= m;
                k ^= k >> 24;
                k *= m;

                h *= m;
                h ^= k;

                i += 4;
            }
            // The 1 to 3 leftover bytes are folded in, highest first, then multiplied once; with
            // no leftover bytes this step is skipped.
            uint mm=len - i;
			if(mm==three)
			{
				h ^= (uint)key[i + 2] << 16;
				h ^= (uint)key[i + 1] << 8;
				h ^= key[i];
				h *= m;
			}
			else if(mm==two)
			{
				h ^= (uint)key[i + 1] << 8;
				h ^= key[i];
				h *= m;
			}
			else if(mm==one)
			{
				h ^= key[i];
				h *= m;	
			}
            // The final shifts and multiply spread the last bits across the whole hash.
            h ^= h >> 13;
            h *= m;
            h ^= h >> 15;

            return h;
        }
    }
#endregion

    string GetResponseData(string JSONData, string Url, int timeout=9000)
    {
        string postResult = null;
        try
        {
            //http前的响应
            byte[] bytes = Encoding.UTF8.GetBytes(JSONData);

            //创建httprequest对象，通过请求对象发送数据
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // Sends the body as a form-encoded POST.
            request.Method = "POST"; //只是发送事件         
            request.ContentLength = bytes.Length;
            request.ContentType = "application/x-www-form-urlencoded";
            Stream outstream = request.GetRequestStream();

            if (outstream != null)
            {
                outstream.Write(bytes, 0, bytes.Length);

                //获取超时时间
                request.Timeout = timeout;
                // Timeout is set after the body is written, so it governs the wait for the
                // response; the default is 9000 ms.
                request.Headers.Set("Pragma", "no-cache");
                //httpresponse等待response回应，获得response对象
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();

                //获取response流
                Encoding myEncoding = Encoding.UTF8;
                StreamReader streamReader = new StreamReader(responseStream, myEncoding);
                postResult = streamReader.ReadToEnd();

                responseStream.Dispose();
                streamReader.Dispose();
            }
        }
        catch (System.Exception e)
        {
            // Any failure is logged, and the method returns null instead of throwing.
            Debuger.LogError(e.ToString());
        }

        return postResult;
    }
}
