/*
 * Shows the countdown of the active phase in a TextMeshPro label and listens to both
 * GameStateManager and GameTimeManager. A state change sets the starting text and colour for
 * BUILDING or TRAVELLING and hides the label for any other state. A time update redraws only when
 * the whole-second value changes, with tween effects when time is added and during the last ten
 * seconds.
 */
using UnityEngine;
using TMPro;

public class GameTimer : MonoBehaviour {
	TextMeshProUGUI timerText;
	int m_TimeRemaining;

	public ButtonAnimator AddTimeButton;

	// Use this for initialization
	void Start () {
		// During the HOW_TO_PLAY tutorial no handlers are subscribed, so the label keeps its scene
		// text.
		if(Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY) return;

		timerText = GetComponent<TextMeshProUGUI>();
		if(timerText == null) {
			Destroy(this.gameObject);
			return;
		}
		Globals.Instance.TimeMgr.OnTimeChange += OnTimeUpdate;
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;
	}
	
	void OnDestroy() {
		Globals.Instance.TimeMgr.OnTimeChange -= OnTimeUpdate;
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
	}

	void OnStateChange(PlayState prevState, PlayState nextState) {
		timerText.gameObject.SetActive (true);

		// The lookup comes before the switch, so nextState must have an entry in TimeRemaining.
		// The value stored here is the baseline that OnTimeUpdate compares against.
		m_TimeRemaining = Mathf.CeilToInt (Globals.Instance.TimeMgr.TimeRemaining [nextState]);
		switch (nextState){
		case PlayState.TRAVELLING:
			timerText.color = Color.green;
			timerText.alpha = 0.5f;
			timerText.text = Globals.Instance.TimeMgr.GetTimeString(Globals.Instance.TimeMgr.TimeLimit[PlayState.TRAVELLING]);
			break;
		case PlayState.BUILDING:
			// With no build time left, the label shows the travel limit in green instead.
			if(Globals.Instance.TimeMgr.TimeRemaining[PlayState.BUILDING] <= 0f) {
				timerText.text = Globals.Instance.TimeMgr.GetTimeString(Globals.Instance.TimeMgr.TimeLimit[PlayState.TRAVELLING]);
				timerText.color = Color.green;
				timerText.alpha = 0.5f;
			} else {
				timerText.text = Globals.Instance.TimeMgr.GetTimeString(Mathf.CeilToInt(Globals.Instance.TimeMgr.TimeRemaining[PlayState.BUILDING]));
				timerText.color = Color.white;
				timerText.alpha = 0.5f;
			}
			break;
		default:
			timerText.gameObject.SetActive (false);
			break;
		}
	}

	void OnTimeUpdate() {

		if (m_TimeRemaining == Globals.Instance.TimeMgr.ActiveTimeRemaining)
			return;

		timerText.alpha = Globals.Instance.TimeMgr.TimerRunning ? 1f : 0.5f;

		// When time goes up, for example through AddTime, the label is squashed flat over 0.2 s.
		// The text is swapped once it is flat, and the label is restored over the next 0.2 s.
		if (Globals.Instance.TimeMgr.ActiveTimeRemaining > m_TimeRemaining) {
			LeanTween.scaleY(this.gameObject, -0f, 0.2f).setOnComplete(() => {
				timerText.text = Globals.Instance.TimeMgr.ActiveTimeRemainingText;
			});
			LeanTween.scaleY(this.gameObject, 1f, 0.2f).setDelay(0.2f);
		} else {
			timerText.text = Globals.Instance.TimeMgr.ActiveTimeRemainingText;
		}

		m_TimeRemaining = Globals.Instance.TimeMgr.ActiveTimeRemaining;

		if (m_TimeRemaining > 0 && m_TimeRemaining <= 10) {
			LeanTween.scale(timerText.GetComponent<RectTransform>(), new Vector3(2f, 2f, 1f), 0.1f);
			LeanTween.scale(timerText.GetComponent<RectTransform>(), Vector3.one, 0.3f).setDelay(0.1f);
		}

		// Shakes on even seconds at or below 10 (10, 8, 6 and so on), so once every two seconds.
		if (AddTimeButton != null && AddTimeButton.gameObject.activeInHierarchy && m_TimeRemaining <= 10 && m_TimeRemaining % 2 == 0) {
			AddTimeButton.Shake();
		}
	}
}
