/*
 * Runs a respin panel that destroys itself whenever the game pauses. In OnDestroy, which runs on
 * every way out, it stops listening for pause changes and returns the block slots to placement
 * mode.
 */
using UnityEngine;

public class RespinPanelDriver : MonoBehaviour
{
	AudioLibrary audioLibrary;

	// Use this for initialization
	void Start ()
	{
		audioLibrary = GameObject.Find("AudioLibrary").GetComponent<AudioLibrary>();
		Globals.Instance.StateMgr.OnPauseChange += OnPauseChange;
    }
	
	void OnDestroy()
    {
		Globals.Instance.StateMgr.OnPauseChange -= OnPauseChange;
		Globals.Instance.BlockMgr.SetSlotMode(SlotMode.PLACE);
	}

	public void OnClose()
	{
		Globals.Instance.StateMgr.SetPaused(false);
		Destroy(gameObject);
	}
	
	public void OnRespin()
	{
		int respinCost = Globals.Instance.ConfigMgr.CostForAction(ActionType.SHUFFLE);
	}
	
	void OnPauseChange(bool isPaused)
	{
		if (isPaused) Destroy(gameObject);
	}
}
