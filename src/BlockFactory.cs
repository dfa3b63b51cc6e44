/*
 * Singleton that turns a touch into a draggable preview "shell" of the selected block and, on
 * release, either spawns a real physics block or sends the shell back to its UI slot. Init hooks
 * state changes and contacts, and OnContact starts CreateShell. The slot-checking overload then
 * subscribes OnRelease and OnRawMove, so OnMove drags the shell and records recent deltas.
 * OnRelease runs OnAddToWorld and then clears the selection. Every state change removes any live
 * shell, and placement is allowed only in BUILDING or TRAVELLING.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockFactory
{
    public GameObject m_ShellObject = null;
    public GameObject m_ShellTemplate = null;
    public BlockType m_ShellType = BlockType.CRATE;

    private bool m_ShellKinematic = false;
    private BlockSlot m_CurrentSlot = null;

    public bool Locked = false;
    /// <summary>
    /// Reset to zero when a shell is created or removed; OnAddToWorld places the block only while
    /// this is below 1.
    /// </summary>
    public int CollisionCount = 0;
    /// <summary>
    /// Set when a shell is created and cleared by the first OnMove after it.
    /// </summary>
    bool m_ShellCreatedThisFrame = false;

    private static BlockFactory instance = null;

    // private ctor instead of initialization
    private BlockFactory()
    {

    }

    public delegate void PlacementHandlder(GameObject shell);

    public event PlacementHandlder OnPlacementStart;
    public event PlacementHandlder OnPlacementEnd;

    public static BlockFactory Instance
    {
        get
        {
            if(instance == null)
            {
                // Created lazily on first access; the private constructor keeps this the only way
                // to obtain an instance.
                instance = new BlockFactory();
            }
            return instance;
        }
    }

    /// <summary>
    /// Sliding window of the latest drag deltas, holding at most six entries, used to give a
    /// released block a throw velocity.
    /// </summary>
    List<Vector3> m_ShellDeltas = new List<Vector3>();

    bool m_CanBuild = true;

    // does current setup require a block to be selected before building
    public bool HasSelected
    {
        get
        {
            return m_CurrentSlot != null;
        }
    }

    public void Init()
    {
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;

        Globals.Instance.InputMgr.OnContact += OnContact;
    }

    public void DeInit()
    {
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
        Globals.Instance.InputMgr.OnContact -= OnContact;
    }

    void OnStateChange(PlayState prevState, PlayState nextState)
    {
        // Placement is disabled in every other state, but any shell is removed below regardless.
        EnablePlacement(nextState == PlayState.BUILDING || nextState == PlayState.TRAVELLING);

        if (prevState == PlayState.BUILDING && nextState == PlayState.TRAVELLING)
        {
            // Leaving BUILDING for TRAVELLING also clears the selected slot.
            SetShell(null);
        }

        RemoveShell();
    }

    public bool IsPlacing()
    {
        return m_ShellObject != null;
    }

    public void EnablePlacement(bool enabled)
    {
        m_CanBuild = enabled;
    }

    // sets the global shell, that will be used to create the block
    public void SetShell(BlockSlot slot)
    {
        // The previous slot is always deselected first, so at most one slot shows as selected.
        if (m_CurrentSlot != null)
        {
            m_CurrentSlot.Selected = false;
        }

        // Passing the already selected slot toggles it off, the same as passing null.
        if (slot == null || slot == m_CurrentSlot)
        {
            m_CurrentSlot = null;
            m_ShellTemplate = null;
            m_ShellType = BlockType.NONE;
            return;
        }
        else
        {
            m_CurrentSlot = slot;
            m_ShellTemplate = Globals.Instance.BlockMgr.BlockTemplates[m_CurrentSlot.Type];
            m_ShellType = slot.Type;

            // With no template for this type, contact input is unsubscribed, so touches stop
            // creating shells until Init runs again.
            if (m_ShellTemplate == null)
            {
                Globals.Instance.InputMgr.OnContact -= OnContact;
            }
        }

        m_CurrentSlot.Selected = true;
    }

    public void CreateShell(Vector2 Position)
    {
        if (m_ShellTemplate == null || m_CurrentSlot == null)
        {
            return;
        }

        // A slot with no remaining blocks cannot start a shell.
        if (m_CurrentSlot.CurrentBlocks <= 0)
        {
            return;
        }

        // Release and move handlers are attached only when a shell was really created.
        if (CreateShell(Position, m_ShellTemplate, m_ShellType) != null)
        {
            Globals.Instance.InputMgr.OnRelease += OnRelease;
            Globals.Instance.InputMgr.OnRawMove += OnMove;
        }
    }

    public GameObject CreateShell(Vector2 Position, GameObject blockTemplate, BlockType type)
    {
        // Returns null without touching state when building is disabled here or by the time
        // manager.
        if (!m_CanBuild || !Globals.Instance.TimeMgr.BuildEnabled)
        {
            return null;
        }

        CollisionCount = 0;
        m_ShellDeltas.Clear();

        m_ShellTemplate = blockTemplate;
        m_ShellType = type;

        m_ShellObject = GameObject.Instantiate(m_ShellTemplate);

        // Screen.dpi * 0.5 is half an inch in pixels, so with a dpi of 320 the point 160 px above
        // the touch is converted to a world distance and the shell appears above the finger.
        Vector2 offset = Camera.main.ScreenToWorldPoint(Position + new Vector2(0, Screen.dpi * 0.5f)) - Camera.main.ScreenToWorldPoint(Position);

        Vector3 InitialPos = Camera.main.ScreenToWorldPoint(Position) + new Vector3(0, offset.y, 0);
        // Fixed depth for the shell, whatever depth ScreenToWorldPoint returned.
        InitialPos.z = 5;
        m_ShellObject.transform.localPosition = InitialPos;

        if (m_ShellObject == null)
        {
            return null;
        }

        var bodies = m_ShellObject.GetComponentsInChildren<Rigidbody2D>();

        if (bodies.Length == 0)
        {
            Debug.Log("Invalid block prefab - Rigidbody2Ds missing");
            GameObject.Destroy(m_ShellObject);
            m_ShellObject = null;
            m_ShellTemplate = null;
            m_ShellType = BlockType.CRATE;
            return null;
        }

        foreach (var body in bodies)
        {
            // Kinematic bodies on the Non-Physical layer let the shell follow the drag without
            // being pushed by physics.
            body.isKinematic = true;
            body.gameObject.layer = LayerMask.NameToLayer("Non-Physical");
        }

        var colliders = m_ShellObject.GetComponentsInChildren<Collider2D>();

        if (colliders.Length == 0)
        {
            Debug.Log("Invalid block prefab - Collider2Ds missing");
            GameObject.Destroy(m_ShellObject);
            m_ShellObject = null;
            m_ShellTemplate = null;
            m_ShellType = BlockType.CRATE;
            return null;
        }

        foreach (var collider in colliders)
        {
            // Triggers let the shell overlap other objects instead of colliding with them.
            collider.isTrigger = true;
        }

        var transforms = m_ShellObject.GetComponentsInChildren<Transform>();

        foreach (var t in transforms)
        {
            t.gameObject.AddComponent<ShellDriver>();

            var renderer = t.gameObject.GetComponent<SpriteRenderer>();

            if (renderer != null)
            {
                // Drawn on the UI sorting layer, raised by two, so the shell shows above the
                // scene.
                renderer.sortingOrder += 2;
                renderer.sortingLayerName = "UI";
            }
        }

        Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.CREATE_BLOCK);

        if (OnPlacementStart != null)
        {
            OnPlacementStart(m_ShellObject);
        }

        m_ShellCreatedThisFrame = true;

        return m_ShellObject;
    }

    public void RemoveShell()
    {
        if (m_ShellObject != null)
        {
            // OnPlacementEnd listeners still receive the shell before it is destroyed.
            CollisionCount = 0;

            if (OnPlacementEnd != null)
            {
                OnPlacementEnd(m_ShellObject);
            }

            GameObject.Destroy(m_ShellObject);
            m_ShellObject = null;

            Globals.Instance.InputMgr.OnRawMove -= OnMove;
        }
    }

    void OnContact(Vector3 worldPos, Vector2 screenPos)
    {
        // A shell that still exists, including one fading back to its slot, blocks a new one.
        if (m_ShellObject != null || Globals.Instance.StateMgr.Paused)
        {
            return;
        }

        CreateShell(screenPos);
    }

    void OnRelease()
    {
        OnAddToWorld();
        SetShell(null);

        Globals.Instance.InputMgr.OnRelease -= OnRelease;
    }

    public void OnMove(Vector3 WorldDelta, Vector2 ScreenDelta, float RelativeDelta)
    {
        if (m_ShellCreatedThisFrame)
        {
            m_ShellCreatedThisFrame = false;
        }

        if (m_ShellObject != null)
        {
            m_ShellObject.transform.localPosition += WorldDelta;
            // Dropping the oldest entry once more than five are stored keeps the window at six.
            if (m_ShellDeltas.Count > 5)
            {
                m_ShellDeltas.RemoveAt(0);
            }

            m_ShellDeltas.Add(WorldDelta);
        }
    }

    public void OnAddToWorld()
    {
        if (m_ShellObject != null)
        {
            if (CollisionCount < 1)
            {
                // The real block comes from the template rather than the shell, so it keeps its
                // original physics and sorting settings.
                GameObject NewBlockObject = GameObject.Instantiate(m_ShellTemplate);
                NewBlockObject.transform.localPosition = m_ShellObject.transform.localPosition;

                var bodies = NewBlockObject.GetComponentsInChildren<Rigidbody2D>();

                Vector3 total = Vector3.zero;

                foreach (var d in m_ShellDeltas)
                {
                    total += d;
                }

                // Example: six deltas of 0.1 averaging 0.1 with deltaTime 0.02 give 5 units per
                // second, which exceeds 4, so non-kinematic bodies start with that velocity.
                if (m_ShellDeltas.Count > 1)
                {
                    total /= m_ShellDeltas.Count;

                    if (total.magnitude / Time.deltaTime > 4)
                    {
                        foreach (var body in bodies)
                        {
                            if (!body.isKinematic)
                            {
                                body.velocity = total / Time.deltaTime;
                            }
                        }
                    }
                }

                m_ShellDeltas.Clear();

                if (m_CurrentSlot != null)
                {
                    // The slot is still set here because OnRelease clears the selection only after
                    // this method returns.
                    m_CurrentSlot.CurrentBlocks--;
                }

                Globals.Instance.BlockMgr.RegisterBlock(NewBlockObject);

                Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.PLACE_BLOCK);

                // Placing a block starts the timer.
                Globals.Instance.TimeMgr.StartTimer();

                RemoveShell();
            }
            else
            {
                //fade it back into the popup.

                GameObject gameUIObject = GameObject.FindGameObjectWithTag("GameUI");

                RectTransform slotTransform;

                if (gameUIObject != null)
                {
                    // On a lookup failure, or with no object tagged GameUI, the shell is simply
                    // removed below.
                    if (gameUIObject.GetComponent<GamePanelDriver>().GetSlotTransform(m_ShellType, out slotTransform))
                    {
                        Debug.Log("returning shell to slot button");
                        Vector2 TargetPos = (Vector2)slotTransform.position;

                        // The shell moves to the slot over 0.5 s and fades out from 0.2 s to 0.45
                        // s; RemoveShell runs only when the fade ends, and the return skips the
                        // immediate removal.
                        LeanTween.move(m_ShellObject, TargetPos, 0.5f);
                        LeanTween.alpha(m_ShellObject, 0, 0.25f).setDelay(0.2f).setOnComplete(() => {
                            RemoveShell();
                        });
                        return;
                    }
                }

                RemoveShell();
            }
        }
    }
}
