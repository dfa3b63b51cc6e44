/*
 * Drives the level-select panel for the current chapter. It builds one button per level, tints the
 * background by chapter scenery and shows the chapter's star progress. When a level has just been
 * played, Start animates the progress bar from the pre-level star count to the current one, and
 * may play a padlock unlock sequence for the next chapter. Selecting an unlocked level either
 * opens the life shop or transitions to the game UI and loads that level. Horizontal drags are
 * tracked by subscribing to the input manager's raw move event on pointer down and unsubscribing
 * on up, exit, destroy, or once a swipe changes chapter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using TMPro;

public class LevelPanelDriver : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler
{
#pragma warning disable 0649

	private Canvas m_Canvas;

    public GameObject GameUIPrefab;
	public GameObject ChapterScreenPrefab;
    public RectTransform rectPanel;
	public GridLayoutGroup layout;
    public Button buttonTemplate;
	public Image ProgressBar;
	public ParticleSystem ProgressParticles;
    public RectTransform rectTarget;
    public RectTransform rectPadlock;
    public RectTransform rectMask;
	public TextMeshProUGUI unlockText;
	public TextMeshProUGUI headerText;
	public TextMeshProUGUI ProgressText;
	public Sprite UnlockSprite;
	public GameObject LifeInlay;

	/// <summary>
	/// Screen-space drag accumulated since the last pointer down; compared against 20% of the
	/// screen width to decide on a chapter change.
	/// </summary>
	private Vector2 m_SwipeDistance = Vector2.zero;
	/// <summary>
	/// Set once a chapter change starts so that further presses and swipes on this panel do
	/// nothing; it is never cleared here because the panel is replaced by a new instance, which
	/// starts with it false.
	/// </summary>
	private bool m_IgnoreContact = false;

	/// <summary>
	/// Screen position of the pointer, advanced by each move delta; only the debug line reads it.
	/// </summary>
	Vector2 m_ContactPoint = Vector2.zero;

#pragma warning restore 0649

	void Awake()
	{
		// Lives are initialised and the life inlay shown only once a downloaded config exists;
		// otherwise the inlay keeps its current active state.
		if(Globals.Instance.ConfigMgr.HasDownloadedConfig())
		{
			Globals.Instance.CurrencyMgr.InitLives();
			LifeInlay.SetActive(true);
		}
	}

    void Start()
    {
        m_Canvas = GetComponentInParent<Canvas>();

		Image background = GetComponent<Image>();

		// A scenery type not listed here leaves the Image colour unchanged.
		switch (Globals.Instance.ProgressMgr.GetTypeForChapter(Globals.Instance.ProgressMgr.CurrentChapter))
		{
			case SceneryType.STANDARD:
				background.color = new Color(0.5f, 1f, 0.4f);
				break;
			case SceneryType.FIRE:
				background.color = new Color(1f, 0.4f, 0.4f);
				break;
			case SceneryType.ICE:
				background.color = new Color(0.5f, 0.9f, 1);
				break;
			case SceneryType.CANDY:
				background.color = new Color(1f, 0.5f, 1f);
				break;
			case SceneryType.RETRO:
				background.color = new Color(1f, 0.5f, 0f);
				break;
		}

		// Shows stars earned out of the chapter maximum; for example, 7 stars in a chapter of 10
		// levels at 3 stars per level reads "7/30".
		ProgressText.text = Globals.Instance.ProgressMgr.GetChapterStarsObtained(Globals.Instance.ProgressMgr.CurrentChapter).ToString() + "/" + (Globals.Instance.ProgressMgr.LevelsInChapter(Globals.Instance.ProgressMgr.CurrentChapter) * ProgressManager.StarsPerLevel(Globals.Instance.ProgressMgr.CurrentChapter)).ToString();

		//controls the size of the level grid elements
		layout.spacing = new Vector2(rectPanel.rect.width / 20, rectPanel.rect.height / 6);
		// Fits a 5 by 2 grid into the panel by subtracting six horizontal gaps and three vertical
		// gaps first. For a 1000 by 600 panel, spacing is 50 by 100 and each cell is (1000 - 300)
		// / 5 = 140 wide and (600 - 300) / 2 = 150 high.
		layout.cellSize = new Vector2((rectPanel.rect.width - layout.spacing.x * 6) / 5, (rectPanel.rect.height - layout.spacing.y * 3) / 2);

        for (int i = 0; i < Globals.Instance.ProgressMgr.LevelsInChapter(Globals.Instance.ProgressMgr.CurrentChapter); ++i)
        {
            Button levelButton = Instantiate(buttonTemplate);
            levelButton.transform.SetParent(rectPanel.gameObject.transform, false);
			// Copied on each iteration so that every listener lambda captures its own level number
			// rather than the shared loop variable.
			int level = i+1;

			// Any state other than LOCKED makes the button selectable. The click is routed through
			// ButtonAnimator's TargetEvent, so a button without that component gets no handler.
			if(Globals.Instance.ProgressMgr.GetStateForLevel(level, Globals.Instance.ProgressMgr.CurrentChapter) != ProgressState.LOCKED)
			{
				ButtonAnimator animator = levelButton.GetComponent<ButtonAnimator>();
				if(animator != null)
				{
					animator.TargetEvent.AddListener(() => SelectLevel(level));
				}
			}
			else
			{
				levelButton.interactable = false;
				levelButton.GetComponent<Image>().color = Color.gray;
			}

			LevelButtonDriver driver = levelButton.GetComponent<LevelButtonDriver>();
			if(driver != null)
			{
				// Level numbers passed to the button are 1-based, matching the numbers used by
				// SelectLevel.
				driver.Init(i + 1, true);
			}
        }

		headerText.text = LocalizationManager.GetTermTranslation("Chapter", false, 0) + " " + Globals.Instance.ProgressMgr.CurrentChapter.ToString();

		Globals.Instance.AnalyticsMgr.ChangeScreen("level_select");

		RectTransform progressTransform = ProgressBar.GetComponent<RectTransform>();

		// -1 means no later chapter is still locked by stars. It fails the targetStars > 0 test
		// below, which hides the target marker.
		int targetStars = -1;
		int unlockStars = 0;
		// Counts two stars per level; this value scales both the target marker and the progress
		// bar.
		int maxChapterStars = Globals.Instance.ProgressMgr.LevelsInChapter(Globals.Instance.ProgressMgr.CurrentChapter) * 2;
		for (int i = Globals.Instance.ProgressMgr.CurrentChapter + 1; i <= Globals.Instance.ProgressMgr.TotalChapters; ++i)
		{
			ChapterDefinition definition;
			Globals.Instance.ProgressMgr.GetChapterDefinition(i, out definition);
			// Finds the first later chapter whose star requirement was still unmet before the last
			// level's stars were added. Example: 20 lifetime stars with 3 new gives 17, so a
			// chapter needing 25 qualifies; unlockStars = 25 and targetStars = 25 + 3 - 20 = 8.
			if (definition.StarsNeeded > Globals.Instance.ProgressMgr.LifetimeStars - Globals.Instance.ProgressMgr.NewStarsLastLevel)
			{
				unlockStars = definition.StarsNeeded;
				targetStars = unlockStars + Globals.Instance.ProgressMgr.NewStarsLastLevel - Globals.Instance.ProgressMgr.LifetimeStars;
				break;
			}
		}

		//if we have earnt safe amt of stars but not reached unlock amt yet, then calculate percentage achieved
		if (Globals.Instance.ProgressMgr.GetChapterStarsObtained() - Globals.Instance.ProgressMgr.NewStarsLastLevel < maxChapterStars &&
			targetStars > 0 && targetStars <= (maxChapterStars + Globals.Instance.ProgressMgr.NewStarsLastLevel) - Globals.Instance.ProgressMgr.GetChapterStarsObtained())
		{
			// Reached when the chapter was not already full before the last level and its
			// remaining stars could still cover targetStars. The marker sits where the chapter
			// count would reach the unlock value: with unlockStars 25, 10 chapter stars, 20
			// lifetime stars and a maximum of 20, percent is 15 / 20 = 0.75, so the marker is 75%
			// along the mask width.
			float percent = (float)(unlockStars + Globals.Instance.ProgressMgr.GetChapterStarsObtained() - Globals.Instance.ProgressMgr.LifetimeStars) / (float)maxChapterStars;

			rectTarget.anchoredPosition = new Vector2((rectMask.rect.width * percent),0f);
            rectTarget.gameObject.SetActive(true);
            
			if (unlockStars <= Globals.Instance.ProgressMgr.LifetimeStars)
			{
				// Plays the unlock sequence only when the last level crossed the threshold: the
				// threshold is reached now but was not reached before that level's new stars.
				if (unlockStars > Globals.Instance.ProgressMgr.LifetimeStars - Globals.Instance.ProgressMgr.NewStarsLastLevel)
				{
					//animates chapter unlocked text in
					unlockText.gameObject.SetActive(true);
					// Timeline: the padlock grows to double size at 2 s, the text pops in from
					// zero scale at 2.5 s, the padlock sprite swaps and its particles play at 5.2
					// s, and the padlock shrinks back at 6.2 s.
					unlockText.gameObject.GetComponent<RectTransform>().localScale = Vector3.zero;
					LeanTween.scale(unlockText.gameObject.GetComponent<RectTransform>(), Vector3.one, 1.5f).setEase(LeanTweenType.easeOutElastic).setDelay(2.5f);
					LeanTween.scale(rectPadlock, new Vector3(2f, 2f, 1f), 0.6f).setEase(LeanTweenType.easeOutElastic).setDelay(2f);
					LeanTween.delayedCall(5.2f, () => 
					{
                        rectPadlock.GetComponent<Image>().sprite = UnlockSprite;
						ParticleSystem particles = rectPadlock.GetComponentInChildren<ParticleSystem>();
						if (particles != null)
						{
							particles.Play();
						}
					});
					LeanTween.scale(rectPadlock, Vector3.one, 0.6f).setDelay(6.2f);
				}
			}
        }
        else
        {
            // Hidden when this chapter offers no reachable star target.
            rectTarget.gameObject.SetActive(false);
        }

		//prepares chapter progress bar
		
		float percentage = 0f;

		percentage = (float)(Globals.Instance.ProgressMgr.GetChapterStarsObtained(Globals.Instance.ProgressMgr.CurrentChapter)) / (float)maxChapterStars;
		
		// No animation when no level was just played or it earned no new stars; the bar is set
		// straight to the current fraction.
		if(Globals.Instance.ProgressMgr.CurrentLevel == 0 || Globals.Instance.ProgressMgr.NewStarsLastLevel == 0)
		{
			ProgressBar.fillAmount = percentage;
		}
		else
		{
			float smallPercentage = 0f;
			// Fraction before the last level's stars. The bar starts here and tweens to the
			// current fraction over 2 s after a 0.2 s delay.
			smallPercentage = (float)(Globals.Instance.ProgressMgr.GetChapterStarsObtained(Globals.Instance.ProgressMgr.CurrentChapter) - Globals.Instance.ProgressMgr.NewStarsLastLevel) / (float)maxChapterStars;

			ProgressBar.fillAmount = smallPercentage;
			
			LeanTween.value(ProgressBar.gameObject, (float f) => 
			{ProgressBar.fillAmount = f;}, smallPercentage, percentage, 2.0f).setDelay(0.2f).setEase(LeanTweenType.easeInOutCubic);
			
			// The particles start at the bar's pre-level end and move with the same delay,
			// duration and easing as the fill, so they follow its edge. They stop 0.2 s after
			// arriving.
			ProgressParticles.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(progressTransform.rect.width*smallPercentage + 0.1f, 0f);
			ProgressParticles.Play();

			LeanTween.moveX(ProgressParticles.gameObject.GetComponent<RectTransform>(), progressTransform.rect.width*percentage + 0.1f, 2f).setDelay(0.2f).setOnComplete(()=>

			{
				LeanTween.delayedCall(0.2f, () => {ProgressParticles.Stop();});
			}).setEase(LeanTweenType.easeInOutCubic);
		}
	}
	void OnDestroy()
	{
		// Removes the drag handler in case the panel is destroyed mid-drag, so that the input
		// manager does not call back into a destroyed panel.
		Globals.Instance.InputMgr.OnRawMove -= OnPointerMove;
	}
	//retrieves and fetches necessary level data 
	public void SelectLevel(int level)
	{
		// With no lives, the life shop opens instead, except for a level whose tutorial is
		// HOW_TO_PLAY. The retry callback calls SelectLevel again, so lives are checked again
		// after the shop closes.
		if(Globals.Instance.CurrencyMgr.Lives == 0 && 
			Globals.Instance.TutorialMgr.GetTutorialForLevel(Globals.Instance.ProgressMgr.CurrentChapter, level) != TutorialType.HOW_TO_PLAY)
		{
			OpenLifeShop(()=>{SelectLevel(level);});
		}
		else
		{
			GetComponentInParent<CanvasGameDriver>().Transition(gameObject, GameUIPrefab,
				() =>
				{
					// The level is set and loaded inside the transition callback, not before the
					// transition starts.
					Globals.Instance.ProgressMgr.CurrentLevel = level;
					Globals.Instance.ProgressMgr.LoadCurrentLevel();
				});
		}
    }
	public void OnLifeShopClick()
	{
		OpenLifeShop(null);
	}
	private void OpenLifeShop(System.Action callback)
	{
		// The shop opens only if one of the two life products is valid. Otherwise nothing opens
		// and the callback never runs.
		if(Globals.Instance.CurrencyMgr.IsValidProduct(ProductType.REPLENISH_LIVES, 0) ||
			Globals.Instance.CurrencyMgr.IsValidProduct(ProductType.INCREASE_LIFE_CAP, 0))
		{
			CanvasGameDriver driver = GetComponentInParent<CanvasGameDriver>();
			if(driver != null)
			{
				driver.OpenLifeShop(callback);
			}
		}
	}
	//returns to the chapter screen and resets the current level progress when back button is pressed
	public void OnBack()
    {
		GetComponentInParent<CanvasGameDriver>().SwitchPanel(gameObject, ChapterScreenPrefab, () =>
		{
			Globals.Instance.ProgressMgr.CurrentLevel = 0;
			Globals.Instance.ProgressMgr.NewStarsLastLevel = 0;
		});
	}

	void OnNextChapter()
	{
		//prepares next chapter prefab
		if(Globals.Instance.ProgressMgr.GetStateForChapter(Globals.Instance.ProgressMgr.CurrentChapter + 1) == ProgressState.LOCKED || m_IgnoreContact)
		{
			return;
		}
		// Blocked when the next chapter is locked or a change is already under way. The flag stops
		// repeated swipes from advancing more than once while this panel is wiped away.
		m_IgnoreContact = true;
		Globals.Instance.ProgressMgr.CurrentChapter++;
        Globals.Instance.ProgressMgr.CurrentLevel = 0;
        // Resetting CurrentLevel to 0 makes the new panel's Start skip the progress bar animation.
        GetComponentInParent<CanvasGameDriver>().Wipe(gameObject, Resources.Load<GameObject>("Prefabs/PanelPrefabs/Menu/pnlLevel"), true);

    }

    void OnPrevChapter()
	{
		// Chapter 1 is the lower bound, so there is no previous chapter to wipe to.
		if(Globals.Instance.ProgressMgr.CurrentChapter == 1 || m_IgnoreContact)
		{
			return;
		}
		m_IgnoreContact = true;
		Globals.Instance.ProgressMgr.CurrentChapter--;
        Globals.Instance.ProgressMgr.CurrentLevel = 0;
		GetComponentInParent<CanvasGameDriver>().Wipe(gameObject, Resources.Load<GameObject>("Prefabs/PanelPrefabs/Menu/pnlLevel"), false);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if(m_IgnoreContact)
		{
			return;
		}
		
		// Subscribes to raw move deltas only while a press on this panel is active; the move, up,
		// exit and destroy paths unsubscribe.
		Globals.Instance.InputMgr.OnRawMove += OnPointerMove;

		m_SwipeDistance = Vector2.zero;
		m_ContactPoint = eventData.position;
		
	}

	void OnPointerMove(Vector3 WorldDelta, Vector2 ScreenDelta, float RelativeDelta)
	{
		m_SwipeDistance += ScreenDelta;
        
		// A drag past 20% of the screen width changes chapter: leftward (negative x) goes to the
		// next chapter and rightward to the previous one. On a screen 1080 pixels wide the
		// threshold is 216 pixels. The handler unsubscribes right after, so one press makes at
		// most one chapter change attempt.
		if(m_SwipeDistance.x < -Screen.width*0.2f)
		{
			OnNextChapter();
			Globals.Instance.InputMgr.OnRawMove -= OnPointerMove;
		}
		else if(m_SwipeDistance.x > Screen.width*0.2f)
		{
			OnPrevChapter();
			Globals.Instance.InputMgr.OnRawMove -= OnPointerMove;
		}
        // Debug.DrawLine output appears only in the editor and lasts two seconds.
        Debug.DrawLine(Camera.main.ScreenToWorldPoint(m_ContactPoint), Camera.main.ScreenToWorldPoint(m_ContactPoint + ScreenDelta), Color.red, 2f);

        m_ContactPoint += ScreenDelta;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
        //pointer up from player has released mouse button
		Globals.Instance.InputMgr.OnRawMove -= OnPointerMove;
	}


	public void OnPointerExit(PointerEventData eventData)
	{
        //player's mouse has left the level panel
		Globals.Instance.InputMgr.OnRawMove -= OnPointerMove;
	}

}
