using UnityEngine;

public class FanController : MonoBehaviour {
	public Sprite Frame1;
	public Sprite Frame2;
	private SpriteRenderer m_Renderer;

	// Use this for initialization
	void Start () {
		m_Renderer = gameObject.GetComponent<SpriteRenderer> ();
		InvokeRepeating ("SwapFrame", 0.2f, 0.2f);
	}
	
	void SwapFrame()
	{
		// Alternates every 0.2 s. A starting sprite that is neither frame is replaced by Frame1
		// first.
		m_Renderer.sprite = m_Renderer.sprite == Frame1 ? Frame2 : Frame1;
	}

	void OnDestroy()
	{
		CancelInvoke ("SwapFrame");
	}

	// Update is called once per frame
	void Update () {
	
	}
}
