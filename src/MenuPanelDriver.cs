/*
 * Keeps this panel active only while the play state is MENU, listening to state changes from Start
 * until OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPanelDriver : MonoBehaviour
{
    void Start()
    {
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;
    }

    void OnDestroy()
    {
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
    }

    private void OnStateChange(PlayState prevState, PlayState nextState)
    {
        gameObject.SetActive(nextState == PlayState.MENU);
    }
}
