/*
 * Sends device information once at start, then keeps posting queued error logs every 10 seconds
 * and runtime reports every 60 seconds. The log callback fills errorLines and _sendErrorLog drains
 * it. The reply to the first post is stored under "pk" in PlayerPrefs, and every later form
 * carries that value back in its "p" field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Talkback : MonoBehaviour
{
	//-- Private 
	WWW _talkbackWWW = null;
	WWW _rtInfoWWW = null;
	WWW _errLogWWW = null;

	//-- Public
	public string appName = "Application name";
	public string talkbackURL = "http://www.talkback-host.example/talkback";
	public string talkbackRTURL = "http://www.talkback-host.example/talkbackRT";
	public string talkbackErrURL = "http://www.talkback-host.example/talkbackErr/0";
	List<string> errorLines = new List<string>();
	RuntimeStatsData lastStats = null;

	void Start ()
	{
		Application.RegisterLogCallback(_handleLog);
		send();

		StartCoroutine(_sendRuntimeInfo());
		StartCoroutine(_sendErrorLog());
	}

	public void OnApplicationQuit()
	{
		Application.RegisterLogCallback(null);
	}

	/// <summary>
	/// Skips a message identical to the last queued one, so repeated errors in a loop queue once.
	/// Keeps at most three stack frames. The first frame is dropped when it is only the
	/// Debug.LogWarning or Debug.LogError wrapper. stack[0] always exists because Split returns at
	/// least one element.
	/// </summary>
	private void addErrorLine(string msg, string[] stack)
	{
		if (errorLines.Count > 0 && errorLines[errorLines.Count - 1] == msg)
			return;
		
		string stackPart = string.Empty;
		
		if (stack[0] != "UnityEngine.Debug:LogWarning(Object)" && stack[0] != "UnityEngine.Debug:LogError(Object)")
			stackPart += stack[0] + "\n";
		
		if (stack.Length > 1)
			stackPart += stack[1] + "\n";
		
		if (stack.Length > 2)
			stackPart += stack[2] + "\n";
		
		errorLines.Add(msg + "\n" + stackPart);
	}

	private void _handleLog(string logString, string stackTrace, LogType logType)
	{
		string shortestStackTrace = string.Empty;

		string[] splittedStackTrace = stackTrace.Split('\n');
		try
		{
			// Takes the text before the first colon of the second stack line, so "Foo:Bar()"
			// yields "Foo". The catch keeps it empty when the trace has a single line.
			shortestStackTrace = splittedStackTrace[1].Split(':')[0];
		}
		catch (System.Exception)
		{ }

		switch (logType)
		{
			// Plain logs and warnings are not queued, so the warnings that _handleTalkback logs
			// never feed back into the error queue.
			case LogType.Log:
				break;
			case LogType.Warning:
				break;
			case LogType.Error:
				addErrorLine("[E] (" + shortestStackTrace + ") -\t " + logString, splittedStackTrace);
				break;
			case LogType.Assert:
				addErrorLine("[Assert] " + logString, splittedStackTrace);
				break;
			case LogType.Exception:
				addErrorLine("[Ex] " + logString, splittedStackTrace);
				break;
		}
	}

	IEnumerator _sendErrorLog()
	{
		while (gameObject.active)
		{
			yield return new WaitForSeconds(10f);

			if (errorLines.Count > 0)
			{
				string errData = string.Empty;

				// Removes lines from the front of the queue, oldest first. The bound is recomputed
				// against the shrinking Count on each pass.
				for (int i = 0; i < System.Math.Min(errorLines.Count, 5); ++ i)
				{
					errData += errorLines[0] + "\n";
					errorLines.RemoveAt(0);
				}
				
				WWWForm form = new WWWForm();
				form.AddField("p", PlayerPrefs.GetString("pk", string.Empty));
				form.AddField("errData", errData);
				
				_errLogWWW = new WWW(talkbackErrURL, form);
			}
		}
	}

	void send()
	{
		WWWForm form = new WWWForm();

		// The stored key is empty on the first run, before any reply to this post has been saved.
		form.AddField("p", PlayerPrefs.GetString("pk", string.Empty));

		// Runs inside the editor are reported under a separate "_dev" name.
		form.AddField("appName", Application.isEditor ? appName + "_dev" : appName);
		form.AddField("os", SystemInfo.operatingSystem);
		form.AddField("GPUName", SystemInfo.graphicsDeviceName);
		form.AddField("GPUVram", SystemInfo.graphicsMemorySize);
		form.AddField("GPUfillrate", SystemInfo.graphicsPixelFillrate);
		form.AddField("GPUSM", SystemInfo.graphicsShaderLevel);
		form.AddField("CPUType", SystemInfo.processorType);
		form.AddField("SysRam", SystemInfo.systemMemorySize);
		form.AddField("Lang", Application.systemLanguage.ToString());
		form.AddField("GameSrc", Application.srcValue);
		form.AddField("WPUrl", Application.absoluteURL);
		form.AddField("screen_w", Screen.currentResolution.width);
		form.AddField("screen_h", Screen.currentResolution.height);

		string[] joysticks = Input.GetJoystickNames();
		string controllers = string.Empty;
		// Each joystick name is followed by "|", so two pads give "A|B|" and none gives an empty
		// field.
		for (int i = 0; i < joysticks.Length; ++ i)
			controllers += joysticks[i] + "|";

		form.AddField("gamepad", controllers);

		form.AddField("unityVer", Application.unityVersion);

		// Talkback is on version 1
		_talkbackWWW = new WWW(talkbackURL + "/1", form);

		StartCoroutine(_handleTalkback());
	}

	/// <summary>
	/// Polls once per second until the request finishes. Setting _talkbackWWW to null ends the
	/// loop, so the reply is handled exactly once.
	/// </summary>
	IEnumerator _handleTalkback()
	{
		while (_talkbackWWW != null)
		{
			yield return new WaitForSeconds(1.0f);

			if (_talkbackWWW.isDone)
			{
				if (_talkbackWWW.error != null)
				{
					Debug.LogWarning(_talkbackWWW.error);
				}
				else
				{
					string playerStatKey = _talkbackWWW.text;
					PlayerPrefs.SetString("pk", playerStatKey);

					// The reply is saved first, then cleared if it is shorter than three
					// characters, so a short or empty answer is not sent back on later posts.
					if (playerStatKey.Length < 3)
					{
						Debug.LogWarning("Reset PK");
						PlayerPrefs.SetString("pk", string.Empty);
					}
				}

				_talkbackWWW = null;
			}
		}
	}

	/// <summary>
	/// Snapshots the shared stats and waits a minute, then sends up to 1000 reports a minute apart.
	/// "time" is the integer seconds since the previous report, so an interval of 60.4 s is sent as
	/// 60.
	/// </summary>
	IEnumerator _sendRuntimeInfo()
	{		
		float startTime = Time.time;
		lastStats = new RuntimeStatsData(RuntimeStats.data);
		
		yield return new WaitForSeconds(60.0f);
		
		for (int i = 0; i < 1000; ++ i)
		{
			float now = Time.time;
			float elapsed = now - startTime;
			startTime = now;
			
			WWWForm form = new WWWForm();
			form.AddField("p", PlayerPrefs.GetString("pk", string.Empty));

			form.AddField("avgFrameTime", DebugPanel.avgFrameTime.ToString());
			form.AddField("time", (int)elapsed);
			
			_rtInfoWWW = new WWW(talkbackRTURL + "/1", form);
			
			yield return new WaitForSeconds(60.0f);
		}
	}
}
