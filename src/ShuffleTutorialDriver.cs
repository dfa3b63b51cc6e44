/*
 * Points out the shuffle control when a slot unlocks by showing a localized instruction, notifying
 * the game panel and fading in a pulsing hand. Completion is scheduled for five seconds later.
 * Opening or clicking shuffle before then finishes the tutorial immediately.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShuffleTutorialDriver : ITutorialPanel {
	public TextMeshProUGUI InstructionText;
	public Image HandImage;
	public GameObject InstructionPanel;

	private TutorialAction m_LastAction;

	public override void OnAction(TutorialAction action) {
		switch(action) {
		case TutorialAction.UNLOCK_SLOT:
			InstructionPanel.SetActive(true);
			InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Shuffle_1");

			GameObject.FindGameObjectWithTag("GameUI").GetComponent<GamePanelDriver>().NotifyShuffle();

			HandImage.color = new Color(1, 1, 1, 0);
			HandImage.gameObject.SetActive(true);
			LeanTween.alpha(HandImage.rectTransform, 1, 0.2f).setOnComplete(
				() => {
					TutorialManager.PulsePointer(HandImage.gameObject, new Vector3(1.5f, 1.5f, 1), Vector3.one, 0.6f);
				});

			// The delayed call is tied to this gameObject so the LeanTween.cancel in the shuffle
			// cases can stop it, which keeps completion from being reported twice.
			LeanTween.delayedCall(gameObject, 5, 
				() => {
					Globals.Instance.TutorialMgr.OnTutorialComplete();
					Destroy(gameObject);
				});

			m_LastAction = action;
			break;

		case TutorialAction.SHUFFLE_OPEN:
		case TutorialAction.SHUFFLE_CLICK:
			LeanTween.cancel(HandImage.gameObject);
			LeanTween.cancel(gameObject);
			Globals.Instance.TutorialMgr.OnTutorialComplete();
			Destroy(gameObject);
			break;
		}
	}

	public override void OnLoad()
	{

	}

	public override void OnExit()
	{
		LeanTween.cancel(HandImage.gameObject);
		Destroy(gameObject);
	}
}
