// Stand-in for UnityEngine's built-in components: Camera (orthographic screen/world maths), renderers,
// particles, audio, Animator and StateMachineBehaviour, Canvas. Nothing is drawn or played: each keeps
// the values set on it. An animator state event reaches its behaviours when the host sends it.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public Color backgroundColor = Color.black;
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public int cullingMask = -1;
		public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
		public float aspect => (float)Screen.width / Screen.height;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		float UnitsPerPixel => 2f * orthographicSize / Screen.height;
		/// <summary>
		/// Uses orthographic maths and the camera's position only, whatever orthographic,
		/// fieldOfView or rotation say. Unity's projects through the camera's rotation and, for a
		/// perspective camera, through the field of view.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
		public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		/// <summary>
		/// One material serves as both material and sharedMaterial. Unity's material getter makes a
		/// per-renderer copy of the shared one.
		/// </summary>
		public Material material = new Material((Shader)null);
		public Material sharedMaterial { get => material; set => material = value; }
		/// <summary>
		/// True while the renderer is enabled and active. In Unity it is true only while some
		/// camera sees the renderer.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
	}

	public class LineRenderer : Renderer { }
	public class MeshRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isStopped => !isPlaying;
		public bool playOnAwake = true;
		public bool loop;
		public float startSize = 1f;
		public int particleCount { get; private set; }
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren) { Stop(); }
		public void Pause() { isPlaying = false; }
		public void Clear() { particleCount = 0; }
		public void Emit(int count) { particleCount += count; }
		/// <summary>
		/// Follows isPlaying only. Unity's IsAlive stays true after Stop while particles remain.
		/// </summary>
		public bool IsAlive() => isPlaying;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute, playOnAwake = true;
		public bool isPlaying { get; private set; }
		/// <summary>Every clip this source was asked to play, in order (nothing is heard).</summary>
		public readonly List<AudioClip> Played = new List<AudioClip>();
		/// <summary>
		/// isPlaying stays true until Stop or Pause, because nothing ever finishes playing. Unity's
		/// turns false when the clip ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; if (clip != null) Played.Add(clip); }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip c) { if (c != null) Played.Add(c); }
		public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);
	}

	public struct AnimatorStateInfo
	{
		public string name;
		public float normalizedTime;
		public float length;
		/// <summary>
		/// Compares the exact name only. Unity's IsName also matches the "Layer.State" path.
		/// </summary>
		public bool IsName(string n) => name == n;
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		public float speed = 1f;
		public bool applyRootMotion;
		public RuntimeAnimatorController runtimeAnimatorController;
		/// <summary>The controller's states and the behaviours they hold, set in a prefab as a ';' list of
		/// State:Behaviour (the type name); a bare Behaviour is a state of that name.</summary>
		public List<string> Behaviours = new List<string>();
		readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		StateMachineBehaviour[] m_Instances;

		/// <summary>
		/// A trigger stays set until ResetTrigger. In Unity, a transition that uses the trigger
		/// consumes it.
		/// </summary>
		public void SetTrigger(string name) => m_Parameters[name] = true;
		public void ResetTrigger(string name) => m_Parameters.Remove(name);
		public void SetBool(string name, bool value) => m_Parameters[name] = value;
		public void SetFloat(string name, float value) => m_Parameters[name] = value;
		public void SetInteger(string name, int value) => m_Parameters[name] = value;
		public bool GetBool(string name) => m_Parameters.TryGetValue(name, out object v) && v is bool b && b;
		public float GetFloat(string name) => m_Parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
		public int GetInteger(string name) => m_Parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
		/// <summary>Stand-in: a trigger set since the last check (tests read what the game asked for).</summary>
		public bool TriggerSet(string name) => m_Parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void Play(string state) => m_State = state;
		public void Play(string state, int layer) => m_State = state;
		public void Play(string state, int layer, float normalizedTime) => m_State = state;
		public void Rebind() { }
		string m_State = "";
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { name = m_State, length = 1f };
		public T GetBehaviour<T>() where T : StateMachineBehaviour => StateBehaviours().OfType<T>().FirstOrDefault();
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour => StateBehaviours().OfType<T>().ToArray();

		StateMachineBehaviour[] StateBehaviours() => m_Instances ??= Behaviours
			.Select(n => (StateMachineBehaviour)Activator.CreateInstance(PrefabReader.TypeNamed(n.Split(':').Last()), true)).ToArray();

		/// <summary>Host: the animator enters or leaves a state (any state when none is named), and that
		/// state's behaviours hear of it.</summary>
		public void StateEvent(bool enter, string state)
		{
			StateBehaviours();
			if (state != null) m_State = state;
			var info = GetCurrentAnimatorStateInfo(0);
			for (int i = 0; i < Behaviours.Count; ++i)
			{
				if (state != null && Behaviours[i].Split(':')[0] != state) continue;
				StateMachineBehaviour b = m_Instances[i];
				try { if (enter) b.OnStateEnter(this, info, 0); else b.OnStateExit(this, info, 0); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public float planeDistance = 100f;
		public bool overrideSorting;
		public float scaleFactor = 1f;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}
