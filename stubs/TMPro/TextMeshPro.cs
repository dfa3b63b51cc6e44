// Stand-in for TextMesh Pro: text components that keep their text and style (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, Midline, Justified }
	public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, UpperCase = 16 }

	public class TMP_Text : MaskableGraphic
	{
		public string text = "";
		public float fontSize = 36f;
		public bool enableAutoSizing;
		public TextAlignmentOptions alignment;
		public FontStyles fontStyle;
		public bool richText = true;
		public float alpha { get => color.a; set => color.a = value; }
		public void SetText(string value) { text = value; }
		/// <summary>
		/// Empty in this stub; in TextMesh Pro it rebuilds the text mesh at once.
		/// </summary>
		public void ForceMeshUpdate() { }
	}

	public class TextMeshProUGUI : TMP_Text { }
	public class TextMeshPro : TMP_Text { }
}
