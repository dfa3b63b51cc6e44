/*
 * Moves the main camera onto this spawn point in x and y at start. It then follows play-state
 * changes: in BUILDING it shows the closed sprite and activates Character, and in any other state
 * it shows the open sprite and hides Character.
 */
using UnityEngine;

public class SpawnController : MonoBehaviour
{
    public Sprite OpenSprite;
    public Sprite ClosedSprite;

    public GameObject Character;

    private void Start()
    {
        Vector3 cameraPosition = Camera.main.transform.position;
        cameraPosition.x = transform.position.x;
        cameraPosition.y = transform.position.y;
        Camera.main.transform.position = cameraPosition;

        Globals.Instance.StateMgr.OnStateChange += OnStateChange;
    }

    private void OnDestroy()
    {
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
    }

    // Update is called once per frame
    void Update ()
    {
		
	}

    private void OnStateChange(PlayState prevState, PlayState nextState)
    {
        gameObject.GetComponent<SpriteRenderer>().sprite = (nextState == PlayState.BUILDING) ? ClosedSprite : OpenSprite;
        Character.SetActive(nextState == PlayState.BUILDING);
    }
}
