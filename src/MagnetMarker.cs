/*
 * Replaces this marker at scene start with a magnet prefab loaded from Resources, copying its
 * position, rotation, parent and local scale, then destroys the marker.
 */
using UnityEngine;

public class MagnetMarker : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		GameObject theObject = Instantiate(Resources.Load<GameObject>("Prefabs/MagnetPrefab"), transform.position, transform.rotation);
		if (theObject != null)
		{
			theObject.transform.SetParent(transform.parent);
			theObject.transform.localScale = this.gameObject.transform.localScale;
		}
		Destroy(this.gameObject);
	}
}
