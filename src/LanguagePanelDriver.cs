/*
 * Language selection panel whose automatic option follows the device language. The choice is
 * stored under the PlayerPrefs key Automatic_Language: 1 means automatic, 0 means manual, and an
 * unset key reads as 1. Picking a specific language clears the flag, while choosing automatic sets
 * it and switches localization to the system language; both refresh every child LanguageButton.
 */
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;

public class LanguagePanelDriver : MonoBehaviour
{
    public Sprite SelectedSprite;
    public Sprite UnselectedSprite;

    public Image AutomaticButton;

    void Start()
    {
        string systemLang = Application.systemLanguage.ToString();

        // The automatic option is hidden when localization has no language named by the system
        // language enum's string, such as "English".
        if (!LocalizationManager.GetAllLanguages().Contains(systemLang))
        {
            AutomaticButton.gameObject.SetActive(false);
        }
        else
        {
            AutomaticButton.sprite = PlayerPrefs.GetInt("Automatic_Language", 1) == 1 ? SelectedSprite : UnselectedSprite;
        }

        UpdateButtons();
    }

    public void OnLanguageChange()
    {
        PlayerPrefs.SetInt("Automatic_Language", 0);

        UpdateButtons();
        // The sprite is set after the buttons are refreshed, marking automatic as unselected.
        AutomaticButton.sprite = UnselectedSprite;
    }

    public void OnAutomaticClick()
    {
        PlayerPrefs.SetInt("Automatic_Language", 1);
        LocalizationManager.CurrentLanguage = Application.systemLanguage.ToString();

        UpdateButtons();
        AutomaticButton.sprite = SelectedSprite;
    }

    void UpdateButtons()
    {
        LanguageButton [] buttons = GetComponentsInChildren<LanguageButton>();

        foreach (LanguageButton button in buttons)
        {
            button.OnUpdateLanguage();
        }
    }

    public void OnClose()
    {
        Destroy(gameObject);
    }
}
