using UnityEngine;

public class ExplosionController : MonoBehaviour {
	public float length;
	public float forceLength;
	AudioSource m_audioSource;
	public AudioClip[] ExplosionClips;

	// Use this for initialization
	void Start () {
		m_audioSource = GetComponent<AudioSource> ();
		// Random.Range with int bounds excludes the max; with an empty array any index throws.
		var clip = ExplosionClips [Random.Range (0, ExplosionClips.Length)];
		m_audioSource.PlayOneShot (clip);

		// The object is destroyed after length seconds, and the push stops after forceLength,
		// which only has an effect if forceLength is shorter.
		Invoke ("End", length);
		Invoke ("EndForce", forceLength);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void EndForce() {
		GetComponent<PointEffector2D> ().enabled = false;
	}

	void End() {
		GameObject.Destroy (this.gameObject);
	}
}
