/*
 * Replays one audio clip every clip length plus PlaybackDelay seconds and keeps in PlayerPrefs
 * whether music is on. ToggleMusic flips that setting, starts or cancels the repeat, and reports
 * the new state to analytics.
 */
using UnityEngine;

public class MusicDriver : MonoBehaviour 
{
	[SerializeField]
	public float PlaybackDelay = 10.0f;

    private float m_ActualDelay;

	private AudioSource source;

	private bool m_Playing;

	public bool IsPlaying { get { return m_Playing; } }

	void Start () 
	{
		source = GetComponent<AudioSource>();

        // A 30-second clip with the default 10-second delay replays every 40 seconds.
        m_ActualDelay = source.clip.length + PlaybackDelay;

		// A missing key counts as on.
		m_Playing = PlayerPrefs.GetInt("musicActive", 1) == 1;
        
		// Get the first jingle going
		if (m_Playing)
		{
			InvokeRepeating("PlayMusic", 0, m_ActualDelay);
		}
	}

	void OnDestroy()
	{
		CancelInvoke("PlayMusic");
	}

	void Update () 
	{
	}

	void PlayMusic()
	{
		source.Play();
	}

	public void SetVolume(float volume)
	{
		source.volume = volume;
	}

	public float GetVolume()
	{
		return source.volume;
	}

	public void Stop()
	{
		CancelInvoke("PlayMusic");
		source.Stop();
	}

    public void ToggleMusic()
    {
        if (m_Playing)
        {
            Stop();
        }
        else
        {
            InvokeRepeating("PlayMusic", 0, m_ActualDelay);
        }

        m_Playing = !m_Playing;

        PlayerPrefs.SetInt("musicActive", m_Playing ? 1 : 0);

        Globals.Instance.AnalyticsMgr.ToggleMusic(m_Playing);
    }
}
