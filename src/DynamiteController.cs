/*
 * Blows up when tapped during TRAVELLING. It listens for taps from Awake, and if the tapped
 * colliders include its own, it spawns the explosion prefab at its position and destroys itself.
 * Explode removes it without spawning anything.
 */
using UnityEngine;

public class DynamiteController : MonoBehaviour {
	public GameObject explosion;

	// Use this for initialization
	void Awake () {
		Globals.Instance.InputMgr.OnObjectTap += OnTap;
	}

	void OnDestroy()
	{
		Globals.Instance.InputMgr.OnObjectTap -= OnTap;
	}
	
	void Update () {
	
	}

	void OnTap(Collider2D[] Targets)
	{
		Debug.Log("DYNAMITE!");
		if(Globals.Instance.StateMgr.State != PlayState.TRAVELLING)
		{
			return;
		}
		if(Targets != null && Targets.Length > 0)
		{
			foreach(Collider2D c in Targets)
			{
				if(c.gameObject == gameObject)
				{
					Instantiate(explosion, transform.position, Quaternion.identity);
					Destroy (gameObject);
					break;
				}
			}
		}
	}

	public void Explode()
	{
		Destroy(gameObject);
	}
}
