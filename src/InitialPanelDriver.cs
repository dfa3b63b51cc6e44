/*
 * Start-screen panel whose two buttons are wired in Start. The menu button switches the state
 * manager to MENU and opens level select; the chest button opens the pause screen and sets paused.
 * Both spawn their screen under the parent Canvas and then destroy this panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class InitialPanelDriver : MonoBehaviour
{
    private Canvas m_Canvas;

    public Button MenuButton;
    public Button ChestButton;

    public GameObject LevelSelectPrefab;
    public GameObject PausePrefab;

    // Start is called before the first frame update
    void Start()
    {
        m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();

        MenuButton.onClick.AddListener(OnMenu);
        ChestButton.onClick.AddListener(OnChest);
    }

    // Update is called once per frame
    void Update()
    {

    }


    void OnMenu()
    {
        Globals.Instance.StateMgr.SetState(PlayState.MENU);

        GameObject LevelSelect = Instantiate(LevelSelectPrefab, m_Canvas.transform.position, Quaternion.identity);
        LevelSelect.transform.SetParent(m_Canvas.transform, false);

        // SetParent with worldPositionStays false keeps the spawn position as a local offset, so
        // the world position is set again to centre the screen.
        LevelSelect.transform.position = m_Canvas.transform.position;

        Destroy(gameObject);
    }

    void OnChest()
    {
        GameObject Pause = Instantiate(PausePrefab, m_Canvas.transform.position, Quaternion.identity);
        Pause.transform.SetParent(m_Canvas.transform, false);

        Pause.transform.position = m_Canvas.transform.position;

        // Pause is set only after the pause screen exists, just before this panel is destroyed.
        Globals.Instance.StateMgr.SetPaused(true);

        Destroy(gameObject);
    }
}
