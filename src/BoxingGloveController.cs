/*
 * Knocks the object tagged Player to the left: on contact its velocity is replaced by
 * (-punchStrength, 0), which also drops any vertical speed.
 */
using UnityEngine;

public class BoxingGloveController : MonoBehaviour {

    public float punchStrength;
    private BoxCollider2D collider;

	// Use this for initialization
	void Start () {
        collider = GetComponent<BoxCollider2D>();
    }
	
	// Update is called once per frame
	void Update () {
    }

    void OnCollisionEnter2D( Collision2D coll )
    {
        if(coll.gameObject == GameObject.FindWithTag( "Player" ))
        {
            coll.gameObject.GetComponent<Rigidbody2D>().velocity = new Vector2( -punchStrength, 0 );
        }
    }
}
