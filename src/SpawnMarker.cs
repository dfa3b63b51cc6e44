/*
 * Centres the main camera on this marker in x and y at start, keeping its z.
 */
using UnityEngine;

public class SpawnMarker : MonoBehaviour
{
    void Start ()
    {
        Vector3 finalPosition = Camera.main.transform.position;
        finalPosition.x = transform.position.x;
        finalPosition.y = transform.position.y;
        Camera.main.transform.position = finalPosition;
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
