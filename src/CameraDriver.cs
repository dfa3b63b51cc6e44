using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Drives the main camera: fits it to the level, pans and zooms from input while building, follows
/// the player while travelling, and adds a vertical shake offset on top of the focal point.
/// </summary>
public class CameraDriver : MonoBehaviour {

    #region PROPERTIES
    public event InputManager.MoveHandler OnForceMove;

    // Starter orth. size, defaults to DEFAULT_ORTH_SIZE
    public float InitialOrthSize { set { m_InitialOrthSize = value; } }

    // Follow-bounds
    public Rect FollowInnerBounds, FollowOuterBounds, PlacementDeadzone;
    #endregion

    private float m_InitialOrthSize = DEFAULT_ORTH_SIZE;

    #region CONSTANTS
    private float Z_OFFSET = -5;

    private static float DEFAULT_ORTH_SIZE = 8.0f;
    private static float MIN_ORTH_SIZE = 6.00f;
    private static float MAX_ORTH_SIZE = 12.00f;
    private static float PLACEMENT_SIZE = 5.00f;
    #endregion

    #region STATE VARIABLES
    public float PlacementSpeed = 5.00f;

    float     m_LevelMaxSize = MAX_ORTH_SIZE;
    Vector3   m_SpawnPoint = Vector3.zero;
    Vector3   m_FocalPoint = Vector3.zero;
    Vector2   m_EffectOffset = Vector2.zero;
    float     m_ShakeMagnitude = 1.0f;
    float     m_PlacementPrevSize = DEFAULT_ORTH_SIZE;
    Vector3   m_PlacementPrevFocalPoint = Vector3.zero;
    Vector3   m_PlacementPosition = Vector3.one;

    bool    m_Initialised = false;
    Rect    m_LevelBounds, m_CurrentBounds;

    private static float PLACEMENT_MAX_RANGE = 4.00f; // Allowable forward/backwards movement
    private static float PLACEMENT_MIN_RANGE = 2.00f; // Backwards forgiveness before autosaving placement

    Transform m_PlayerTransform;
    GameObject m_PlacementShell;
    GameObject m_chapterSkybox;

    float   m_EffectTimer = 0.0f;
    float   m_EffectDuration = 0.0f;

    private bool m_IsZoomedToBlock;
    #endregion



    void Start() {
        // Subscribe to state transitions
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;
        BlockFactory.Instance.OnPlacementStart += OnPlacementStart;
        BlockFactory.Instance.OnPlacementEnd += OnPlacementEnd;

        // Convert bounds to screenspace
        FollowInnerBounds.xMin *= Screen.width;
        FollowInnerBounds.xMax *= Screen.width;
        FollowInnerBounds.yMin *= Screen.height;
        FollowInnerBounds.yMax *= Screen.height;

        FollowOuterBounds.xMin *= Screen.width;
        FollowOuterBounds.xMax *= Screen.width;
        FollowOuterBounds.yMin *= Screen.height;
        FollowOuterBounds.yMax *= Screen.height;

        PlacementDeadzone.xMin *= Screen.width;
        PlacementDeadzone.xMax *= Screen.width;
        PlacementDeadzone.yMin *= Screen.height;
        PlacementDeadzone.yMax *= Screen.height;
    }

    void OnDestroy() {
        // Unsubscribe
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
        BlockFactory.Instance.OnPlacementStart -= OnPlacementStart;
        BlockFactory.Instance.OnPlacementEnd -= OnPlacementEnd;

        // The current state tells which input handler is still attached.
        switch (Globals.Instance.StateMgr.State) {
            case PlayState.BUILDING:
                Globals.Instance.InputMgr.OnMove -= OnMove;
                break;
            case PlayState.TRAVELLING:
                Globals.Instance.InputMgr.OnMove -= OnZoomOnly;
                break;
        }
    }

