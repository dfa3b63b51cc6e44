using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Pause menu shown during a level: quit confirmation, settings, resume and a debug UI toggle.
/// </summary>
public class PausePanelDriver : MonoBehaviour
{
#pragma warning disable 0649

	private Canvas m_Canvas;

    public GameObject SettingsPrefab;
    public GameObject LevelSelectPrefab;
    public GameObject QuestionPanel;
	public Image ButtonImage;
	public Sprite GreenButton;
	public Sprite RedButton;
	public TextMeshProUGUI ChapterNumber;
	public TextMeshProUGUI LevelNumber;
	public GameObject SpeedPanel;
	public TextMeshProUGUI SpeedText;

#pragma warning restore 0649

	void Start()
	{
		m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();

		ChapterNumber.text = Globals.Instance.ProgressMgr.CurrentChapter.ToString();
		LevelNumber.text = Globals.Instance.ProgressMgr.CurrentLevel.ToString();
		// Shows the current time scale so the speed is visible in the speed panel.
		SpeedText.text = "Speed: " + Time.timeScale.ToString();
		SpeedPanel.SetActive(false);
    }

    //sets yes/no dialog to true so that player can decide whether to quit
    public void OnQuit()
    {
		Globals.Instance.SoundEffects.TapButton();

		QuestionPanel.SetActive(true);
    }

	//quits level and returns to playState to menu so main menu button becomes accessible again
	public void OnMenu()
    {
		// State changes run inside the transition callback, so the level is unloaded and progress
		// cleared as part of the panel switch.
		m_Canvas.GetComponent<CanvasGameDriver>().Transition(gameObject, LevelSelectPrefab, 
			() =>
			{
				Globals.Instance.StateMgr.SetState(PlayState.MENU);
				Globals.Instance.ProgressMgr.UnloadCurrentLevel();
				// Zeroing these makes the level picker skip its progress and unlock animations on
				// return.
				Globals.Instance.ProgressMgr.CurrentLevel = 0;
				Globals.Instance.ProgressMgr.NewStarsLastLevel = 0;
			});

		// Sent straight away, without waiting for the transition to finish.
		Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.EXIT_LEVEL);
    }

	public void OnCancel()
    {
		Globals.Instance.SoundEffects.TapButton();
		
		QuestionPanel.SetActive(false);
    }

    //brings relevant settings, sound adjusting up for player to refer to
    public void OnSettings()
    {
		m_Canvas.GetComponent<CanvasGameDriver>().SwitchPanel(gameObject, SettingsPrefab);
    }
	
	//closes player's pause menu and game resumes
	public void OnClose()
    {
		// Unpauses before the panel is destroyed so the game resumes.
		Globals.Instance.StateMgr.SetPaused(false);
		Destroy(this.gameObject);
    }

	public void ToggleMusic()
	{
	}

	public void ChangeGameSpeed(bool increment)
	{
    }

	public void ResetGameSpeed()
	{
	}

	public void ToggleDebugUI()
	{
		DebugBollocks.EnableGUI = !DebugBollocks.EnableGUI;
	}
}
