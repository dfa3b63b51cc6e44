using UnityEngine;

public delegate void PlayerUpdateHandler(PlayerDriver Player);

/// <summary>
/// Drives the auto-walking character: IDLE until StartWalking, WALKING, JUMPING on a tap, and
/// COMPLETE after OnVictory, which stops horizontal movement for good.
/// </summary>
public class PlayerDriver : MonoBehaviour {

	private Animator m_Anim;
  
	private Rigidbody2D m_Rigidbody2D;
  public CircleCollider2D BaseCollider;
  public LayerMask GroundMask;

  /// <summary>
  /// Counts consecutive one-second progress checks in which the player moved no more than 2 units
  /// to the right.
  /// </summary>
  private int m_StallCount = 0;
  private float m_StallTimer;


  //movement config
  public static float MAX_PLAYER_SPEED = 3f;
  private float m_JumpForce = 750f;
  
  private PlayerState m_State = PlayerState.IDLE;

  private Vector2 m_LastPosition = Vector2.zero;

  private int m_Stars = 0;

  GroundDetection m_GroundCheck;
  float m_CurrentAnimSpeed = 1f;

  Vector2 m_TargetVelocity = Vector2.zero;
  Vector2 m_PrevVelocity = Vector2.zero;

  void Awake()
  {
    m_Anim = GetComponentInChildren<Animator>();
    m_Rigidbody2D = GetComponent<Rigidbody2D>();
    m_GroundCheck = GetComponent<GroundDetection>();

    if(m_GroundCheck != null)
    {
      m_GroundCheck.ParentCollider = BaseCollider;
    }

    // Subscribed in Awake but removed in OnDestroy, so the handlers never outlive this object.
    Globals.Instance.StateMgr.OnStateChange += OnGameStateChange;
    Globals.Instance.StateMgr.OnPauseChange += OnPause;
  }

  private void OnDestroy()
  {
    Globals.Instance.StateMgr.OnStateChange -= OnGameStateChange;
    Globals.Instance.StateMgr.OnPauseChange -= OnPause;

    //unregister tapping player
    Globals.Instance.InputMgr.OnObjectTap -= OnTap;
    Debug.Log("Player unregistered for tap");
  }

  void FixedUpdate()
  {
    //if we've gotten to the end, we're done
    if (m_State == PlayerState.COMPLETE)
    {
      // Once complete, horizontal velocity is held at zero while gravity still applies, so the
      // player can land after a victory jump.
      m_Anim.SetBool("Grounded", m_GroundCheck.Grounded);
      m_Rigidbody2D.velocity = new Vector2(0f, m_Rigidbody2D.velocity.y);
      return;
    }

    //stop update if the level is paused
    if (Globals.Instance.StateMgr.Paused) { return; }


    // A ratio of 1 snaps straight to the target and 0 leaves the physics velocity untouched; the y
    // component always carries over, so only x is steered.
    m_TargetVelocity = new Vector2(MAX_PLAYER_SPEED, m_Rigidbody2D.velocity.y);

    float lerpRatio = 0f;

    switch(m_State)
    {
      case (PlayerState.IDLE):
        m_TargetVelocity = new Vector2(0f, m_Rigidbody2D.velocity.y);
        lerpRatio = 1f;
      break;
      case (PlayerState.WALKING):
        m_TargetVelocity = new Vector2(MAX_PLAYER_SPEED, m_Rigidbody2D.velocity.y);
        // Ground contact gives firm control at 0.8, while in the air the steering is loose at 0.1.
        lerpRatio = m_GroundCheck.CanJump ? 0.8f : 0.1f;
      break;
      case (PlayerState.JUMPING):
        m_TargetVelocity = new Vector2(MAX_PLAYER_SPEED, m_Rigidbody2D.velocity.y);
        // A ratio of 0 while touching something mid-jump leaves physics alone, so a wall contact
        // is not overridden.
        lerpRatio = m_GroundCheck.InContact ? 0.0f : 0.8f;
        // Requiring downward velocity on the previous step keeps the jump's first frames, still
        // grounded, from dropping straight back to WALKING.
        if (m_GroundCheck.Grounded && m_PrevVelocity.y < -0.01f)
        { 
          m_State = PlayerState.WALKING;
        }
      break;
    }

    //set our velocity to a lerped value between our actual velocity and target velocity, per our lerp ratio
    m_Rigidbody2D.velocity = Vector2.Lerp(m_Rigidbody2D.velocity, m_TargetVelocity, lerpRatio);
           

    //set our animator speed based on our player speed (this will cause it to start playing when we first start moving horizontally)
    m_Anim.SetFloat("VSpeed", m_TargetVelocity.y);
    m_Anim.SetFloat("HSpeed", Mathf.Abs(m_TargetVelocity.x));
    Debug.DrawRay(transform.position, m_Rigidbody2D.velocity, Color.white);
    Debug.DrawRay(transform.position, m_TargetVelocity, Color.red);

    m_Anim.SetBool("Grounded", m_GroundCheck.Grounded);

    // Only a hard landing, falling faster than 9 units per second on the last step, shakes the
    // camera.
    if(m_GroundCheck.Grounded && m_PrevVelocity.y < -9.0f)
    {
      var cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraDriver>();
      if(cam != null)
      {
        cam.Shake(0.03f, 0.3f);
      }
    }

    //save our previous velocity to compare in the next frame
    m_PrevVelocity = m_Rigidbody2D.velocity;
  }

