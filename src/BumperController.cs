/*
 * Makes a 2D bumper pulse: every frequency seconds, after one first interval, the point effector
 * switches on or off, and the sprite is half-transparent while it is off.
 */
using UnityEngine;

public class BumperController : MonoBehaviour 
{
	private PointEffector2D effector;
	private SpriteRenderer image;
	public float frequency;

	void Start()
	{
		effector = GetComponent<PointEffector2D>();
		image = GetComponent<SpriteRenderer>();

		InvokeRepeating( "ToggleEffector", frequency, frequency );
	}

	private void ToggleEffector()
	{
		effector.enabled = !effector.enabled;

		Color imgCol = image.color;
		if ( !effector.enabled )
		{
			imgCol.a = 0.5f;
		}
		else
		{
			imgCol.a = 1f;
		}
		image.color = imgCol;
	}

	// Update is called once per frame
	void Update () 
	{
	
	}
}
