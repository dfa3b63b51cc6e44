/*
 * Builds the chapter-select panel: it sizes a horizontal content strip to fit one button per
 * chapter, then fills it with buttons that switch the canvas to level select when clicked. It also
 * handles the back, restore-purchase and life-shop actions. Start reads the Canvas from the direct
 * parent, so the panel must sit right under it before SelectChapter or OnBack can run. Lives are
 * initialised and shown only once a downloaded config exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChapterPanelDriver : MonoBehaviour
{
	private Canvas m_Canvas;
	public GameObject levelSelectPrefab = null;
    public GameObject titleScreenPrefab = null;
	public GameObject contentPanel;
	public RectTransform rectPanel;
	public GridLayoutGroup layout;
	public GameObject buttonTemplate;
	public GameObject PurchasingPrefab;

	public GameObject LifeInlay = null;

	private Vector2 borderWidth = new Vector2( 50f, 50f );

	private void Awake()
	{
		// Without a downloaded config, lives are not initialised and the inlay is left as the
		// prefab set it.
		if( Globals.Instance.ConfigMgr.HasDownloadedConfig() == true )
		{
			Globals.Instance.CurrencyMgr.InitLives();

			LifeInlay.SetActive( true );
		}
	}

	private void Start()
	{
		m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();

		// This copy of the template exists only so its size can be read, and it is destroyed right
		// after.
		GameObject buttonHolder = GameObject.Instantiate( buttonTemplate );
		RectTransform buttonRect = buttonHolder.GetComponent<RectTransform>();

		float hlgSpacing = contentPanel.GetComponent<HorizontalLayoutGroup>().spacing;

		RectTransform contentRect = contentPanel.GetComponent<RectTransform>();
		// Width is N buttons plus N-1 gaps: 5 chapters of 200-wide buttons with spacing 20 give
		// 1000 + 80 = 1080. Height adds one spacing to the button height.
		contentRect.sizeDelta = new Vector2( ( buttonRect.sizeDelta.x * Globals.Instance.ProgressMgr.TotalChapters ) + ( hlgSpacing * ( Globals.Instance.ProgressMgr.TotalChapters - 1 ) ), buttonRect.sizeDelta.y + hlgSpacing );

		contentRect.anchorMin = new Vector2( 0f, contentRect.anchorMin.y );

		GameObject.Destroy( buttonHolder );

		for ( int i = 0; i < Globals.Instance.ProgressMgr.TotalChapters; ++i )
		{
			GameObject newObj = Instantiate ( buttonTemplate );
			newObj.transform.SetParent ( contentPanel.transform, false ); // setting parent

			// Chapters are 1-based. This per-iteration copy is what the closure captures;
			// capturing i would give every button the final loop value.
			int chapter = i + 1;

			// Locked chapters still get a button and Init, but no click listener.
			if( Globals.Instance.ProgressMgr.GetStateForChapter( chapter ) != ProgressState.LOCKED )
			{
				ButtonAnimator targetBtn = newObj.GetComponentInChildren<ButtonAnimator>();

				if( targetBtn != null )
				{
					targetBtn.TargetEvent.AddListener( () =>
					{
						SelectChapter( chapter );
					} );
				}
			}

			ChapterButtonDriver driver = newObj.GetComponent<ChapterButtonDriver>();

			if( driver != null )
			{
				driver.Init( chapter );
			}
		}

		Globals.Instance.AnalyticsMgr.ChangeScreen( "chapter_select" );
	}

	public void SelectChapter( int chapter )
	{
		// The chapter number is stored through the callback handed to SwitchPanel rather than
		// before the call.
		m_Canvas.GetComponent<CanvasGameDriver>().SwitchPanel( gameObject, levelSelectPrefab, () =>
		                                       {
			Globals.Instance.ProgressMgr.CurrentChapter = chapter;
											 } );
	}

    public void OnBack()
    {
        m_Canvas.GetComponent<CanvasGameDriver>().SwitchPanel( gameObject, titleScreenPrefab );
    }

	public void OnRestoreClick()
	{
		if( Globals.Instance.CurrencyMgr.TryRestoreItems() == true )
		{
            Globals.Instance.SoundEffects.UnlockSlot();
		}
	}

	public void OnLifeShopClick()
	{
		// The shop opens only if at least one of the two life products is valid.
		if( ( Globals.Instance.CurrencyMgr.IsValidProduct( ProductType.REPLENISH_LIVES, 0 ) == false ) && ( Globals.Instance.CurrencyMgr.IsValidProduct( ProductType.INCREASE_LIFE_CAP, 0 ) == false ) )
		{
			return;
		}

		var canvasDriver = GetComponentInParent<CanvasGameDriver>();

		if( canvasDriver != null )
		{
			canvasDriver.OpenLifeShop( null );
		}
	}
}
