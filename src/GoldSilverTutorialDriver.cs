/*
 * Runs a timed slot-unlock sequence after an UNLOCK_SLOT action. One second later the silver slots
 * unlock, and a second after that the gold slots unlock with a localized instruction and a pulsing
 * hand. Eight seconds later it asks the game panel to prompt a build, reports completion and
 * destroys itself. Invoke chains these steps by method name, so the strings must match the method
 * names.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GoldSilverTutorialDriver : ITutorialPanel
{
	public TextMeshProUGUI InstructionText;
	public GameObject InstructionPanel;
	public Image HandImage;

	private bool m_ReadyToClose;

	public override void OnAction(TutorialAction action)
	{
		if(m_ReadyToClose)
		{
			Globals.Instance.TutorialMgr.OnTutorialComplete();
			OnExit();
		}

		switch(action)
		{
			case TutorialAction.UNLOCK_SLOT:
				LeanTween.cancel(HandImage.gameObject);
				Invoke("UnlockSilver", 1);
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

	private void UnlockSilver()
	{
		Globals.Instance.BlockMgr.UnlockSlots(SlotTier.SILVER);

		Invoke("UnlockGold", 1);
	}

	private void UnlockGold()
	{
		InstructionPanel.SetActive(true);
		Globals.Instance.BlockMgr.UnlockSlots(SlotTier.GOLD);
		InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Slots");
		HandImage.gameObject.SetActive(true);

		LeanTween.alpha(HandImage.rectTransform, 1, 0.1f).setOnComplete(
			() => {
				TutorialManager.PulsePointer(HandImage.gameObject, new Vector3(1.5f, 1.5f, 1), Vector3.one, 0.6f);
			});

		// The total timeline from UNLOCK_SLOT is 1s to silver, 2s to gold and 10s to completion.
		Invoke("SetComplete", 8);
	}

	private void SetComplete()
	{
		GameObject goGameUI = GameObject.FindGameObjectWithTag("GameUI");
		GamePanelDriver drGamePanel = goGameUI.GetComponent<GamePanelDriver>();
		if(drGamePanel != null)
		{
			drGamePanel.OnBuildPrompt();
		}

		Globals.Instance.TutorialMgr.OnTutorialComplete();
		OnExit();
	}
}
