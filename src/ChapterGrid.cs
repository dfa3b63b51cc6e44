/*
 * Creates eight buttons from the template under hostTrans at start and initialises them for
 * chapters 1 to 8; a copy without a ChapterButtonDriver stays uninitialised.
 */
using UnityEngine;

public class ChapterGrid : MonoBehaviour
{
	public GameObject buttonTemplate;
	public RectTransform buttonTrans;
	public RectTransform hostTrans;

	// Use this for initialization
	void Start ()
	{
		for (int i = 0; i < 8; ++i)
		{
			GameObject chapterButton = GameObject.Instantiate (buttonTemplate);
			chapterButton.SetActive(true);
			chapterButton.transform.SetParent (hostTrans);
			ChapterButtonDriver driver = chapterButton.GetComponent<ChapterButtonDriver> ();
			if (driver != null)
			{
				driver.Init (i+1);
			}
		}
	}
}
