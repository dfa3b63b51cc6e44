/*
 * Shows a retry hint with a hand pointer when CLICK_GO arrives and reports completion right away.
 * After six seconds it fades the hand out and destroys the panel.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResetTutorialDriver : ITutorialPanel
{
	public TextMeshProUGUI InstructionText;
	public Image HandImage;

	public override void OnAction(TutorialAction action)
	{
		switch(action)
		{
			case TutorialAction.CLICK_GO:
				InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Ticket");
				InstructionText.text = "Is your tower a little too wonky? Just click the 'Retry' button to try again";
				HandImage.gameObject.SetActive(true);
				LeanTween.alpha(HandImage.rectTransform, 1, 0.1f);
				Globals.Instance.TutorialMgr.OnTutorialComplete();
				// The 6s delay keeps the hint visible before the fade, and destruction waits until
				// that fade completes.
				LeanTween.alpha(HandImage.rectTransform, 0, 0.1f).setDelay(6).setOnComplete(() => Destroy(gameObject));
				break;
		}
	}

	public override void OnLoad()
	{
		HandImage.gameObject.SetActive(false);
	}

	public override void OnExit()
	{
		Destroy(gameObject);
	}
}
