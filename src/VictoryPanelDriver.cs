/*
 * Drives the level-complete panel. Start hides the buttons at zero scale and spins in star one,
 * then star two if two stars were earned, and then calls ProcessRewards. Outside the how-to-play
 * tutorial, UpdateTokens pops in the reward image and UpdateMultiplier counts the shown multiplier
 * up to the target. EnableCollection then offers either Collect plus Advert, or Continue wired to
 * OnCollect. A finished advert raises the target and resumes the count. OnCollect grants the
 * tokens, and EnableContinue swaps in a Continue button that leads to OnContinue's transition to
 * level select.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.Advertisements;

public class VictoryPanelDriver : MonoBehaviour
{
	//Button Variables
	private Canvas m_Canvas;
	public Button ContinueButton;
	public Button EveryplayButton;
	public Button CollectButton;
	public Button AdvertButton;
	public RectTransform EveryplayLocation;
	public GameObject LevelSelectPrefab;

	//Reward Panel
	public GameObject RewardPanel;
	public Image Star1Image;
	public Image Star2Image;
	public RectTransform RewardImage;
	public Sprite HeartSprite;
	public Sprite BananaSprite;

	//Reward Texts
	public TextMeshProUGUI HeaderText;
	public TextMeshProUGUI MultiplierText;
	public TextMeshProUGUI RewardText;
	public TextMeshProUGUI TotalTokensText;
	public ParticleSystem TotalTokenParticles;

	/// <summary>
	/// The reward is this value times m_TargetMultiplier.
	/// </summary>
	private int m_BaseGold;
	private int m_CurrentTotal;
	private int m_TargetMultiplier = 1;
	/// <summary>
	/// Starts at 0 and climbs by one per UpdateMultiplier cycle. For a target of 3 the panel shows
	/// x1, x2, x3 and then enables collection.
	/// </summary>
	private int m_CurrentMultiplier;
	/// <summary>
	/// Set only when a button's pop-in tween completes, so OnCollect does nothing until then.
	/// </summary>
	private bool m_CollectionEnabled;
	/// <summary>
	/// Set once the reward is granted, so a count-up that ends after it enables no collection again.
	/// </summary>
	private bool m_RewardCollected;

	private string[] m_PartialVictoryMessages = new string[] 
	{
		"Not bad!",
		"Nice one!",
		"Sweet!",
		"Good job!",
		"solid!",
		"tidy!",
		"Right on!",
		"Adequate!",
	};

	private string[] m_PerfectVictoryMessages = new string[] {
		"Awesome!",
		"Pogogogo!",
		"Booya!",
		"Tropical!",
		"Boom!",
		"Toastie!",
		"S-Rank!",
		"Wizard!"
	};

	//Animation
	private List<GameObject> m_ActiveCoins = new List<GameObject>(); //Coins currently on screen

	// Ad Panel Driver
	public bool m_AdvertAvailable = true;

	// Use this for initialization
	void Start () 
	{
		// This Canvas supplies the CanvasGameDriver that OnContinue uses for its transition.
		m_Canvas = this.transform.parent.gameObject.GetComponent<Canvas>();
		TotalTokensText.text = Globals.Instance.CurrencyMgr.UnlockTokens.ToString();

		m_BaseGold = Globals.Instance.ProgressMgr.GetBaseTokensForLevel();

		RewardPanel.SetActive(false);

		// A zero x/y scale makes each button invisible until it is tweened back to one.
		ContinueButton.interactable = false;
		ContinueButton.GetComponent<RectTransform>().localScale = new Vector3(0,0,1);

		CollectButton.interactable = false;
		CollectButton.GetComponent<RectTransform>().localScale = new Vector3(0,0,1);

		AdvertButton.interactable = false;
		AdvertButton.GetComponent<RectTransform>().localScale = new Vector3(0,0,1);

		//Star animation
		Star1Image.rectTransform.localScale = new Vector3(0,0,1);
		Star2Image.rectTransform.localScale = new Vector3(0,0,1);

		LeanTween.scale(Star1Image.rectTransform, Vector3.one, 1)
			.setEase(LeanTweenType.easeInCubic)
			.setDelay(0.5f);

		// Two full turns over one second, starting with the 0.5s delay of the scale tween above.
		LeanTween.rotateAround(Star1Image.rectTransform, Vector3.forward, 1 * 720, 1)
			.setDelay(0.5f)
			.setOnComplete(() => {
				Star1Image.GetComponentInChildren<ParticleSystem>().Play();
				
				// Both branches reach ProcessRewards after 0.7s; star two animates first only when
				// two stars were earned.
				if (Globals.Instance.ProgressMgr.StarsEarnedLastLevel == 2)
				{
				
					LeanTween.scale(Star2Image.rectTransform, Vector3.one, 1)
						.setEase(LeanTweenType.easeInCubic)
						.setDelay(0.5f);

					LeanTween.rotateAround(Star2Image.rectTransform, Vector3.forward, 1 * 720, 1)
						.setDelay(0.5f)
						.setOnComplete(() => {
							Star2Image.GetComponentInChildren<ParticleSystem>().Play();

							LeanTween.delayedCall(0.7f, ProcessRewards);
						});

				}
				else
				{
					LeanTween.delayedCall(0.7f, ProcessRewards);

				}
				
			});
		
		EveryplayButton.gameObject.SetActive(Everyplay.IsRecordingSupported());
		HeaderText.text = GetVictoryMessage();
	}

	void OnDestroy()
	{
		foreach (GameObject coin in m_ActiveCoins)
		{
			Destroy(coin);
		}

		// Cancels the repeating advert-button shake, which is keyed to that GameObject, so it
		// cannot fire after the panel is gone.
		LeanTween.cancel(AdvertButton.gameObject);
		m_ActiveCoins.Clear();

	}

	public void OnShare()
	{
		
		Globals.Instance.SoundEffects.TapButton();
		Globals.Instance.AnalyticsMgr.WatchedReplay(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);

		
		Everyplay.SetMetadata("chapter", Globals.Instance.ProgressMgr.CurrentChapter);
		Everyplay.SetMetadata("level", Globals.Instance.ProgressMgr.CurrentLevel);
		Everyplay.PlayLastRecording();
		
	}

	public void OnContinue()
	{
		// The lambda does the leave-level work: it tells the tutorial, returns to the menu,
		// unpauses, unloads the level and may open the rating prompt.
		m_Canvas.GetComponent<CanvasGameDriver>().Transition
		(
			gameObject, 
			LevelSelectPrefab,
			
			() =>
			{
				Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.EXIT_LEVEL);
				Globals.Instance.StateMgr.SetState(PlayState.MENU);
				Globals.Instance.StateMgr.SetPaused(false);
				Globals.Instance.ProgressMgr.UnloadCurrentLevel();
				
				LeanTween.cancel(TotalTokensText.gameObject);

				if (Globals.Instance.ConfigMgr.ShouldPromptRating())
				{
					CanvasGameDriver.Current.OpenRatingPrompt();
				}
			}
		);
	}

	private void ProcessRewards()
	{

		if (Everyplay.IsRecording())
		{
			// The face camera session is stopped before recording only when the stored preference
			// is 1.
			if (PlayerPrefs.GetInt("facecam_enabled", 0) == 1)
			{
				Everyplay.FaceCamStopSession();
			}

			Everyplay.StopRecording();
		}

		// The tutorial path skips the reward panel entirely and grants no tokens here.
		if (Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY)
		{
			ContinueButton.interactable = true;
			EnableContinue();
			return;
		}

		RewardPanel.SetActive(true);
		UpdateTokens();

	}
	
	private void UpdateTokens()
	{
		// The multiplier count starts only after this elastic pop completes.
		RewardImage.localScale = new Vector3(0,0,1);
		RewardImage.GetComponent<Image>().sprite = BananaSprite;
		
		LeanTween.alpha(RewardImage, 1, 0.1f);
		LeanTween.scale(RewardImage, Vector3.one, 0.4f).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
		{
			m_TargetMultiplier = Globals.Instance.ProgressMgr.GetMultiplier(true);

			RewardText.text = m_BaseGold.ToString();
			UpdateMultiplier();
		});
	}
	
	private void UpdateMultiplier()
	{
		// Equality ends the loop. Each step is chained from the completion of the last scale
		// tween, 1.4s delay plus 0.1s, so each step lasts 1.5s.
		if (m_TargetMultiplier == m_CurrentMultiplier)
		{
			RewardImage.GetComponentInChildren<ParticleSystem>().Play();
			EnableCollection();
			return;
		}
		else
		{
			m_CurrentMultiplier++;
			MultiplierText.text = "x"+m_CurrentMultiplier;
		}
		
		
		LeanTween.delayedCall(0.8f, () =>
		{
			// The reward text changes at 0.8s, in step with the reward image shake scheduled
			// below.
			RewardText.text = (m_BaseGold * m_CurrentMultiplier).ToString();
		});

		MultiplierText.gameObject.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 1);
		LeanTween.value(MultiplierText.gameObject, (f) => { MultiplierText.alpha = f; }, 0.0f, 1.0f, 0.05f);
		// Scales up to 7x and fades out from 0.6s, then collapses at 1.4s to start the next step.
		LeanTween.scale(MultiplierText.gameObject.GetComponent<RectTransform>(), new Vector3(7, 7, 1), 1.0f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.value(MultiplierText.gameObject, (f) => { MultiplierText.alpha = f; }, 1.0f, 0.0f, 0.3f).setDelay(0.6f);
		LeanTween.scale(MultiplierText.gameObject.GetComponent<RectTransform>(), new Vector3(0, 0, 1), 0.1f).setDelay(1.4f).setOnComplete(() => UpdateMultiplier());
		LeanTween.rotate(RewardImage, 5, 0.03f).setDelay(0.8f);
		LeanTween.rotate(RewardImage, -10, 0.03f).setDelay(0.83f);
		LeanTween.rotate(RewardImage, 10, 0.03f).setDelay(0.86f);
		LeanTween.rotate(RewardImage, -10, 0.03f).setDelay(0.89f);
		LeanTween.rotate(RewardImage, 5, 0.03f).setDelay(0.92f);
	}
	
	private void EnableCollection()
	{
		if (m_RewardCollected) { return; }

		// Only the first call shows buttons. Later calls, such as after a skipped advert or a
		// finished count-up, just make the buttons interactable again.
		if (!m_CollectionEnabled)
		{
			// Only show the advert button if we have an advert to show and are fetching tokens
			if (Globals.Instance.AdvertMgr.IsEnabled() && Globals.Instance.AdvertMgr.GetState(AdvertType.TOKEN) == AdvertState.AVAILABLE &&
				Globals.Instance.AdvertMgr.Location == AdvertLocation.COMPLETION)
			{
				CollectButton.gameObject.SetActive(true);
				CollectButton.GetComponent<RectTransform>().localScale = new Vector3(0,0,1);

				LeanTween.scale(CollectButton.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
				{
					CollectButton.interactable = true;
					m_CollectionEnabled = true;
				});

				AdvertButton.gameObject.SetActive(true);
				AdvertButton.GetComponent<RectTransform>().localScale = new Vector3(0,0,1);

				LeanTween.scale(AdvertButton.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
				{
					AdvertButton.interactable = true;

					AdvertButton.GetComponent<ButtonAnimator>().Shake();
					// Shakes once at once and then repeats four more times, 3s apart. Keying it to
					// the advert button's GameObject lets OnDestroy and AdvertCallback cancel it.
					LeanTween.delayedCall(AdvertButton.gameObject, 3f, AdvertButton.GetComponent<ButtonAnimator>().Shake).setRepeat(4);
				});
			}
			else // Just wait without the double up button
			{
				ContinueButton.gameObject.SetActive(true);
				// Here Continue acts as the collect button; EnableContinue later clears this
				// listener before it adds OnContinue.
				ContinueButton.GetComponent<ButtonAnimator>().TargetEvent.AddListener(() =>
				{
					this.OnCollect();
				});
				ContinueButton.GetComponent<RectTransform>().localScale = new Vector3(0,0,1);
				LeanTween.scale(ContinueButton.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
				                                                                                                                                   {
					ContinueButton.interactable = true;
					m_CollectionEnabled = true;
				});
			}
		}
		else
		{
			ContinueButton.interactable = true;
			CollectButton.interactable = true;
		}
	}

	public void ShowAdvert()
	{
		if (!m_AdvertAvailable) { return; }
		// Cleared before the advert is requested, so repeated taps cannot show a second advert.
		m_AdvertAvailable = false;
		Globals.Instance.AdvertMgr.ShowAdvert("afterLevel", this.AdvertCallback, AdvertType.TOKEN);
	}

	public void AdvertCallback(ShowResult result)
	{
		// stop advert animations
		LeanTween.cancel(AdvertButton.gameObject);
		ButtonAnimator animator = AdvertButton.GetComponentInChildren<ButtonAnimator>();

		if (animator != null)
		{
			animator.TargetEvent.RemoveAllListeners();
			animator.ClickEnabled = false;
		}

		// If we get the advert okay, we add some more money and process it
		if (result == ShowResult.Finished)
		{
			LeanTween.scale(AdvertButton.GetComponent<RectTransform>(), new Vector3(1, 0, 1), 0.4f).setOnComplete(() =>
			                                                                                                   {
				UpdateMultiplier();
			});
			// This runs before the 0.4s tween completes, so UpdateMultiplier sees the new target.
			// For example, a target of 3 with a config multiplier of 2 becomes 6, and the count
			// continues x4 to x6.
			m_TargetMultiplier *= Globals.Instance.ConfigMgr.AdvertMultiplier;
		}
		else // Otherwise, we just enable the collection
		{
			// A skipped or failed advert leaves the target unchanged.
			EnableCollection();
		}
	}
	
	public void EnableContinue()
	{
		// Animation to hide the collect button
		if (CollectButton.gameObject.activeInHierarchy)
		{
			LeanTween.scale(CollectButton.GetComponent<RectTransform>(), new Vector3(1, 0, 1), 0.4f);

			ButtonAnimator bonusAnimator = CollectButton.GetComponentInChildren<ButtonAnimator>();

			if (bonusAnimator != null)
			{
				bonusAnimator.TargetEvent.RemoveAllListeners();
				bonusAnimator.ClickEnabled = false;
			}
		}
		else
		{
			LeanTween.scale(ContinueButton.GetComponent<RectTransform>(), new Vector3(1, 0, 1), 0.4f);

			ButtonAnimator buttonAnimator = ContinueButton.GetComponentInChildren<ButtonAnimator>();

			if (buttonAnimator != null)
			{
				buttonAnimator.TargetEvent.RemoveAllListeners();
				buttonAnimator.ClickEnabled = false;
			}
		}

		LeanTween.delayedCall(0.4f, () =>
		{
			ContinueButton.GetComponentInChildren<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTermTranslation("Generic_Continue");
		                                  
			// Animate in the continue button
			LeanTween.scale(ContinueButton.GetComponent<RectTransform>(), Vector3.one, 0.4f).setOnComplete(() =>
			{
				ButtonAnimator buttonAnimator = ContinueButton.GetComponentInChildren<ButtonAnimator>();
				
				if (buttonAnimator != null)
				{
					// The button becomes clickable again only if it has a ButtonAnimator.
					buttonAnimator.TargetEvent.AddListener(() => this.OnContinue());
					buttonAnimator.ClickEnabled = true;
					ContinueButton.interactable = true;
				}
			});
		});
	}
	
	public void OnCollect()
	{
		// The guard allows only one grant; m_RewardCollected then stops EnableCollection from
		// offering collection again.
		if (!m_CollectionEnabled) { return; }
		m_CollectionEnabled = false;
		m_RewardCollected = true;

		AdvertButton.gameObject.SetActive(false);
		// Uses the target rather than the displayed multiplier. For example, base 10 with a target
		// of 6 grants 60 tokens.
		int reward = m_BaseGold * m_TargetMultiplier;
		Globals.Instance.CurrencyMgr.AddTokens(reward);
		
		TotalTokensText.text = Globals.Instance.CurrencyMgr.UnlockTokens.ToString();
		
		// Enlarges the total to 2.5x, jiggles it vertically over 0.3s, and restores its scale at
		// 0.35s.
		LeanTween.scale(TotalTokensText.GetComponent<RectTransform>(), new Vector3(2.5f, 2.5f, 1), 0.1f);
		LeanTween.moveY(TotalTokensText.GetComponent<RectTransform>(), 1, 0.05f);
		LeanTween.moveY(TotalTokensText.GetComponent<RectTransform>(), -2, 0.05f).setDelay(0.1f);
		LeanTween.moveY(TotalTokensText.GetComponent<RectTransform>(), 2, 0.05f).setDelay(0.15f);
		LeanTween.moveY(TotalTokensText.GetComponent<RectTransform>(), -2, 0.05f).setDelay(0.2f);
		LeanTween.moveY(TotalTokensText.GetComponent<RectTransform>(), 2, 0.05f).setDelay(0.25f);
		LeanTween.moveY(TotalTokensText.GetComponent<RectTransform>(), -1, 0.05f).setDelay(0.3f);
		
		LeanTween.scale(TotalTokensText.GetComponent<RectTransform>(), Vector3.one, 0.1f).setDelay(0.35f);
		TotalTokenParticles.Play();

		EnableContinue();

		// The share button slides to EveryplayLocation and is notified 0.5s after it lands.
		LeanTween.move(EveryplayButton.gameObject, EveryplayLocation.position, 0.8f).setEase(LeanTweenType.easeOutBounce).setOnComplete(() =>
		{
			LeanTween.delayedCall(0.5f, () =>
			{
				EveryplayButton.GetComponent<ButtonAnimator>().Notify();
			});
		});
	}

	private string GetVictoryMessage()
	{
		// Random.Range with integers excludes the maximum, so the suffix is 1 to 8. Two stars and
		// a roll of 5 give the term "Win_2_Star_5".
		return I2.Loc.LocalizationManager.GetTermTranslation("Win_" + Globals.Instance.ProgressMgr.StarsEarnedLastLevel.ToString() + "_Star_" + UnityEngine.Random.Range(1, 9).ToString());
	}
}
