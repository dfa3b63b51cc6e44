// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour and MonoBehaviour: the object model
// with Unity's call order (Awake, OnEnable, Start before the first Update, OnDisable, OnDestroy),
// Invoke by name, coroutines, Instantiate that clones a hierarchy and remaps references, and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId = 1;
		readonly int m_Id = s_NextId++;
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get => m_Name; set => m_Name = value; }
		public int GetInstanceID() => m_Id;
		public override string ToString() => name + " (" + GetType().Name + ")";

		public static implicit operator bool(Object o) => !(o is null) && !o.m_Destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.m_Destroyed, bNull = b is null || b.m_Destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : (o == null && m_Destroyed);
		public override int GetHashCode() => m_Id;

		public static Object Instantiate(Object original) => Cloner.Clone(original, null, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, null, null);
		/// <summary>
		/// The worldPositionStays argument is dropped here, whereas Unity uses it to choose whether
		/// the copy keeps its world placement or its local placement under the new parent.
		/// </summary>
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Cloner.Clone(original, parent, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, position, rotation);

		public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		/// <summary>
		/// Does nothing in this stub; Unity moves the object so that it survives the loading of
		/// another scene.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) { found.Add(go); continue; }
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		/// <summary>False for a prefab asset: it lives outside the scene and gets no callbacks.</summary>
		internal bool m_InScene;
		Transform m_Transform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			m_InScene = inScene;
			m_Transform = new Transform();
			Attach(m_Transform);
			if (inScene) Engine.Register(this);
		}

		public GameObject gameObject => this;
		public Transform transform => m_Transform;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
		public bool isStatic;

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			c.name = name;
			m_Components.Add(c);
		}

		internal void ReplaceTransform(Transform t)
		{
			t.CopyFrom(m_Transform);
			m_Components[m_Components.IndexOf(m_Transform)] = t;
			t.m_GameObject = this;
			m_Transform = t;
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (m_InScene && was != activeInHierarchy) Engine.ActivationChanged(this, !was);
		}

		public bool CompareTag(string t) => tag == t;

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return m_Transform;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				ReplaceTransform((Transform)Activator.CreateInstance(type, true));
				return m_Transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillSerializedDefaults(c);
			Attach(c);
			if (m_InScene && activeInHierarchy) Engine.Wake(c);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(string type) => m_Components.FirstOrDefault(c => c.GetType().Name == type && !c.m_Destroyed);
		public T[] GetComponents<T>() => m_Components.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy && go.m_InScene) return;
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.m_Children.ToArray()) Collect(child.gameObject, includeInactive, found);
		}
		public T GetComponentInParent<T>()
		{
			// Every object up the parent chain is checked here, inactive ones included, whereas
			// Unity's parameterless GetComponentInParent skips components on inactive objects.
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null && !(c is Object o && !o)) return c;
			}
			return default(T);
		}

		public void SendMessage(string method) => SendMessage(method, null);
		public void SendMessage(string method, object value)
		{
			foreach (Component c in m_Components.ToArray())
				if (c is MonoBehaviour mb) Engine.Call(mb, method, value);
		}

		/// <summary>
		/// Only an exact name match is tested here, whereas Unity also accepts a path with slashes
		/// and searches down the hierarchy.
		/// </summary>
		public static GameObject Find(string name) => Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.transform;
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
		public bool CompareTag(string t) => m_GameObject.tag == t;
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
		public void SendMessage(string method) => m_GameObject.SendMessage(method);
		public void SendMessage(string method, object value) => m_GameObject.SendMessage(method, value);
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_GameObject != null && m_GameObject.m_InScene && m_GameObject.activeInHierarchy) Engine.EnabledChanged(this, value);
			}
		}
		internal void SetEnabledQuietly(bool value) { m_Enabled = value; }
		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
	}

	public class Coroutine
	{
		internal IEnumerator m_Routine;
		internal object m_Waiting;
		internal float m_ResumeAt;
		internal bool m_Done;
	}

	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awake, m_Started;
		internal readonly List<Engine.InvokeEntry> m_Invokes = new List<Engine.InvokeEntry>();
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public void Invoke(string method, float time) => m_Invokes.Add(new Engine.InvokeEntry { Method = method, At = Time.time + time, Repeat = -1f });
		public void InvokeRepeating(string method, float time, float repeatRate) => m_Invokes.Add(new Engine.InvokeEntry { Method = method, At = Time.time + time, Repeat = repeatRate });
		public void CancelInvoke() => m_Invokes.Clear();
		public void CancelInvoke(string method) => m_Invokes.RemoveAll(i => i.Method == method);
		public bool IsInvoking() => m_Invokes.Count > 0;
		public bool IsInvoking(string method) => m_Invokes.Any(i => i.Method == method);

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { m_Routine = routine };
			m_Coroutines.Add(co);
			Engine.Advance(this, co);
			return co;
		}
		public Coroutine StartCoroutine(string method) => StartCoroutine((IEnumerator)Engine.Call(this, method, null));
		public void StopCoroutine(Coroutine co) { if (co != null) { co.m_Done = true; m_Coroutines.Remove(co); } }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine co in m_Coroutines.Where(c => c.m_Routine == routine).ToArray()) StopCoroutine(co); }
		/// <summary>
		/// An empty body: nothing is stopped, whereas Unity stops the coroutines that were started
		/// by that method name.
		/// </summary>
		public void StopCoroutine(string method) { }
		public void StopAllCoroutines() { foreach (Coroutine co in m_Coroutines) co.m_Done = true; m_Coroutines.Clear(); }

		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only constructs the object: unlike Unity, no Awake or OnEnable is called on the new
		/// instance.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}
}
