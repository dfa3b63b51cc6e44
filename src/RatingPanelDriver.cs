/*
 * Shows an app-rating prompt with platform-specific localized text, or closes itself at once when
 * the config says not to prompt. Rating or declining turns the prompt off through the config,
 * while postponing records when it may show again. Every path ends in OnClose, which destroys the
 * panel and notifies the current CanvasGameDriver.
 */
using UnityEngine;
using I2.Loc;
using TMPro;

public class RatingPanelDriver : MonoBehaviour
{
#pragma warning disable 0649

	public TextMeshProUGUI HeaderText;
	public TextMeshProUGUI MessageText;
	public TextMeshProUGUI RateText;

#pragma warning restore 0649
    
   	void Start()
    {
		//check if the rating prompt should even be shown
		if (!Globals.Instance.ConfigMgr.ShouldPromptRating())
		{
			// Returning right after OnClose skips filling in text on a panel that is already being
			// destroyed.
			OnClose();
			return;
		}
		
        // iOS gets its own terms; every other platform, not only Android, uses the Android terms.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                HeaderText.text = LocalizationManager.GetTermTranslation("Rating_Header_IOS", false, 0);
                MessageText.text = LocalizationManager.GetTermTranslation("Rating_Message_IOS", false, 0);
                RateText.text = LocalizationManager.GetTermTranslation("Rating_Yes_IOS", false, 0);
                break;
                
            default:
                HeaderText.text = LocalizationManager.GetTermTranslation("Rating_Header_Android", false, 0);
                MessageText.text = LocalizationManager.GetTermTranslation("Rating_Message_Android", false, 0);
                RateText.text = LocalizationManager.GetTermTranslation("Rating_Yes_Android", false, 0);
                break;
        }
    }

    public void OnRateClick()
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID");
        }
        else
        {
            Application.OpenURL("market://details?id=YOUR_ANDROID_PACKAGE_ID");
        }
        //disable the rating prompt forever
        Globals.Instance.ConfigMgr.RatingEnabled = false;
        OnClose();
    }

    public void OnDeclineClick()
    {
        //disable the rating prompt forever
        Globals.Instance.ConfigMgr.RatingEnabled = false;
        OnClose();
    }

    public void OnPostponeClick()
    {
		//set a timer to try again after some hours
		Globals.Instance.ConfigMgr.RatingPostponed = true;
		// Stores the next prompt time in local time as text under "next_rating_available", in the
		// invariant culture, to be read elsewhere.
		System.DateTime nextTime = System.DateTime.Now.Add(Globals.Instance.ConfigMgr.RatingReminderInterval);
		PlayerPrefs.SetString("next_rating_available", nextTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
		OnClose();
    }

    private void OnClose()
    {
        // Destroy takes effect at the end of the frame, so the panel still exists while
        // CanvasGameDriver is notified.
        Destroy(this.gameObject);
		CanvasGameDriver.Current.OnRatingClosed();
    }

    private void OnStateChange(PlayState prevState, PlayState nextState)
    {
        if(nextState != PlayState.MENU)
        {
            OnClose();
        }
    }
}