    void Update() {
        if (Globals.Instance == null || Globals.Instance.StateMgr == null)
            return;

        // Zoom onto placement target
        if (Globals.Instance.StateMgr.State == PlayState.BUILDING) {
            Vector2 velocity = Vector2.zero;

            if (m_PlacementShell != null) {
                // The camera only chases the shell when no block zoom is active, or once that zoom
                // has settled at the placement size, so it does not fight the zoom tween.
                if (!m_IsZoomedToBlock || Mathf.Approximately(Camera.main.orthographicSize, PLACEMENT_SIZE)) {
                    Vector2 screenShellPosition = Camera.main.WorldToScreenPoint(m_PlacementShell.transform.localPosition);

                    if (!PlacementDeadzone.Contains(screenShellPosition)) {
                        if (PlacementDeadzone.xMax < screenShellPosition.x) {
                            velocity.x = Time.deltaTime * PlacementSpeed;
                        } else if (PlacementDeadzone.xMin > screenShellPosition.x) {
                            velocity.x = Time.deltaTime * -PlacementSpeed;
                        }

                        if (PlacementDeadzone.yMax < screenShellPosition.y) {
                            velocity.y = Time.deltaTime * PlacementSpeed;
                        } else if (PlacementDeadzone.yMin > screenShellPosition.y) {
                            velocity.y = Time.deltaTime * -PlacementSpeed;
                        }

                        m_FocalPoint += new Vector3(velocity.x, velocity.y, 0.00f);
                    }

                }
            }

            // Use the below as our move delta for moving the block (extremely hacky)
            if (FollowFocalPoint() && m_PlacementShell != null && OnForceMove != null)
                OnForceMove(velocity, Vector2.zero, 0.00f);
        }

        // Follow player around if they go beyond the follow-bounds
        else if (Globals.Instance.StateMgr.State == PlayState.TRAVELLING) {
            FollowPlayer();
            FollowFocalPoint();
        }
    }

    // Snaps camera to the entire level
    public void InitLevel(Transform extents, Transform spawn) {
        // Determine the level bounds
        Vector3   ExtentMin = new Vector3(extents.localScale.x * 0.5f, extents.localScale.y * 0.5f, 0.00f);
        Vector3   Position = extents.position;
        m_LevelBounds = new Rect(Position - ExtentMin, new Vector2(extents.localScale.x, extents.localScale.y));

        m_SpawnPoint = spawn.position;

        // Determine size we can zoom out to
        m_LevelMaxSize = Mathf.Min(m_LevelBounds.height * 0.5f, m_LevelBounds.width * 0.5f / Camera.main.aspect);
        Camera.main.orthographicSize = m_LevelMaxSize;

        CalculateCurrentBounds();

        // Compute camera position for zoomed out view
        Camera.main.transform.position = new Vector3(m_LevelBounds.center.x, m_LevelBounds.center.y, Z_OFFSET);
        m_FocalPoint = m_LevelBounds.center;

        SkyboxDriver bg = FindObjectOfType<SkyboxDriver>();
    }

    // Enables camera movement around the player spawn
    public void ZoomToSpawn(bool fromCurrentPosition = false) {
        // Subscribe to move events
        Globals.Instance.InputMgr.OnMove += OnMove;
    }

    // Iris zoom to center on a target block
    public void ZoomToTarget(Vector3 targetPosition, float targetSize, float delay, bool fromCurrentPosition = false) {
        int animSpeed = PlayerPrefs.GetInt("zoom_duration", 1);

        float currentSize;
        Vector3 currentFocalPoint;

        if (fromCurrentPosition) {
            currentSize = Camera.main.orthographicSize;
            currentFocalPoint = Camera.main.transform.position;
            delay = 0.00f;
        }

        else {
            currentSize = m_LevelMaxSize;
            currentFocalPoint = new Vector3(m_LevelBounds.center.x, m_LevelBounds.center.y, Z_OFFSET);

            Camera.main.orthographicSize = currentSize;
            Camera.main.transform.position = currentFocalPoint;
        }

        // Bound the block position within the level
        Rect targetBounds = new Rect(m_LevelBounds.xMin + (targetSize * Camera.main.aspect), m_LevelBounds.yMin + targetSize, m_LevelBounds.width - (targetSize * 2 * Camera.main.aspect), m_LevelBounds.height - (targetSize * 2));
        targetPosition.z = Z_OFFSET;
            
        if (!targetBounds.Contains(targetPosition)) {
            targetPosition.x = Mathf.Clamp(targetPosition.x, targetBounds.xMin, targetBounds.xMax);
            targetPosition.y = Mathf.Clamp(targetPosition.y, targetBounds.yMin, targetBounds.yMax);
        }

        // Zoom into block
        LeanTween.value(gameObject, (orth) => Camera.main.orthographicSize = orth, currentSize, targetSize, animSpeed).setOnComplete(() => {
            // Subscribe to move events, once: the pan handler may already be attached
            Globals.Instance.InputMgr.OnMove -= OnMove;
            Globals.Instance.InputMgr.OnMove += OnMove;
        }).setDelay(delay).setEase(LeanTweenType.easeOutCubic);

        // Move the camera to the block
        LeanTween.value(gameObject, (v) => { CalculateCurrentBounds(); m_FocalPoint = v; FollowFocalPoint(); }, currentFocalPoint, targetPosition, animSpeed).setDelay(delay).setEase(LeanTweenType.easeOutCubic);
    }   // end ZoomToTarget()

