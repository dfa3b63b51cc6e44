/*
 * Runs the pause menu's button panel. Start finds the parent Canvas, wires the replay, menu,
 * continue, buy-gold and buy-key buttons, and subscribes to the shared state manager's state and
 * pause events, which OnDestroy removes. Replay, Menu and Continue change state and unpause
 * through that manager. Any play-state change hides the panel, and an unpause destroys it.
 * OpenStore replaces the panel with a store instance under the same canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseButtonsManager : MonoBehaviour {
	
	private Canvas m_Canvas;
	public Button replayButton, menuButton, continueButton, chest1Button, chest2Button, chest3Button, buyGoldButton, buyKeyButton;
	public GameObject StorePrefab;
	// Use this for initialization
	void Start () {
		// The panel must sit directly under a Canvas; OpenStore parents the store to this canvas.
		m_Canvas = gameObject.transform.parent.gameObject.GetComponent<Canvas>();
		
		replayButton.onClick.AddListener(this.Replay);
		menuButton.onClick.AddListener(this.Menu);
		continueButton.onClick.AddListener(Continue);
		buyGoldButton.onClick.AddListener(this.OpenStore);
		buyKeyButton.onClick.AddListener(this.BuyKey);
		
		// The state manager is global and outlives this panel, so both handlers must be removed in
		// OnDestroy.
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;
		Globals.Instance.StateMgr.OnPauseChange += OnPauseChange;
	}

	void OnDestroy()
	{
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
		Globals.Instance.StateMgr.OnPauseChange -= OnPauseChange;
	}
	
	void OnStateChange(PlayState prevState, PlayState nextState)
	{
		gameObject.SetActive(false);
	}
	
	void OnPauseChange(bool isPaused)
	{
		if (!isPaused){ Destroy(gameObject); }
	}
	
	private void Replay()
	{
		Globals.Instance.StateMgr.SetState(PlayState.BUILDING);
		// Unpausing comes last, after the state is set; an OnPauseChange(false) that follows ends
		// in this panel being destroyed.
		Globals.Instance.StateMgr.SetPaused(false);
	}
	
	private void Menu()
	{
		Globals.Instance.StateMgr.SetState(PlayState.MENU);
		Globals.Instance.StateMgr.SetPaused(false);
	}
	
	private void Continue()
	{
		Globals.Instance.StateMgr.SetPaused(false);
	}
	
	private void OpenStore()
	{
		GameObject storePanel = Instantiate(StorePrefab, m_Canvas.transform.position, Quaternion.identity);
		// Passing false keeps the prefab's local layout relative to the canvas, and the next line
		// then centres it on the canvas.
		storePanel.transform.SetParent(m_Canvas.transform, false);
		
		storePanel.transform.position = m_Canvas.transform.position;
		// Destroying the panel also runs OnDestroy, which unsubscribes from the state manager.
		Destroy(gameObject);
	}
	
	private void BuyKey()
	{
		
	}
}
