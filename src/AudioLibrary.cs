/*
 * Holds the game's sound-effect clips and plays them through the AudioSource on the same
 * GameObject, gated by a sound setting saved in PlayerPrefs. The success, click and wood-collision
 * getters return a random clip for callers to play, while the play methods check the setting and
 * call PlayOneShot themselves. Start must run before any play method, since it caches the
 * AudioSource they use.
 */
using UnityEngine;

public class AudioLibrary : MonoBehaviour
{
	[SerializeField]
	private AudioClip[] successClips;

	[SerializeField]
	private AudioClip[] clickClips;

	[SerializeField]
	private AudioClip[] woodCollision;

	public AudioClip[] buyKey;

	public AudioClip[] unlockSlot;

	public AudioClip tap;

	public AudioClip clickFail;

	public AudioClip openChest1;

	public AudioClip openChest2;

	public AudioClip selectBlock;

	public AudioClip getBonusStar;

	public AudioClip getFinalStar;

	private AudioSource m_audioSource;

	public bool SFXEnabled
	{
		get
		{
			// A missing key reads as 1, so sound is on by default; any stored value other than 1
			// counts as off.
			return PlayerPrefs.GetInt("sfx_enabled", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("sfx_enabled", value ? 1 : 0);
		}
	}

	private void Start()
	{
		m_audioSource = GetComponent<AudioSource>();
	}

	private AudioClip getRandom(AudioClip[] clips)
	{
		try
		{
			// Integer Random.Range excludes the upper bound, so length 3 yields index 0, 1 or 2;
			// an empty array yields 0, throws, and returns null.
			return clips[Random.Range(0, clips.Length)];
		}
		catch (System.IndexOutOfRangeException ex)
		{
			Debug.LogError("Couldn't find audio clip " + ex);
			return null;
		}
	}

	public AudioClip success()
	{
		return getRandom(successClips);
	}

	public AudioClip click()
	{
		return getRandom(clickClips);
	}

	public AudioClip woodCollide()
	{
		return getRandom(woodCollision);
	}

	public void TapButton()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(tap);
		}
	}

	public void TapButtonFail()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(clickFail);
		}
	}

	public void OpenChest1()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(openChest1);
		}
	}

	public void OpenChest2()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(openChest2);
		}
	}

	public void SelectBlock()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(selectBlock);
		}
	}

	public void BuyKey()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(getRandom(buyKey));
		}
	}

	public void UnlockSlot()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(getRandom(unlockSlot));
		}
	}

	public void GetBonusStar()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(getBonusStar);
		}
	}

	public void GetFinalStar()
	{
		if (SFXEnabled)
		{
			m_audioSource.PlayOneShot(getFinalStar);
		}
	}
}
