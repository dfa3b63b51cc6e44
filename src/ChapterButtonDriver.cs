/*
 * Fills one chapter button from the progress manager. Init hides the button when the chapter has
 * no definition. Otherwise it picks a state sprite and requirement text from the chapter's
 * progress state, and a frame sprite from its scenery type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ChapterButtonDriver : MonoBehaviour
{
    public MenuButtonType Type;

    private ProgressState m_State;

    public Image StateImage;

    public Sprite LockedSprite;

    public Sprite InProgressSprite;

    public Sprite CompletedSprite;

    public Image FrameImage;

    public Sprite AvailableFrame;

    public Sprite LockedFrame;

    public Sprite CompleteFrame;

    public TextMeshProUGUI HeaderText;

    public TextMeshProUGUI RequirementText;

    public GameObject StarImage;

    public SceneryPair[] SceneryMaterials;

    public void Init(int chapter)
    {
        ChapterDefinition chapterDef;
        if (!Globals.Instance.ProgressMgr.GetChapterDefinition(chapter, out chapterDef))
        {
            this.gameObject.SetActive(false);
            return;
        }

        // get the correct state   
        m_State = Globals.Instance.ProgressMgr.GetStateForChapter(chapter);

        // Appends a space and the number to the prefab's header text, so each Init call adds
        // another number.
        HeaderText.text += " " + chapter;

        // A state with no case here leaves the sprites and text as the prefab set them.
        switch (m_State)
        {
            case ProgressState.LOCKED:
                {
                    StateImage.sprite = LockedSprite;
                    StateImage.preserveAspect = true;

                    RequirementText.text = chapterDef.StarsNeeded.ToString();
                    
                    break;
                }
            case ProgressState.AVAILABLE:
                {

                    StateImage.sprite = InProgressSprite;
                    StateImage.preserveAspect = true;

                    // Obtained over possible stars, e.g. 12 stars in a 10-level chapter at 3 per
                    // level shows 12/30.
                    RequirementText.text = Globals.Instance.ProgressMgr.GetChapterStarsObtained(chapter).ToString() + "/" + (chapterDef.TotalLevels * ProgressManager.StarsPerLevel(chapter)).ToString();
                    
                    break;
                }
            case ProgressState.COMPLETE:
                {
                    StateImage.sprite = CompletedSprite;
                    StateImage.preserveAspect = true;

                    RequirementText.text = String.Empty;
                    StarImage.SetActive(false);
                    break;
                }
        }

        FrameImage.sprite = GetSceneryImage(Globals.Instance.ProgressMgr.GetTypeForChapter(chapter));
    }

    /// <summary>
    /// Returns the first pair matching type and falls back to the first entry, so SceneryMaterials
    /// must not be empty.
    /// </summary>
    private Sprite GetSceneryImage(SceneryType type)
    {
        foreach (SceneryPair pair in SceneryMaterials)
        {
            if (pair.Type == type)
            {
                return pair.Scenery;
            }
        }

        return SceneryMaterials[0].Scenery;
    }
}
