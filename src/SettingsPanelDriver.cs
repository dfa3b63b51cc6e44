/*
 * Runs a settings panel whose toggles flip music, sound effects and the face camera session,
 * showing each state with an on or off sprite. Start reads the current state of each, and hides
 * the face camera icon where recording is unsupported. Starting the face camera may first wait for
 * a permission request, whose handler OnDestroy unsubscribes. The panel also restores purchases
 * and opens a language panel under the game canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanelDriver : MonoBehaviour
{
	public Sprite OnSprite;
	public Sprite OffSprite;
	public Image MusicImage;
	public Image SFXImage;
	public Image FacecamImage;

	public GameObject LanguagePrefab = null;


	private bool m_FacecamEnabled = false;
	/// <summary>
	/// This local copy of the sound effects flag is seeded in Start and written back on each
	/// toggle.
	/// </summary>
	bool m_SFXEnabled = true;

	// Use this for initialization
	void Start ()
	{
		MusicImage.sprite = Globals.Instance.Music.IsPlaying ? OnSprite : OffSprite;
		FacecamImage.sprite = Everyplay.FaceCamIsSessionRunning() ? OnSprite : OffSprite;
		FacecamImage.gameObject.SetActive(Everyplay.IsRecordingSupported());

		m_SFXEnabled = Globals.Instance.SoundEffects.SFXEnabled;
		SFXImage.sprite = m_SFXEnabled ? OnSprite : OffSprite;
	}

	public void ToggleMusic()
	{
		Globals.Instance.Music.ToggleMusic();
		MusicImage.sprite = Globals.Instance.Music.IsPlaying ? OnSprite : OffSprite;
	}

	public void ToggleSoundEffect()
	{
		m_SFXEnabled = !m_SFXEnabled;
		Globals.Instance.SoundEffects.SFXEnabled = m_SFXEnabled;
		SFXImage.sprite = m_SFXEnabled ? OnSprite : OffSprite;
	}

    public void ToggleFacecam()
    {
        // There are three cases: a running session stops, a missing permission is requested, and
        // otherwise the session starts at once.
        if(Everyplay.FaceCamIsSessionRunning())
        {
            Everyplay.FaceCamStopSession();
            FacecamImage.sprite = OffSprite;
        } 
        else if(!Everyplay.FaceCamIsRecordingPermissionGranted()) 
        {
            Everyplay.FaceCamRequestRecordingPermission();
            // A session starts only once permission is granted. The handler is added once and
            // removed when the panel goes.
            Everyplay.FaceCamRecordingPermission -= OnFacecamPermissionSet;
            Everyplay.FaceCamRecordingPermission += OnFacecamPermissionSet;
        }
        else
        {
            Everyplay.FaceCamStartSession();
            FacecamImage.sprite = OnSprite;
        }
    }

    /// <summary>
    /// A denied request leaves the sprite off and no session running.
    /// </summary>
    private void OnFacecamPermissionSet(bool granted)
    {
        if(granted)
        {
            Everyplay.FaceCamStartSession();
            FacecamImage.sprite = OnSprite;
        }
    }

	public void RestorePurchases()
	{
		// The unlock sound plays only when the restore reports success.
		if (Globals.Instance.CurrencyMgr.TryRestoreItems())
		{
			Globals.Instance.SoundEffects.UnlockSlot();
		}
	}

	public void OpenLanuages()
	{
		Canvas canvas = GameObject.Find ("CanvasGame").GetComponent<Canvas>();

		GameObject languagePanel = Instantiate(LanguagePrefab, canvas.transform.position, Quaternion.identity);
        // The panel is parented without keeping its world position, then placed at the canvas
        // centre.
        languagePanel.transform.SetParent(canvas.transform, false);
		languagePanel.transform.position = canvas.transform.position;
	}

	public void OnClose()
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		Everyplay.FaceCamRecordingPermission -= OnFacecamPermissionSet;
	}
}
