/*
 * Turns editor mouse input and iOS or Android multitouch into one shared set of events: contact,
 * move with a zoom amount, release, cancel and object tap. LateUpdate chooses the path by
 * platform, and other platforms raise nothing. A press that starts on UI is not a contact, so
 * OnMove stays silent for that drag while OnRawMove still reports it. A release within 50 pixels
 * of the press counts as a tap and reports the colliders under it on TapMask.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InputManager : MonoBehaviour {
	public LayerMask TapMask;

	public delegate void ContactHandler(Vector3 world, Vector2 screen);
	public event ContactHandler OnContact;

	public delegate void MoveHandler(Vector3 worldDelta, Vector2 screenDelta, float distDelta);
	public event MoveHandler OnMove;

	public delegate void ReleaseHandler();
	public event ReleaseHandler OnRelease;

	public event ReleaseHandler OnCancel;

	public delegate void ObjectTapHandler(Collider2D[] colliders);
	public event ObjectTapHandler OnObjectTap;

	public event MoveHandler OnRawMove;

	bool m_CameraMoveEnabled = false;
	public bool CameraEnabled {
		// True only during BUILDING, whatever value was set.
		get { return Globals.Instance.StateMgr.State == PlayState.BUILDING && m_CameraEnabled; }
		set { m_CameraEnabled = value; }
	}

	Vector2 m_ContactPosition = Vector2.zero;
	Vector2 m_LastPosition = Vector2.zero;
	Vector2 m_PrevScreenPos = Vector2.zero;
	bool m_ContactMade = false;
	int m_PrevTouchCount = 0;
	float m_PrevRadius = 0;
	bool m_CameraEnabled = false;

	float m_TimeScale = 1f;

	void LateUpdate () {
		switch (Application.platform) {
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.WindowsEditor:
			TickUpdateMouse ();

			if (Input.GetKeyDown (KeyCode.E)) {
				// Editor keys: E restores normal speed, holding W or Q changes Time.timeScale by
				// 0.3 per real second, and P pauses the editor.
				m_TimeScale = 1f;
				Time.timeScale = m_TimeScale;
			} else if (Input.GetKey (KeyCode.W)) {
				m_TimeScale += Time.unscaledDeltaTime * 0.3f;
				Time.timeScale = m_TimeScale;
			} else if (Input.GetKey (KeyCode.Q)) {
				m_TimeScale -= Time.unscaledDeltaTime * 0.3f;
				Time.timeScale = m_TimeScale;
			}

			if (Input.GetKeyDown (KeyCode.P)) {
				Debug.Break();
			}

			break;

		case RuntimePlatform.IPhonePlayer:
			TickUpdateMultitouch ();
			break;

		case RuntimePlatform.Android:
			TickUpdateMultitouch ();
			break;

		}
	}

	public void TickUpdateMouse() {
		Vector2 screenPos = Input.mousePosition;
		Vector3 worldPos = Camera.main.ScreenToWorldPoint (screenPos);

		if (Input.GetMouseButtonDown (0)) {
			if(!EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject == null) {
				if(OnContact != null) OnContact(worldPos, screenPos);
				m_ContactMade = true;
			}

			// The press position is stored even over UI, so the tap distance check still has a
			// starting point.
			m_ContactPosition = screenPos;
			m_LastPosition = screenPos;
		} else if (Input.GetMouseButtonUp (0)) {
			// OnObjectTap can receive an empty array when nothing on TapMask lies under the
			// pointer.
			if ((screenPos - m_ContactPosition).magnitude < 50f && OnObjectTap != null && !EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject == null) {
				var tapped = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(screenPos), TapMask);
				OnObjectTap(tapped);
			}

			if (OnRelease != null) {
				OnRelease ();
			}

			m_ContactMade = false;

		} else if (Input.GetMouseButton (0)) {
			Vector3 lastWorldPos = Camera.main.ScreenToWorldPoint (m_LastPosition);

			// Cancel if the user drags out of bounds
			var bounds = new Rect(0f, 0f, Screen.width, Screen.height);
			if (!bounds.Contains(Input.mousePosition)) {
				if(OnCancel != null) OnCancel();
			}

			if(m_ContactMade) {
				if(OnMove != null) OnMove(worldPos - lastWorldPos, screenPos - m_LastPosition, 0f);
			}
			if(OnRawMove != null) OnRawMove(worldPos - lastWorldPos, screenPos - m_LastPosition, 0f);

			m_LastPosition = screenPos;
		}

		if (!Mathf.Approximately(Input.GetAxis ("Mouse ScrollWheel"), 0f)) {
			// Scroll becomes a zoom-only move, sent whether or not a contact was made. A wheel
			// value of 0.1 gives a distDelta of 10.
			if(OnMove != null) OnMove(Vector3.zero, Vector2.zero, Input.GetAxis ("Mouse ScrollWheel") * 100f);
		}

		// When device acceleration on y or z goes above 0.3, OnObjectTap is raised with null
		// instead of colliders.
		if (Input.acceleration.y > 0.3f || Input.acceleration.z > 0.3f) {
			if(OnObjectTap != null) OnObjectTap(null);
		}
	}

	/// <summary>
	/// A single-finger path driven by the first touch's phase. Unlike the other paths, it raises
	/// OnMove without checking m_ContactMade, and a finger held still sends a zero move.
	/// </summary>
	public void TickUpdateTouch() {
		if (Input.touchCount < 1)
			return;

		Vector2 screenPos = Input.touches [0].position;
		Vector3 worldPos = Camera.main.ScreenToWorldPoint (screenPos);

		switch (Input.touches [0].phase) {
		case TouchPhase.Began:
			m_ContactPosition = screenPos;
			if(OnContact != null && !EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject == null) OnContact(worldPos, screenPos);
			m_LastPosition = screenPos;
			break;
		case TouchPhase.Moved:
			Vector3 lastWorldPos = Camera.main.ScreenToWorldPoint (m_LastPosition);
			if(OnMove != null) OnMove(worldPos - lastWorldPos, screenPos - m_LastPosition, 0f);
			m_LastPosition = screenPos;
			break;
		case TouchPhase.Stationary:
			if(OnMove != null) OnMove(Vector3.zero, Vector2.zero, 0f);
			m_LastPosition = screenPos;
			break;
		case TouchPhase.Ended:
			if ((screenPos - m_ContactPosition).magnitude < 50f && OnObjectTap != null && !EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject == null) {
				var tapped = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(screenPos), TapMask);

				OnObjectTap(tapped);
			}

			if(OnRelease != null) OnRelease();
			break;
		case TouchPhase.Canceled:
			if(OnCancel != null) OnCancel();
			break;
		}
	}

	public void TickUpdateMultitouch() {
		// The release is reported once, on the first frame with no fingers after some were down.
		// The tap test compares the last centre with where the first finger landed, and then
		// queries that landing point.
		if (Input.touchCount < 1) {
			if(m_PrevTouchCount < 1) return;

			if(OnRelease != null) OnRelease();

			if ((m_PrevScreenPos - m_ContactPosition).magnitude < 50f && OnObjectTap != null && !EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject == null) {
				var tapped = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(m_ContactPosition), TapMask);

				OnObjectTap(tapped);
			}

			m_ContactMade = false;
			m_PrevTouchCount = 0;
			return;
		}

		Vector2 sceenWeightedCenter = Vector2.zero;

		int count = 0;
		foreach (Touch t in Input.touches) {
			// Only the first two touches count, so count is 1 or 2 and the centre is their
			// average.
			if (count > 1)
				break;

			sceenWeightedCenter += t.position;
			count++;
		}

		sceenWeightedCenter /= count;

		float aveRadius = 0f;
		// With two fingers, the radius is their mean distance from the centre, and its change is
		// the zoom amount. Fingers at (100,0) and (300,0) give a radius of 100; moving them to
		// (50,0) and (350,0) gives 150, so distDelta is 50.
		if (count > 1) {
			// Calc ave radius
			for (int i = 0; i < count; i++) {
				aveRadius += (Input.touches [i].position - sceenWeightedCenter).magnitude;
			}

			aveRadius /= count;
		}

		// When a finger is added or lifted, the previous centre and radius are reset to the
		// current ones, so the jump in centre is not reported as a move or zoom.
		if (count != m_PrevTouchCount) {
			m_PrevScreenPos = sceenWeightedCenter;
			m_PrevRadius = aveRadius;
		}

		if( m_PrevTouchCount == 0 && count > 0) {

			bool UIOverride = false;
			// A selected object that has a TextMeshProUGUI or is inactive is skipped, even when
			// the finger is over UI. Any other pointer over UI, or any other selection, blocks the
			// contact.
			for(int i = 0; i < Mathf.Min(2, Input.touchCount); i++) {
				if(EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId) || EventSystem.current.currentSelectedGameObject != null) {
					if( EventSystem.current.currentSelectedGameObject != null 
					   && (EventSystem.current.currentSelectedGameObject.GetComponent<TMPro.TextMeshProUGUI>() != null
					    || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)) {
						continue;
					}
					UIOverride = true;
					break;
				}
			}

			m_ContactMade = !UIOverride;
			if(!UIOverride && OnContact != null) {
				Vector3 worldPos = Camera.main.ScreenToWorldPoint(sceenWeightedCenter);

				OnContact(worldPos, sceenWeightedCenter);
			}

			m_LastPosition = sceenWeightedCenter;
			m_ContactPosition = Input.touches[0].position;
		} else if(m_PrevTouchCount > 0) {
			Vector3 worldWeightedCenter = Camera.main.ScreenToWorldPoint (sceenWeightedCenter);
			Vector3 lastWorldWeightedCenter = Camera.main.ScreenToWorldPoint (m_PrevScreenPos);

			Vector3 worldDelta = worldWeightedCenter - lastWorldWeightedCenter;
			Vector2 screenDelta = sceenWeightedCenter - m_PrevScreenPos;

			if(m_ContactMade && OnMove != null) OnMove(worldDelta, screenDelta, aveRadius - m_PrevRadius);
			if(OnRawMove != null) OnRawMove(worldDelta, screenDelta, aveRadius - m_PrevRadius);

			m_LastPosition = sceenWeightedCenter;
		}

		m_PrevRadius = aveRadius;
		m_PrevScreenPos = sceenWeightedCenter;
		m_PrevTouchCount = count;

		if (Input.acceleration.y > 0.3f || Input.acceleration.z > 0.3f) {
			if(OnObjectTap != null) OnObjectTap(null);
		}
	}
}
