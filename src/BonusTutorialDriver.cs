/*
 * When a slot is unlocked, shows the ticket tutorial text, marks the tutorial complete at once,
 * and destroys this panel 8 s later through OnExit.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class BonusTutorialDriver : ITutorialPanel
{
	public TextMeshProUGUI InstructionText = null;

	public override void OnAction(TutorialAction action)
	{
		switch (action)
		{
		case(TutorialAction.UNLOCK_SLOT):
			InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Ticket");
			Invoke("OnExit", 8.0f);
			Globals.Instance.TutorialMgr.OnTutorialComplete();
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
