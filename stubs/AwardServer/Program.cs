// Stand-in for the game's award server (NetManager's award_url): answers use_sncode/ from the codes it
// keeps in codes.txt ("CODE<TAB>itemId,count|itemId,count"), each code usable once, and takes send_log/.
// Unknown codes answer -6 and used ones -3, NetManager's own error numbers. Listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

public class AwardServer
{
	readonly Dictionary<string, string> codes = new Dictionary<string, string>();
	readonly HashSet<string> used = new HashSet<string>();
	readonly HttpListener listener = new HttpListener();
	public readonly List<string> logs = new List<string>();

	public AwardServer(string codesFile, int port)
	{
		foreach (string line in File.ReadAllLines(codesFile))
		{
			string[] f = line.Split('\t');
			if (f.Length == 2) codes[f[0]] = f[1];
		}
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
	}

	/// <summary>Serves requests on a background thread until Stop.</summary>
	public void Start()
	{
		listener.Start();
		listener.BeginGetContext(OnRequest, null);
	}

	public void Stop() { listener.Close(); }

	void OnRequest(IAsyncResult ar)
	{
		HttpListenerContext context;
		try { context = listener.EndGetContext(ar); listener.BeginGetContext(OnRequest, null); }
		catch (ObjectDisposedException) { return; }
		catch (HttpListenerException) { return; }
		string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
		string path = context.Request.Url.AbsolutePath.Trim('/');
		string answer;
		lock (this) answer = path == "use_sncode" ? UseCode(body) : path == "send_log" ? Log(body) : "{\"result\":-1}";
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		context.Response.ContentType = "application/json";
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	static JsonElement Kwargs(string body)
	{
		string json = WebUtility.UrlDecode(body.StartsWith("kwargs=") ? body.Substring(7) : body);
		return JsonDocument.Parse(json).RootElement;
	}

	string UseCode(string body)
	{
		string code;
		try { code = Kwargs(body).GetProperty("sncode").GetString(); }
		catch (Exception) { return "{\"result\":-1}"; }
		if (!codes.ContainsKey(code)) return "{\"result\":-6}";
		if (!used.Add(code)) return "{\"result\":-3}";
		List<string> items = new List<string>();
		foreach (string item in codes[code].Split('|'))
		{
			string[] p = item.Split(',');
			items.Add("\"" + p[0] + "\":" + p[1]);
		}
		return "{\"result\":0,\"jiang_lis\":{" + string.Join(",", items) + "}}";
	}

	string Log(string body)
	{
		try { Kwargs(body); }
		catch (Exception) { return "{\"result\":-1}"; }
		logs.Add(body);
		return "{\"result\":0}";
	}

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
		AwardServer server = new AwardServer(Path.Combine(AppContext.BaseDirectory, "codes.txt"), port);
		server.Start();
		Console.WriteLine("award server on http://127.0.0.1:" + port + "/ (Enter stops it)");
		Console.ReadLine();
		server.Stop();
	}
}
