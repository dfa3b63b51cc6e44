/*
 * Presents the blocks unlocked at the current chapter and level one at a time as animated
 * stickers. Start fetches the unlock list and shows the first entry. OnClose is accepted only
 * after the stamp appears; it fades the sticker, flies the icon to that block's slot, reports the
 * unlock and removes it from the list. A second later the next unlock is shown. When none remain,
 * the tutorial starts, the camera zooms to spawn, the initial prompt is called and the panel
 * destroys itself.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewBlockPanelDriver : MonoBehaviour
{
	public Image StickerImage;
	public Image StickerBorderImage;
	public Image IconImage;
	public Image StampImage;

	public TextMeshProUGUI NameText;
	public TextMeshProUGUI DescriptionText;
	public TextMeshProUGUI StampText;

	/// <summary>
	/// Set only by the delayed call in ShowNextUnlock and cleared on close, so closes during the
	/// 2.1s intro or the one-second transition are ignored.
	/// </summary>
	private bool m_CanClose;
	/// <summary>
	/// The unlock on screen is the one at index 0.
	/// </summary>
	private List<BlockDefinition> m_Unlocks;

	private int m_DescriptionLength;
	private string Description = "something something something. he's a giraffe, yeah? he's got a big neck. other text other text aaaaaaaaaaaaaaaaaaaaaaa";

	private void Start()
	{
		m_Unlocks = Globals.Instance.TutorialMgr.BlockUnlockedForLevel(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel, false);

		// With no unlocks nothing is shown and m_CanClose stays false, so OnClose returns before
		// touching the empty list.
		if(m_Unlocks.Count == 0)
			return;
		
		ShowNextUnlock();
	}

	private void Update()
	{
	}

	private void ShowNextUnlock()
	{
		// The icon's position, scale and colour and the stamp's alpha are reset here because the
		// previous close animation moved, shrank and faded them.
		TutorialManager.SetPointerTransform(IconImage, StickerImage.rectTransform);
		IconImage.rectTransform.localScale = Vector3.one;
		IconImage.transform.position = StickerImage.transform.position;
		IconImage.color = Color.white;
		IconImage.sprite = Globals.Instance.BlockMgr.BlockTemplates[m_Unlocks[0].Type].GetComponent<BlockDriver>().Icon;
		NameText.text = LocalizationManager.GetTermTranslation(Globals.Instance.BlockMgr.Definitions[m_Unlocks[0].Type].VisibleName);
		StampImage.gameObject.SetActive(false);
		StampImage.color = new Color(StampImage.color.r, StampImage.color.g, StampImage.color.b, 1f);

		StickerImage.color = Globals.Instance.ProgressMgr.StickerColourForLevel(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
		StickerBorderImage.color = Globals.Instance.BlockMgr.GetTierColourForBlock(m_Unlocks[0].Type);

		StickerImage.rectTransform.localScale = new Vector3(0, 0, 1);
		LeanTween.scale(StickerImage.rectTransform, Vector3.one, 1).setEase(LeanTweenType.easeOutBack);
		// 730 degrees is two full turns plus ten degrees, finishing in the same second as the
		// scale-up.
		LeanTween.rotateAround(StickerImage.rectTransform, Vector3.forward, 730, 1);
				

		// The 2.1s delay lets the 1s sticker intro finish before the stamp appears and closing is
		// allowed.
		LeanTween.delayedCall(2.1f, () => { StampImage.gameObject.SetActive(true); m_CanClose = true; });

		LeanTween.value(NameText.gameObject, SetTextAlpha, 0, 1, 1);
		DescriptionText.text = LocalizationManager.GetTermTranslation(Globals.Instance.BlockMgr.Definitions[m_Unlocks[0].Type].Description);
	}

	private void SetDescriptionText()
	{
		if(DescriptionText.text.Length == Description.Length)
		{
			CancelInvoke("SetDescriptionText");
			return;
		}

		DescriptionText.text = Description.Substring(0, m_DescriptionLength);
		m_DescriptionLength++;
	}

	public void OnClose()
	{
		if(!m_CanClose)
			return;
		
		m_CanClose = false;

		// The panel background fades only for the last unlock; otherwise it stays behind the next
		// sticker.
		if(m_Unlocks.Count == 1)
			LeanTween.alpha(GetComponent<Image>().rectTransform, 0, 1);
		
		LeanTween.alpha(StickerImage.rectTransform, 0, 1);
		LeanTween.alpha(StickerBorderImage.rectTransform, 0, 1);
		LeanTween.alpha(StampImage.rectTransform, 0, 1);

		LeanTween.value(NameText.gameObject, SetTextAlpha, 1, 0, 1);
				
		GameObject goGameUI = GameObject.FindGameObjectWithTag("GameUI");
		GamePanelDriver drGamePanel = null;
		// The delayed callback below captures drGamePanel. If no GameUI object or slot is found,
		// the icon is simply not flown or faded.
		if(goGameUI != null)
		{
			drGamePanel = goGameUI.GetComponent<GamePanelDriver>();
			RectTransform rt;
			if(drGamePanel != null && drGamePanel.GetSlotTransform(m_Unlocks[0].Type, out rt))
			{
				LeanTween.move(IconImage.gameObject, rt.position, 0.5f).setDelay(0.1f);
				LeanTween.alpha(IconImage.rectTransform, 0, 0.2f).setDelay(0.4f);
				LeanTween.scale(IconImage.rectTransform, rt.lossyScale, 0.4f).setDelay(0.2f);
			}
		}
		
		Globals.Instance.TutorialMgr.OnUnlockClosed(m_Unlocks[0].Type);

		// The entry is removed before the delayed callback, so its Count check sees only the
		// remaining unlocks. For example, with two unlocks the first close leaves one and shows
		// it, and the second close leaves zero and finishes.
		m_Unlocks.RemoveAt(0);

		LeanTween.delayedCall(1, () =>
			{
				if(m_Unlocks.Count > 0)
				{
					StampText.text = LocalizationManager.GetTermTranslation("Generic_Bonus_Unlocked");
					ShowNextUnlock();
				}
				else
				{
					Globals.Instance.TutorialMgr.OnTutorialStart();
					GameObject goCamera = GameObject.FindGameObjectWithTag("MainCamera");
					if(goCamera != null && goCamera.GetComponent<CameraDriver>() != null)
					{
						goCamera.GetComponent<CameraDriver>().ZoomToSpawn(false);
					}

					if(drGamePanel != null)
					{
						drGamePanel.OnInitialPrompt();
					}

					Destroy(gameObject);
				}
			});
	}

	private void SetTextAlpha(float alpha)
	{
		NameText.alpha = alpha;
		DescriptionText.alpha = alpha;
		StampText.alpha = alpha;
	}
}
