// Stand-in for the rest of UnityEngine that the game calls: RectTransformUtility, and the immediate-mode
// GUI types (OnGUI runs each frame; nothing is drawn, the boxes' texts are kept for the host).
namespace UnityEngine
{
	public class UnityException : System.Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
	}

	public class GUIContent
	{
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public class GUIStyleState { public Color textColor; }
	public class GUIStyle
	{
		static GUIStyle s_None;
		public static GUIStyle none => s_None ??= new GUIStyle();
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
		public bool wordWrap;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
	}

	public static class GUI
	{
		/// <summary>Stand-in: the texts drawn by the last frame's OnGUI (nothing is drawn; the host prints them).</summary>
		public static readonly System.Collections.Generic.List<string> Drawn = new System.Collections.Generic.List<string>();
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Drawn.Add(content?.text ?? ""); }
	}
}
