/*
 * Runs the title screen. On Start it records the screen, loads lives and tokens once a config has
 * been downloaded, sets the localization language and fills the rating prompt with text for the
 * platform. Play sends a player with no stars on chapter 1 level 1 straight into that level, and
 * sends everyone else to chapter selection. The screen also toggles music, opens settings under
 * the game canvas and offers debug resets of progress, tutorials, currency and rating state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class TitlePanelDriver : MonoBehaviour
{
	public GameObject ChapterPrefab = null;
    public GameObject GameUIPrefab = null;

	public GameObject SettingsPrefab = null;

    public Button ChapterButton = null;
    private Canvas m_Canvas;

	public Image SoundButtonImage = null;
	public Sprite SoundOnSprite = null;
	public Sprite SoundOffSprite = null;

    public GameObject ResetButton = null;
    public GameObject EventButton;

    private Vector3 baseScale = Vector3.one;
	// Use this for initialization
	void Awake()
	{
		// The canvas is looked up in Awake so OpenSettings and OnPlayClick can use it later.
		m_Canvas = GameObject.Find("CanvasGame").GetComponent<Canvas>();
	}

	void Start ()
	{
        baseScale = ChapterButton.transform.localScale;
        
        Globals.Instance.AnalyticsMgr.ChangeScreen("title_screen");

        if(Globals.Instance.ConfigMgr.HasDownloadedConfig())
        {
		    //load lives and tokens
		    Globals.Instance.CurrencyMgr.InitLives();
		    Globals.Instance.CurrencyMgr.LoadTokens();
        }

        // A stored 0 means the player picked a language, and the saved one is used, or English if
        // none is saved. Any other value, including a missing key, which reads as 1, follows the
        // device's system language.
        if(PlayerPrefs.GetInt("Automatic_Language", 1) == 0)
        {
            string language = PlayerPrefs.GetString("Current_Language", "English");
            LocalizationManager.CurrentLanguage = language;
        }
        else
        {
            LocalizationManager.CurrentLanguage = Application.systemLanguage.ToString();
        }

        // iPhone builds get their own strings and prompt only on the latest version, while every
        // other platform uses the Android strings.
        switch (Application.platform) 
        {
            case RuntimePlatform.IPhonePlayer:
                UniRate.Instance.messageTitle = LocalizationManager.GetTermTranslation("Rating_Header_IOS");
                UniRate.Instance.message = LocalizationManager.GetTermTranslation("Rating_Message_IOS");
                UniRate.Instance.rateButtonLabel = LocalizationManager.GetTermTranslation("Rating_Yes_IOS");
                UniRate.Instance.onlyPromptIfLatestVersion = true;
                break;
            default:
                UniRate.Instance.messageTitle = LocalizationManager.GetTermTranslation("Rating_Header_Android");
                UniRate.Instance.message = LocalizationManager.GetTermTranslation("Rating_Message_Android");
                UniRate.Instance.rateButtonLabel = LocalizationManager.GetTermTranslation("Rating_Yes_Android");
                break;
        }
        UniRate.Instance.remindButtonLabel = LocalizationManager.GetTermTranslation("Rating_Remind");
        UniRate.Instance.cancelButtonLabel = LocalizationManager.GetTermTranslation("Rating_Cancel");
		}
	
    public void SetCanvas(Canvas parent)
    {
    }


	public void OnPlayClick()
    {
        //no level completed
        if (Globals.Instance.ProgressMgr.GetLevelStarsObtained(1,1) == 0)
        {
            // The level loads in the transition callback, once the new panel is in place.
            Globals.Instance.ProgressMgr.CurrentLevel = 1;
            Globals.Instance.ProgressMgr.CurrentChapter = 1;
            GetComponentInParent<CanvasGameDriver>().Transition(gameObject, GameUIPrefab, ()=>{Globals.Instance.ProgressMgr.LoadCurrentLevel();});            
        }
        else
        {
            // This branch uses the cached canvas's driver, while the first-level branch finds one
            // among the parents.
            m_Canvas.GetComponent<CanvasGameDriver>().Transition(gameObject, ChapterPrefab);
        }
 	}

	public void ToggleMusic()
	{
		Globals.Instance.Music.ToggleMusic();

		SoundButtonImage.sprite = Globals.Instance.Music.IsPlaying ? SoundOnSprite : SoundOffSprite;
	}

    public void ResetProgress()
    {
        // Progress, tutorial and currency state are cleared, then the rating state is cleared both
        // in the plugin and in the config.
        Globals.Instance.ProgressMgr.ResetProgressDEBUG();
        Globals.Instance.TutorialMgr.ResetProgressDEBUG();
        Globals.Instance.CurrencyMgr.ResetDEBUG();

        UniRate.Instance.Reset();
        Globals.Instance.ConfigMgr.ResetRating();
    }

	public void OpenSettings()
	{
		GameObject settingsPanel = Instantiate(SettingsPrefab, m_Canvas.transform.position, Quaternion.identity);
        settingsPanel.transform.SetParent(m_Canvas.transform, false);
		// The panel is parented without keeping its world position, then centred on the canvas.
		settingsPanel.transform.position = m_Canvas.transform.position;
	}

    public void DEBUGFireKochavaEvent()
    {
        // The test event payload is a JSON object holding an id, a name and the current short
        // time.
        System.Collections.Generic.Dictionary<string, object> test = new System.Collections.Generic.Dictionary<string, object>()
        {
            {"id", "1"},
            {"name", "Tester"},
            {"timestamp", System.DateTime.Now.ToShortTimeString()},
        };
        Kochava.FireEvent("ANALYTICS_START", MiniJSON.Json.Serialize(test));
    }
}
