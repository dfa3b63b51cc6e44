/*
 * On each physics step, casts the body's collider circle 0.2 units down against DetectionMask to
 * decide whether it stands on something. A hit within InclineThreshold degrees of straight down,
 * or contacts on both sides at once, counts as ground from which it can jump.
 */
using UnityEngine;

public class GroundDetection : MonoBehaviour {
	public LayerMask DetectionMask;
	[SerializeField, Range(0, 90)] public float InclineThreshold;

	CircleCollider2D m_ParentCollider;
	public CircleCollider2D ParentCollider {
		get { return m_ParentCollider; }
		set { 
			m_ParentCollider = value;
			// Must be set before the first FixedUpdate, which reads the collider's radius.
			m_ColliderOffset = m_ParentCollider.offset;
		}
	}

	Vector3 m_ColliderOffset = Vector3.zero;

	public bool Grounded;
	public bool InContact;

	bool m_IsJumping;
	bool m_CanJump;
	public bool CanJump { get { return m_CanJump && !m_IsJumping; } }

	/// <summary>
	/// CanJump stays false for 0.5 seconds after a jump, whatever the contacts.
	/// </summary>
	public void OnJump() { m_IsJumping = true; Invoke ("ResetJump", 0.5f); }
	void ResetJump() { m_IsJumping = false; }

	Rigidbody2D m_PlayerBody;

	// Use this for initialization
	void Awake () {
		m_PlayerBody = GetComponent<Rigidbody2D> ();
	}
	
	void FixedUpdate () {
		var hits = Physics2D.CircleCastAll (gameObject.transform.position + m_ColliderOffset, m_ParentCollider.radius, Vector2.down, 0.2f, DetectionMask);

		foreach (var hit in hits) {
			var col = (Vector2.Angle (Vector2.down, new Vector3 (hit.point.x, hit.point.y) - (transform.position + m_ColliderOffset)) < InclineThreshold) ? Color.blue : Color.red;
			Debug.DrawLine (hit.point, gameObject.transform.position + m_ColliderOffset, col);
		}

		if (hits.Length < 1) {
			Grounded = false;
			m_CanJump = false;

			InContact = false;
			return;
		} else {
			InContact = true;
		}

		bool contactOnRight = false;
		bool contactOnLeft = false;

		foreach (var hit in hits) {
			var leg = new Vector3 (hit.point.x, hit.point.y) - (transform.position + m_ColliderOffset);
			var angle = Vector2.Angle (Vector2.down, leg);
			if (angle < InclineThreshold) {
				Grounded = true;
				m_CanJump = true;
				return;
			} 

			// The cross product's z equals the hit's horizontal offset, so side is 1 for hits
			// right of centre and -1 for hits left of it. Vector2.Angle is never negative, so the
			// sign of angle * side picks the side.
			var side = Vector3.Cross(Vector2.down, leg).z < 0 ? -1 : 1;
			contactOnRight = contactOnRight || angle * side > 0;
			contactOnLeft = contactOnLeft || angle * side < 0;
		}


		if (contactOnRight && contactOnLeft) {
			Grounded = true;
			m_CanJump = true;
			return;
		} 

		// This is always true here, because the no-hit case returned earlier. Steep contact on one
		// side only keeps Grounded set but blocks jumping.
		Grounded = hits.Length > 0;
		m_CanJump = false;
	}
}
