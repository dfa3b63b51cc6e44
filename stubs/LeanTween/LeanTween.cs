// Stand-in for LeanTween (the tweening plug-in): a small working tween engine. Tweens move, rotate,
// scale and fade objects or feed a value to a callback; the frame loop (StandIn.Engine.Frame)
// advances them by Time.deltaTime, with delay, ease, onComplete, repeat, ping-pong and cancel.
// A tween whose object has been destroyed stops without completing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using StandIn;

public enum LeanTweenType
{
	linear,
	easeInQuad,
	easeInCubic,
	easeOutCubic,
	easeInOutCubic,
	easeOutBack,
	easeOutBounce,
	easeOutElastic
}

/// <summary>One tween; its setters return it so that calls can be chained.</summary>
public class LTDescr
{
	internal GameObject m_Target;
	internal bool m_HasTarget;
	internal float m_Time;
	internal float m_Delay;
	internal float m_Passed;
	internal LeanTweenType m_Ease = LeanTweenType.linear;
	internal Action m_OnComplete;
	internal bool m_IsDelayedCall;
	internal bool m_PingPong;
	internal bool m_Reverse;
	/// <summary>Cycles to run in all; -1 runs for ever (until cancelled or the object is destroyed).</summary>
	internal int m_Cycles = 1;
	internal int m_CyclesDone;
	internal bool m_Started;
	internal bool m_Dead;
	/// <summary>Reads the start values when the delay has passed.</summary>
	internal Action m_Begin;
	/// <summary>Applies the eased ratio (0 at the start values, 1 at the end values; may overshoot).</summary>
	internal Action<float> m_Apply;

	public LTDescr setEase(LeanTweenType easeType)
	{
		m_Ease = easeType;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		m_Delay = delay;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		m_OnComplete = onComplete;
		return this;
	}

	/// <summary>Runs there and back for ever.</summary>
	public LTDescr setLoopPingPong()
	{
		m_PingPong = true;
		m_Cycles = -1;
		return this;
	}

	/// <summary>Runs the tween this many times in all (a delayed call fires each time).</summary>
	public LTDescr setRepeat(int repeat)
	{
		m_Cycles = repeat;
		return this;
	}
}

