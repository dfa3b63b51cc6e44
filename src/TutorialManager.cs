/*
 * Decides which tutorial and block-unlock screens appear for the current chapter and level, and
 * shows them on a canvas that it creates on demand. It stores the completed tutorials and unlocked
 * blocks in a binary file under the persistent data path. ProcessAction is the entry point:
 * START_LEVEL shows an unlock screen when the level brings new blocks and otherwise starts the
 * tutorial panel, later actions go to the panel, and EXIT_LEVEL tears the panel and canvas down.
 * ActiveTutorial is recomputed on each read, and progress loads in Start.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for tutorial panel prefabs. The manager calls OnLoad and then OnAction(START_LEVEL) when it
/// creates a panel, passes on further actions, and calls OnExit before destroying the panel.
/// </summary>
public abstract class ITutorialPanel : MonoBehaviour
{
    public abstract void OnAction(TutorialAction action);
    public abstract void OnLoad();
    public abstract void OnExit();
}

public class TutorialManager : MonoBehaviour
{
    public GameObject CanvasPrefab;
    public GameObject UnlockPrefab;
    public TutorialPanelPair[] Panels;

	private List<BlockType> m_UnlockedBlocks = new List<BlockType>();
    private List<TutorialType> m_CompletedTutorials = new List<TutorialType>();
    /// <summary>
    /// The single panel on show.
    /// </summary>
    private ITutorialPanel ActivePanel = null;
    private GameObject m_TutorialCanvas = null;

    public int BasicTokens = 0;

    /// <summary>
    /// Linear scan of Panels for ActiveTutorial; null when no pair matches.
    /// </summary>
    private GameObject ActivePrefab
    {
        get
        {
            foreach (TutorialPanelPair pair in Panels)
            {
                if (pair.Type == ActiveTutorial)
                {
                    return pair.PanelPrefab;
                }
            }
            return null;
        }
    }

    private TutorialType CurrentLevelTutorial
    {
        get
        {
            // Same mapping as GetTutorialForLevel, read from the current progress: chapter 1 level
            // 2 gives FREE_TOKENS, and any level of chapter 3 gives NONE.
            if (Globals.Instance.ProgressMgr.CurrentChapter == 1)
            {
                switch (Globals.Instance.ProgressMgr.CurrentLevel)
                {
                    case 1: return TutorialType.HOW_TO_PLAY;
                    case 2: return TutorialType.FREE_TOKENS;
                    case 8: return TutorialType.GOLD_SILVER_SLOTS;
                }
            }
            else if (Globals.Instance.ProgressMgr.CurrentChapter == 2)
            {
                switch (Globals.Instance.ProgressMgr.CurrentLevel)
                {
                    case 1: return TutorialType.SHUFFLE;
                    case 2: return TutorialType.MULTI_TOUCH;
                }
            }
            return TutorialType.NONE;
        }
    }

    public TutorialType ActiveTutorial
    {
        get
        {
            // No tutorial is reported during TRANSITION, whatever the level.
            if (Globals.Instance.StateMgr.State == PlayState.TRANSITION)
            {
                return TutorialType.NONE;
            }

            // Concept often required for other levels
            if (CurrentLevelTutorial == TutorialType.HOW_TO_PLAY)
            {
                return TutorialType.HOW_TO_PLAY;
            }

            // Other tutorials drop out once completed, while HOW_TO_PLAY above stays active even
            // after completion, so UseBasicTokens stays true on that level.
            if (CurrentLevelTutorial == TutorialType.NONE
                || m_CompletedTutorials.Contains(CurrentLevelTutorial))
            {
                return TutorialType.NONE;
            }

            return CurrentLevelTutorial;
        }
    }

    /// <summary>
    /// Plain chapter-and-level mapping without the TRANSITION or completion checks; unlisted pairs
    /// give NONE.
    /// </summary>
    public TutorialType GetTutorialForLevel(int chapter, int level)
    {
        if (chapter == 1)
        {
            switch (level)
            {
                case 1: return TutorialType.HOW_TO_PLAY;
                case 2: return TutorialType.FREE_TOKENS;
                case 8: return TutorialType.GOLD_SILVER_SLOTS;
            }
        }
        else if (chapter == 2)
        {
            switch (level)
            {
                case 1: return TutorialType.SHUFFLE;
                case 2: return TutorialType.MULTI_TOUCH;
            }
        }
        return TutorialType.NONE;
    }

    /// <summary>
    /// Collects the definitions whose MinChapter and MinLevel equal exactly the given pair,
    /// skipping those already unlocked unless includeAll is set, and sorts them by Rarity in
    /// ascending order. An empty list means the level introduces no new blocks.
    /// </summary>
    public List<BlockDefinition> BlockUnlockedForLevel(int chapter, int level, bool includeAll)
    {
        List<BlockDefinition> uniqueUnlocks = new List<BlockDefinition>();

        foreach (BlockDefinition definition in Globals.Instance.BlockMgr.Definitions.Values)
        {
            if (definition.MinChapter == chapter && definition.MinLevel == level)
            {
                if (!m_UnlockedBlocks.Contains(definition.Type) || includeAll)
                {
                    uniqueUnlocks.Add(definition);
                }
            }
        }

        if (uniqueUnlocks.Count > 0)
        {
            uniqueUnlocks.Sort((BlockDefinition d1, BlockDefinition d2) => {
                return d1.Rarity.CompareTo(d2.Rarity);
            });
        }

        return uniqueUnlocks;
    }

    public bool IsBlockUnlocked(BlockType type)
    {
        return m_UnlockedBlocks.Contains(type);
    }

    public void OnUnlockClosed(BlockType type)
    {
        // Duplicates are ignored, and the file is rewritten only when the list grows.
        if (!m_UnlockedBlocks.Contains(type))
        {
            m_UnlockedBlocks.Add(type);

            SaveProgress();
        }
    }

    public void OnTutorialStart()
    {
        if (ActiveTutorial == TutorialType.NONE)
        {
            return;
        }

        if (ActivePrefab != null)
        {
            CreateCanvas();

            // Only one panel exists at a time, so a panel left from an earlier start is destroyed
            // before the new one is made.
            if (ActivePanel != null)
            {
                Destroy(ActivePanel.gameObject);
            }
            GameObject tutorialObject = Instantiate(ActivePrefab);
            tutorialObject.transform.SetParent(m_TutorialCanvas.transform, false);

            // The prefab must carry an ITutorialPanel component; OnLoad runs before the
            // START_LEVEL action.
            ActivePanel = tutorialObject.GetComponent<ITutorialPanel>();
            ActivePanel.OnLoad();
            ActivePanel.OnAction(TutorialAction.START_LEVEL);
        }
    }

    public void OnTutorialComplete()
    {
        // Nothing is recorded when no tutorial is active, but the file is saved either way. The
        // list is not checked for duplicates.
        if (ActiveTutorial != TutorialType.NONE)
        {
            m_CompletedTutorials.Add(ActiveTutorial);
        }

        SaveProgress();
    }

    public void ProcessAction(TutorialAction action)
    {
        if (action == TutorialAction.START_LEVEL)
        {
            // Unlock screens come first: when the level brings blocks that are not yet unlocked,
            // the unlock prefab is shown and this call does not start the tutorial panel.
            if (BlockUnlockedForLevel(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel, false).Count > 0)
            {
                CreateCanvas();

                GameObject tutorialObject = Instantiate(UnlockPrefab);
                tutorialObject.transform.SetParent(m_TutorialCanvas.transform, false);
            }
            else
            {
                OnTutorialStart();
            }
        }

        // Actions are forwarded only while a tutorial is active; EXIT_LEVEL always clears the
        // panel and canvas, also once the level's tutorial is complete.
        if (ActiveTutorial == TutorialType.NONE && action != TutorialAction.EXIT_LEVEL)
        {
            return;
        }

        // For START_LEVEL this runs after OnTutorialStart has already sent START_LEVEL to a
        // freshly created panel, so that panel receives it a second time here.
        if (ActivePanel != null)
        {
            ActivePanel.OnAction(action);
        }

        if (action == TutorialAction.EXIT_LEVEL)
        {
            if (ActivePanel != null)
            {
                // OnExit runs before destruction, and both references are cleared so the next
                // start creates fresh objects.
                ActivePanel.OnExit();
                Destroy(ActivePanel.gameObject);
                ActivePanel = null;
            }
            if (m_TutorialCanvas != null)
            {
                Destroy(m_TutorialCanvas);
                m_TutorialCanvas = null;
            }
        }
    }

    /// <summary>
    /// Copies anchors, rotation and scale from the target so the pointer covers the same anchored
    /// area; offsets and pivot are left as they are.
    /// </summary>
    public static void SetPointerTransform(Image pointer, RectTransform target)
    {
        pointer.rectTransform.anchorMin = target.anchorMin;
        pointer.rectTransform.anchorMax = target.anchorMax;
        pointer.rectTransform.transform.rotation = target.transform.rotation;
        pointer.rectTransform.transform.localScale = target.transform.localScale;
    }

    /// <summary>
    /// Pulses the pointer from initial to target scale and back once, then repeats the pulse every
    /// duration seconds through a delayed call with setRepeat(100). Each repeat also flashes the
    /// Image colour and back, taking green and red in turn: green on the first repeat, red on the
    /// second, green on the third.
    /// </summary>
    public static void PulsePointer(GameObject pointer, Vector3 target, Vector3 initial, float duration)
    {
        Color originalColour = Color.white;
        Image pointerImage = pointer.GetComponent<Image>();
        if (pointerImage != null)
        {
            // Built from RGB only, so alpha becomes 1 and each flash returns to an opaque colour.
            originalColour = new Color(pointerImage.color.r, pointerImage.color.g, pointerImage.color.b);
        }

        Color[] colouroptions = new Color[] { Color.green, Color.red };
        int colourIndex = 0;

        LeanTween.scale(pointer, target, duration * 0.5f);
        LeanTween.scale(pointer, initial, duration * 0.5f).setDelay(duration * 0.5f);

        // Repeat1
        LeanTween.delayedCall(pointer, duration, () => {
            LeanTween.scale(pointer, target, duration * 0.5f);
            LeanTween.scale(pointer, initial, duration * 0.5f).setDelay(duration * 0.5f);

            if (pointerImage != null)
            {
                Color toColour = colouroptions[colourIndex % colouroptions.Length];
                colourIndex++;
                LeanTween.value(pointer, (Color c) => { pointerImage.color = c; }, originalColour, toColour, duration * 0.5f);
                LeanTween.value(pointer, (Color c) => { pointerImage.color = c; }, toColour, originalColour, duration * 0.5f).setDelay(duration * 0.5f);
            }
        }).setRepeat(100);
    }

    /// <summary>
    /// Deletes the PlayerPrefs keys named after each TutorialType, then clears both lists and
    /// overwrites the file with empty counts.
    /// </summary>
    public void ResetProgressDEBUG()
    {
        // Disable all tutorials - for testing
        foreach (TutorialType type in System.Enum.GetValues(typeof(TutorialType)))
        {
            PlayerPrefs.DeleteKey(type.ToString());
        }

        m_CompletedTutorials.Clear();
        m_UnlockedBlocks.Clear();

        SaveProgress();
    }

    public bool IsTutorialComplete(TutorialType type)
    {
        return m_CompletedTutorials.Contains(type);
    }

    public bool UseBasicTokens()
    {
        return ActiveTutorial == TutorialType.HOW_TO_PLAY;
    }

	// Use this for initialization
	void Start ()
    {
        // Loads before subscribing; until Start runs, both lists are empty.
        LoadProgress();

        Globals.Instance.StateMgr.OnPauseChange += OnPauseChange;
    }

    private void OnDestroy()
    {
        Globals.Instance.StateMgr.OnPauseChange -= OnPauseChange;
    }

    private void OnPauseChange(bool isPaused)
    {
        if (ActivePanel != null)
        {
            // The panel is hidden while paused and shown again on resume; the canvas stays.
            ActivePanel.gameObject.SetActive(!isPaused);
        }
    }

    private void CreateCanvas()
    {
        if (m_TutorialCanvas != null)
        {
            return;
        }

        m_TutorialCanvas = Instantiate(CanvasPrefab);
        m_TutorialCanvas.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        m_TutorialCanvas.GetComponent<Canvas>().sortingOrder = 1;
    }

    private void SaveProgress()
    {
        try
        {
            string destination = Application.persistentDataPath;
            // Layout: an int count of completed tutorials followed by each one as an int, then an
            // int count of unlocked blocks followed by each one as an int. FileMode.Create
            // replaces the whole file, and write errors are only logged.
            using (FileStream file = new FileStream(Path.Combine(destination, "tutorial.dat"), FileMode.Create, FileAccess.Write))
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                writer.Write(m_CompletedTutorials.Count);
                foreach (TutorialType tutorial in m_CompletedTutorials)
                {
                    writer.Write((int)tutorial);
                }

                writer.Write(m_UnlockedBlocks.Count);
                foreach (BlockType block in m_UnlockedBlocks)
                {
                    writer.Write((int)block);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Unable to write tutorial data: " + e.Message);
        }
    }

    private void LoadProgress()
    {
        string source = Application.persistentDataPath;
        try
        {
            // A missing file is created empty, and the length check below treats an empty file as
            // no progress, leaving both lists unchanged.
            if (!File.Exists(Path.Combine(source, "tutorial.dat")))
            {
                File.Create(Path.Combine(source, "tutorial.dat")).Close();
            }

            using (FileStream file = new FileStream(Path.Combine(source, "tutorial.dat"), FileMode.OpenOrCreate, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(file))
            {
                if (file.Length == 0)
                {
                    Debug.Log("Tutorial file length 0");
                    return;
                }

                List<TutorialType> completedTutorials = new List<TutorialType>();
                int tutorialCount = reader.ReadInt32();
                for (int i = 0; i < tutorialCount; i++)
                {
                    completedTutorials.Add((TutorialType)reader.ReadInt32());
                }

                List<BlockType> unlockedBlocks = new List<BlockType>();
                int blockCount = reader.ReadInt32();
                for (int i = 0; i < blockCount; i++)
                {
                    unlockedBlocks.Add((BlockType)reader.ReadInt32());
                }

                // Lists are swapped in only after both sections have been read; a truncated file
                // throws from ReadInt32 and the earlier lists are kept.
                m_CompletedTutorials = completedTutorials;
                m_UnlockedBlocks = unlockedBlocks;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Unable to read tutorial data: " + e.Message);
        }
    }
}
