/*
 * Drives a currency tutorial from tutorial actions. On START_LEVEL it shows a localized
 * instruction and moves a pulsing hand pointer onto the store. CLICK_STORE and CLICK_GO hide the
 * prompts, and COLLECT_KEYS reports completion and destroys the panel. If the currency manager
 * reports zero free tokens at level start, the panel removes itself without showing anything.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyTutorialDriver : ITutorialPanel
{
	public TextMeshProUGUI InstructionText;
	public GameObject InstructionPanel;
	public Image HandImage;

	public RectTransform rtStore;
	public RectTransform rtCollect;
	public RectTransform rtCoins;

	private TutorialAction m_LastAction;

	void Start()
	{

	}

	void Update()
	{

	}

	public override void OnAction(TutorialAction action)
	{
		switch(action)
		{
			case TutorialAction.START_LEVEL:

				// With zero free tokens the tutorial is skipped, and the return stops the rest of
				// this case from running after Destroy is queued.
				if(Globals.Instance.CurrencyMgr.FreeTokensAvailable() == 0)
				{
					Destroy(gameObject);
					return;
				}

				InstructionPanel.SetActive(true);
				InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Currency_1");

				// The hand fades out over 0.1s and is moved to the store while invisible. The
				// second tween, delayed by 0.1s, then fades it back in at the new spot.
				LeanTween.alpha(HandImage.rectTransform, 0, 0.1f).setOnComplete(
					() => {
						TutorialManager.SetPointerTransform(HandImage, rtStore);
						TutorialManager.PulsePointer(HandImage.gameObject, new Vector3(1.5f, 1.5f, 1), Vector3.one, 0.6f);
					});
				LeanTween.alpha(HandImage.rectTransform, 1, 0.1f).setDelay(0.1f);

				m_LastAction = action;
				break;

			case TutorialAction.CLICK_STORE:
				InstructionText.text = string.Empty;
				InstructionPanel.SetActive(false);
				HandImage.gameObject.SetActive(false);
				break;

			case TutorialAction.COLLECT_KEYS:

				m_LastAction = action;

				LeanTween.alpha(HandImage.rectTransform, 0, 0.1f);
				Globals.Instance.TutorialMgr.OnTutorialComplete();

				Destroy(gameObject);

				break;

			case TutorialAction.CLOSE_STORE:
				LeanTween.alpha(HandImage.rectTransform, 0, 0.1f);
				break;

			case TutorialAction.CLICK_GO:
				InstructionPanel.SetActive(false);
				LeanTween.cancel(HandImage.gameObject);
				HandImage.gameObject.SetActive(false);
				InstructionText.text = string.Empty;
				break;
		}
	}

	public override void OnLoad()
	{

	}

	public override void OnExit()
	{
		Destroy(gameObject);
	}
}
