/*
 * Drives the main camera for a 2D tower level. While building, the player drags to pan and pinch
 * to zoom, and a release flings the camera with momentum that decays each frame. While travelling,
 * the camera snaps to the followed target plus a fixed offset. It subscribes to input and state
 * events from the global managers in Start and removes them in OnDestroy. After moving, the camera
 * is clamped so its whole view stays inside an object named CameraExtents.
 */
using UnityEngine;

public class Camera2DFollowMM : MonoBehaviour 
{
	public float damping = 1;
	public float lookAheadFactor = 10;
	public float lookAheadReturnSpeed = 0.5f;
	public float lookAheadMoveThreshold = 0.1f;
	public float edgeCameraSpeed = 0.1f;
	public float edgeCameraBorder = 50f;
	public Transform targetPlayer;
	public Transform targetBuilder;
	public float focusSpeed;
	public float cameraFollowOffsetX;
	public float cameraFollowOffsetY;

	private bool movingCamera;

	static float background_width = 1024;
	static float background_height = 758;
	public static float pixelsToUnits = 100;
	private float m_OffsetZ;
	private Vector3 m_LastTargetPosition;
	private Vector3 m_CurrentVelocity;
	private Vector3 m_LookAheadPos;
	private float cameraMinimumX;
	private float cameraMaximumX;
	private float cameraMinimumY;
	private float cameraMaximumY;
	private Vector2 cameraMomentum = new Vector2(0,0);
	private Vector3 lastMomentum = new Vector3(0,0,0);
	private GameObject spawnPoint;

	public float cameraMinSize;
	public float cameraMaxSize;

	
	/// <summary>
	/// Computed once, when the component is created, from the screen size over a 1024 by 758
	/// background; a 2048 by 1516 screen gives (2, 2, 1).
	/// </summary>
	public Vector3 scalingFactor = new Vector3(Screen.width / background_width, Screen.height / background_height, 1);

	private float lastTouchDelta = -1;
	private float currentTouchDelta = -1;

	private float m_InitialSize;

	private int m_cameraMode;

	void Start()
	{
		m_cameraMode = 0;
		Globals.Instance.StateMgr.OnPauseChange += OnPauseChange;
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;

		Globals.Instance.InputMgr.OnContact += Press;
		Globals.Instance.InputMgr.OnMove += MoveCamera;
		Globals.Instance.InputMgr.OnRelease += AddCameraMomentum;

		// Zoom in MoveCamera is clamped to 0.5 to 1.5 times this starting size, and entering
		// travel restores it.
		m_InitialSize = Camera.main.orthographicSize;

	}

	void Awake()
	{
	}

	void OnDestroy()
	{
		Globals.Instance.StateMgr.OnPauseChange -= OnPauseChange;
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;

		Globals.Instance.InputMgr.OnContact -= Press;
		Globals.Instance.InputMgr.OnMove -= MoveCamera;
		Globals.Instance.InputMgr.OnRelease -= AddCameraMomentum;

	}

	private void OnPauseChange( bool isPaused )
	{
		EnableBlur(isPaused);
	}

	private void OnStateChange( PlayState prevState, PlayState nextState )
	{
		
		// Looked up on every state change so that building starts at the current level's spawn
		// point.
		spawnPoint = GameObject.FindWithTag("Spawn");

		if ( nextState == PlayState.TRAVELLING )
		{
            Camera.main.orthographicSize = m_InitialSize; // reset zoom
            Globals.Instance.InputMgr.CameraEnabled = false;
			transform.parent = null;
			EnableBlur(false);
		}
		else if ( nextState == PlayState.BUILDING )
		{
			Globals.Instance.InputMgr.CameraEnabled = true;
			EnableBlur(false);

			transform.localPosition = new Vector3(0, 0, -5);
			Vector3 start = new Vector3(spawnPoint.transform.position.x, spawnPoint.transform.position.y, -5);
			// Only x and y come from the spawn point; z is kept at -5 so the camera stays in front
			// of the 2D scene.
			transform.localPosition = start;
			
		}

		if (nextState == PlayState.TRAVELLING) {
			Globals.Instance.InputMgr.CameraEnabled = true;
		}
		transform.parent = null;
	}

