/*
 * Sets up a level at scene start: hidden marker sprites give the positions for a spawn, a goal
 * and, when the progress manager allows, a bonus star, each instantiated as a child of this
 * object. Awake gives the camera its starting orthographic size and subscribes to play-state
 * changes, which OnDestroy undoes. complete moves the game from travelling to completion, and a
 * return to building clears the completion flag.
 */
using UnityEngine;

public class LevelTemplate : MonoBehaviour 
{
	public bool isComplete = false;

	public GameObject spawnPrefab;
	public GameObject goalPrefab;
    public GameObject starPrefab;

    [SerializeField]
    public float DefaultCameraSize = 8.0f;

	void Start () 
	{
		Transform spawnMarker = GameObject.Find("spawnMarker").transform;
		spawnMarker.gameObject.GetComponent<SpriteRenderer>().enabled = false;
		// The spawn object is placed one unit above its marker.
		GameObject spawnObject = Instantiate(spawnPrefab, spawnMarker.position + new Vector3(0, 1, 0), Quaternion.identity);
		spawnObject.transform.SetParent(this.gameObject.transform);

		
		Transform goalMarker = GameObject.Find("goalMarker").transform;
		goalMarker.gameObject.GetComponent<SpriteRenderer>().enabled = false;
		GameObject goalObject = Instantiate(goalPrefab, goalMarker.position, Quaternion.identity);
		goalObject.transform.SetParent(this.gameObject.transform);

        Transform starMarker = GameObject.Find("starMarker").transform;
        // The star marker is hidden even when no star is placed.
        starMarker.gameObject.GetComponent<SpriteRenderer>().enabled = false;

        if (Globals.Instance.ProgressMgr.BonusStarAvailable())
        {
            GameObject starObject = Instantiate(starPrefab, starMarker.position, Quaternion.identity);
            starObject.transform.SetParent(this.gameObject.transform);
        }
    }
	
	void Awake()
	{
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;

		GameObject cameraObject = GameObject.FindGameObjectWithTag("MainCamera");
		if ( cameraObject != null )
		{
			CameraDriver cam = cameraObject.GetComponent<CameraDriver>();
			if ( cam != null )
			{
				cam.InitialOrthSize = DefaultCameraSize;
			}
		}
	}

	void OnDestroy()
	{
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
	}
	
	public void complete()
	{
		// Only a call made while travelling changes state; repeated calls after the state has left
		// TRAVELLING do nothing.
		if (!isComplete && Globals.Instance.StateMgr.State == PlayState.TRAVELLING)
		{
			Globals.Instance.StateMgr.SetState(PlayState.COMPLETION);
		}
	}

	private void OnStateChange(PlayState prevState, PlayState nextState)
	{
		if ( nextState == PlayState.BUILDING )
		{
			isComplete = false;
		}
	}
}
