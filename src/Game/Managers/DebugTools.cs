using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// 显示FPS 组件
public class ShowFps : MonoBehaviour
{
	public bool IsShowFPS;
	private float fFps;
	private float fLastTime;
	private int iFrames;

	void Update()
	{
		iFrames++;
		if(Time.time - fLastTime >= 1f)
		{
			fFps = iFrames / (Time.time - fLastTime);
			iFrames = 0;
			fLastTime = Time.time;
		}
	}

	void OnGUI()
	{
		if(IsShowFPS)
			GUI.Label(new Rect(10, 10, 120, 30), string.Format("FPS:{0:F1}", fFps));
	}
}

// 屏幕日志控制台: 记下最近的日志并显示在屏幕上
public class UnityGuiConsole : MonoBehaviour
{
	private const int MAX_LINES = 50;

	private class ConsoleWriter : TextWriter
	{
		public UnityGuiConsole console;
		public TextWriter next;
		public override Encoding Encoding { get { return Encoding.UTF8; } }
		public override void WriteLine(string value)
		{
			console.lines.Enqueue(value);
			while(console.lines.Count > MAX_LINES)
				console.lines.Dequeue();
			if(next != null)
				next.WriteLine(value);
		}
	}

	private Queue<string> lines = new Queue<string>();
	private TextWriter oldWriter;

	void Awake()
	{
		oldWriter = Debug.writer;
		Debug.writer = new ConsoleWriter { console = this, next = oldWriter };
	}

	void OnDestroy()
	{
		Debug.writer = oldWriter;
	}

	void OnGUI()
	{
		GUI.Label(new Rect(0, 40, Screen.width, Screen.height - 40), string.Join("\n", lines.ToArray()));
	}
}

// 未处理的异常(如网络线程里的)写入存档目录的error.log
public class ErrorReporter
{
	public ErrorReporter()
	{
		string file = Path.Combine(Application.persistentDataPath, "error.log");
		AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
		{
			File.AppendAllText(file, string.Format("{0}\n{1}\n", DateTime.Now, e.ExceptionObject));
		};
	}
}
