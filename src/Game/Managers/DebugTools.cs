/*
 * Debug helpers: an on-screen frame counter, an on-screen console of the last 50 log messages, and
 * a handler that appends unhandled exceptions with a timestamp to error.log in persistentDataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
			// Frames divided by the elapsed Time.time span, e.g. 58 frames over 1.02 s shows 56.9.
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

	private Queue<string> lines = new Queue<string>();

	void Awake()
	{
		Application.logMessageReceived += OnLog;
	}

	void OnDestroy()
	{
		// Unsubscribing stops the static event from calling into a destroyed component.
		Application.logMessageReceived -= OnLog;
	}

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		// Only the message text is kept, not the stack trace; the oldest lines drop off beyond 50.
		lines.Enqueue(condition);
		while(lines.Count > MAX_LINES)
			lines.Dequeue();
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
