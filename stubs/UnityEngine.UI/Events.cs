// Stand-in for UnityEngine.Events: UnityEvent with persistent calls (set in a prefab: a target
// component, a method name and an optional argument) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class PersistentCall
	{
		public Object Target;
		public string Method;
		public string Argument;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();

		internal void AddPersistentCall(Object target, string method, string argument) => m_Calls.Add(new PersistentCall { Target = target, Method = method, Argument = argument });
		public int GetPersistentEventCount() => m_Calls.Count;
		public string GetPersistentMethodName(int i) => m_Calls[i].Method;
		public Object GetPersistentTarget(int i) => m_Calls[i].Target;

		protected void InvokePersistent(object dynamicArg)
		{
			foreach (PersistentCall call in m_Calls.ToArray())
			{
				if (!call.Target) continue;
				MethodInfo mi = call.Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
					.Where(m => m.Name == call.Method && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length == (call.Argument != null || dynamicArg != null ? 1 : 0) ? 0 : 1).FirstOrDefault()
					?? throw new MissingMethodException(call.Target.GetType().Name, call.Method);
				ParameterInfo[] ps = mi.GetParameters();
				// The stored text is used whenever it is present, and the event's own value
				// otherwise. Unity chooses between them by the call's listener mode, which is set
				// in the editor.
				object arg = ps.Length == 0 ? null : call.Argument != null ? Convert(call.Argument, ps[0].ParameterType, call.Target) : dynamicArg;
				try { mi.Invoke(call.Target, ps.Length == 0 ? null : new[] { arg }); }
				catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
			}
		}

		static object Convert(string text, Type type, Object target)
		{
			if (type == typeof(string)) return text;
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				// An object argument is found here by name, as a path under the root of the
				// target's hierarchy. Unity instead keeps a direct object reference in the
				// persistent call.
				Transform t = ((Component)target).transform.root.Find(text);
				return type == typeof(GameObject) ? (object)t?.gameObject : t?.GetComponent(type);
			}
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> m_Listeners = new List<UnityAction>();
		public void AddListener(UnityAction a) => m_Listeners.Add(a);
		public void RemoveListener(UnityAction a) => m_Listeners.Remove(a);
		public void RemoveAllListeners() => m_Listeners.Clear();
		public void Invoke()
		{
			InvokePersistent(null);
			foreach (UnityAction a in m_Listeners.ToArray()) a();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> a) => m_Listeners.Add(a);
		public void RemoveListener(UnityAction<T0> a) => m_Listeners.Remove(a);
		public void RemoveAllListeners() => m_Listeners.Clear();
		public void Invoke(T0 arg)
		{
			InvokePersistent(arg);
			foreach (UnityAction<T0> a in m_Listeners.ToArray()) a(arg);
		}
	}
}
