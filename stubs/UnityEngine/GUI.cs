// Plain stand-in of the Unity engine: the immediate GUI, the screen and the input. Nothing is drawn: controls are recorded.
using System.Collections.Generic;

namespace UnityEngine {
	public enum ScaleMode { StretchToFill }

	public class GUIStyle {
		public string name = "";
	}

	public class GUILayoutOption {}

	public static class GUI {
		public static Color color = Color.white;
		// The controls of the last OnGUI: a line each, with its rect
		public static List<(string line, Rect rect)> drawn = new List<(string, Rect)>();

		static bool clicked(Rect r){
			return Input.GetMouseButtonDown(0) && r.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
		}

		static void record(string kind, Rect r, string text, object value){
			drawn.Add((kind + " " + r + " " + text + (value == null ? "" : " = " + value), r));
		}

		/// <summary>
		/// Draws nothing and records nothing in this stub, unlike Unity, which draws the texture.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode){}

		public static void Label(Rect position, string text, GUIStyle style){
			record("Label", position, text, null);
		}

		public static bool Button(Rect position, string text, GUIStyle style){
			record("Button", position, text == "" ? style.name : text, null);
			return clicked(position);
		}

		public static bool Toggle(Rect position, bool value, string text){
			if(clicked(position))
				value = !value;
			record("Toggle", position, text, value);
			return value;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue){
			if(clicked(position))
				value = leftValue + (Input.mousePosition.x - position.x) / position.width * (rightValue - leftValue);
			record("Slider", position, "", value);
			return value;
		}
	}

	public static class GUILayout {
		static Rect next;

		public static GUILayoutOption ExpandHeight(bool expand){ return new GUILayoutOption(); }
		public static void BeginArea(Rect screenRect){ next = new Rect(screenRect.x, screenRect.y, screenRect.width, 20); }
		public static void EndArea(){}
		public static void BeginVertical(){}
		public static void EndVertical(){}
		public static bool Button(string text){ return GUI.Button(place(), text, null); }
		public static void Label(string text){ GUI.Label(place(), text, null); }

		/// <summary>
		/// Each control is a row 20 high, 24 below the last, whatever its text, while Unity sizes
		/// rows from content and style.
		/// </summary>
		static Rect place(){
			Rect r = next;
			next.y += 24;
			return r;
		}
	}

	public struct Resolution {
		public int width, height;
	}

	// A 1024x720 window on a 1920x1080 desktop
	public static class Screen {
		public static int width = 1024, height = 720;
		public static bool fullScreen = false;
		public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };

		public static void SetResolution(int width, int height, bool fullscreen){
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class Input {
		internal static bool mouseDown;
		public static Vector3 mousePosition;
		public static bool GetMouseButtonDown(int button){ return button == 0 && mouseDown; }
		/// <summary>
		/// Always an empty list here, while Unity names the connected joysticks.
		/// </summary>
		public static string[] GetJoystickNames(){ return new string[0]; }
	}
}
