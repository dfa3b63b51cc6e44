/*
 * Plays collision sounds for a block and makes sure each of its rigidbodies carries a
 * PhysicalItemDriver. A sound plays only when the source is idle, effects are enabled, impact
 * speed exceeds 2 and the game is BUILDING or TRAVELLING. Each sound then mutes the block for half
 * a second. The pause and state handlers are subscribed but have empty bodies.
 */
using UnityEngine;

//VERY simple class. Controls individual block clips and types
public class BlockDriver : MonoBehaviour {
    public BlockType Type;
    public Sprite Icon;
    public bool PreventOverlap;
    public AudioClip[] CollisionClips;
    public float DustParticleSize = 4.0f;
    private AudioSource m_audioSource;
    private bool m_audioEnabled = true;

    void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
    }

    // Use this for initialization
    void Start () {
		Globals.Instance.StateMgr.OnPauseChange += OnPauseChange;
		Globals.Instance.StateMgr.OnStateChange += OnGameStateChange;

		// Covers the block's own body and those of its children. Existing drivers are kept, so
		// none gets a second one.
		Rigidbody2D[] bodies = gameObject.GetComponentsInChildren<Rigidbody2D>();
		foreach(Rigidbody2D rb in bodies)
		{
			if(rb.gameObject.GetComponent<PhysicalItemDriver>() == null)
			{
				rb.gameObject.AddComponent<PhysicalItemDriver>();
			}
		}
    }

	void OnDestroy()
	{
		Globals.Instance.StateMgr.OnPauseChange -= OnPauseChange;
		Globals.Instance.StateMgr.OnStateChange -= OnGameStateChange;
	}

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (m_audioSource != null && !m_audioSource.isPlaying && Globals.Instance.SoundEffects.SFXEnabled && m_audioEnabled)
        {
            if (collision.relativeVelocity.magnitude > 2.0f)
            {
                if (Globals.Instance.StateMgr.State == PlayState.BUILDING || Globals.Instance.StateMgr.State == PlayState.TRAVELLING)
                {
                    // Cleared here and set back by EnableAudio after 0.5 s, so rapid repeated
                    // contacts produce only one clip.
                    m_audioEnabled = false;
                    // The int overload of Range excludes its upper bound, so any clip can be
                    // picked; an empty CollisionClips array makes the index out of range.
                    AudioClip ClipToPlay = CollisionClips[UnityEngine.Random.Range(0, CollisionClips.Length)];
                    m_audioSource.volume = Mathf.Min(collision.relativeVelocity.magnitude, 1.0f);
                    m_audioSource.PlayOneShot(ClipToPlay);
                    Invoke("EnableAudio", 0.5f);
                }
            }
        }
    }

    void EnableAudio()
    {
        m_audioEnabled = true;
    }

	void OnPauseChange(bool isPaused)
	{
	}

	void OnGameStateChange(PlayState prevState, PlayState nextState)
	{
	}
}