	public void SetTarget( Transform target )
	{
		targetPlayer = target;
		m_LastTargetPosition = targetPlayer.position;
		// Only the z offset is kept; followTargetPlayer keeps the camera's own z and replaces only
		// x and y.
		m_OffsetZ = (transform.position - targetPlayer.position).z;
	}
	// Update is called once per frame
	void Update () 
	{

		// Only building and travelling move the camera. Clamping runs after the move, so each
		// frame ends inside the extents.
		switch( Globals.Instance.StateMgr.State )
		{

		case PlayState.BUILDING:	
			UpdateCamera(); 
			ClampCamera();
			break;
		case PlayState.TRAVELLING:
			followTargetPlayer();
			ClampCamera();
			break;
		}
	}

	void MoveToPlayer()
	{
		if ( spawnPoint == null )
		{
			return;
		}

		Vector3 newPosition = transform.position;
		newPosition.x = spawnPoint.transform.position.x + cameraFollowOffsetX;
		newPosition.y = spawnPoint.transform.position.y + cameraFollowOffsetY;
		
		// Once within one step of the spawn point plus offset, the state switches to travelling
		// instead of moving. Otherwise the camera moves at most focusSpeed units per frame.
		if ( Vector3.Distance(transform.position,newPosition) <= focusSpeed )
		{
			Globals.Instance.StateMgr.SetState(PlayState.TRAVELLING);
			return;
		}
		transform.position = Vector3.MoveTowards(transform.position, newPosition, focusSpeed);

	}

	void UpdateCamera()
	{
		if (Globals.Instance.InputMgr.CameraEnabled && !Globals.Instance.StateMgr.Paused ) {
			Vector3 nextPosition = Camera.main.transform.position;
			
			nextPosition.x += cameraMomentum.x;
			nextPosition.y += cameraMomentum.y;
			Camera.main.transform.position = nextPosition;
            // Momentum is applied before it decays by 10% per frame, so a fling of 1 unit moves 1,
            // then 0.9, then 0.81 units, and so on.
            cameraMomentum = Vector3.Lerp(cameraMomentum, new Vector3(0, 0, 0), 0.1f);
		}
	}


    void followTargetPlayer() {

        if (targetPlayer == null) {
            return;
		}

        Vector3 newPosition = transform.position;
		newPosition.x = targetPlayer.position.x + cameraFollowOffsetX;
		newPosition.y = targetPlayer.position.y + cameraFollowOffsetY;
		
		transform.position = newPosition;
		
	}


	void followTargetBuilder()
	{
		Vector3 targetPos = targetBuilder.position;

		// Smooth time is a quarter of damping, so the default damping of 1 reaches the builder in
		// about 0.25 seconds.
		Vector3 newPos = Vector3.SmoothDamp(transform.position, targetPos, ref m_CurrentVelocity, damping * 0.25f );

		transform.position = newPos;
	}

	private void Press( Vector3 worldPos,  Vector2 ScreenPos ) 
	{
		// Whether a drag pans is decided once, at contact. A gesture that starts while a block is
		// being placed never pans, even after placing ends.
		if ( !BlockFactory.Instance.IsPlacing() && Globals.Instance.InputMgr.CameraEnabled && !Globals.Instance.StateMgr.Paused )
		{
			movingCamera = true;
		}
		else
		{
			movingCamera = false;
		}
	}

