/*
 * Sticks the first eligible block that enters its trigger. A Block-tagged object outside the
 * Non-Physical layer is tweened onto this object's position and turned upright over 0.2 s, then
 * frozen in place with heavy angular drag. Only one block sticks until any state change clears
 * m_HasObject.
 */
using UnityEngine;

public class GlueController : MonoBehaviour {

	public Transform StickTarget;
	private bool m_HasObject;
	// Use this for initialization
	void Start () {
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;
	}

	void OnDestroy()
	{
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.gameObject.tag == "Block" && !m_HasObject && other.gameObject.layer != LayerMask.NameToLayer("Non-Physical"))
		{
			m_HasObject = true;
			StickTarget = transform;
			LeanTween.move(other.gameObject, StickTarget.position, 0.2f).setEase(LeanTweenType.easeOutCubic).setOnComplete(()=>{
				other.gameObject.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePosition;
				other.gameObject.GetComponent<Rigidbody2D>().angularDrag = 300;
			});
			LeanTween.rotate(other.gameObject, Vector3.zero, 0.2f).setEase(LeanTweenType.easeOutCubic);
		}
	}

	void OnStateChange(PlayState prevState, PlayState nextState)
	{
		m_HasObject = false;
	}
}