public static class LeanTween
{
	// ---- moving ------------------------------------------------------------------------------

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = Vector3.zero;
		return Push(gameObject, time,
			() => from = gameObject.transform.position,
			r => gameObject.transform.position = from + (to - from) * r);
	}

	/// <summary>Moves along a path of cubic Bezier segments: start, control, control, end, control, ...</summary>
	public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
	{
		return Push(gameObject, time, null, r => gameObject.transform.position = Bezier(to, r));
	}

	public static LTDescr moveX(GameObject gameObject, float to, float time)
	{
		float from = 0f;
		return Push(gameObject, time,
			() => from = gameObject.transform.position.x,
			r => { Vector3 p = gameObject.transform.position; p.x = from + (to - from) * r; gameObject.transform.position = p; });
	}

	public static LTDescr moveY(GameObject gameObject, float to, float time)
	{
		float from = 0f;
		return Push(gameObject, time,
			() => from = gameObject.transform.position.y,
			r => { Vector3 p = gameObject.transform.position; p.y = from + (to - from) * r; gameObject.transform.position = p; });
	}

	/// <summary>Moves the anchored position's x to the value given.</summary>
	public static LTDescr moveX(RectTransform rectTrans, float to, float time)
	{
		float from = 0f;
		return Push(Owner(rectTrans), time,
			() => from = rectTrans.anchoredPosition.x,
			r => rectTrans.anchoredPosition = new Vector2(from + (to - from) * r, rectTrans.anchoredPosition.y));
	}

	/// <summary>Moves the anchored position's y to the value given.</summary>
	public static LTDescr moveY(RectTransform rectTrans, float to, float time)
	{
		float from = 0f;
		return Push(Owner(rectTrans), time,
			() => from = rectTrans.anchoredPosition.y,
			r => rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, from + (to - from) * r));
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		float from = 0f;
		return Push(gameObject, time,
			() => from = gameObject.transform.localPosition.x,
			r => gameObject.transform.localPosition = new Vector3(from + (to - from) * r, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z));
	}

	public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
	{
		float from = 0f;
		return Push(gameObject, time,
			() => from = gameObject.transform.localPosition.y,
			r => gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, from + (to - from) * r, gameObject.transform.localPosition.z));
	}

	// ---- rotating ----------------------------------------------------------------------------

	/// <summary>Turns to the Euler angles given, each axis the short way round.</summary>
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = Vector3.zero, by = Vector3.zero;
		return Push(gameObject, time,
			() =>
			{
				from = gameObject.transform.eulerAngles;
				by = new Vector3(DeltaAngle(from.x, to.x), DeltaAngle(from.y, to.y), DeltaAngle(from.z, to.z));
			},
			r => gameObject.transform.eulerAngles = from + by * r);
	}

	/// <summary>Turns a UI element by the angle given about its z axis (a wobble of +5, -10, +10, -10, +5 ends where it began).</summary>
	public static LTDescr rotate(RectTransform rectTrans, float to, float time)
	{
		return rotateAround(rectTrans, Vector3.forward, to, time);
	}

	/// <summary>Turns by the angle given about a local axis.</summary>
	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		Quaternion from = Quaternion.identity;
		return Push(gameObject, time,
			() => from = gameObject.transform.localRotation,
			r => gameObject.transform.localRotation = from * Quaternion.AngleAxis(add * r, axis));
	}

	public static LTDescr rotateAround(RectTransform rectTrans, Vector3 axis, float add, float time)
	{
		return rotateAround(Owner(rectTrans), axis, add, time);
	}

	// ---- scaling -----------------------------------------------------------------------------

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = Vector3.one;
		return Push(gameObject, time,
			() => from = gameObject.transform.localScale,
			r => gameObject.transform.localScale = from + (to - from) * r);
	}

	public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
	{
		return scale(Owner(rectTrans), to, time);
	}

	public static LTDescr scaleY(GameObject gameObject, float to, float time)
	{
		float from = 1f;
		return Push(gameObject, time,
			() => from = gameObject.transform.localScale.y,
			r => gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x, from + (to - from) * r, gameObject.transform.localScale.z));
	}

	// ---- fading ------------------------------------------------------------------------------

	/// <summary>
	/// Fades the object: its CanvasGroup if it has one, else the colour alpha of every sprite and UI
	/// graphic (image, text) on it and below it.
	/// </summary>
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		return Fade(gameObject, to, time);
	}

	public static LTDescr alpha(RectTransform rectTrans, float to, float time)
	{
		return Fade(Owner(rectTrans), to, time);
	}

	static LTDescr Fade(GameObject gameObject, float to, float time)
	{
		var parts = new List<Action<float>>();
		return Push(gameObject, time,
			() =>
			{
				parts.Clear();
				CanvasGroup group = gameObject.GetComponent<CanvasGroup>();
				if (group != null)
				{
					float from = group.alpha;
					parts.Add(r => group.alpha = from + (to - from) * r);
					return;
				}
				foreach (SpriteRenderer sprite in gameObject.GetComponentsInChildren<SpriteRenderer>(true))
				{
					float from = sprite.color.a;
					parts.Add(r => { Color c = sprite.color; c.a = from + (to - from) * r; sprite.color = c; });
				}
				foreach (Graphic graphic in gameObject.GetComponentsInChildren<Graphic>(true))
				{
					float from = graphic.color.a;
					parts.Add(r => { Color c = graphic.color; c.a = from + (to - from) * r; graphic.color = c; });
				}
			},
			r => { foreach (Action<float> part in parts) part(r); });
	}

	// ---- values ------------------------------------------------------------------------------

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Push(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
	}

	public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
	{
		return Push(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
	}

	public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
	{
		return Push(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
	}

	public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
	{
		return Push(gameObject, time, null, r => callOnUpdate(new Color(
			from.r + (to.r - from.r) * r, from.g + (to.g - from.g) * r, from.b + (to.b - from.b) * r, from.a + (to.a - from.a) * r)));
	}

	// ---- calls and cancelling ----------------------------------------------------------------

	/// <summary>Calls the action once the time has passed (each time, when repeated).</summary>
	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		LTDescr d = Push(null, delayTime, null, null);
		d.m_HasTarget = false;
		d.m_IsDelayedCall = true;
		d.m_OnComplete = callback;
		return d;
	}

	/// <summary>A delayed call tied to an object: cancelling the object's tweens drops it too.</summary>
	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		LTDescr d = Push(gameObject, delayTime, null, null);
		d.m_IsDelayedCall = true;
		d.m_OnComplete = callback;
		return d;
	}

	/// <summary>Stops every tween and delayed call on the object, without completing them.</summary>
	public static void cancel(GameObject gameObject)
	{
		foreach (LTDescr d in s_Tweens)
			if (d.m_HasTarget && ReferenceEquals(d.m_Target, gameObject)) d.m_Dead = true;
		s_Tweens.RemoveAll(d => d.m_Dead);
	}

	// ---- the engine (stand-in only) ----------------------------------------------------------

	static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
	static bool s_Hooked;

	/// <summary>Stand-in only: drops every tween (between tests; called from StandIn.PlugIns.Reset).</summary>
	internal static void StandInReset()
	{
		s_Tweens.Clear();
		s_Hooked = false;
	}

	static GameObject Owner(RectTransform rectTrans) => rectTrans == null ? null : rectTrans.gameObject;

	static LTDescr Push(GameObject target, float time, Action begin, Action<float> apply)
	{
		if (!s_Hooked)
		{
			Engine.Frame += Advance;
			s_Hooked = true;
		}
		var d = new LTDescr { m_Target = target, m_HasTarget = true, m_Time = time, m_Begin = begin, m_Apply = apply };
		s_Tweens.Add(d);
		return d;
	}

	static void Advance()
	{
		float dt = Time.deltaTime;
		foreach (LTDescr d in s_Tweens.ToArray())
		{
			if (d.m_Dead) continue;
			if (d.m_HasTarget && d.m_Target == null)
			{
				d.m_Dead = true;
				continue;
			}
			try
			{
				Step(d, dt);
			}
			catch (Exception ex)
			{
				d.m_Dead = true;
				Debug.LogException(ex);
			}
		}
		s_Tweens.RemoveAll(d => d.m_Dead);
	}

	static void Step(LTDescr d, float dt)
	{
		d.m_Passed += dt;
		if (!d.m_Started)
		{
			if (d.m_Passed < d.m_Delay) return;
			d.m_Started = true;
			d.m_Passed -= d.m_Delay;
			d.m_Begin?.Invoke();
		}
		while (d.m_Passed >= d.m_Time)
		{
			// One cycle ends.
			Apply(d, d.m_Reverse ? 0f : 1f);
			d.m_CyclesDone++;
			bool more = d.m_Cycles < 0 || d.m_CyclesDone < d.m_Cycles;
			if (d.m_IsDelayedCall && !d.m_Dead) d.m_OnComplete?.Invoke();
			if (!more || d.m_Dead)
			{
				d.m_Dead = true;
				if (!d.m_IsDelayedCall) d.m_OnComplete?.Invoke();
				return;
			}
			if (d.m_PingPong) d.m_Reverse = !d.m_Reverse;
			if (d.m_Time <= 0f)
			{
				// A zero-length cycle runs once a frame, not endlessly within one.
				d.m_Passed = 0f;
				return;
			}
			d.m_Passed -= d.m_Time;
		}
		float ratio = d.m_Passed / d.m_Time;
		Apply(d, d.m_Reverse ? 1f - ratio : ratio);
	}

	static void Apply(LTDescr d, float ratio)
	{
		if (d.m_Apply == null || (d.m_HasTarget && d.m_Target == null)) return;
		d.m_Apply(Ease(d.m_Ease, ratio));
	}

	/// <summary>The standard (Penner) easing curves on a ratio from 0 to 1.</summary>
	internal static float Ease(LeanTweenType type, float t)
	{
		switch (type)
		{
			case LeanTweenType.easeInQuad:
				return t * t;
			case LeanTweenType.easeInCubic:
				return t * t * t;
			case LeanTweenType.easeOutCubic:
			{
				float u = 1f - t;
				return 1f - u * u * u;
			}
			case LeanTweenType.easeInOutCubic:
			{
				if (t < 0.5f) return 4f * t * t * t;
				float u = -2f * t + 2f;
				return 1f - u * u * u / 2f;
			}
			case LeanTweenType.easeOutBack:
			{
				const float s = 1.70158f;
				float u = t - 1f;
				return 1f + (s + 1f) * u * u * u + s * u * u;
			}
			case LeanTweenType.easeOutBounce:
			{
				const float n = 7.5625f, d = 2.75f;
				if (t < 1f / d) return n * t * t;
				if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
				if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
				t -= 2.625f / d;
				return n * t * t + 0.984375f;
			}
			case LeanTweenType.easeOutElastic:
			{
				if (t <= 0f) return 0f;
				if (t >= 1f) return 1f;
				const float c = 2f * (float)Math.PI / 3f;
				return (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * 10f - 0.75f) * c) + 1f;
			}
			default:
				return t;
		}
	}

	static float DeltaAngle(float from, float to)
	{
		float delta = (to - from) % 360f;
		if (delta > 180f) delta -= 360f;
		if (delta < -180f) delta += 360f;
		return delta;
	}

	static Vector3 Bezier(Vector3[] path, float ratio)
	{
		if (path.Length == 0) return Vector3.zero;
		if (path.Length < 4) return path[0] + (path[path.Length - 1] - path[0]) * ratio;
		int segments = (path.Length - 1) / 3;
		float scaled = Mathf.Clamp(ratio, 0f, 1f) * segments;
		int i = Math.Min((int)scaled, segments - 1);
		float t = scaled - i, u = 1f - t;
		Vector3 p0 = path[i * 3], p1 = path[i * 3 + 1], p2 = path[i * 3 + 2], p3 = path[i * 3 + 3];
		return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
	}
}
