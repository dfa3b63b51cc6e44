using UnityEngine;

public class LevelObjectSpawner : MonoBehaviour {
	public GameObject spawn;

	// Use this for initialization
	void Start () {
		var parent = gameObject.transform.parent;

		// Places the spawned object at this marker's position, rotation, scale and parent, then
		// removes the marker, so it runs only once.
		var instance = GameObject.Instantiate (spawn, transform.position, Quaternion.identity);
		instance.transform.rotation = transform.rotation;
		instance.transform.SetParent (parent);
		instance.transform.localScale = transform.localScale;

		Destroy (gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