    // Handles zooming/panning depending on playstate transition
    void OnStateChange(PlayState PrevState, PlayState NextState) {
        // Any state other than building drops the pan handler and the block forwarding, whatever
        // the previous state was.
        if (NextState != PlayState.BUILDING) {
            Globals.Instance.InputMgr.OnMove -= OnMove;
            OnForceMove -= BlockFactory.Instance.OnMove;
        }

        // Leaving state
        switch (PrevState) {
            case PlayState.TRAVELLING:
                // Unsubscribe from zoom events
                Globals.Instance.InputMgr.OnMove -= OnZoomOnly;
                break;
            case PlayState.BUILDING:
                // Unsubscribe from move events
                Globals.Instance.InputMgr.OnMove -= OnMove;
                break;
            default:
                break;
        }   // end on teardown switch

        // Entering state
        switch (NextState) {
            case PlayState.BUILDING:
                if (PrevState == PlayState.TRAVELLING || PrevState == PlayState.DEFEAT) {
                    // Reset the zoom bounds
                    m_LevelMaxSize = Mathf.Min(m_LevelBounds.height * 0.5f, m_LevelBounds.width * 0.5f / Camera.main.aspect);

                    // Invalidate the player
                    m_PlayerTransform = null;
                } 
                
                // Entering first time in main menu, but not if block unlocks
                else if (PrevState == PlayState.MENU || PrevState == PlayState.NONE) {
                    if (Globals.Instance.TutorialMgr.BlockUnlockedForLevel(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel, false).Count == 0) {
                        ZoomToSpawn();
                    }
                }
            
                break;

            case PlayState.TRAVELLING:
                // Subscribe to zoom events
                Globals.Instance.InputMgr.OnMove += OnZoomOnly;
                break;

            default:
                break;
        }   // end on setup switch


        // Create chapter-specific background canvas for the menu screen
        if (PrevState == PlayState.MENU || PrevState == PlayState.NONE) {
            bool isValidChapter = false;
            switch (Globals.Instance.ProgressMgr.GetTypeForChapter(Globals.Instance.ProgressMgr.CurrentChapter)) {
                case SceneryType.STANDARD: isValidChapter = true; break;
                case SceneryType.FIRE: isValidChapter = true; break;
                case SceneryType.CANDY: isValidChapter = true; break;
                case SceneryType.ICE: isValidChapter = true; break;
                case SceneryType.RETRO: isValidChapter = true; break;
                default: break;
            }

            if (isValidChapter) {
                GameObject skyboxPrefab = Resources.Load<GameObject>("Prefabs/CanvasSkybox");
                // The skybox is created when leaving the main menu and destroyed on returning to
                // it.
                m_chapterSkybox = Instantiate(skyboxPrefab);
                m_chapterSkybox.GetComponent<Canvas>().worldCamera = Camera.main;
            } else {
                m_chapterSkybox = null;
            }
        } else if (NextState == PlayState.MENU && m_chapterSkybox != null) {
            Destroy(m_chapterSkybox);
        }
       
    }   // end stateChange()



    void OnMove(Vector3 WorldDelta, Vector2 ScreenDelta, float RelativeDelta) {
        if (Globals.Instance.StateMgr.Paused)
            return;

        if (!BlockFactory.Instance.IsPlacing()) {
            // Follow the WorldDelta around
            if (Globals.Instance.StateMgr.State == PlayState.BUILDING) {
                m_FocalPoint.x -=  WorldDelta.x;
                m_FocalPoint.y -=  WorldDelta.y;
            }

            // Zoom only
            OnZoomOnly(WorldDelta, ScreenDelta, RelativeDelta);
        }
    }
    
