/*
 * Replaces this marker at scene start with a platform prefab and copies the marker's position,
 * rotation, parent and scale to it. It passes the marker's movement settings to the prefab's
 * PlatformDriver. A prefab without a driver is destroyed, and the marker is destroyed in every
 * case.
 */
using UnityEngine;

public class PlatformMarker : MonoBehaviour 
{
	public PlatformType MovementType;
	public bool MoveInWorld;

	public float Duration = 4.0f;

	public float Distance = 0.5f;
	
	void Start () 
	{
		GameObject theObject = Instantiate(Resources.Load<GameObject>("Prefabs/PlatformPrefab"), transform.position, transform.rotation);
		if (theObject != null)
		{
			theObject.transform.SetParent(transform.parent);
			theObject.transform.localScale = this.gameObject.transform.localScale;
			PlatformDriver driver = theObject.GetComponentInChildren<PlatformDriver>();
			if (driver != null)
			{
				driver.Init(MovementType, Duration, Distance, MoveInWorld);
			}
			else
			{
				Destroy(theObject);
			}
		}
		Destroy(this.gameObject);
	}
}