	private void MoveCamera( Vector3 WorldDelta,  Vector2 ScreenDelta, float RelativeDelta)
	{

		if ( !Globals.Instance.StateMgr.Paused && Globals.Instance.InputMgr.CameraEnabled )
		{
            if (BlockFactory.Instance.IsPlacing()) {
				
				Vector3 currentPos = Camera.main.transform.position;
				Camera.main.transform.position = currentPos;
            } else if (movingCamera) {
				
                // no cameraMomentum while moving
                cameraMomentum = new Vector2(0, 0); ;
                Vector3 currentPos = Camera.main.transform.position;
                // Subtracting the world delta makes the scene follow the finger: dragging right
                // moves the camera left.
                currentPos.x -= WorldDelta.x;
                currentPos.y -= WorldDelta.y;
                Camera.main.transform.position = currentPos;
                //store the last cameraMomentum to use for adding to the cameraMomentum if released
                lastMomentum = WorldDelta;

                // zoom
				float currentSize = Camera.main.orthographicSize;
                // Lerping halfway to size minus 0.02 times RelativeDelta lowers the size by 0.01
                // times RelativeDelta, so a delta of 10 zooms in by 0.1 before clamping.
                currentSize = Mathf.Lerp(currentSize, currentSize - (RelativeDelta * 0.02f), 0.5f);
				Camera.main.orthographicSize = Mathf.Clamp(currentSize, m_InitialSize * 0.5f, m_InitialSize * 1.5f);

				ClampCamera();
            }
		}
	}

	private void AddCameraMomentum()
	{
		if ( !BlockFactory.Instance.IsPlacing() && Globals.Instance.InputMgr.CameraEnabled && !Globals.Instance.StateMgr.Paused )
		{
			// On release, the fling goes opposite the last drag delta, matching the pan direction;
			// UpdateCamera then applies it and lets it decay.
			cameraMomentum = -lastMomentum;
		}
	}

	private void ClampCamera()
	{
		// Bounds are read from the scene on every call, so moving or resizing CameraExtents takes
		// effect at once. Without that object, nothing is clamped.
		GameObject restrainingBox = GameObject.Find("CameraExtents");
		if ( restrainingBox == null )
		{
			return;
		}
		cameraMinimumX = restrainingBox.transform.position.x - restrainingBox.GetComponent<MeshRenderer>().bounds.extents.x;
		cameraMaximumX = restrainingBox.transform.position.x + restrainingBox.GetComponent<MeshRenderer>().bounds.extents.x;
		cameraMinimumY = restrainingBox.transform.position.y - restrainingBox.GetComponent<MeshRenderer>().bounds.extents.y;
		cameraMaximumY = restrainingBox.transform.position.y + restrainingBox.GetComponent<MeshRenderer>().bounds.extents.y;


		if ( Globals.Instance.StateMgr.State == PlayState.TRAVELLING )
		{
			// While travelling, the right edge is pulled in to 5 units past the goal marker if
			// that is nearer.
			cameraMaximumX = Mathf.Min(cameraMaximumX,GameObject.Find("goalMarker").transform.position.x + 5);
		}


		// Visible world width and height at the current zoom. Each bound is moved inward by half
		// of these so the view's edges, not just its centre, stay inside: extents from 0 to 20
		// with a 10-wide view let the centre range from 5 to 15.
		float camWidth = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;
		float camHeight = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, 0)).y - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).y;
		
		cameraMinimumX = cameraMinimumX + (camWidth / 2);
		
		cameraMaximumX = cameraMaximumX - (camWidth / 2);
		
		cameraMinimumY = cameraMinimumY + (camHeight / 2);
		
		cameraMaximumY = cameraMaximumY - (camHeight / 2);

		Camera.main.transform.position = new Vector3
		(Mathf.Clamp(Camera.main.transform.position.x, cameraMinimumX, cameraMaximumX), Mathf.Clamp(Camera.main.transform.position.y, cameraMinimumY, cameraMaximumY), Camera.main.transform.position.z);
		
	}
	
	public void EnableBlur(bool enable)
	{
		UnityStandardAssets.ImageEffects.Blur blurOptimized = gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
	}
}