  /// <summary>
  /// Resets for a new run: placed at the Spawn-tagged object, stationary, IDLE and with zero stars.
  /// This assumes a Spawn object exists.
  /// </summary>
  void OnSpawn()
  {
    gameObject.SetActive(true);
    m_Rigidbody2D.velocity = Vector2.zero;

    gameObject.transform.position = GameObject.FindWithTag("Spawn").transform.position;

    m_Anim.SetBool("Won", false);
    m_Anim.SetBool("Grounded", true);

    var mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
    if (mainCamera != null)
    {
      var camFollow = mainCamera.GetComponent<Camera2DFollowMM>();
      if (camFollow != null)
      {
        camFollow.SetTarget(gameObject.transform);
      }
    }
    m_Stars = 0;
    m_State = PlayerState.IDLE;
  }

  public void StartWalking()
  {
    m_State = PlayerState.WALKING;
    m_Anim.SetBool("bBlocked", false);
    m_LastPosition = transform.position;
    // Progress is sampled every second from one second after walking starts.
    InvokeRepeating("CheckProgress", 1f, 1f);

    //register player for tap events so we can jump
    Globals.Instance.InputMgr.OnObjectTap += OnTap;
    Debug.Log("Player registered for tap");
  }

  void IncrementStallTimer()
  {
    m_StallTimer += 0.01f;

    var sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
    foreach(var sprite in sprites)
    {
    }
  }

  void CheckProgress()
  { 
    // More than 2 units of rightward movement since the last sample counts as progress and resets
    // the stall tracking.
    if (transform.position.x - m_LastPosition.x > 2f)
    {
      m_StallCount = 0;
      m_StallTimer = 0f;
      m_LastPosition = transform.position;
      CancelInvoke("IncrementStallTimer");

      var sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
      foreach (var sprite in sprites)
      {
      }
    }
    else
    {
      m_StallCount++;
    }

    // The check is equality, so the timer starts once, on the fifth stalled check, and is not
    // restarted while the count keeps rising.
    if(m_StallCount == 5)
    { 
      InvokeRepeating("IncrementStallTimer", 0.05f, 0.05f);
    }
  }

  void OnHide()
  {
    gameObject.SetActive(false);
  }

