/*
 * Drives the in-level HUD and keeps it in step with the global managers. Start subscribes to
 * play-state, pause, key billing, recording, timer and block-placement events, sets which buttons
 * start visible or enabled, and OnDestroy removes every one of those subscriptions. A play-state
 * change reshapes the panel: building re-enables placement, travelling shows the go prompt,
 * completion opens the victory screen after a second, defeat opens the reset screen after three
 * seconds, and menu destroys the panel. Button handlers spend tokens before shuffling slots or
 * adding time, and open the store, pause and reset screens under the parent Canvas. Repeating
 * invokes poll free tokens, flash the store button and shake unlock reminders.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GamePanelDriver : MonoBehaviour
{
    /// <summary>
    /// Canvas on the parent object, found in Start; the advert, victory, store, pause and reset
    /// prefabs are all parented to it, so Start must run before those handlers.
    /// </summary>
    private Canvas m_Canvas;

    public Button ShuffleButton;
    public Button StoreButton;
    public Button TravelButton;
    public Button ResetButton;
    /// <summary>
    /// Shown only while the time manager reports AddTimeEnabled, refreshed on each time-change
    /// event.
    /// </summary>
    public GameObject AddTimeButton;
    /// <summary>
    /// Hidden when the store or pause screen opens or the level ends; shown again on resume and on
    /// entering BUILDING or TRAVELLING.
    /// </summary>
    public GameObject KeyInlay;
    public GameObject SlotPanel;

    public Sprite goSprite;
    public Sprite stopSprite;

    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI PromptText;
    public TextMeshProUGUI TimeAdditionText;

    public GameObject VictoryPrefab;
    public GameObject LevelSelectPrefab;
    public GameObject StorePrefab;
    public GameObject PausePrefab;
    public GameObject AdvertPrefab;
    public GameObject ResetPrefab;

    public GameObject NotificationImage;
    public TextMeshProUGUI NotificationText;

    /// <summary>
    /// Recomputed every frame in Update; OnStateChange reuses the last computed value when entering
    /// BUILDING.
    /// </summary>
    private bool m_ShuffleEnabled;

    private bool m_audioEnabled = true;
    private AudioSource m_audioSource;

    public Image RecordingImage;
    public Sprite RecordingOn;
    public Sprite RecordingPaused;

    public Image StoreButtonImage;
    public Sprite StoreSprite1;
    public Sprite StoreSprite2;

    /// <summary>
    /// Number of sprite swaps in the running store flash; non-zero means a flash is in progress, so
    /// OnKeySpend will not start another. Reset to 0 when the flash ends or a purchase succeeds.
    /// </summary>
    private int m_StoreFlashCount;

    private int m_Multiplier = -1;
    /// <summary>
    /// Last free-token count written to the badge; starting at -1 makes the first
    /// UpdateNotification write it for any non-negative count.
    /// </summary>
    private int m_FreeTokens = -1;

    // Start is called before the first frame update
    void Start()
    {
        // The panel must be a direct child of the object holding the Canvas.
        m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();

        // Each subscription here is removed in OnDestroy; keep both lists matched so a destroyed
        // panel stops receiving events.
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;
        Globals.Instance.StateMgr.OnPauseChange += OnPauseChange;
        Globals.Instance.BillingMgr.OnKeySpendAttempt += OnKeySpend;
        Globals.Instance.BillingMgr.OnKeyPurchaseAttempt += OnKeyPurhcase;
        Everyplay.RecordingStarted += OnRecordingStart;
        Everyplay.RecordingStopped += OnRecordingStop;

        Globals.Instance.TimeMgr.OnTimeChange += OnTimeActiveChanged;

        BlockFactory.Instance.OnPlacementEnd += OnBlockPlaced;

        ShuffleButton.gameObject.SetActive(Globals.Instance.ConfigMgr.ShuffleAvailable());

        // The go button starts enabled only if blocks are already placed; OnBlockPlaced keeps it
        // in sync afterwards.
        CanvasGameDriver.SetButtonEnabled(TravelButton.gameObject, Globals.Instance.BlockMgr.BlocksPlaced());

        // The store is hidden during the HOW_TO_PLAY tutorial; OnStateChange reapplies the same
        // rule for BUILDING and TRAVELLING.
        StoreButton.gameObject.SetActive(Globals.Instance.TutorialMgr.ActiveTutorial != TutorialType.HOW_TO_PLAY);

        Globals.Instance.BlockMgr.SetSlotMode(SlotMode.PLACE);

        if (Globals.Instance.AdvertMgr.IsEnabled())
        {
            GameObject Advert = Instantiate(AdvertPrefab, m_Canvas.transform.position, Quaternion.identity);
            Advert.transform.SetParent(m_Canvas.transform, false);

            // SetParent with worldPositionStays false keeps the spawn position as a local offset,
            // so the world position is set again to centre the advert on the canvas.
            Advert.transform.position = m_Canvas.transform.position;
        }

        // AddTimeAmount is in seconds: 90 gives minutes 1 and seconds 30, shown as "+1:30"; 65
        // gives "+1:05" because seconds below 10 get a leading zero.
        int minutes = Mathf.FloorToInt(Globals.Instance.ConfigMgr.AddTimeAmount / 60f);
        int seconds = Globals.Instance.ConfigMgr.AddTimeAmount % 60;

        TimeAdditionText.text = "+" + minutes.ToString() + ":" + (seconds < 10 ? "0" : "") + seconds.ToString();


        // The unlock prompt runs only when the list of blocks unlocked for the current chapter and
        // level is empty.
        if (Globals.Instance.TutorialMgr.BlockUnlockedForLevel(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel, false).Count == 0)
        {
            OnInitialPrompt();
        }

        // Polls the free-token count every second starting at once; cancelled in OnDestroy.
        InvokeRepeating("UpdateNotification", 0f, 1.0f);
    }

    private void OnDestroy()
    {
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
        Globals.Instance.StateMgr.OnPauseChange -= OnPauseChange;
        Globals.Instance.BillingMgr.OnKeySpendAttempt -= OnKeySpend;
        Globals.Instance.BillingMgr.OnKeyPurchaseAttempt -= OnKeyPurhcase;
        Everyplay.RecordingStarted -= OnRecordingStart;
        Everyplay.RecordingStopped -= OnRecordingStop;

        Globals.Instance.TimeMgr.OnTimeChange -= OnTimeActiveChanged;
        BlockFactory.Instance.OnPlacementEnd -= OnBlockPlaced;

        // Leaving the panel always clears pause so the state manager is not left paused.
        Globals.Instance.StateMgr.SetPaused(false);

        CancelInvoke("UpdateNotification");
    }

    // Update is called once per frame
    void Update()
    {
        // Shuffle is allowed only while building, when config offers shuffle, no block has been
        // placed yet and the bronze slot tier is OPEN.
        m_ShuffleEnabled = Globals.Instance.StateMgr.State == PlayState.BUILDING && Globals.Instance.ConfigMgr.ShuffleAvailable() && !Globals.Instance.BlockMgr.BlocksPlaced()
            && Globals.Instance.BlockMgr.GetSlotState(SlotTier.BRONZE) == SlotState.OPEN;

        // The button is touched only when its interactable flag disagrees, so the enable call is
        // not repeated every frame.
        if(ShuffleButton.interactable != m_ShuffleEnabled)
        {
            CanvasGameDriver.SetButtonEnabled(ShuffleButton.gameObject, m_ShuffleEnabled);
        }
    }

    void UpdateNotification()
    {
        int freebies = Globals.Instance.CurrencyMgr.FreeTokensAvailable();

        // The badge changes only when the count changes; a count of 0 hides both the image and the
        // number.
        if (freebies != m_FreeTokens)
        {
            NotificationText.text = freebies.ToString();
            NotificationImage.SetActive(freebies > 0);
            NotificationText.gameObject.SetActive(freebies > 0);
        }

        m_FreeTokens = freebies;
    }

    // Update the panel for the new play state
    void OnStateChange(PlayState prevState, PlayState nextState)
    {
        // The travel button is visible only in BUILDING; every other state hides it.
        TravelButton.gameObject.SetActive(nextState == PlayState.BUILDING);

        switch (nextState)
        {
            case PlayState.BUILDING:

                Globals.Instance.BlockMgr.SetSlotMode(SlotMode.PLACE);
            
                // This uses the value from the latest Update, which the next frame's Update
                // corrects if the new state changes it.
                CanvasGameDriver.SetButtonEnabled(ShuffleButton.gameObject, m_ShuffleEnabled);
                CanvasGameDriver.SetButtonEnabled(TravelButton.gameObject, Globals.Instance.BlockMgr.BlocksPlaced());

                ResetButton.gameObject.SetActive(true);
                KeyInlay.SetActive(true);

                StoreButton.gameObject.SetActive(Globals.Instance.TutorialMgr.ActiveTutorial != TutorialType.HOW_TO_PLAY);

                break;

            case PlayState.TRAVELLING:

                CanvasGameDriver.SetButtonEnabled(ShuffleButton.gameObject, false);

                ResetButton.gameObject.SetActive(true);
                KeyInlay.SetActive(true);

                OnTravelPrompt();

                StoreButton.gameObject.SetActive(Globals.Instance.TutorialMgr.ActiveTutorial != TutorialType.HOW_TO_PLAY);

                break;

            case PlayState.COMPLETION:

                ResetButton.gameObject.SetActive(false);
                KeyInlay.SetActive(false);

                StoreButton.gameObject.SetActive(false);

                OnVictory();
        
                break;

            case PlayState.DEFEAT:

                ResetButton.gameObject.SetActive(false);
                KeyInlay.SetActive(false);

                StoreButton.gameObject.SetActive(false);

                // The reset screen opens 3 seconds after defeat; the delayed call is tied to this
                // gameObject.
                LeanTween.delayedCall(gameObject, 3f, OnResetOpen);

                break;

            case PlayState.MENU:

                // Destroying the panel runs OnDestroy, which unsubscribes and unpauses.
                Destroy(gameObject);

                break;

            default:
                break;
        }
    }

    void OnVictory()
    {
        // The victory screen appears 1 second after completion, centred on the canvas like the
        // advert.
        LeanTween.delayedCall(1f, () =>
        {
            GameObject Victory = Instantiate(VictoryPrefab, m_Canvas.transform.position, Quaternion.identity);
            Victory.transform.SetParent(m_Canvas.transform, false);

            Victory.transform.position = m_Canvas.transform.position;
        });
    }


    void OnPauseChange(bool isPaused)
    {
        // The tap sound plays on both pause and resume.
        Globals.Instance.SoundEffects.TapButton();

        // KeyInlay and the slots come back only on resume; the screens that pause or cover the game
        // hide them.
        if(!isPaused)
        {
            KeyInlay.SetActive(true);
            SetSlotsEnabled(true);
        }

        // The recording indicator's sprite mirrors the pause state.
        RecordingImage.sprite = isPaused ? RecordingPaused : RecordingOn;
    }

    // Move from building to travelling
    public void OnGo()
    {
        // Outside BUILDING nothing happens, so repeated taps start travel and the timer only once.
        if (Globals.Instance.StateMgr.State == PlayState.BUILDING)
        {
            Globals.Instance.StateMgr.SetState(PlayState.TRAVELLING);
            Globals.Instance.StateMgr.SetPaused(false);

            Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.CLICK_GO);

            Globals.Instance.TimeMgr.StartTimer();
        }
    }

    public void OnStartLevel()
    {
        SlotPanel.SetActive(true);
        TravelButton.gameObject.SetActive(true);

        ResetButton.gameObject.SetActive(true);
    }

    public void OnResetLevel()
    {
        Globals.Instance.BlockMgr.ResetBlocks();

        // During travel, the blocks are reset and travel is started again through BUILDING and OnGo;
        // in other states only the blocks are reset.
        if(Globals.Instance.StateMgr.State == PlayState.TRAVELLING)
        {
            Globals.Instance.StateMgr.SetState(PlayState.BUILDING);
            OnGo();
        }
    }

    void EnableAudio()
    {
        m_audioEnabled = true;
    }

    // Move to the Level Select
    public void OnMenu()
    {
        Globals.Instance.SoundEffects.TapButton();

        // The parent CanvasGameDriver's Transition receives this panel, the level select prefab
        // and the callback; setting MENU in the callback also destroys this panel through
        // OnStateChange.
        GetComponentInParent<CanvasGameDriver>().Transition(gameObject, LevelSelectPrefab, () =>
        {
            Globals.Instance.StateMgr.SetState(PlayState.MENU);

            // Clear out the chapter
            Globals.Instance.ProgressMgr.UnloadCurrentLevel();
            // After unloading, the level index returns to 0 and the new-stars count is cleared.
            Globals.Instance.ProgressMgr.CurrentLevel = 0;
            Globals.Instance.ProgressMgr.NewStarsLastLevel = 0;
        });
    }

    // Open the store
    public void OnStoreOpen()
    {
        // Unlike the advert and victory screens, the store is not re-centred; with
        // worldPositionStays false it keeps the prefab's local layout.
        GameObject storeObject = Instantiate(StorePrefab);
        storeObject.transform.SetParent(m_Canvas.transform, false);
        KeyInlay.SetActive(false);

        Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.CLICK_STORE);

        Globals.Instance.AnalyticsMgr.ChangeScreen("STORE");
        Globals.Instance.AnalyticsMgr.OpenStore(Globals.Instance.CurrencyMgr.FreeTokensAvailable(),
            Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
    }

    // Open the pause menu
    public void OnPauseOpen()
    {
        // The KeyInlay and slot panel hidden here come back through OnPauseChange when the game
        // resumes.
        Globals.Instance.StateMgr.SetPaused(true);

        GameObject pauseObject = Instantiate(PausePrefab);
        pauseObject.transform.SetParent(m_Canvas.transform, false);
        KeyInlay.SetActive(false);
        SlotPanel.SetActive(false);

        Globals.Instance.AnalyticsMgr.ChangeScreen("PAUSE");
    }

    public void OnResetOpen()
    {
        GameObject resetObject = Instantiate(ResetPrefab);
        resetObject.transform.SetParent(m_Canvas.transform, false);
    }

    public void OnShuffle()
    {
        // Once any block is placed the shuffle is refused even if the button is still enabled, and
        // no tokens are spent.
        if(Globals.Instance.BlockMgr.BlocksPlaced())
        {
            return;
        }

        int price = Globals.Instance.ConfigMgr.CostForAction(ActionType.SHUFFLE);

        // When the spend fails the handler returns before the tutorial, sound, slot refresh and
        // analytics steps.
        if (!Globals.Instance.CurrencyMgr.TrySpendTokens(price))
        {
            return;
        }

        Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.SHUFFLE_CLICK);

        Globals.Instance.SoundEffects.UnlockSlot();

        Globals.Instance.BlockMgr.RefreshSlots();

        Globals.Instance.AnalyticsMgr.SpendTokens(price, ActionType.SHUFFLE);
    }

    public void OnKeySpend(bool Success)
    {
        // A flash starts only after a failed key spend and only when no flash is already running.
        if (m_StoreFlashCount > 0 || Success)
        {
            return;
        }

        // Four swaps per second; FlashStoreButton stops itself after 10 swaps, about 2.5 seconds.
        InvokeRepeating("FlashStoreButton", 0f, 1f / 4f);
    }

    public void OnKeyPurhcase(bool Success)
    {
        if (Success)
        {
            // A successful purchase stops any flash and leaves the button on StoreSprite2.
            StoreButtonImage.sprite = StoreSprite2;
            m_StoreFlashCount = 0;

            CancelInvoke("FlashStoreButton");
        }
    }

    void FlashStoreButton()
    {
        // Even counts show StoreSprite1 and odd counts StoreSprite2, so counts 0 to 9 give ten
        // alternating frames ending on StoreSprite2.
        StoreButtonImage.sprite = m_StoreFlashCount % 2 == 0 ? StoreSprite1 : StoreSprite2;
        m_StoreFlashCount++;

        // After the tenth call the count is 10, which passes the check, so the count resets and
        // the repeat is cancelled.
        if (m_StoreFlashCount > 9)
        {
            m_StoreFlashCount = 0;
            CancelInvoke("FlashStoreButton");
        }
    }

    public void SetSlotsEnabled(bool enabled)
    {
        SlotPanel.SetActive(enabled);
    }

    /// <summary>
    /// Searches bronze, then silver, then gold slot buttons and returns the RectTransform of the
    /// first whose slot holds the requested block type; returns false with a null transform when
    /// the panel has no SlotPanelDriver or no slot matches.
    /// </summary>
    public bool GetSlotTransform(BlockType type, out RectTransform trans)
    {
        SlotPanelDriver Panel = SlotPanel.GetComponent<SlotPanelDriver>();

        if (Panel == null)
        {
            trans = null;
            return false;
        }

        foreach (GameObject button in Panel.BronzePanel.SlotButtons)
        {
            // Each button's SlotButtonDriver ID indexes BlockMgr.Slots.
            if (Globals.Instance.BlockMgr.Slots[button.GetComponent<SlotButtonDriver>().ID].Type == type)
            {
                trans = button.GetComponent<RectTransform>();
                return true;
            }
        }

        foreach (GameObject button in Panel.SilverPanel.SlotButtons)
        {
            if (Globals.Instance.BlockMgr.Slots[button.GetComponent<SlotButtonDriver>().ID].Type == type)
            {
                trans = button.GetComponent<RectTransform>();
                return true;
            }
        }

        foreach (GameObject button in Panel.GoldPanel.SlotButtons)
        {
            if (Globals.Instance.BlockMgr.Slots[button.GetComponent<SlotButtonDriver>().ID].Type == type)
            {
                trans = button.GetComponent<RectTransform>();
                return true;
            }
        }

        trans = null;
        return false;
    }

    public void DisableGoButton()
    {
        CanvasGameDriver.SetButtonEnabled(TravelButton.gameObject, false);
    }

    // For debugging
    public void DEBUGAddCurrency()
    {
        Globals.Instance.CurrencyMgr.ReplenishLives();
        Globals.Instance.CurrencyMgr.AddTokens(30);
    }

    public void OnBuildPrompt()
    {
        // The unlock reminder is cancelled before the tutorial check, so it stops even during
        // HOW_TO_PLAY.
        CancelInvoke("InitialNotification");

        if (Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY)
        {
            return;
        }

        // Earlier prompt tweens are cancelled so the new fades do not overlap them.
        LeanTween.cancel(PromptText.gameObject);
        PromptText.text = I2.Loc.LocalizationManager.GetTermTranslation("Prompt_Build");

        // Fade in over 0.05 s and scale to 1.2 over 0.1 s, then fade out over 0.3 s after a 1.4 s
        // delay, so the prompt is gone about 1.7 s after the call.
        LeanTween.value(PromptText.gameObject, (float f) => { PromptText.alpha = f; }, 0f, 1f, 1f / 20f);
        LeanTween.scale(PromptText.gameObject.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 1f/10f);

        LeanTween.value(PromptText.gameObject, (float f) => { PromptText.alpha = f; }, 1f, 0f, 3f / 10f).setDelay(1.4f);
    }

    public void OnTravelPrompt()
    {
        CancelInvoke("InitialNotification");

        if (Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY)
        {
            return;
        }

        LeanTween.cancel(PromptText.gameObject);
        // Same sequence and timing as OnBuildPrompt, with the go text.
        PromptText.text = I2.Loc.LocalizationManager.GetTermTranslation("Prompt_Go");

        LeanTween.value(PromptText.gameObject, (float f) => { PromptText.alpha = f; }, 0f, 1f, 1f / 20f);
        LeanTween.scale(PromptText.gameObject.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 1f / 10f);

        LeanTween.value(PromptText.gameObject, (float f) => { PromptText.alpha = f; }, 1f, 0f, 3f / 10f).setDelay(1.4f);
    }


    public void OnInitialPrompt()
    {
        // The unlock prompt runs only with no tutorial active or during the gold and silver slots
        // tutorial.
        if (Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.NONE || Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.GOLD_SILVER_SLOTS)
        {
            LeanTween.delayedCall(PromptText.gameObject, 1f, () =>
            {
                // After a 1 s delay the prompt grows from zero scale with a bounce over 0.5 s,
                // fades in over 0.1 s and fades out over 0.5 s starting 4 s later.
                PromptText.transform.localScale = new Vector3(0f, 0f, 1f);
                PromptText.text = I2.Loc.LocalizationManager.GetTermTranslation("Prompt_Unlock");

                LeanTween.scale(PromptText.gameObject, Vector3.one, 1f/2f).setEase(LeanTweenType.easeOutBounce);

                LeanTween.value(PromptText.gameObject, (float f) => { PromptText.alpha = f; }, 0f, 1f, 1f / 10f);
                LeanTween.value(PromptText.gameObject, (float f) => { PromptText.alpha = f; }, 1f, 0f, 1f / 2f).setDelay(4f);

                // Reminders begin 2 s after the prompt appears and repeat every 4 s until
                // InitialNotification finds no AVAILABLE tier or a build or go prompt cancels
                // them.
                InvokeRepeating("InitialNotification", 2f, 4f);
            });
        }
    }

    void InitialNotification()
    {
        // Tier panels are checked in hierarchy order, and only the first AVAILABLE tier is acted
        // on each tick.
        TierPanelDriver [] tierPanels = SlotPanel.GetComponentsInChildren<TierPanelDriver>();

        foreach (TierPanelDriver tierPanel in tierPanels)
        {
            // For an AVAILABLE tier, the lock button shakes if unlock tokens cover that tier's
            // unlock cost, otherwise the store button shakes if it is showing; either way the tick
            // ends and reminders continue.
            if (Globals.Instance.BlockMgr.GetSlotState(tierPanel.Tier) == SlotState.AVAILABLE)
            {
                // Can unlock
                if (Globals.Instance.CurrencyMgr.UnlockTokens >= Globals.Instance.ConfigMgr.CostForAction(ActionType.UNLOCK, tierPanel.Tier))
                {
                    tierPanel.LockButton.GetComponent<ButtonAnimator>().Shake();
                }
                else if(StoreButton.gameObject.activeInHierarchy)
                {
                    StoreButton.GetComponentInChildren<ButtonAnimator>().Shake();
                }
                return;
            }
        }

        // Reached only when no tier is AVAILABLE, which ends the reminders.
        CancelInvoke("InitialNotification");
    }

    void OnTimeActiveChanged()
    {
        AddTimeButton.SetActive(Globals.Instance.TimeMgr.AddTimeEnabled);
    }

    public void OnAddTime()
    {
        // When adding time is not enabled, the fail sound plays and no tokens are spent.
        if(!Globals.Instance.TimeMgr.AddTimeEnabled)
        {
            Globals.Instance.SoundEffects.TapButtonFail();
            return;
        }

        // The cost is looked up for all tiers; on success the same AddTimeAmount shown in
        // TimeAdditionText is added.
        int price = Globals.Instance.ConfigMgr.CostForAction(ActionType.ADD_TIME, SlotTier.ALL);

        if (!Globals.Instance.CurrencyMgr.TrySpendTokens(price))
        {
            Globals.Instance.SoundEffects.TapButtonFail();
            return;
        }

        Globals.Instance.TimeMgr.AddTime(Globals.Instance.ConfigMgr.AddTimeAmount);

        Globals.Instance.AnalyticsMgr.SpendTokens(price, ActionType.ADD_TIME);
    }

    public void NotifyTravel()
    {
        Debug.Log("Notifying of travel button");

        TravelButton.GetComponent<ButtonAnimator>().Notify();
        // Notifies at once, then schedules a repeating 4 s delayed notify tied to the button
        // object, set to repeat 10 times.
        LeanTween.delayedCall(TravelButton.gameObject, 4f, () => { TravelButton.GetComponent<ButtonAnimator>().Notify(); }).setRepeat(10);
    }

    public void NotifyShuffle()
    {
        ShuffleButton.GetComponent<ButtonAnimator>().Notify();
        // Same pattern as NotifyTravel, with 3 repeats.
        LeanTween.delayedCall(ShuffleButton.gameObject, 4f, () => { ShuffleButton.GetComponent<ButtonAnimator>().Notify(); }).setRepeat(3);
    }

    void OnBlockPlaced(GameObject shellObject)
    {
        // The go button is refreshed only while building, so placements in other states leave it
        // alone.
        if ((Globals.Instance.StateMgr.State == PlayState.BUILDING) && TravelButton != null)
        {
            CanvasGameDriver.SetButtonEnabled(TravelButton.gameObject, Globals.Instance.BlockMgr.BlocksPlaced());
        }
    }

    void OnRecordingStart()
    {
        RecordingImage.gameObject.SetActive(true);
    }

    void OnRecordingStop()
    {
        RecordingImage.gameObject.SetActive(false);
    }
}
