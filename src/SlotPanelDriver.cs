/*
 * Keeps its own object active only while the play state is BUILDING or TRAVELLING and hides it in
 * every other state. The handler subscribed in Start is removed in OnDestroy.
 */
using UnityEngine;

public class SlotPanelDriver : MonoBehaviour {
    public TierPanelDriver BronzePanel;
    public TierPanelDriver SilverPanel;
    public TierPanelDriver GoldPanel;

    private void Start()
    {
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;
    }
	
    private void OnDestroy()
    {
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
    }

    private void OnStateChange(PlayState prevState, PlayState nextState)
    {
        Debug.Log("Slot panel enabled: " + (nextState == PlayState.BUILDING || nextState == PlayState.TRAVELLING).ToString());
        gameObject.SetActive(nextState == PlayState.BUILDING || nextState == PlayState.TRAVELLING);
    }
}
