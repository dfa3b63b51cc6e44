/*
 * Drives the defeat panel. Start wires the home, share and retry buttons. Home and retry each
 * create a replacement panel under the parent Canvas and then destroy this one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DefeatPanelDriver : MonoBehaviour 
{
	private Canvas m_Canvas;

	public Button HomeButton = null;
	public Button ShareButton = null;
	public Button RetryButton = null;

	public GameObject GameUIPrefab = null;
	public GameObject ChapterSelectPrefab = null;
    
	private void Start () 
	{
		m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();

		HomeButton.onClick.AddListener( OnHome );
		ShareButton.onClick.AddListener( OnShare );
		RetryButton.onClick.AddListener( Retry );
	}

	private void OnShare()
	{
		Everyplay.PlayLastRecording();
	}

	private void Retry()
	{
		Globals.Instance.BlockMgr.DestroyBlocks();
		Globals.Instance.StateMgr.SetState( PlayState.BUILDING );

		// The position is set again after SetParent with worldPositionStays false, so the new
		// panel lands on the canvas position.
		GameObject gameUI = Instantiate( GameUIPrefab, m_Canvas.transform.position, Quaternion.identity );
		gameUI.transform.SetParent( m_Canvas.transform, false );
		gameUI.transform.position = m_Canvas.transform.position;

		Destroy( gameObject );
	}

	private void OnHome()
	{
		Globals.Instance.StateMgr.SetState( PlayState.MENU );
		// Going home also clears any pause.
		Globals.Instance.StateMgr.SetPaused( false );

		GameObject chapterSelect = Instantiate( ChapterSelectPrefab, m_Canvas.transform.position, Quaternion.identity );
		chapterSelect.transform.SetParent( m_Canvas.transform, false );
		chapterSelect.transform.position = m_Canvas.transform.position;

		Destroy( gameObject );
	}
}
