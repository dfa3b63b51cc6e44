/*
 * Drives the first tutorial level as a fixed sequence of steps: START_LEVEL, UNLOCK_SLOT,
 * PLACE_BLOCK, CLICK_GO, then JUMP. OnAction acts on a step only when it directly follows the last
 * one accepted, and m_LastAction holds that shared state. CLICK_GO is the exception, since it
 * toggles the instruction panel before its check. Each step changes the localized instruction text
 * and moves, pulses or hides the pointer hand. After the unlock, a delayed PlaceBlock tweens a
 * crate onto the scene's tutorial hand and only then unlocks the block factory.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class BasicTutorialDriver : ITutorialPanel
{
	public TextMeshProUGUI InstructionText = null;
	public GameObject InstructionPanel = null;
    public Image CharacterImage = null;
	public Image HandImage = null;

	/// <summary>
	/// These are pointer targets set in the inspector. The hand first points at rtUnlock and then
	/// at rtGo after the block is placed, while rtPlaceStart and rtPlaceEnd are the two ends of
	/// MoveHand.
	/// </summary>
	public RectTransform rtUnlock = null;
	public RectTransform rtSelect = null;
	public RectTransform rtPlaceStart = null;
	public RectTransform rtPlaceEnd = null;
	public RectTransform rtGo = null;
	public RectTransform rtJump = null;

	/// <summary>
	/// the thing that the player has to drag, tweened along with the cursor
	/// </summary>
	GameObject m_TutorialHand;
	/// <summary>
	/// This is the last step OnAction accepted, and each gated case compares against it.
	/// COMPLETE_LEVEL and LEVEL_RESET never change it.
	/// </summary>
	TutorialAction m_LastAction;

	public override void OnAction(TutorialAction action)
	{
		switch (action)
        {
		case (TutorialAction.START_LEVEL):
                InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Basic_1");
                Invoke("ChangeInitialText", 3);
                
                LeanTween.alpha(CharacterImage.rectTransform, 1, 0.1f);
                // The character stays visible for about 8.6 s. Only this fade-out's completion
                // switches to the second text and brings the hand onto the unlock slot.
                LeanTween.alpha(CharacterImage.rectTransform, 0, 0.1f).setDelay(8.6f)
                .setOnComplete(() => {
                        InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Basic_2");
                        TutorialManager.SetPointerTransform(HandImage, rtUnlock);
                        LeanTween.alpha(HandImage.rectTransform, 1, 0.1f);
                        TutorialManager.PulsePointer(HandImage.gameObject, new Vector3(1.5f, 1.5f, 1.0f), Vector3.one, 0.6f);
                });

			m_LastAction = action;
			// The player cannot place blocks during the scripted steps; PlaceBlock unlocks the
			// factory once its crate lands.
			BlockFactory.Instance.Locked = true;
			// This may find nothing, so PLACE_BLOCK and CLICK_GO check for null before using it.
			m_TutorialHand = GameObject.Find("tutorialHand");
			break;
		case (TutorialAction.UNLOCK_SLOT):
			if (m_LastAction != TutorialAction.START_LEVEL) {return;}
			// Cancelling the character's tweens stops the pending delayed fade, whose callback
			// would otherwise overwrite this text and show the hand again.
			LeanTween.cancel(CharacterImage.gameObject);
			LeanTween.cancel(HandImage.gameObject);
			CharacterImage.gameObject.SetActive(false);

			InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Basic_3");
			LeanTween.alpha(HandImage.rectTransform, 0, 0.1f);

			// After 3 s, PlaceBlock shows the placement with a crate.
			LeanTween.delayedCall(3, PlaceBlock);
			m_LastAction = action;
			break;
		case (TutorialAction.PLACE_BLOCK):
			if (m_LastAction != TutorialAction.UNLOCK_SLOT) {return;}
				
			if (m_TutorialHand != null)
			{LeanTween.alpha(m_TutorialHand, 0, 0.2f);}

			LeanTween.cancel(HandImage.gameObject);

            TutorialManager.SetPointerTransform(HandImage, rtGo);
            LeanTween.alpha(HandImage.rectTransform, 1, 0.1f)
                .setDelay(0.1f);
            
            // The negative x scale mirrors the hand while it pulses, with x going from -1.5 to -1.
            TutorialManager.PulsePointer(HandImage.gameObject, new Vector3(-1.5f, 1.5f, 1.0f), new Vector3(-1.0f, 1.0f, 1.0f), 0.6f);

			m_LastAction = action;
			break;
		case (TutorialAction.CLICK_GO):
			// This runs before the order check, so every Go click sets the panel: it is hidden
			// right after JUMP and shown in every other case.
			InstructionPanel.SetActive(m_LastAction != TutorialAction.JUMP);

			if (m_LastAction != TutorialAction.PLACE_BLOCK) {return;}
			InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Basic_6");

			LeanTween.cancel(HandImage.gameObject);
			HandImage.gameObject.SetActive(false);
			m_LastAction = action;

			if (m_TutorialHand != null)
			{m_TutorialHand.SetActive(false);}
			break;
		case (TutorialAction.JUMP):
			if (m_LastAction != TutorialAction.CLICK_GO) {return;}
			InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Basic_7");
			HandImage.gameObject.SetActive(false);

			m_LastAction = action;
			break;
		case (TutorialAction.COMPLETE_LEVEL):
			// Destroying the object triggers OnDestroy, which cancels the remaining tweens.
			Destroy(gameObject);
			break;
		case (TutorialAction.LEVEL_RESET):
			// m_LastAction is kept, so after a reset the sequence resumes from the same step.
			InstructionPanel.SetActive(false);
			break;
		}
	}

	public override void OnLoad()
	{
	}

	public override void OnExit()
	{
	}

	void OnDestroy()
	{
		LeanTween.cancel(InstructionText.gameObject);
		LeanTween.cancel(HandImage.gameObject);
	}

	void ChangeInitialText()
	{
	}

	/// <summary>
	/// This interpolates the anchors and rotation between the two placement targets: t = 0 gives
	/// rtPlaceStart, t = 1 gives rtPlaceEnd, and t = 0.5 gives the midpoint.
	/// </summary>
	void MoveHand(float t)
	{
		HandImage.rectTransform.anchorMin = Vector2.Lerp(rtPlaceStart.anchorMin, rtPlaceEnd.anchorMin, t);
		HandImage.rectTransform.anchorMax = Vector2.Lerp(rtPlaceStart.anchorMax, rtPlaceEnd.anchorMax, t);
		HandImage.rectTransform.rotation = Quaternion.Lerp(rtPlaceStart.rotation, rtPlaceEnd.rotation, t);
	}

	void PlaceBlock()
	{
		GameObject gameUi = GameObject.FindGameObjectWithTag("GameUI");
		RectTransform crateTransform;

		// Without a GameUI object or a crate slot nothing is spawned, and the factory stays
		// locked.
		if (gameUi != null 
			&& gameUi.GetComponent<GamePanelDriver>().GetSlotTransform(BlockType.CRATE, out crateTransform))
		{
			// The crate starts 90% of the way from the hand to the slot. For a hand at x = 0 and a
			// slot at x = 10, the start is (0 + 90) / 10 = 9.
			Vector3 targetPosition = (m_TutorialHand.transform.position + crateTransform.position * 9.0f) / 10.0f;
			// CreateShell takes a screen point, so the world point is projected through the main
			// camera first.
			Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, targetPosition);
			GameObject box = BlockFactory.Instance.CreateShell(screenPos, Globals.Instance.BlockMgr.BlockTemplates[BlockType.CRATE], BlockType.CRATE);

			// The crate joins the world, the fifth text shows and the factory unlocks only after
			// the 2 s slide ends.
			LeanTween.move(box, m_TutorialHand.transform.position, 2.0f).setEase(LeanTweenType.easeInOutCubic)
				.setOnComplete(() => {

					BlockFactory.Instance.OnAddToWorld();
					InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Basic_5");
					BlockFactory.Instance.Locked = false;
				});
		}
	}
}
