using UnityEngine;

public class TrampolineController : MonoBehaviour
{
    public BoxCollider2D topCollider;

    private bool bouncable = true;

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if(other.gameObject.tag != "Player")
		{
			return;
		}

		Rigidbody2D rigidbody = other.gameObject.GetComponent<Rigidbody2D>();
		if(rigidbody == null)
		{
			return;
		}

		// The trampoline's up vector is its bounce surface normal.
		Vector2 normal = gameObject.transform.up;
		float dot = Vector2.Dot(rigidbody.velocity.normalized, normal);
		// return is not in approrpriate direction of egress 
		if(dot > -0.1f)
		{
			return;
		}

		Debug.Log("Trampoline");
		// The velocity is mirrored and doubled, so a speed of 3 leaves at 6.
		rigidbody.velocity = Vector2.Reflect(rigidbody.velocity, normal) * 2.0f;
	}
}
