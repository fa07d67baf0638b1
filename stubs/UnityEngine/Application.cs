// Plain stand-in of the Unity engine: application, log, time, system info, player prefs and web requests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine {
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public enum SystemLanguage { Unknown }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;
		// The game's data folder: screenshots and the PlayerPrefs file go there
		public static string dataPath = Path.GetFullPath("Data");
		public static bool isEditor = false;
		public static SystemLanguage systemLanguage = SystemLanguage.Unknown;
		public static string srcValue = "", absoluteURL = "", unityVersion = "stand-in";

		public static void RegisterLogCallback(LogCallback handler){ logCallback = handler; }
		/// <summary>
		/// The URL is only printed to the console here, while Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url){ Console.WriteLine("OpenURL: " + url); }
		/// <summary>
		/// Only the file name is printed here: no image is written and superSize is ignored, while
		/// Unity saves a screenshot file.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize){ Console.WriteLine("CaptureScreenshot: " + filename); }

		internal static void log(string message, string stackTrace, LogType type){
			Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
			if(logCallback != null)
				logCallback(message, stackTrace, type);
		}
	}

	public static class Debug {
		public static void Log(object message){ send(message, LogType.Log, "Log"); }
		public static void LogWarning(object message){ send(message, LogType.Warning, "LogWarning"); }
		public static void LogError(object message){ send(message, LogType.Error, "LogError"); }
		/// <summary>
		/// Draws nothing in this stub, while Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color)){}

		// A short stack: this call, then its two callers
		static void send(object message, LogType type, string call){
			string stack = "UnityEngine.Debug:" + call + "(Object)\n";
			int n = 0;
			foreach(StackFrame f in new StackTrace().GetFrames()){
				MethodBase m = f.GetMethod();
				if(n < 2 && m.DeclaringType != null && m.DeclaringType.Namespace != "UnityEngine"){
					stack += m.DeclaringType + ":" + m.Name + "()\n";
					n++;
				}
			}
			Application.log(message.ToString(), stack, type);
		}
	}

	public static class Time {
		/// <summary>
		/// deltaTime stays fixed at 0.02 here, unlike Unity, which measures each frame's real
		/// duration.
		/// </summary>
		public static float time = 0, deltaTime = 0.02f, fixedDeltaTime = 0.02f;
		static Stopwatch clock = Stopwatch.StartNew();
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
	}

	public class WaitForSeconds {
		public float seconds;
		public WaitForSeconds(float seconds){ this.seconds = seconds; }
	}

	public static class SystemInfo {
		public static string operatingSystem = RuntimeInformation.OSDescription;
		public static string processorType = RuntimeInformation.ProcessArchitecture.ToString();
		public static int systemMemorySize = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		// No graphics device here
		public static string graphicsDeviceName = "none";
		public static int graphicsMemorySize = 0, graphicsPixelFillrate = 0, graphicsShaderLevel = 0;
	}

	// Kept in dataPath/PlayerPrefs.txt, a key=value line each
	public static class PlayerPrefs {
		static string path { get { return Application.dataPath + "/PlayerPrefs.txt"; } }

		static Dictionary<string, string> load(){
			Dictionary<string, string> prefs = new Dictionary<string, string>();
			if(File.Exists(path))
				foreach(string line in File.ReadAllLines(path))
					prefs[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
			return prefs;
		}

		public static string GetString(string key, string defaultValue){
			string value;
			return load().TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue){ return int.Parse(GetString(key, defaultValue.ToString())); }
		public static void SetInt(string key, int value){ SetString(key, value.ToString()); }

		public static void SetString(string key, string value){
			Dictionary<string, string> prefs = load();
			prefs[key] = value;
			List<string> lines = new List<string>();
			foreach(KeyValuePair<string, string> p in prefs)
				lines.Add(p.Key + "=" + p.Value);
			Directory.CreateDirectory(Application.dataPath);
			File.WriteAllLines(path, lines);
		}
	}

	public class WWWForm {
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value){ fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i){ AddField(fieldName, i.ToString()); }
	}

	// Posts the form and waits for the answer: done at once, with the answer's text or the error
	public class WWW {
		static HttpClient client = new HttpClient();
		public string text, error;
		public bool isDone = true;

		public WWW(string url, WWWForm form){
			try {
				HttpResponseMessage answer = client.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form.fields) });
				text = new StreamReader(answer.Content.ReadAsStream()).ReadToEnd();
				if(!answer.IsSuccessStatusCode)
					error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
			} catch(Exception e){
				error = e.Message;
			}
		}
	}
}
