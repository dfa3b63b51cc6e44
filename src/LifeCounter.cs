using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shows the lives count, an optional "lives / cap" form and the refill timer, polled once a
/// second.
/// </summary>
public class LifeCounter : MonoBehaviour 
{
	/// <summary>
	/// -1 forces the first poll to write the text and blocks the gain pulse on that first read.
	/// </summary>
	private int m_PreviousLives = -1;
	private int m_PreviousMax = 0;

	private TextMeshProUGUI countText;
	public TextMeshProUGUI timerText;

	public Image LifeImage = null;
	public ParticleSystem LifeParticles = null;

	public bool ShowMax = false;

	private void Start () 
	{
		if( countText == null )
		{
			countText = GetComponent<TextMeshProUGUI>();
		}

		// In the how-to-play tutorial outside the menu, the count is fixed at "1" and
		// never polled.
		if( ( Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY ) && ( Globals.Instance.StateMgr.State != PlayState.MENU ) )
		{
			countText.text = "1";
		}
		else
		{
			InvokeRepeating( "UpdateText", 0f, 1f );
		}
	}

	private void OnDestroy()
	{
		CancelInvoke( "UpdateText" );
	}

	private void UpdateText()
	{
		int lives = Globals.Instance.CurrencyMgr.Lives;
		int lifeMax = Globals.Instance.CurrencyMgr.LifeCap;

		// Text and colour are rebuilt only when the lives or the cap change.
		if( ( lives != m_PreviousLives ) || ( lifeMax != m_PreviousMax ) )
		{
			countText.text = lives.ToString();

			if( ShowMax == true )
			{
				countText.text += " / " + lifeMax;
			}

			countText.color = ( lives > 0 ) ? Color.white : Color.red;

			// The pulse and particles play only when lives go up after a real earlier reading. Lives
			// leave zero only by going up, so this is where the zero-lives pulse is cancelled.
			if( ( LifeImage != null ) && ( lives > m_PreviousLives ) && ( m_PreviousLives > -1 ) )
			{
				LeanTween.cancel( LifeImage.gameObject );
				LeanTween.scale( LifeImage.GetComponent<RectTransform>(), new Vector3( 1.2f, 1.2f, 1f ), 0.1f ).setEase( LeanTweenType.easeOutElastic );
				LeanTween.scale( LifeImage.GetComponent<RectTransform>(), Vector3.one, 0.1f ).setDelay( 0.2f );

				if( LifeParticles != null )
				{
					LifeParticles.Play();
				}
			}

			m_PreviousLives = lives;
			m_PreviousMax = lifeMax;
		}

		if( timerText != null )
		{
			// The timer is blank while lives are at the cap.
			timerText.text = ( lives < lifeMax ) ? Globals.Instance.CurrencyMgr.TimeUntilNextLifeText() : string.Empty;
		}

		if( LifeImage != null )
		{
			// At zero lives the icon pulses on every poll; a gain above cancels that pulse.
			if( lives == 0 )
			{
				LeanTween.scale( LifeImage.gameObject, new Vector3( 1.3f, 1.3f, 1f ), 0.2f ).setOnComplete( () =>
				{
					LeanTween.scale( LifeImage.gameObject, Vector3.one, 0.2f );
				} );
			}
		}
	}
}
