// The host commands of DESIGN.md: wait, tap, touch, drag, release, contact, animate, screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
	/// <summary>
	/// Drives the game from text commands. It fakes touches, pointer events, collisions and
	/// animator events, then steps the engine so the game reacts to them. The field s_Pressed links
	/// a touch or drag to the release that follows it.
	/// </summary>
	public static class Host
	{
		/// <summary>
		/// Parses with the invariant culture, so "1.5" reads the same under any machine locale.
		/// </summary>
		static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		/// <summary>Runs one command and returns what it prints (an error line for a bad command).</summary>
		public static string Execute(string line)
		{
			// The line must hold at least one word, because a[0] is read next; Program skips blank
			// lines before it gets here.
			string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// arg keeps everything after the command word with its inner spaces, so names that
			// contain spaces still match.
			string arg = line.Substring(a[0].Length).Trim();
			switch (a[0])
			{
				case "wait": Engine.Run(F(a[1])); return "";
				// For "tap btnShop 2" the last word is an integer and there are three words, so
				// the second btnShop made is tapped. For "tap btnShop" or "tap 2", arg is the name
				// and the latest one made is tapped.
				case "tap": return a.Length > 2 && int.TryParse(a[^1], out int n) ? Tap(string.Join(' ', a[1..^1]), n) : Tap(arg);
				case "touch": Press(new Vector2(F(a[1]), F(a[2]))); Engine.Step(); return "";
				case "drag":
					Vector2 from = new Vector2(F(a[1]), F(a[2])), to = new Vector2(F(a[3]), F(a[4]));
					// A new finger goes down only when none is down, so "touch" followed by "drag"
					// moves the same finger.
					if (Input.touchCount == 0) { Press(from); Engine.Step(); }
					// The drag takes ten frames, placing the finger at from + (to - from) * i /
					// 10. For example, a drag from 0,0 to 100,0 visits 10, 20 and so on up to
					// exactly 100.
					for (int i = 1; i <= 10; ++i) { Input.Move(0, Vector2.Lerp(from, to, i / 10f)); Engine.Step(); }
					return "";
				case "release":
					Input.Lift(0);
					// Only the panel that took the pointer-down gets the pointer-up; s_Pressed is
					// then cleared so a later release sends nothing.
					if (s_Pressed != null) foreach (IPointerUpHandler h in s_Pressed.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData(EventSystem.current) { pointerPress = s_Pressed });
					s_Pressed = null;
					Engine.Step();
					// This is cleared after the step, so the release frame still sees the finger
					// over the UI.
					EventSystem.PointerOverUI = false;
					return "";
				case "contact": return Contact(a[1], a[2]);
				case "animate":
					GameObject target = Active(a[1]);
					if (target == null || target.GetComponent<Animator>() == null) return "no animator on " + a[1] + "\n";
					// Passes true only when the third word is "enter". The optional fourth word
					// goes on as the last argument, and null is passed without it.
					target.GetComponent<Animator>().StateEvent(a[2] == "enter", a.Length > 3 ? a[3] : null);
					Engine.Step();
					return "";
				case "screen": return Screen();
				default: return "unknown command: " + a[0] + "\n";
			}
		}

		/// <summary>
		/// Holds the panel that took the current finger's pointer-down, or null. Press sets it and
		/// release clears it.
		/// </summary>
		static GameObject s_Pressed;

		/// <summary>
		/// A finger goes down. Panels fill the screen, so if the top panel on a canvas has pointer
		/// handlers the finger is over the UI and that panel gets the press, as the event system would.
		/// </summary>
		static void Press(Vector2 at)
		{
			// Takes the last direct child of any canvas in the creation order FindObjectsOfType
			// gives, which is the newest panel.
			GameObject top = Object.FindObjectsOfType<Transform>().Where(t => t.parent != null && t.parent.GetComponent<Canvas>() != null)
				.Select(t => t.gameObject).LastOrDefault();
			// A top panel with no pointer-down handler leaves the touch to the game as a plain
			// touch that is not over the UI.
			s_Pressed = top != null && top.GetComponent<IPointerDownHandler>() != null ? top : null;
			EventSystem.PointerOverUI = s_Pressed != null;
			Input.Press(0, at);
			if (s_Pressed != null) foreach (IPointerDownHandler h in s_Pressed.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData(EventSystem.current) { position = at, pointerPress = s_Pressed });
		}

		/// <summary>The active objects of that name, in the order they were made.</summary>
		static IEnumerable<GameObject> Named(string name) => Object.FindObjectsOfType<Transform>()
			.Where(t => t.name == name).Select(t => t.gameObject);

		/// <summary>The active object of that name, the latest made first (the one on top).</summary>
		public static GameObject Active(string name) => Named(name).LastOrDefault();

		/// <summary>`tap NAME N` taps the Nth active object of that name, in the order they were made.</summary>
		static string Tap(string name, int nth = 0)
		{
			// nth counts from 1, and 0 picks the latest. An nth past the number of matches gives
			// null, which produces the message below.
			GameObject go = nth > 0 ? Named(name).ElementAtOrDefault(nth - 1) : Active(name);
			if (go == null) return "nothing active named " + name + "\n";
			EventSystem.PointerOverUI = true;
			// Gives the handlers the object's screen position through the main camera, or zero
			// when there is no main camera.
			var data = new PointerEventData(EventSystem.current) { position = Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(go.transform.position) : Vector2.zero, pointerPress = go };
			foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
			// One frame passes between down and up, so pressed states are seen for a frame.
			Engine.Step();
			foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
			if (go.GetComponent<Button>() != null) go.GetComponent<Button>().OnPointerClick(data);
			else if (go.GetComponent<ButtonAnimator>() != null) go.GetComponent<ButtonAnimator>().Depress();
			// Button is left out here because it was already clicked above and would otherwise be
			// clicked twice.
			foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>().Where(h => !(h is Button))) h.OnPointerClick(data);
			EventSystem.PointerOverUI = false;
			// Runs 0.2 seconds so the tap's results settle before the next command.
			Engine.Run(0.2f);
			return "";
		}

		static string Contact(string a, string b)
		{
			GameObject first = Active(a), second = Active(b);
			if (first == null || second == null) return "nothing active named " + (first == null ? a : b) + "\n";
			foreach (var (self, other) in new[] { (first, second), (second, first) })
			{
				Collider2D otherCollider = other.GetComponent<Collider2D>(), selfCollider = self.GetComponent<Collider2D>();
				// The contact counts as a trigger when either collider is a trigger. Each side
				// then gets its own enter message.
				bool trigger = (otherCollider != null && otherCollider.isTrigger) || (selfCollider != null && selfCollider.isTrigger);
				if (trigger) Engine.Send(self, "OnTriggerEnter2D", otherCollider);
				else Engine.Send(self, "OnCollisionEnter2D", new Collision2D
				{
					collider = otherCollider, otherCollider = selfCollider,
					rigidbody = other.GetComponent<Rigidbody2D>(), otherRigidbody = self.GetComponent<Rigidbody2D>(),
					relativeVelocity = (other.GetComponent<Rigidbody2D>()?.velocity ?? Vector2.zero) - (self.GetComponent<Rigidbody2D>()?.velocity ?? Vector2.zero),
					contacts = new[] { new ContactPoint2D { point = (other.transform.position + self.transform.position) * 0.5f, normal = (self.transform.position - other.transform.position).normalized } },
				});
			}
			// A single frame follows both messages.
			Engine.Step();
			return "";
		}

		/// <summary>The active UI under each canvas: object names with their texts and states.</summary>
		public static string Screen()
		{
			var sb = new StringBuilder();
			// Only root canvases are taken; a canvas nested under another one is printed inside
			// its parent's tree.
			foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null))
				Describe(canvas.transform, 0, sb);
			// Each drawn GUI text goes on one line, with trailing newlines dropped and inner ones
			// shown as " / ".
			foreach (string text in GUI.Drawn) sb.Append("GUI box \"").Append(text.TrimEnd('\n').Replace("\n", " / ")).Append("\"\n");
			return sb.ToString();
		}

		static void Describe(Transform t, int depth, StringBuilder sb)
		{
			// An inactive object hides its whole subtree.
			if (!t.gameObject.activeInHierarchy) return;
			sb.Append(new string(' ', depth * 2)).Append(t.name);
			TMP_Text tmp = t.GetComponent<TMP_Text>();
			if (tmp != null && tmp.enabled) sb.Append(" \"").Append(tmp.text).Append('"');
			Text text = t.GetComponent<Text>();
			if (text != null && text.enabled) sb.Append(" \"").Append(text.text).Append('"');
			Button button = t.GetComponent<Button>();
			if (button != null && !button.interactable) sb.Append(" [disabled]");
			Image image = t.GetComponent<Image>();
			if (image != null && image.sprite != null) sb.Append(" (").Append(image.sprite.name).Append(')');
			// The fill prints with at most two decimals, so 0.333 shows as "0.33" and 1 shows as
			// "1".
			if (image != null && image.type == Image.Type.Filled) sb.Append(" fill=").Append(image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
			sb.Append('\n');
			foreach (Transform child in t) Describe(child, depth + 1, sb);
		}
	}
}
