/*
 * Shows the post-level advert offer. It pops in from zero scale, shows the configured reward
 * multiplier, and destroys itself as soon as the play state leaves COMPLETION. Half a second after
 * a finished advert, it plays the coin particles, passes the result to the VictoryPanelDriver on
 * the object tagged VictoryUI, and fades its texts and listed elements before disabling its
 * button.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class PostAdvertPanelDriver : MonoBehaviour 
{
	public GameObject Background;
	public TextMeshProUGUI BonusText;
	public Image CoinImage;
	//transforms to be faded out when advert button is pressed
	public RectTransform[] ElementTransforms;
    /// <summary>
    /// Cleared on the first click so that a second tap cannot request another advert.
    /// </summary>
    public bool m_AdvertAvailable = true;

	void Start ()
    {
		Globals.Instance.StateMgr.OnStateChange += OnStateChange;
		GetComponent<RectTransform>().localScale = new Vector3(0f, 0f, 1f);
		LeanTween.scale(GetComponent<RectTransform>(), Vector3.one, 0.3f);
		BonusText.text = "x" + Globals.Instance.ConfigMgr.AdvertMultiplier.ToString();
	}

    void OnDestroy()
    {
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
		// The delayed bonus hand-off is keyed to this panel, so it is dropped with it.
		LeanTween.cancel(gameObject);
    }

    private void OnStateChange(PlayState prevState, PlayState nextState)
    {
		if(nextState != PlayState.COMPLETION)
		{
			Destroy(gameObject);
		}
    }

    public void OnAdvertClick()
    {
		if(!m_AdvertAvailable)
		{
			return;
		}
        m_AdvertAvailable = false;
		Globals.Instance.AdvertMgr.ShowAdvert("afterLevel", AdvertCallback, AdvertType.TOKEN);
    }

	public void AdvertCallback(ShowResult result)
    {
        if(result == ShowResult.Finished)
        {
			LeanTween.delayedCall(gameObject, 0.5f, () =>
			{
				ParticleSystem[] Particles = CoinImage.gameObject.GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem particle in Particles)
				{
					particle.Play();
				}
				GameObject victoryUI = GameObject.FindGameObjectWithTag("VictoryUI");
				if(victoryUI.GetComponent<VictoryPanelDriver>() != null)
				{
					victoryUI.GetComponent<VictoryPanelDriver>().AdvertCallback(result);
				}

				// The texts fade from alpha 1 to 0 over 0.2 s through SetTextAlpha; the button
				// becomes non-interactable only after the fade completes.
				LeanTween.value(gameObject, SetTextAlpha, 1f, 0f, 0.2f).setOnComplete(()=>
					{
						GetComponentInChildren<Button>().interactable = false;
					});

				foreach(RectTransform panelTransform in ElementTransforms)
				{
					LeanTween.alpha(panelTransform, 0f, 0.2f);
				}
			});
        }
    }

	void SetTextAlpha(float alpha)
	{
		TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>();

		foreach(var text in texts)
		{
			text.alpha = alpha;
		}
	}
}
