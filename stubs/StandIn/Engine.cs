// Stand-in only (no Unity counterpart): the engine's frame loop and object registry. It calls the
// game's MonoBehaviour messages by name in Unity's order, moves Time, runs Invoke and coroutines, and
// logs an exception in a callback the way Unity does, going on with the loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	public static class Engine
	{
		public class InvokeEntry { public string Method; public float At; public float Repeat; }

		public const float FrameTime = 0.02f;
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<(Object obj, float at)> s_PendingDestroy = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Called once a frame after Update (the plug-in stand-ins hook in here, e.g. tweens).</summary>
		public static event Action Frame;
		/// <summary>Everything the game logs, with its type (the host prints it).</summary>
		public static event Action<string, LogType> Logged;
		public static int FrameCount { get; private set; }

		/// <summary>Clears every object, timer and static of the stand-in (between tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
			}
			s_Objects.Clear();
			s_Behaviours = new List<MonoBehaviour>();
			s_PendingDestroy.Clear();
			Frame = null;
			PlugIns.Reset();
			Logged = null;
			FrameCount = 0;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			Application.Reset();
		}

		internal static void Log(string message, LogType type) => Logged?.Invoke(message, type);

		internal static IEnumerable<GameObject> SceneObjects() => s_Objects.Where(g => !g.m_Destroyed).ToArray();
		internal static void Register(GameObject go) => s_Objects.Add(go);

		// ---- lifecycle -------------------------------------------------------------------------

		internal static void Wake(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.m_Destroyed) return;
			if (!mb.m_Awake)
			{
				mb.m_Awake = true;
				s_Behaviours.Add(mb);
				Call(mb, "Awake", null);
			}
			if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
		}

		/// <summary>Awake and OnEnable for every component of a hierarchy that has just become active.</summary>
		internal static void WakeHierarchy(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray()) Wake(c);
			foreach (Transform child in go.transform.m_Children.ToArray()) WakeHierarchy(child.gameObject);
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (nowActive) { WakeHierarchy(go); return; }
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
				if (mb.m_Awake && mb.enabled) Call(mb, "OnDisable", null);
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (!(b is MonoBehaviour mb)) return;
			if (enabled) Wake(mb);
			else if (mb.m_Awake) Call(mb, "OnDisable", null);
		}

		internal static void ParentChanged(GameObject go, bool wasActive)
		{
			if (!go.m_InScene) return;
			if (go.activeInHierarchy != wasActive) ActivationChanged(go, !wasActive);
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (obj is null || obj.m_Destroyed) return;
			s_PendingDestroy.Add((obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.m_Destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				// As in Unity, the object's components stay reachable until each has had its OnDestroy.
				foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c, active, false);
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
				if (go.transform.parent != null) go.transform.parent.m_Children.Remove(go.transform);
				go.m_Destroyed = true;
				s_Objects.Remove(go);
			}
			else if (obj is Component c)
			{
				DestroyComponent(c, c.gameObject.activeInHierarchy);
				c.gameObject.m_Components.Remove(c);
			}
			else obj.m_Destroyed = true;
		}

		static void DestroyComponent(Component c, bool active, bool mark = true)
		{
			if (c is MonoBehaviour mb && mb.m_Awake)
			{
				if (active && mb.enabled) Call(mb, "OnDisable", null);
				Call(mb, "OnDestroy", null);
				mb.m_Invokes.Clear();
				mb.StopAllCoroutines();
			}
			if (mark) c.m_Destroyed = true;
		}

		// ---- the frame -------------------------------------------------------------------------

		/// <summary>Runs one frame: Start for new behaviours, FixedUpdate, Update, Invoke, coroutines, LateUpdate, destroys.</summary>
		public static void Step()
		{
			FrameCount++;
			Time.Advance(FrameTime);
			Input.BeginFrame();
			foreach (MonoBehaviour mb in Live())
				if (!mb.m_Started) { mb.m_Started = true; Call(mb, "Start", null); }
			if (Time.timeScale > 0f)
				foreach (MonoBehaviour mb in Live()) Call(mb, "FixedUpdate", null);
			foreach (MonoBehaviour mb in Live()) Call(mb, "Update", null);
			foreach (MonoBehaviour mb in Live()) RunInvokes(mb);
			foreach (MonoBehaviour mb in Live()) RunCoroutines(mb);
			try { Frame?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }
			foreach (MonoBehaviour mb in Live()) Call(mb, "LateUpdate", null);
			GUI.Drawn.Clear();
			foreach (MonoBehaviour mb in Live()) Call(mb, "OnGUI", null);
			foreach (var pending in s_PendingDestroy.Where(p => p.at <= Time.time).ToArray())
			{
				s_PendingDestroy.Remove(pending);
				DestroyNow(pending.obj);
			}
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
			Input.EndFrame();
		}

		/// <summary>Runs frames for the given number of seconds of game time (unscaled).</summary>
		public static void Run(float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / FrameTime);
			for (int i = 0; i < frames; ++i) Step();
		}

		/// <summary>Behaviours that are awake, enabled and in an active hierarchy, in creation order.</summary>
		static IEnumerable<MonoBehaviour> Live()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.enabled && mb.gameObject.activeInHierarchy) yield return mb;
		}

		static void RunInvokes(MonoBehaviour mb)
		{
			foreach (InvokeEntry entry in mb.m_Invokes.ToArray())
			{
				if (entry.At > Time.time || !mb.m_Invokes.Contains(entry)) continue;
				if (entry.Repeat > 0f) entry.At += entry.Repeat;
				else mb.m_Invokes.Remove(entry);
				Call(mb, entry.Method, null);
			}
		}

		static void RunCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in mb.m_Coroutines.ToArray())
				if (!co.m_Done && Ready(co)) Advance(mb, co);
		}

		static bool Ready(Coroutine co)
		{
			switch (co.m_Waiting)
			{
				case WaitForSeconds _: return Time.time >= co.m_ResumeAt;
				case WWW www: return www.isDone;
				case Coroutine inner: return inner.m_Done;
				default: return true;
			}
		}

		internal static void Advance(MonoBehaviour mb, Coroutine co)
		{
			bool more;
			try { more = co.m_Routine.MoveNext(); }
			catch (Exception ex) { Debug.LogException(ex); more = false; }
			if (!more) { co.m_Done = true; mb.m_Coroutines.Remove(co); return; }
			co.m_Waiting = co.m_Routine.Current;
			if (co.m_Waiting is WaitForSeconds w) co.m_ResumeAt = Time.time + w.m_Seconds;
			if (co.m_Waiting is IEnumerator nested) co.m_Waiting = mb.StartCoroutine(nested);
		}

		// ---- messages --------------------------------------------------------------------------

		/// <summary>Calls a message by name (any visibility), as Unity does; an exception is logged.</summary>
		internal static object Call(MonoBehaviour mb, string method, object arg)
		{
			MethodInfo mi = Find(mb.GetType(), method);
			if (mi == null) return null;
			try
			{
				int n = mi.GetParameters().Length;
				return mi.Invoke(mb, n == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
		}

		static MethodInfo Find(Type type, string method)
		{
			if (s_Methods.TryGetValue((type, method), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == method && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return s_Methods[(type, method)] = found;
		}

		/// <summary>Sends a physics or UI message with one argument to every behaviour of an object.</summary>
		public static void Send(GameObject go, string method, object arg)
		{
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				if (mb.isActiveAndEnabled) Call(mb, method, arg);
		}
	}
}
