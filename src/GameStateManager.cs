/*
 * Tracks the current PlayState and a pause flag, and announces changes through two events that the
 * timer, UI and other managers subscribe to. SetState does the work of entering or leaving a
 * state: spawning the player, screen recording and analytics. ForceNextState moves play on one
 * step, MENU to BUILDING to TRAVELLING to DEFEAT.
 */
using UnityEngine;

public enum PlayState { NONE, MENU, BUILDING, TRAVELLING, DEFEAT, COMPLETION, TRANSITION };

public class GameStateManager : MonoBehaviour {
	public delegate void StateChangeHandler(PlayState prevState, PlayState nextState);
	public event StateChangeHandler OnStateChange;

	public delegate void PauseHandler(bool isPaused);
	public event PauseHandler OnPauseChange;
	
	GameObject m_PlayerObject;
	PlayState m_state;
	public PlayState State {
		get { return m_state; }
	}

	public void SetState(PlayState nextState) {
		Globals.Instance.AnalyticsMgr.SwitchState (m_state.ToString (), nextState.ToString());

		if (nextState == PlayState.TRAVELLING) {
			m_PlayerObject = Instantiate(Globals.Instance.PlayerPrefab);
			m_PlayerObject.SetActive(true);

			Everyplay.StartRecording ();
			Globals.Instance.ProgressMgr.LogAttempt ();
			Globals.Instance.AnalyticsMgr.LogAttempt (Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
		}

		if (m_state == PlayState.TRAVELLING) {
			m_PlayerObject = null;
		}

		if (nextState == PlayState.DEFEAT || nextState == PlayState.MENU) {
			if (Everyplay.IsRecording ()) {
				Everyplay.StopRecording ();
			}
		}

		// Listeners run before m_state is assigned, so during OnStateChange the State property
		// still returns the previous state; handlers must use the nextState argument.
		if (OnStateChange != null) {
			OnStateChange (m_state, nextState);
		}

		m_state = nextState;
	}

	/// <summary>
	/// Only MENU, BUILDING and TRAVELLING move on; any other state makes this a no-op. StartTimer
	/// runs after SetState, so listeners have already reset the travel countdown.
	/// </summary>
	public void ForceNextState() {
		switch (m_state) {
		case PlayState.MENU:
			SetState(PlayState.BUILDING);
			break;
		case PlayState.BUILDING:
			SetState(PlayState.TRAVELLING);
			Globals.Instance.TimeMgr.StartTimer();
			break;
		case PlayState.TRAVELLING:
			// A reserved life is spent, logged with the reason "time_expired" and released before
			// DEFEAT is entered.
			if (Globals.Instance.CurrencyMgr.LifeReserved) {
				Globals.Instance.CurrencyMgr.ConsumeLives(1);
				Globals.Instance.AnalyticsMgr.ConsumeLife(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel, "time_expired");
				Globals.Instance.CurrencyMgr.LifeReserved = false;
			}
			SetState(PlayState.DEFEAT);
			break;
		}
	}

	bool m_Paused;
	public bool Paused {
		get { return m_Paused; }
	}
	public void SetPaused(bool paused) {
		// Setting the current value again returns here, so recording and listeners see no
		// duplicate change.
		if (paused == m_Paused) return;

		m_Paused = paused;
		if(Everyplay.IsRecording()) {
			if(m_Paused) {
				Everyplay.PauseRecording();
			} else {
				Everyplay.ResumeRecording();
			}
		}


		if (OnPauseChange != null) {
			OnPauseChange (paused);
		}
	}
}
