/*
 * Makes a parallax effect by moving sprites against the camera's motion each frame, with a fixed
 * factor per layer. Shortly after start it sorts every sprite renderer into lists by sorting
 * layer. LateUpdate then passes the camera's movement since the last frame to OnMove.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParallaxEffect : MonoBehaviour 
{
    private List<GameObject> DistantObjects = new List<GameObject>();
    private List<GameObject> BackgroundObjects = new List<GameObject>();
    private List<GameObject> MidgroundObjects = new List<GameObject>();
    private List<GameObject> ForegroundObjects = new List<GameObject>();

	Vector3 lastCamPosition = Vector3.zero;

	void Start () 
	{
		// The short delay lets objects created at start exist before the scan.
		LeanTween.delayedCall(0.1f, () =>
        	{
				SpriteRenderer[] all = FindObjectsOfType<SpriteRenderer>();
				foreach (SpriteRenderer sr in all)
				{
    				switch (sr.sortingLayerName)
				    {
				        // Skybox sprites are never moved.
				        case "skybox":
				            break;
				        case "background":
				            BackgroundObjects.Add(sr.gameObject);
				            break;
				        case "foreground":
				            ForegroundObjects.Add(sr.gameObject);
				            break;
				        case "Midground":
				        default:
				            MidgroundObjects.Add(sr.gameObject);
				            break;
				    }
				}

				GameObject foregroundObj = GameObject.Find("foreground");
				if (foregroundObj != null)
				{
					ForegroundObjects.Add(foregroundObj);
				}

				GameObject backgroundObj = GameObject.Find("background");
				if (backgroundObj != null)
				{
					BackgroundObjects.Add(backgroundObj);
				}
			});
	}
	
	void LateUpdate () 
	{
		// Delta is old position minus new, so when the camera moves 1 unit right, x is -1:
		// foreground objects shift 0.1 left and background ones shift 0.4 right. Midground sprites
		// are not moved. On the first frame lastCamPosition is zero, but the lists are still
		// empty, so nothing jumps.
		OnMove(lastCamPosition - Camera.main.transform.position);
		lastCamPosition = Camera.main.transform.position;
	}

	void OnMove(Vector3 Delta)
	{
		foreach(GameObject go in ForegroundObjects)
		{
			go.transform.Translate(Delta.x * 0.1f, Delta.y * 0.1f, 0);
		}

		foreach(GameObject go in DistantObjects)
		{
			go.transform.Translate(Delta * -0.42f);
		}

		foreach(GameObject go in BackgroundObjects)
		{
			go.transform.Translate(Delta.x * -0.4f, Delta.y * -0.4f, 0);
		}
    }

}
