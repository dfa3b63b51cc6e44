/*
 * Drives a platform spawned from a marker. It uses the sprite and physics material that match the
 * current chapter's scenery type. Init records the starting pose and calls Reset, which cancels
 * earlier repeats and tweens, restores the pose and schedules the chosen movement to start after
 * two seconds and repeat every Duration seconds.
 */
using UnityEngine;

/// <summary>
/// Pairs a scenery type with the sprite and physics material a platform uses for it.
/// </summary>
[System.Serializable]
public class PlatformTheme
{
	public SceneryType Theme;
	public Sprite ThemeSprite;

	public PhysicsMaterial2D PhysMaterial;
}

public class PlatformDriver : MonoBehaviour 
{
	public PlatformTheme[] Themes;

	private PlatformType m_Type;
    private SpriteRenderer m_Renderer;
	private BoxCollider2D m_Collider;
    private Rigidbody2D m_RB;
	/// <summary>
	/// The name of the method scheduled by InvokeRepeating, kept so that Reset can cancel it.
	/// </summary>
	private string m_TypeFunction = string.Empty;

	private float m_Duration = 4.0f;
	private float m_Distance = 0.5f;
	private bool m_MoveInWorld;

	/// <summary>
	/// The world-space pose captured in Init, restored by Reset and used as the anchor for world
	/// movement.
	/// </summary>
	private Vector3 m_OriginalPosition = Vector3.zero;
	private Quaternion m_OriginalRotation = Quaternion.identity;

	void Start () 
	{
		// These lookups search children, so the components can sit below the object that holds
		// this script.
		m_Collider = GetComponentInChildren<BoxCollider2D>();
		m_Renderer = GetComponentInChildren<SpriteRenderer>();
		m_RB = GetComponentInChildren<Rigidbody2D>();
		SetSprite();
		SetMaterial();
	}

	void OnDestroy()
	{
		CancelInvoke("MoveVertical");
	}
	
	void Update () 
	{
	}

	public void Init(PlatformType type, float duration, float distance, bool worldMovement)
	{
		m_Type = type;
		m_Duration = duration;
		m_Distance = distance;
		m_MoveInWorld = worldMovement;

		m_OriginalPosition = this.transform.position;
		m_OriginalRotation = this.transform.rotation;

		Reset();
	}

	private void Reset()
	{
		// Cancelling first keeps a second Init from stacking a new repeat on top of the old one.
		if (!string.IsNullOrEmpty(m_TypeFunction))
		{
			CancelInvoke(m_TypeFunction);
		}

		LeanTween.cancel(gameObject);

		// In world mode Reset restores the pose saved by Init; otherwise it clears the local pose
		// to the parent's origin.
		if (m_MoveInWorld)
		{
			this.transform.position = m_OriginalPosition;
			this.transform.rotation = m_OriginalRotation;
		}
		else
		{
			this.transform.localPosition = Vector3.zero;
			this.transform.localRotation = Quaternion.identity;
		}

		// Types other than vertical and horizontal do not move.
		switch (m_Type)
		{
			case PlatformType.VERTICAL:
			m_TypeFunction = "MoveVertical";
			InvokeRepeating(m_TypeFunction, 2, m_Duration);
			break;

			case PlatformType.HORIZONTAL:
			m_TypeFunction = "MoveHorizontal";
			InvokeRepeating(m_TypeFunction, 2, m_Duration);
			break;

			default:
			break;
		}
	}

	private void SetSprite()
	{
		SceneryType type = Globals.Instance.ProgressMgr.GetTypeForChapter(
			Globals.Instance.ProgressMgr.CurrentChapter);

		// If several themes match, the last one wins; if none matches, the sprite does not change.
		foreach (PlatformTheme theme in Themes)
		{
			if (theme.Theme == type)
			{
				m_Renderer.sprite = theme.ThemeSprite;
			}
		}
	}
	
	private void SetMaterial()
	{
		SceneryType type = Globals.Instance.ProgressMgr.GetTypeForChapter(
			Globals.Instance.ProgressMgr.CurrentChapter);

		foreach (PlatformTheme theme in Themes)
		{
			if (theme.Theme == type)
			{
				m_Collider.sharedMaterial = theme.PhysMaterial;
			}
		}
	}

	private void MoveVertical()
	{
		if (m_MoveInWorld)
		{
			// Each cycle spends half of Duration easing to Distance below the start and the other
			// half easing back, so with the defaults of 4 and 0.5 it dips 0.5 over 2 seconds and
			// returns over 2.
			LeanTween.moveY(gameObject, m_OriginalPosition.y - m_Distance, m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
			LeanTween.moveY(gameObject, m_OriginalPosition.y, m_Duration * 0.5f).setDelay(m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
		}
		else
		{
			// In local mode the platform swings between -Distance and +Distance around the parent,
			// so after the first half-cycle it travels 2 × Distance each way.
			LeanTween.moveLocalY(gameObject, -m_Distance, m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
			LeanTween.moveLocalY(gameObject, m_Distance, m_Duration * 0.5f).setDelay(m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
		}
	}

	private void MoveHorizontal()
	{
		if (m_MoveInWorld)
		{
			Debug.Log("Platform move distance: " + m_Distance);
			LeanTween.moveX(gameObject, m_OriginalPosition.x - m_Distance, m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
			LeanTween.moveX(gameObject, m_OriginalPosition.x, m_Duration * 0.5f).setDelay(m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
		}
		else
		{
			// The same pattern as vertical movement, on the x axis.
			LeanTween.moveLocalX(gameObject, -m_Distance, m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
			LeanTween.moveLocalX(gameObject, m_Distance, m_Duration * 0.5f).setDelay(m_Duration * 0.5f).setEase(LeanTweenType.easeInOutCubic);
		}
	}
}
