/*
 * Bounces the player off this object: when a Player-tagged body lands on it from above while
 * falling fast enough, a child particle system plays and the player is pushed along its velocity
 * reflected about the contact direction.
 */
using UnityEngine;

public class PigController : MonoBehaviour 
{
    private bool bouncable = true;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

    void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            Rigidbody2D otherRigid = other.gameObject.GetComponent<Rigidbody2D>();
            // This vector points from the player to this object, so a player above it gives a
            // negative y.
            Vector2 collisionVec = (this.transform.position - other.gameObject.transform.position).normalized;

            if (otherRigid.velocity.y > 0)
                return;

            if (otherRigid.velocity.magnitude < 1)
                return;

            if (collisionVec.y > 0)
                return;

            // A player hitting more from the side than from above is also ignored.
            if (Mathf.Abs(collisionVec.x) > Mathf.Abs(collisionVec.y))
                return;

            ParticleSystem fartSplash = GetComponentInChildren<ParticleSystem>();
            if (fartSplash != null)
            {
                fartSplash.Play();
            }

            //Reflect the player's velocity
            Vector2 reflectVec = Vector2.Reflect(otherRigid.velocity, collisionVec);

            reflectVec.Normalize();
            // The push is always a force of 300 along the unit reflected direction, whatever the
            // incoming speed.
            otherRigid.AddForce(reflectVec * 300);
            bouncable = false;
        }
    }

    void StopFart()
    {
        this.gameObject.transform.GetChild(0).gameObject.SetActive(false);
        bouncable = true;
    }
}
