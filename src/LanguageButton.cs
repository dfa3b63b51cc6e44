/*
 * A button looks selected only when its language matches the current one, ignoring case, and was
 * chosen by hand. A click applies the language, stores it as a manual choice and notifies the
 * parent LanguagePanelDriver.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageButton : MonoBehaviour 
{
    public Sprite SelectedSprite;

    public Sprite UnselectedSprite;

    public string Language;
    
    public void OnUpdateLanguage()
    {
        string currentLanguage = I2.Loc.LocalizationManager.CurrentLanguage.ToLower();
        // Automatic_Language defaults to 1, so no button looks selected until a language is picked
        // manually.
        if (Language.ToLower().CompareTo(currentLanguage) == 0 && PlayerPrefs.GetInt("Automatic_Language", 1) == 0)
        {
            this.GetComponent<Image>().sprite = SelectedSprite;
        }
        else
        {
            this.GetComponent<Image>().sprite = UnselectedSprite;
        }
    }

    public void Deselect()
    {
        this.GetComponent<Image>().sprite = UnselectedSprite;
    }

    public void OnClick()
    {
        I2.Loc.LocalizationManager.CurrentLanguage = Language;
        PlayerPrefs.SetInt("Automatic_Language", 0);
        PlayerPrefs.SetString("Current_Language", Language);

        this.GetComponentInParent<LanguagePanelDriver>().OnLanguageChange();
    }
}
