/*
 * Gives a block's rigidbody pause, rewind and end-of-level behaviour driven by game state. Pausing
 * stores the velocity and makes the body kinematic; unpausing restores both. Entering TRAVELLING
 * records the starting pose as sample 0. Returning to BUILDING snaps the body back to that pose,
 * or, for objects created outside BUILDING, hands the block back to BlockMgr and destroys it.
 * Sample appends poses while not paused, and TweenToSample replays them backwards. On COMPLETION
 * or DEFEAT the body gets a random upward impulse.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhysicalItemDriver : MonoBehaviour {
    //How often we sample the physical things
    public float SampleInterval = 1.0f;
    /// <summary>
    /// Set in Start: true only for objects created while the game is BUILDING.
    /// </summary>
    private bool m_RewindEnabled = true;

    //The rigid body
    private Rigidbody2D m_RB;
    //Where they end up.  This is set when the object is having it's physics disabled.
    private Vector2 m_CurrentVelocity = Vector2.zero;

    //What kinmaticness the object is (or if it's not existent in attachid)
    private bool m_IsKinematic;

    private List<Vector3> m_PositionSamples = new List<Vector3>();
    private List<Quaternion> m_RotationSamples = new List<Quaternion>();
    private float m_LastSampleTime;
    private float m_PlaybackMultiplier = 10.0f; //The speed of the entire thing

	// Use this for initialization
	void Start () {
		m_RB = GetComponent<Rigidbody2D>();
        // Without a rigidbody the component subscribes to nothing, and every handler returns
        // early.
        if (m_RB == null)
        {
            return;
        }

        m_IsKinematic = m_RB.isKinematic;
		Globals.Instance.StateMgr.OnPauseChange += OnPauseChange;
		Globals.Instance.StateMgr.OnStateChange += OnGameStateChange;

		//Load the dust prefab
		GameObject dust = Instantiate(Resources.Load<GameObject>("Prefabs/dustPrefab"));
		dust.transform.SetParent(transform);
		// Sizes the first particle system found on this object or its children from the parent
		// BlockDriver's DustParticleSize.
		GetComponentInChildren<ParticleSystem>().startSize = GetComponentInParent<BlockDriver>().DustParticleSize;


		m_RewindEnabled = Globals.Instance.StateMgr.State == PlayState.BUILDING;
	}

	void OnDestroy()
	{
        if (m_RB == null)
        {
            return;
        }
        Globals.Instance.StateMgr.OnPauseChange -= OnPauseChange;
		Globals.Instance.StateMgr.OnStateChange -= OnGameStateChange;
		CancelInvoke("Sample");
	}
	
	// Update is called once per frame
	void Update () {
    }

    void OnPauseChange(bool isPaused)
    {
        if (m_RB == null)
        {
            return;
        }
        // In DEFEAT and COMPLETION, pause changes leave the physics state untouched.
        if (Globals.Instance.StateMgr.State == PlayState.DEFEAT || Globals.Instance.StateMgr.State == PlayState.COMPLETION)
        {
            return;
        }
		if(isPaused)
		{
			m_CurrentVelocity = m_RB.velocity;
			m_RB.Sleep();
		} else {
			m_RB.velocity = m_CurrentVelocity;
			m_RB.WakeUp();
		}
		// ORing with the original flag keeps an originally kinematic body kinematic after
		// unpausing.
		m_RB.isKinematic = m_IsKinematic || isPaused;
	}

	void OnGameStateChange(PlayState prevState, PlayState nextState)
	{
        if (m_RB == null)
        {
            return;
        }

        // Starting a run resets the samples to a single entry, the pose to rewind to.
        if (nextState == PlayState.TRAVELLING && m_RewindEnabled)
		{
            m_PositionSamples.Clear();
			m_RotationSamples.Clear();
			m_PositionSamples.Add (this.transform.position);
			m_RotationSamples.Add (this.transform.rotation);
		}
		else if((prevState == PlayState.TRAVELLING || prevState == PlayState.DEFEAT) && nextState == PlayState.BUILDING)
		{
            if (m_RewindEnabled)
            {
                // Index 0 is the pose recorded when TRAVELLING began. If nothing was recorded, the
                // list is empty and this throws.
                this.transform.position = m_PositionSamples[0];
                this.transform.rotation = m_RotationSamples[0];

                m_RB.velocity = Vector2.zero;
            } else
            {
                Globals.Instance.BlockMgr.ReturnBlock(this.gameObject);
                Destroy(this.gameObject);
            }
		}
		else if(nextState == PlayState.COMPLETION || nextState == PlayState.DEFEAT)
		{
            // Impulse with x in -40..40 and y in 20..40, so blocks scatter upward.
            GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(-40.0f, 40.0f), UnityEngine.Random.Range(20.0f, 40.0f)), ForceMode2D.Impulse);
		}
	}

	void Sample()
	{
        if (Globals.Instance.StateMgr.Paused)
        {
            return;
        }
		m_PositionSamples.Add(this.transform.position);
		m_RotationSamples.Add(this.transform.rotation);
		m_LastSampleTime = Time.time;
	}

	void TweenToSample()
	{
		// Drops the newest sample, which is the pose the object is already at, then tweens to the
		// one before it. Samples A, B, C, D go to C, then B, then the count reaches 1 and the
		// object snaps to A. An empty list makes RemoveAt throw.
		m_PositionSamples.RemoveAt(m_PositionSamples.Count - 1);
		m_RotationSamples.RemoveAt(m_RotationSamples.Count - 1);

		if(m_PositionSamples.Count == 1)
		{
			Debug.Log ("Playback complete: " + gameObject);
            m_RB.velocity = Vector2.zero;
            this.transform.position = m_PositionSamples[0];
            this.transform.rotation = m_RotationSamples[0];
            // Physics comes back 0.1 s after the final snap.
            Invoke("ReactivatePhysics", 0.1f);
            return;
		}

		// Each step takes a fifth of SampleInterval, and the next step starts when this move tween
		// completes.
		LeanTween.move(gameObject, m_PositionSamples[m_PositionSamples.Count - 1], SampleInterval * 0.2f).setOnComplete(()=>{TweenToSample();});
		LeanTween.rotate(gameObject, m_RotationSamples[m_RotationSamples.Count - 1].eulerAngles, SampleInterval * 0.2f);
	}

	/// <summary>
	/// Restores the original kinematic flag and resets the sprite tint to white.
	/// </summary>
	void ReactivatePhysics()
	{
		m_RB.isKinematic = m_IsKinematic;

        if(gameObject.GetComponent<SpriteRenderer>() != null)
        {
            gameObject.GetComponent<SpriteRenderer>().color = Color.white;
        }
	}

	void OnCollisionEnter2D(Collision2D col)
	{
		if(col.gameObject.CompareTag("Block"))
		{
			//Play the stupid dust
			if(col.relativeVelocity.magnitude > 1.0f && GetComponentInChildren<ParticleSystem>() != null)
			{
				// Moves the dust emitter to the first contact point before playing, so the dust
				// appears where the blocks met.
				GetComponentInChildren<ParticleSystem>().transform.position = col.contacts[0].point;
				GetComponentInChildren<ParticleSystem>().Play();
			}
		}
	}

	void OnTap(Collider2D[] Targets)
	{
		if(Globals.Instance.StateMgr.State != PlayState.TRAVELLING)
		{
			return;
		}
		if(Targets != null && Targets.Length > 0)
		{
		}
	}
}
