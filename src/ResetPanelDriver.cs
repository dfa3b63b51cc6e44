/*
 * Runs the pause panel for a level, offering rewind, rebuild or quit. Start pauses the game and
 * chooses between a defeat animation that leads to the abandon panel and a retry or exit prompt.
 * Which prompt appears depends on whether a life is reserved. Rewind and rebuild pass through
 * CheckLivesAvailable, which can open the life shop with the same handler as its callback. They
 * then reset the level and finish in OnResetUsed, which unpauses, counts down, zooms the camera,
 * destroys the panel after 3 s and reserves a life again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class ResetPanelDriver : MonoBehaviour
{
	public GameObject RewindButton = null;		//used to clear the build area. Will return a puzzle to its original state
	public GameObject RebuildButton = null;		//used to clear the build area. Makes it go from the build attempt to the initial build
	public GameObject RespinButton = null;		//used to re-pick add-on blocks

	public TextMeshProUGUI LevelText = null;
	public TextMeshProUGUI ChapterText = null;
	public TextMeshProUGUI HeaderText = null;
	public TextMeshProUGUI CountdownText = null;

	//ux elements
	public GameObject InitialPanel = null;
	public GameObject InitialButtons = null;
	public GameObject LifeImage = null;

	public GameObject AbandonPanel = null;
	public GameObject AbandonCostWarning = null;
	public Image BackgroundImage = null;

	public RectTransform RewindIcon = null;
	public RectTransform RebuildIcon = null;

	public TextMeshProUGUI RewindInstruction = null;
	public TextMeshProUGUI RebuildInstruction = null;

	public GameObject StorePrefab = null;
	public GameObject LevelSelectPrefab = null;

	// Use this for initialization
	void Start()
	{
		// On defeat only the life icon shows; in every other state only the initial buttons show.
		LifeImage.SetActive(Globals.Instance.StateMgr.State == PlayState.DEFEAT);
		InitialButtons.SetActive(Globals.Instance.StateMgr.State != PlayState.DEFEAT);

		// The warning that abandoning costs a life appears only when a life is reserved and the
		// player was not defeated.
		AbandonCostWarning.SetActive(Globals.Instance.StateMgr.State != PlayState.DEFEAT
			&& Globals.Instance.CurrencyMgr.LifeReserved);

		if(Globals.Instance.StateMgr.State == PlayState.DEFEAT)
		{
			HeaderText.text = LocalizationManager.GetTermTranslation("Defeat_Message");
			// The icon fades from 1.35 s while it drops 80 units between 1.25 s and 1.75 s. One
			// second after the drop ends, at about 2.75 s, the abandon panel replaces the initial
			// one.
			LeanTween.alpha(LifeImage.GetComponent<RectTransform>(), 0, 0.4f).setDelay(1.35f);
			LeanTween.moveY(LifeImage.GetComponent<RectTransform>(), -80, 0.5f).setDelay(1.25f).setOnComplete(() =>
			{	
				LeanTween.delayedCall(1, ()=>
					{
						SwitchToAbandonPanel();
						LifeImage.SetActive(false);
					});
			});
		}
		else if (Globals.Instance.CurrencyMgr.LifeReserved)
		{
			HeaderText.text = LocalizationManager.GetTermTranslation("Reset_Retry") + "?";
		}
		else
		{
			HeaderText.text = LocalizationManager.GetTermTranslation("Reset_Exit") + "?";
		}

		LevelText.text = LocalizationManager.GetTermTranslation("Level") + " " + Globals.Instance.ProgressMgr.CurrentLevel.ToString();
		ChapterText.text = LocalizationManager.GetTermTranslation("Chapter") + " " + Globals.Instance.ProgressMgr.CurrentChapter.ToString();

		// The close, quit and reset paths each unpause the game again.
		Globals.Instance.StateMgr.SetPaused(true);
	}

	public void OnCloseClick()
	{
		// After a defeat this close is refused, so the player must leave through the abandon
		// panel.
		if (Globals.Instance.StateMgr.State == PlayState.DEFEAT)
		{return;}

		Destroy(gameObject);
		Globals.Instance.StateMgr.SetPaused(false);
	}

	public void OnQuitClick()
	{
		if (Everyplay.IsRecording())
		{Everyplay.StopRecording();}

		Globals.Instance.SoundEffects.TapButton();
		// Level teardown waits for the transition callback, but the reserved life is released and
		// the game unpaused straight away.
		GetComponentInParent<CanvasGameDriver>().Transition(gameObject, LevelSelectPrefab, ()=>
			{
				Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.EXIT_LEVEL);
				Globals.Instance.StateMgr.SetState(PlayState.MENU);
				Globals.Instance.ProgressMgr.UnloadCurrentLevel();
				Globals.Instance.ProgressMgr.CurrentLevel = 0;
				Globals.Instance.ProgressMgr.NewStarsLastLevel = 0;
			});

		Globals.Instance.CurrencyMgr.LifeReserved = false;
		Globals.Instance.StateMgr.SetPaused(false);


		Destroy(gameObject);
	}

	public void OnRewindClick()
	{
		// When lives are short, this handler is handed to the life shop as its callback and
		// nothing else happens here.
		if (!CheckLivesAvailable(1, OnRewindClick))
		{
			return;
		}

		Globals.Instance.SoundEffects.TapButton();

		Globals.Instance.StateMgr.SetState(PlayState.BUILDING);
		Globals.Instance.AnalyticsMgr.ResetLevel(
			Globals.Instance.ProgressMgr.CurrentChapter, 
			Globals.Instance.ProgressMgr.CurrentLevel, 
			"rewind");

		// Outside the how-to-play tutorial, a rewind made once the timer has run out calls
		// NotifyTravel on the game UI.
		if (Globals.Instance.TutorialMgr.ActiveTutorial != TutorialType.HOW_TO_PLAY
			&& Globals.Instance.TimeMgr.ActiveTimeRemaining <= 0)
		{
			GameObject gameUi = GameObject.FindGameObjectWithTag("GameUI");
			gameUi.GetComponent<GamePanelDriver>().NotifyTravel();
		}

		OnResetUsed();
	}

	public void OnRebuildClick()
	{
		if (!CheckLivesAvailable(1, OnRebuildClick))
		{
			return;
		}

		Globals.Instance.SoundEffects.TapButton();

		// During the how-to-play tutorial the timer keeps running; otherwise the building timer
		// restarts.
		if (Globals.Instance.TutorialMgr.ActiveTutorial != TutorialType.HOW_TO_PLAY)
		{
			Globals.Instance.TimeMgr.ResetTimer(PlayState.BUILDING);
		}

		Globals.Instance.StateMgr.SetState(PlayState.BUILDING);

		Globals.Instance.BlockMgr.ResetBlocks();

		// For the basic tutorial this hides its instruction panel without moving its step.
		Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.LEVEL_RESET);

		Globals.Instance.AnalyticsMgr.ResetLevel(
			Globals.Instance.ProgressMgr.CurrentChapter, 
			Globals.Instance.ProgressMgr.CurrentLevel, 
			"rebuild");

		OnResetUsed();
	}

	public void OnRespinClick()
	{
	}
	public void OnStoreClick()
	{
		Globals.Instance.CurrencyMgr.ReplenishLives();
	}
	#region Abandon Panel
	/// <summary>
	/// With a reserved life, abandoning spends that life and moves to the abandon panel instead of
	/// leaving. An attempt is logged only while the state is BUILDING. Without a reserved life,
	/// this acts as quit.
	/// </summary>
	public void OnAbandonClick()
	{
		//only needed here if the player has saved their life
		if (Globals.Instance.CurrencyMgr.LifeReserved)
		{
			Globals.Instance.CurrencyMgr.ConsumeLives(1);

			Globals.Instance.AnalyticsMgr.ConsumeLife(
				Globals.Instance.ProgressMgr.CurrentChapter, 
				Globals.Instance.ProgressMgr.CurrentLevel,
				"abandon");

			SwitchToAbandonPanel();

			if (Globals.Instance.StateMgr.State == PlayState.BUILDING)
			{
				Globals.Instance.AnalyticsMgr.LogAttempt(
					Globals.Instance.ProgressMgr.CurrentChapter, 
					Globals.Instance.ProgressMgr.CurrentLevel);
			}
		}
		else
		{
			OnQuitClick();
		}
	}

	/// <summary>
	/// Rewind is enabled only when the state is not BUILDING, and rebuild is always enabled. Both
	/// instructions start hidden, and ToggleInstructions first runs at 5 s and then every 10 s.
	/// </summary>
	private void SwitchToAbandonPanel()
	{
		Debug.Log("Switching to abandon panel");
		InitialPanel.SetActive(false);
		AbandonPanel.SetActive(true);
		CanvasGameDriver.SetButtonEnabled(RewindButton, Globals.Instance.StateMgr.State != PlayState.BUILDING);
		CanvasGameDriver.SetButtonEnabled(RebuildButton, true);
		RewindInstruction.alpha = 0;
		RebuildInstruction.alpha = 0;
		InvokeRepeating("ToggleInstructions", 5, 10);
	}

	/// <summary>
	/// Each run fades an icon out and its instruction in over 0.3 s, then reverses both 5 s later.
	/// With the 10 s repeat, each instruction is visible for about half of every cycle. The rewind
	/// pair animates only outside BUILDING, which matches its button state.
	/// </summary>
	private void ToggleInstructions()
	{
		LeanTween.alpha(RebuildIcon, 0, 0.3f);
		LeanTween.alpha(RebuildIcon, 1, 0.3f).setDelay(5);
		LeanTween.value(RebuildInstruction.gameObject, f => {RebuildInstruction.alpha = f;}, 0, 1, 0.3f);
		LeanTween.value(RebuildInstruction.gameObject, f => {RebuildInstruction.alpha = f;}, 1, 0, 0.3f).setDelay(5);

		if (Globals.Instance.StateMgr.State != PlayState.BUILDING)
		{
			LeanTween.alpha(RewindIcon, 0, 0.3f);
			LeanTween.alpha(RewindIcon, 1, 0.3f).setDelay(5);
			LeanTween.value(RewindInstruction.gameObject, f => {RewindInstruction.alpha= f;}, 0, 1, 0.3f);
			LeanTween.value(RewindInstruction.gameObject, f => {RewindInstruction.alpha = f;}, 1, 0, 0.3f).setDelay(5);
		}
	}
	#endregion

	/// <summary>
	/// The how-to-play tutorial ignores lives. Otherwise, with Lives 0 and amount 1, the life shop
	/// opens if a CanvasGameDriver parent exists, and false tells the caller to stop.
	/// </summary>
	private bool CheckLivesAvailable(int amount = 1, System.Action callback = null)
	{
		if(Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY)
		{
			return true;
		}

		//for when you do actually need the life		
		if(Globals.Instance.CurrencyMgr.Lives < amount)
		{
			CanvasGameDriver canvas = GetComponentInParent<CanvasGameDriver>();
			if (canvas != null)
			{
				canvas.OpenLifeShop(callback);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// This is the shared finish of rewind and rebuild.
	/// </summary>
	public void OnResetUsed()
	{
		if (Everyplay.IsRecording())
		{Everyplay.StopRecording();}


		Globals.Instance.TimeMgr.StopTimer();
		AbandonPanel.gameObject.SetActive(false);
		// An alpha of 0.33 lets the level show through during the countdown.
		BackgroundImage.color = new Color(1, 1, 1, 0.33f);
		CountdownText.text = LocalizationManager.GetTermTranslation("Ready") + "?";

		Globals.Instance.StateMgr.SetPaused(false);

		LeanTween.delayedCall(1.5f, () =>{
			// At 1.5 s the build prompt replaces "Ready?", or the text is cleared if building
			// isn't enabled.
			CountdownText.text = Globals.Instance.TimeMgr.BuildEnabled ? LocalizationManager.GetTermTranslation("Prompt_Build") : string.Empty;
		});

		LeanTween.delayedCall(3.0f, () =>{
			Destroy(gameObject);
		});

		// The zoom is skipped when no tagged main camera or CameraDriver exists.
		GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		if (mainCamera != null)
		{
			CameraDriver driver = mainCamera.GetComponent<CameraDriver>();
			if (driver != null)
			{
				driver.ZoomToSpawn(true);
			}
		}
		// A life is reserved after every reset, so the next panel shows the retry prompt and
		// abandoning costs a life.
		Globals.Instance.CurrencyMgr.LifeReserved = true;
	}
}