  private void OnGameStateChange(PlayState prevState, PlayState nextState)
  {
    if(nextState == PlayState.TRAVELLING)
    {
      OnSpawn();
    }

    //when we enter the completion state, we can react to the results
    else if(nextState == PlayState.COMPLETION)
    {
      // Stars collected during the run are handed to the progress manager when the completion
      // state begins.
      var victory = Globals.Instance.ProgressMgr.SetCurrentLevelComplete(m_Stars);
    }

    //if we ever leave the completion screen, we can destroy ourselves
    else
    { 
      Destroy(gameObject);
    }
  }

  void OnPause(bool isPaused)
  {
    if (isPaused)
    {
      // The current speed is saved so resuming restores it instead of assuming 1.
      m_CurrentAnimSpeed = m_Anim.speed;
      m_Anim.speed = 0f;
    }
    else
    {
      m_Anim.speed = m_CurrentAnimSpeed;
    }

    // Making the body kinematic freezes it against gravity and forces while paused.
    m_Rigidbody2D.isKinematic = isPaused;
  }

  
  void OnTap(Collider2D[] Targets)
  {   
    //make sure we're actually grounded
    if (!m_GroundCheck.CanJump || Globals.Instance.StateMgr.Paused) { return; }

    //if we registered a hit, check to make sure it is our collider
    //if this tap is meant for us, we jump, else someone else can handle it,
    //or it will be evaluated and disregarded further down the line
    if (Targets != null && Targets.Length > 0)
    {
      bool bContainsPlayer = false;
      foreach (var collider in Targets)
      {
        if (collider.gameObject == gameObject)
        {
          bContainsPlayer = true;
          break;
        }
      }
        
      if(!bContainsPlayer) { return; }
    }

    // While a block is selected, taps are left to block placement.
    if (BlockFactory.Instance.HasSelected) { return; }

    m_Anim.SetTrigger("OnJump");
    // Vertical velocity is cleared first so every jump has the same height however the player was
    // moving.
    m_Rigidbody2D.velocity = new Vector2(m_Rigidbody2D.velocity.x, 0f);
    m_Rigidbody2D.AddForce(new Vector2(0f, m_JumpForce));

    m_State = PlayerState.JUMPING;

    //tell our ground controller that we jumped so it can set a timer
    m_GroundCheck.OnJump();

    Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.JUMP);
  }

  public void OnTeleport()
  {
    // A small upward push of 150, which is 0.2 of the jump force, as the player reappears.
    m_Rigidbody2D.AddForce(new Vector2(0f, m_JumpForce * 0.2f));

    m_Anim.SetBool("IsTravelling", true);
    m_Anim.Play("Walk");
  }

  public void OnStarCollected()
  {
    m_Stars++; 
  }

  public void OnVictory()
  {
    m_Anim.SetBool("Won", true);
    m_Rigidbody2D.velocity = new Vector2(0f, m_Rigidbody2D.velocity.y);
    Debug.Log("Level won!");
    m_State = PlayerState.COMPLETE;

    CancelInvoke("CheckProgress");
    CancelInvoke("IncrementStallTimer");
    // The sprites are fetched before tap unregistration and UI changes, then all tinted white at
    // the end.
    var sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();

    //unregister player for tap events so we don't jump nonsensically
    Globals.Instance.InputMgr.OnObjectTap -= OnTap;
    Debug.Log("Player unregistered for tap");

    var gameUI = GameObject.FindGameObjectWithTag("GameUI");
    if(gameUI != null)
    {
      var panel = gameUI.GetComponent<GamePanelDriver>();
      if (panel != null)
      {
        panel.DisableGoButton();
      }
    }

    foreach (var sprite in sprites)
    {
      sprite.color = Color.white;
    }
  }

  public void InvokeJump()
  {
    // Delays the victory jump by 0.4 seconds; its force is 600, which is 0.8 of the jump force.
    Invoke("VictoryJump", 0.4f);
  }

  void VictoryJump()
  {
    m_Rigidbody2D.AddForce(new Vector2(0f, m_JumpForce * 0.8f));
  }
}
