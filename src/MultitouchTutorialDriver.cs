/*
 * Teaches two-finger block placement while the game is in the BUILDING state, hiding itself in
 * every other state. LateUpdate samples Input.touchCount each frame, so OnMove can tell whether
 * two or more fingers are down while a block is placed after CREATE_BLOCK. The first multi-touch
 * move swaps the text and animates the left hand, and lifting back to one finger shows a reminder.
 * Once no fingers remain, completion is reported and the object is destroyed five seconds later.
 * An UNLOCK_SLOT that directly follows CREATE_BLOCK also completes it.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultitouchTutorialDriver : ITutorialPanel
{
	public TextMeshProUGUI InstructionText;
	public Image LeftHandImage;
	public Image RightHandImage;

	private int m_TouchCount;
	private bool m_UsedMultitouch;
	private bool m_Complete;
	private TutorialAction m_LastAction;

	private void Start()
	{
		// These subscriptions pair with the unsubscribes in OnDestroy, so the global managers stop
		// calling into the panel once it is destroyed.
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;
		Globals.Instance.InputMgr.OnMove += OnMove;
	}

	private void OnDestroy()
	{
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
		Globals.Instance.InputMgr.OnMove -= OnMove;
	}

	public override void OnAction(TutorialAction action)
	{
		switch(action)
		{
			case TutorialAction.UNLOCK_SLOT:
				if(m_LastAction == TutorialAction.CREATE_BLOCK)
				{
					Globals.Instance.TutorialMgr.OnTutorialComplete();
					Destroy(gameObject);
					break;
				}
				break;
		}
		// This is recorded after the switch, so the UNLOCK_SLOT check above compares against the
		// previous action.
		m_LastAction = action;
	}

	public override void OnLoad()
	{
		InstructionText.text = LocalizationManager.GetTermTranslation("Tutorial_Multitouch");

		LeanTween.value(InstructionText.gameObject, SetTextAlpha, 0, 1, 0.2f);

		LeftHandImage.gameObject.SetActive(false);
		RightHandImage.gameObject.SetActive(false);
	}

	public override void OnExit()
	{
	}

	private void OnStateChange(PlayState prevState, PlayState nextState)
	{
		// Deactivating the object also stops LateUpdate, so touch counting and the completion
		// check pause outside BUILDING.
		gameObject.SetActive(nextState == PlayState.BUILDING);
	}

	public void OnMove(Vector3 WorldDelta, Vector2 ScreenDelta, float RelativeDelta)
	{
		if(!BlockFactory.Instance.IsPlacing())
			return;

		// m_TouchCount comes from the last LateUpdate, so it reflects the previous frame's finger
		// count.
		if(m_LastAction == TutorialAction.CREATE_BLOCK && m_TouchCount > 1 && !m_UsedMultitouch)
		{
			m_UsedMultitouch = true;
			InstructionText.text = "Great! Now remove the second finger - You can move the block around and place it as normal";

			LeanTween.value(InstructionText.gameObject, SetTextAlpha, 0, 1, 0.2f);

			LeanTween.alpha(RightHandImage.rectTransform, 0, 0.2f);
			// Moves the left hand over one second along a four-point path offset from its current
			// position.
			LeanTween.move(
				LeftHandImage.gameObject,
				new Vector3[] {
					LeftHandImage.transform.position,
					LeftHandImage.transform.position + new Vector3(-2, 0, 0),
					LeftHandImage.transform.position + new Vector3(0, 3, 0),
					LeftHandImage.transform.position + new Vector3(-2, 3, 0),
				},
				1	
			);
		}
		else if(m_TouchCount == 1 && m_UsedMultitouch)
		{
			InstructionText.text = "Remember, you can use this any time to help get the blocks into those hard-to-reach places";

			LeanTween.value(InstructionText.gameObject, SetTextAlpha, 0, 1, 0.2f);

			LeftHandImage.gameObject.SetActive(false);
			RightHandImage.gameObject.SetActive(false);
			// Unsubscribing here prevents any further reminder text. Removing the handler again in
			// OnDestroy has no effect once it is detached.
			Globals.Instance.InputMgr.OnMove -= OnMove;
		}
	}

	private void LateUpdate()
	{
		m_TouchCount = Input.touchCount;
		// m_Complete ensures completion is reported once, since the object stays alive for five
		// more seconds before the delayed destroy.
		if(m_TouchCount == 0 && m_UsedMultitouch && !m_Complete)
		{
			m_Complete = true;
			Globals.Instance.TutorialMgr.OnTutorialComplete();
			LeanTween.delayedCall(5, () => { Destroy(gameObject); });

			LeftHandImage.gameObject.SetActive(false);
			RightHandImage.gameObject.SetActive(false);
		}
	}

	private void Update()
	{

	}

	private void SetTextAlpha(float alpha)
	{
		InstructionText.alpha = alpha;
	}
}