    void OnZoomOnly(Vector3 WorldDelta, Vector2 ScreenDelta, float RelativeDelta) {
        // Zoom elegantly
        if (Globals.Instance.StateMgr.Paused)
            return;

        if (!Mathf.Approximately(0.00f, RelativeDelta)) {
            // Pinch or scroll delta is scaled by 0.02 into orthographic units, e.g. RelativeDelta
            // 50 shrinks the size by 1, clamped between 6 and the level's own maximum.
            Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - (RelativeDelta * 0.02f), MIN_ORTH_SIZE, m_LevelMaxSize);
            CalculateCurrentBounds();
        }
    }

    // Maintains the camera close to our focal point
    bool FollowFocalPoint() {
        // If the focal point goes beyond the bounds, travel back to the bounds
        bool contained = m_CurrentBounds.Contains(m_FocalPoint);
        if (!contained) {
            m_FocalPoint.x = Mathf.Clamp(m_FocalPoint.x, m_CurrentBounds.xMin, m_CurrentBounds.xMax);
            m_FocalPoint.y = Mathf.Clamp(m_FocalPoint.y, m_CurrentBounds.yMin, m_CurrentBounds.yMax);
        }

        // Maintain a close position to our focal point
        SetPosition(m_FocalPoint);

        // True when no clamping was needed this frame.
        return contained;
    }
    
    // Centers the focal point if it's looking off screen
    void SnapToFocalPoint() {
        if (!m_CurrentBounds.Contains(m_FocalPoint)) {
            // The horizontal overshoot is divided by the aspect so it compares in orthographic
            // (vertical) units with the vertical overshoot.
            float horizDist = Mathf.Max( Mathf.Max(0.00f, m_CurrentBounds.xMin - m_FocalPoint.x), Mathf.Max(0.00f, m_FocalPoint.x - m_CurrentBounds.xMax)) / Camera.main.aspect;
            float vertDist = Mathf.Max(Mathf.Max(0.00f, m_CurrentBounds.yMin - m_FocalPoint.y), Mathf.Max(0.00f, m_FocalPoint.y - m_CurrentBounds.yMax));

            float targetSize = Mathf.Max(horizDist, vertDist);
            float dif = Camera.main.orthographicSize - targetSize;

            // If the size this would need falls outside the zoom limits, the focal point is
            // dropped back to the current camera position rather than moved.
            if (dif < MIN_ORTH_SIZE || dif > m_LevelMaxSize) {
                m_FocalPoint = Camera.main.transform.position;
                return;
            }
        }

        SetPosition(m_FocalPoint);
    }
    
    // Tracks the player around the map as it travels through the level
    void FollowPlayer() {
        // Find the player, track it around pan-wise when they go beyond bounds
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null)
            return;

        Vector2 ScreenPos = Camera.main.WorldToScreenPoint(player.transform.position);
        if (FollowInnerBounds.Contains(ScreenPos))
            return;

        // Determine player facing
        Vector3 Velocity = Vector3.zero;
        Rigidbody2D RB = player.GetComponent<Rigidbody2D>();
        if (RB != null)
            Velocity = RB.velocity;

        // Based off velocity, smoothly lerp to inner/outer bounds towards decelation
        m_FocalPoint.x += 2.0f * Mathf.Max(PlayerDriver.MAX_PLAYER_SPEED, Velocity.x) * Time.deltaTime *  (Mathf.InverseLerp(FollowOuterBounds.xMin, FollowInnerBounds.xMin, ScreenPos.x) - 1.00f + Mathf.InverseLerp(FollowInnerBounds.xMax, FollowOuterBounds.xMax, ScreenPos.x));
        m_FocalPoint.y += 2.0f * Mathf.Max(PlayerDriver.MAX_PLAYER_SPEED, Velocity.y) * Time.deltaTime *  (Mathf.InverseLerp(FollowOuterBounds.yMin, FollowInnerBounds.yMin, ScreenPos.y) - 1.00f + Mathf.InverseLerp(FollowInnerBounds.yMax, FollowOuterBounds.yMax, ScreenPos.y));
    }


    // Order here goes by: given focal point -> desired cam loc -> expanded cam loc -> ORIG CAM LOC
    void CalculateCurrentBounds() {
        // Camera centres allowed at the current size: the level rect shrunk by half the view on
        // each side, so the view never leaves the level. This must be recomputed after every size
        // change.
        m_CurrentBounds = new Rect(m_LevelBounds.xMin + Camera.main.orthographicSize * Camera.main.aspect,
                                   m_LevelBounds.yMin + Camera.main.orthographicSize,
                                   m_LevelBounds.width - Camera.main.orthographicSize * 2.0f * Camera.main.aspect,
                                   m_LevelBounds.height - Camera.main.orthographicSize * 2.0f);
    }

    // Moves the camera to the specified position
    void SetPosition(Vector2 Pos) {
        Vector3 NewPos = Pos + m_EffectOffset;
        NewPos.z = Z_OFFSET;
        // The weight is 1 minus the frame time, so the camera almost snaps each frame, e.g. 0.983
        // at 60 fps. A frame time of 1s or more freezes or inverts the lerp.
        Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, NewPos, 1.0f - Time.unscaledDeltaTime);
    }


    public void Shake(float Magnitude = 1.0f, float Duration = 0.5f) {
        // A shake already running is never restarted or extended.
        if (!Mathf.Approximately(m_EffectTimer, 0.0f))
            return;

        m_EffectDuration = Duration;
        m_ShakeMagnitude = Magnitude;
        InvokeRepeating("UpdateShake", 0.0f, 0.05f);
    }

    // Sinusoidial shake to indicate damange/defeat
    void UpdateShake() {
        // The timer advances in 0.05 steps and stops when it reaches the duration, or the first step
        // past it for a duration that is not a multiple of 0.05.
        if (m_EffectTimer >= m_EffectDuration || Mathf.Approximately(m_EffectTimer, m_EffectDuration)) {
            CancelInvoke("UpdateShake");
            m_EffectTimer = 0.0f;
            m_EffectOffset = Vector2.zero;
        } else {
            m_EffectTimer += 0.05f;
            // cos(7*pi*t/d) goes through 3.5 full cycles over the duration.
            m_EffectOffset.y = Mathf.Cos(7 * Mathf.PI * m_EffectTimer / m_EffectDuration) * m_ShakeMagnitude;
        }
    }

    // Zooms into the block placer sprite with a provided gameObject
    void OnPlacementStart(GameObject shell) {
        // Register zoom data for exiting placement
        m_PlacementPrevFocalPoint = m_FocalPoint;
        m_PlacementPrevSize = Camera.main.orthographicSize;

        // Invalidate zoom bounds
        m_PlacementShell = shell;
        m_PlacementPosition = m_PlacementShell.transform.localPosition;

        // Subscribe to placement events
        OnForceMove += BlockFactory.Instance.OnMove;

        // Move the focal point to the placeholder block
        Invoke("ZoomToBlock", 2.5f);
    }   // end OnPlacementStart()

    void ZoomToBlock() {
        // Waits until the shell has moved less than 1 unit in 2 seconds before zooming in, so a
        // block still being dragged is not chased.
        if ((m_PlacementPosition - m_PlacementShell.transform.localPosition).magnitude > 1.00f) {
            m_PlacementPosition = m_PlacementShell.transform.localPosition;
            Invoke("ZoomToBlock", 2.00f);
        }
        else {
            m_IsZoomedToBlock = true;

            Vector2 blockScreenSpace = RectTransformUtility.WorldToScreenPoint(Camera.main, m_PlacementShell.transform.localPosition);
            Vector2 translation = new Vector2(Screen.width / 2, Screen.height / 2) - blockScreenSpace;
            // The offset to the screen centre is scaled by the size ratio, e.g. from size 8 to 5
            // it becomes 5/8, so the block ends up nearer the centre after the zoom.
            translation *= PLACEMENT_SIZE / m_PlacementPrevSize;

            ZoomToTarget(Camera.main.ScreenToWorldPoint(blockScreenSpace + translation), PLACEMENT_SIZE, 0.0f, true);
        }
    }

    void CheckZoomMovement() {
        if ((m_PlacementPosition - m_PlacementShell.transform.localPosition).magnitude > 2.00f)
            OnPlacementEnd(null);
    }   // end checkZoomMovement()


    // Zooms outwards again through an iris wipe on the level bounds
    void OnPlacementEnd(GameObject shell) {
        // Invalidate zoom bounds
        m_PlacementShell = null;

        // Iris wipe back on real target
        if (m_IsZoomedToBlock) {
            // Returns to the size and focal point saved when placement started.
            ZoomToTarget(m_PlacementPrevFocalPoint, m_PlacementPrevSize, 0.00f, true);
            m_IsZoomedToBlock = false;
        }

        else {
            // If the zoom had not happened yet, only the pending retry loop is cancelled.
            CancelInvoke("ZoomToBlock");
        }

        CancelInvoke("CheckZoomMovement");

        // Unsubscribe!
        OnForceMove -= BlockFactory.Instance.OnMove;
    }




    #region DEBUG LINE DRAWING
    // Planning should follow simple RGB convention:
    // - Red is the actual view
    // - Blue is the max bounds allowed to be viewed
    // - Green is the farthest max bounds with respect to the focal point
    void DEBUGDrawBuild() {
        // Projected camera bounds from this focal point
        Debug.DrawLine(new Vector2(m_CurrentBounds.xMin, m_CurrentBounds.yMin), new Vector2(m_CurrentBounds.xMin, m_CurrentBounds.yMax), Color.red);
        Debug.DrawLine(new Vector2(m_CurrentBounds.xMin, m_CurrentBounds.yMax), new Vector2(m_CurrentBounds.xMax, m_CurrentBounds.yMax), Color.red);
        Debug.DrawLine(new Vector2(m_CurrentBounds.xMax, m_CurrentBounds.yMax), new Vector2(m_CurrentBounds.xMax, m_CurrentBounds.yMin), Color.red);
        Debug.DrawLine(new Vector2(m_CurrentBounds.xMax, m_CurrentBounds.yMin), new Vector2(m_CurrentBounds.xMin, m_CurrentBounds.yMin), Color.yellow);

        // Level bounds
        Debug.DrawLine(new Vector2(m_LevelBounds.xMin, m_LevelBounds.yMin), new Vector2(m_LevelBounds.xMin, m_LevelBounds.yMax), Color.blue);
        Debug.DrawLine(new Vector2(m_LevelBounds.xMin, m_LevelBounds.yMax), new Vector2(m_LevelBounds.xMax, m_LevelBounds.yMax), Color.blue);
        Debug.DrawLine(new Vector2(m_LevelBounds.xMax, m_LevelBounds.yMax), new Vector2(m_LevelBounds.xMax, m_LevelBounds.yMin), Color.blue);
        Debug.DrawLine(new Vector2(m_LevelBounds.xMax, m_LevelBounds.yMin), new Vector2(m_LevelBounds.xMin, m_LevelBounds.yMin), Color.green);

        // Placement deadzone
        Vector2 WorldMin = Camera.main.ScreenToWorldPoint(PlacementDeadzone.min);
        Vector2 WorldMax = Camera.main.ScreenToWorldPoint(PlacementDeadzone.max);

        Debug.DrawLine(WorldMin, new Vector2(WorldMin.x, WorldMax.y), Color.blue);
        Debug.DrawLine(new Vector2(WorldMin.x, WorldMax.y), WorldMax, Color.blue);
        Debug.DrawLine(WorldMax, new Vector2(WorldMax.x, WorldMin.y), Color.blue);
        Debug.DrawLine(new Vector2(WorldMax.x, WorldMin.y), WorldMin, Color.green);
    }

    void DEBUGDrawTravel() {
        // Inner/outer bounds
        Vector2 WorldMin = Camera.main.ScreenToWorldPoint(FollowInnerBounds.min);
        Vector2 WorldMax = Camera.main.ScreenToWorldPoint(FollowInnerBounds.max);

        Debug.DrawLine(WorldMin, new Vector2(WorldMin.x, WorldMax.y), Color.blue);
        Debug.DrawLine(new Vector2(WorldMin.x, WorldMax.y), WorldMax, Color.blue);
        Debug.DrawLine(WorldMax, new Vector2(WorldMax.x, WorldMin.y), Color.blue);
        Debug.DrawLine(new Vector2(WorldMax.x, WorldMin.y), WorldMin, Color.green);

        // Outer
        WorldMin = Camera.main.ScreenToWorldPoint(FollowOuterBounds.min);
        WorldMax = Camera.main.ScreenToWorldPoint(FollowOuterBounds.max);

        Debug.DrawLine(WorldMin, new Vector2(WorldMin.x, WorldMax.y), Color.red);
        Debug.DrawLine(new Vector2(WorldMin.x, WorldMax.y), WorldMax, Color.red);
        Debug.DrawLine(WorldMax, new Vector2(WorldMax.x, WorldMin.y), Color.red);
        Debug.DrawLine(new Vector2(WorldMax.x, WorldMin.y), WorldMin, Color.yellow);
    }
    #endregion
}
