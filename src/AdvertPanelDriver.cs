/*
 * Removes this panel at start unless adverts are enabled and placed at the level location.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AdvertPanelDriver : MonoBehaviour 
{
	private void Start () 
	{
		if( ( Globals.Instance.AdvertMgr.IsEnabled() == false ) || ( Globals.Instance.AdvertMgr.Location != AdvertLocation.LEVEL ) )
		{
			GameObject.Destroy( gameObject );
			return;
		}
	}
}
