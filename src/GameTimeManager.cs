/*
 * Keeps a countdown for each PlayState in TimeRemaining, refilled from the matching TimeLimit, and
 * ticks only the entry for the current state. StartTimer schedules DecrementTime, which takes half
 * a second per tick and calls ForceNextState when the current countdown runs out. A finished build
 * phase therefore moves to travel, and a finished travel phase to defeat. Init loads the build and
 * travel limits from the current level definition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameTimeManager : MonoBehaviour {
	public bool TimerRunning;
	public Dictionary<PlayState, float> TimeRemaining = new Dictionary<PlayState, float>();
	public Dictionary<PlayState, int> TimeLimit = new Dictionary<PlayState, int>();

	public delegate void TimeEvent();
	public event TimeEvent OnTimeChange;

	public int ActiveTimeRemaining {
		// Rounds up, so 0.5 seconds left still reads 1. It throws KeyNotFoundException in NONE or
		// TRANSITION, because Start adds no entry for those states.
		get { return Mathf.CeilToInt(TimeRemaining[Globals.Instance.StateMgr.State]); }
	}

	public string ActiveTimeRemainingText {
		get { return GetTimeString(ActiveTimeRemaining); }
	}

	public int TotalTimeRemaining {
		// Each phase is rounded up on its own: 10.5 and 20 give 11 + 20 = 31.
		get { return Mathf.CeilToInt(TimeRemaining[PlayState.BUILDING]) + Mathf.CeilToInt(TimeRemaining[PlayState.TRAVELLING]); }
	}

	public bool BuildEnabled {
		get { return ActiveTimeRemaining > 0 || Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY; }
	}

	public bool AddTimeEnabled {
		get { return ActiveTimeRemaining > 0 && TimerRunning && (Globals.Instance.ProgressMgr.CurrentChapter > 1 || Globals.Instance.ProgressMgr.CurrentLevel > 2); }
	}

	public string GetTimeString(int amount) {
		TimeSpan prettyTime = new TimeSpan (0, 0, amount);

		// Pads seconds to two digits: 75 gives "1:15" and 5 gives "0:05".
		return prettyTime.Minutes.ToString () + ":" + (prettyTime.Seconds < 10 ? "0" : string.Empty) + prettyTime.Seconds.ToString ();
	}

	public void ResetTimer() {
		ResetTimer (Globals.Instance.StateMgr.State);
	}

	public void ResetTimer(PlayState state) {
		// DecrementTime stays scheduled, but its TimerRunning check turns each tick into a no-op.
		TimerRunning = false;
		TimeRemaining [state] = TimeLimit [state];

		if (OnTimeChange != null) {
			OnTimeChange ();
		}
	}

	public void StartTimer() {
		TimerRunning = true;
		// Cancelling first stops a second call from running two countdowns at once. The first tick
		// comes after one second, then one every half second.
		CancelInvoke ("DecrementTime");
		InvokeRepeating ("DecrementTime", 1f, 0.5f);

		if (OnTimeChange != null) {
			OnTimeChange ();
		}
	}

	public void StopTimer() {
		if (!TimerRunning)
			return;

		TimerRunning = false;
		CancelInvoke ("DecrementTime");

		if (OnTimeChange != null) {
			OnTimeChange ();
		}
	}

	void DecrementTime() {
		if (Globals.Instance.StateMgr.Paused || !TimerRunning)
			return;

		TimeRemaining [Globals.Instance.StateMgr.State] -= 0.5f;

		// Two ticks make one second, so listeners hear only whole values: 30 goes to 29.5
		// (silent), then to 29 (event).
		if (Mathf.Approximately (0f, TimeRemaining [Globals.Instance.StateMgr.State] % 1f)) {
			if (OnTimeChange != null) {
				OnTimeChange ();
			}
		}
		// TimerRunning is cleared before ForceNextState. From BUILDING, that call's StartTimer
		// sets it again for the travel countdown.
		if (ActiveTimeRemaining <= 0) {
			TimerRunning = false;
			Globals.Instance.StateMgr.ForceNextState ();
		}
	}

	public void AddTime(int amount) {
		AddTime (amount, Globals.Instance.StateMgr.State);
	}

	public void AddTime(int amount, PlayState state) {
		TimeRemaining [state] += amount;

		if (OnTimeChange != null) {
			OnTimeChange ();
		}
	}

	public void Init() {
		LevelDefinition def;
		if (Globals.Instance.ProgressMgr.GetCurrentLevelDefintion(out def)) {
			TimeRemaining [PlayState.BUILDING] = TimeLimit[PlayState.BUILDING] = def.BuildTime;
			TimeRemaining [PlayState.TRAVELLING] = TimeLimit[PlayState.TRAVELLING] = def.TravelTime;

			TimerRunning = false;
		}
	}

	void Start () {
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;

		TimeRemaining.Add (PlayState.BUILDING, 0f);
		TimeRemaining.Add (PlayState.TRAVELLING, 0f);
		TimeRemaining.Add (PlayState.MENU, 0f);
		TimeRemaining.Add (PlayState.DEFEAT, 0f);
		TimeRemaining.Add (PlayState.COMPLETION, 0f);

		TimeLimit.Add (PlayState.BUILDING, 0);
		TimeLimit.Add (PlayState.TRAVELLING, 0);
		TimeLimit.Add (PlayState.MENU, 0);
		TimeLimit.Add (PlayState.DEFEAT, 0);
		TimeLimit.Add (PlayState.COMPLETION, 0);
	}

	void OnDestroy() {
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
		CancelInvoke ("DecrementTime");
	}

	void OnStateChange(PlayState prevState, PlayState nextState) {
		if (nextState == PlayState.DEFEAT) {
			StopTimer();
		} 

		if (nextState == PlayState.TRAVELLING) {
			ResetTimer(PlayState.TRAVELLING);
		}

		if (nextState == PlayState.MENU) {
			// StopTimer returns early when TimerRunning is already false, as it is after
			// ResetTimer, so the invoke is cancelled here directly.
			CancelInvoke("DecrementTime");
			StopTimer();
		}

		// A listener reading ActiveTimeRemaining here still gets the previous state's value,
		// because GameStateManager updates its state after raising the event.
		if (OnTimeChange != null && TimeRemaining.ContainsKey(nextState)) {
			OnTimeChange();
		}
	}
}
