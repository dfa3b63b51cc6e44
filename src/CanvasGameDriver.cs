/*
 * Drives the main UI canvas. It swaps full-screen panels in one of three ways: at once, behind a
 * silhouette that grows and shrinks, or by sliding the next panel in from the side. It also puts
 * shop, purchasing and rating popups on extra canvases that it creates and destroys. Animated
 * swaps set a shared busy flag, and while it is set SwitchPanel, Transition and Wipe return
 * without effect. OnUIEnabled is raised false when an animation or purchase starts and true when
 * it ends. Purchase completion from the currency manager closes the popup and fires the stored
 * callback once, and a timed text log is drawn over the right third of the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CanvasGameDriver : MonoBehaviour
{
    public GameObject TitlePrefab;

    public GameObject CanvasPrefab;

    public GameObject LifeShopPrefab;

	public GameObject RatingPrefab;

    public Sprite Silhouette;

    public delegate void UIEnabledHandled( bool enabled );

    /// <summary>
    /// Raised with false when a transition, wipe or purchase begins and with true when it finishes;
    /// every raise is null-checked, so having no listeners is fine.
    /// </summary>
    public event UIEnabledHandled OnUIEnabled;

    /// <summary>
    /// Shown whenever a log message is added and hidden once every message has expired.
    /// </summary>
    public GameObject LogBackground;

    private Canvas m_Canvas;

    /// <summary>
    /// True while a Transition or Wipe animation runs; cleared when its final tween completes, 0.05
    /// s before the temporary canvas is destroyed.
    /// </summary>
    private bool m_Transitioning = false;

    /// <summary>
    /// Canvas holding the life shop and any purchasing panel placed on it; OnShopClosed destroys it
    /// along with everything on it.
    /// </summary>
    private GameObject m_ShopCanvas = null;

    private GameObject m_RatingCanvas = null;

    /// <summary>
    /// Set by OnTransactionInitiated and invoked with the purchase result by OnTransactionComplete,
    /// then cleared so it fires only once.
    /// </summary>
    private System.Action<bool> m_TransactionCallback = null;

    public GameObject PurchasingPrefab;

    private GameObject m_PurchasingPanel = null;

    public static CanvasGameDriver Current
    {
        get
        {
            // Searches the scene by name on every access with no caching, so an active object
            // named CanvasGame carrying this component must exist.
            return GameObject.Find( "CanvasGame" ).GetComponent<CanvasGameDriver>();
        }
    }

    /// <summary>
    /// Static entry point for the on-screen log; the message goes through the instance found by
    /// Current.
    /// </summary>
    public static void WonkyLog( string message )
    {
        Current.LogMessage( message );
    }

    private GUIStyle debugStyle;
    private GUIContent m_LogContent;

    void Awake()
    {
        m_Canvas = this.gameObject.GetComponent<Canvas>();
        // Integer arithmetic: on a 1000-pixel-wide screen the box starts at x 666 and is 333 wide,
        // spanning the full height.
        m_logRect = new Rect( (Screen.width * 2)/3, 0, (Screen.width / 3), Screen.height );
        // GUIStyle.none is a shared instance, so these settings go on a copy of it.
        debugStyle = new GUIStyle( GUIStyle.none );
        debugStyle.fontSize = 18;
        debugStyle.normal.textColor = Color.white;
        debugStyle.alignment = TextAnchor.UpperLeft;
        debugStyle.wordWrap = true;
    }

	// Use this for initialization
	void Start ()
    {
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;

        GameObject newPanel = Instantiate( TitlePrefab, m_Canvas.transform.position, Quaternion.identity );
        // Passing false keeps the prefab's local layout under the canvas; the position is then
        // snapped to the canvas's own position.
        newPanel.transform.SetParent( m_Canvas.transform, false );
        newPanel.transform.position = m_Canvas.transform.position;
        // First sibling renders behind the canvas's other children.
        newPanel.GetComponent<RectTransform>().SetAsFirstSibling();
        Globals.Instance.CurrencyMgr.OnTransactionComplete += OnTransactionComplete;
        UniRate.Instance.OnPromptedForRating += OnRatingPrompt;
        UniRate.Instance.OnUserAttemptToRate += OnRatingAttempt;
        UniRate.Instance.OnUserDeclinedToRate += OnRatingDeclined;
        UniRate.Instance.OnUserWantReminderToRate += OnRatingPostponed;
    }

    void OnDestroy()
    {
        // Removes exactly the handlers added in Start, so the managers and UniRate stop calling
        // this component once it is gone.
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
        Globals.Instance.CurrencyMgr.OnTransactionComplete -= OnTransactionComplete;
        UniRate.Instance.OnPromptedForRating -= OnRatingPrompt;
        UniRate.Instance.OnUserAttemptToRate -= OnRatingAttempt;
        UniRate.Instance.OnUserDeclinedToRate -= OnRatingDeclined;
        UniRate.Instance.OnUserWantReminderToRate -= OnRatingPostponed;
    }

    public void DestroyAllChildren()
    {
        // The array includes this object itself and all its descendants; only direct children pass
        // the parent test below, and destroying a child removes its descendants too.
        Transform[] allChildren = this.gameObject.GetComponentsInChildren<Transform>();

        foreach( Transform t in allChildren )
        {
            // A direct child named imgLog survives every clear.
            if( t.gameObject.name == "imgLog" )
            {
                continue;
            }

            if( t.parent != null && t.parent.gameObject == this.gameObject )
            {
                // Destroy takes effect at the end of the frame, so the array being looped over
                // stays valid.
                Destroy( t.gameObject );
            }
        }
    }

    /// <summary>
    /// The chapter number is only logged; the canvas is cleared and a fresh title panel is built,
    /// without the first-sibling ordering that Start applies.
    /// </summary>
    public void OpenChapter(int chapter)
    {
        Debug.Log("Opening chapter " + (chapter).ToString());
        
        DestroyAllChildren();

        GameObject newPanel = Instantiate(TitlePrefab, m_Canvas.transform.position, Quaternion.identity);
        newPanel.transform.SetParent(m_Canvas.transform, false);
        newPanel.transform.position = m_Canvas.transform.position;
    }

    void OnStateChange( PlayState prevState, PlayState nextState )
    {
        // Entering MENU or COMPLETION clears every panel except imgLog; other state changes leave
        // the canvas alone.
        if( nextState == PlayState.MENU )
        {
            if( prevState != PlayState.BUILDING || prevState != PlayState.TRAVELLING )
            {
                DestroyAllChildren();
            }
        }
        else if( nextState == PlayState.COMPLETION )
        {
            DestroyAllChildren();
        }
    }

    public void SwitchPanel( GameObject previousPanel, GameObject nextPanelPrefab )
    {
        SwitchPanel( previousPanel, nextPanelPrefab, null );
    }

    /// <summary>
    /// Instant swap with no animation and no OnUIEnabled events; ignored while a Transition or Wipe
    /// is running.
    /// </summary>
    public void SwitchPanel( GameObject previousPanel, GameObject nextPanelPrefab, System.Action midCallback )
    {
        if( m_Transitioning )
        {
            return;
        }

        Globals.Instance.SoundEffects.TapButton();

        GameObject newPanel = Instantiate( nextPanelPrefab, m_Canvas.transform.position, Quaternion.identity );
        newPanel.transform.SetParent( m_Canvas.transform, false );
        newPanel.transform.position = m_Canvas.transform.position;

        // midCallback runs after the new panel exists but before the old one is destroyed, and
        // that Destroy waits until the end of the frame, so the callback can still reach both
        // panels.
        if( midCallback != null )
        {
            midCallback();
        }

        Destroy( previousPanel );
    }

    public void Transition( GameObject previousPanel, GameObject nextPanelPrefab )
    {
        Transition( previousPanel, nextPanelPrefab, null );            
    }

	/// <summary>
	/// The silhouette scales from 0 to 3 over 0.5 s, the panels swap while it covers the screen,
	/// then it shrinks back over 0.5 s; the whole sequence takes about 1.06 s (0.5 + 0.01 delay +
	/// 0.5 + 0.05).
	/// </summary>
	public void Transition( GameObject previousPanel, GameObject nextPanelPrefab, System.Action midCallback )
    {
        if( m_Transitioning )
        {
            return;
        }

        if( OnUIEnabled != null )
        {
            OnUIEnabled( false );
        }

        Globals.Instance.SoundEffects.TapButton();

        m_Transitioning = true;

        // Stops the outgoing panel from taking clicks during the animation; it is destroyed later,
        // so these flags are never restored.
        Image[] imgs = previousPanel.GetComponentsInChildren<Image>();

        foreach (Image img in imgs)
        {
            img.raycastTarget = false;
        }

        GameObject tempCanvas = Instantiate<GameObject>( CanvasPrefab );
        tempCanvas.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        // Order 3 draws this temporary canvas above the shop canvases, which use order 2.
        tempCanvas.GetComponent<Canvas>().sortingOrder = 3;
        tempCanvas.transform.SetParent( null );

        // The first Image found in the canvas prefab is taken as the covering shape, so the prefab
        // must contain one; starting at scale 0 keeps it invisible.
        RectTransform rtSilhouette = tempCanvas.GetComponentInChildren<Image>().gameObject.GetComponent<RectTransform>();
        rtSilhouette.localScale = new Vector3( 0, 0, 1 );

        LeanTween.scale( rtSilhouette, new Vector3( 3.0f, 3.0f, 1.0f ), 0.5f ).setEase( LeanTweenType.easeOutCubic ).setOnComplete( delegate()
        {
            if( midCallback != null )
            {
                midCallback();
            }

            // Runs only once the silhouette is at full size, so the swap happens out of sight; the
            // new panel goes first so it sits behind the canvas's other children.
            GameObject newPanel = Instantiate( nextPanelPrefab, m_Canvas.transform.position, Quaternion.identity );
            newPanel.transform.SetParent( m_Canvas.transform, false );
            newPanel.transform.position = m_Canvas.transform.position;  
            newPanel.GetComponent<RectTransform>().SetAsFirstSibling();
            Destroy( previousPanel );

            LeanTween.scale( rtSilhouette, new Vector3( 0.0f, 0.0f, 1.0f ), 0.5f ).setDelay( 0.01f ).setEase( LeanTweenType.easeOutCubic ).setOnComplete( delegate()
            {
                // The busy flag clears as soon as the shrink finishes, while the temporary canvas
                // is removed and the UI-enabled event is raised 0.05 s later.
                m_Transitioning = false;
                LeanTween.delayedCall(0.05f, delegate() {
                    Destroy( tempCanvas );

                    if( OnUIEnabled != null )
                    {
                        OnUIEnabled( true );
                    }
                });
            });
        } );
    }

    /// <summary>
    /// Slides the next panel in over the current one on a temporary canvas, then moves it onto the
    /// main canvas; goLeft true brings it in from the right edge, false from the left.
    /// </summary>
    public void Wipe( GameObject previousPanel, GameObject nextPanelPrefab, bool goLeft = true )
    {
        if( m_Transitioning )
        {
            return;
        }

        if( OnUIEnabled != null )
        {
            OnUIEnabled( false );
        }

        Globals.Instance.SoundEffects.TapButton();

        m_Transitioning = true;

        Image[] imgs = previousPanel.GetComponentsInChildren<Image>();

        foreach (Image img in imgs)
        {
            img.raycastTarget = false;
        }

        GameObject tempCanvas = Instantiate<GameObject>( CanvasPrefab );   
        tempCanvas.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        tempCanvas.GetComponent<Canvas>().sortingOrder = 3;
        tempCanvas.transform.SetParent( null );

        // Building the incoming panel on the temporary canvas draws it above the current panel
        // while it slides.
        GameObject nextScreen = Instantiate( nextPanelPrefab, tempCanvas.transform.position, Quaternion.identity );
        nextScreen.transform.SetParent( tempCanvas.transform, false );
        nextScreen.transform.position = tempCanvas.transform.position;

        Image[] nextImgs = nextScreen.GetComponentsInChildren<Image>();

        // The incoming panel also ignores clicks until the wipe has finished.
        foreach (Image img in nextImgs)
        {
            img.raycastTarget = false;
        }

        // get the rect for the next screen
        RectTransform rtNext = nextScreen.GetComponent<RectTransform>();

        // move it to the next position
        Vector2 anchMinFrom = new Vector2( goLeft ? 1.0f : -1.0f, 0.0f );
        // Anchors start one full width off-screen: goLeft gives x from 1 to 2, right of the
        // screen, and the tweens bring it to 0 to 1; otherwise x starts from -1 to 0.
        Vector2 anchMaxFrom = new Vector2( goLeft ? 2.0f : 0.0f, 1.0f );

        rtNext.anchorMin = anchMinFrom;
        rtNext.anchorMax = anchMaxFrom;

        // Min and max anchors are tweened separately with the same 0.5 s and ease, so the panel
        // keeps its width; only the max tween carries the completion step.
        LeanTween.value( nextScreen, delegate( Vector2 v )
        {
            rtNext.anchorMin = v;
        }, anchMinFrom, new Vector2( 0.0f, 0.0f ), 0.5f ).setEase( LeanTweenType.easeInQuad );

        LeanTween.value( nextScreen, delegate( Vector2 v )
        {
            rtNext.anchorMax = v;
        }, anchMaxFrom, new Vector2( 1.0f, 1.0f ), 0.5f ).setEase( LeanTweenType.easeInQuad ).setOnComplete( delegate()
        {
            // Reparenting with false keeps the anchors just reached, so the panel fills the main
            // canvas.
            nextScreen.transform.SetParent( m_Canvas.transform, false );
            nextScreen.transform.position = m_Canvas.transform.position;
            m_Transitioning = false;
            LeanTween.delayedCall( 0.05f, delegate() {
                // The old panel stays until 0.05 s after the slide ends, so it remains under the
                // new one throughout.
                Destroy( previousPanel );
                Destroy( tempCanvas );

                if( OnUIEnabled != null )
                {
                    OnUIEnabled(true);
                }

                // Reset the raycast targets
                Image[] imgs2 = nextScreen.GetComponentsInChildren<Image>();

                foreach (Image img in imgs2)
                {
                    // Every Image under the new panel becomes a raycast target here, whatever its
                    // prefab setting.
                    img.raycastTarget = true;
                }
            });
        } );
    }

    /// <summary>
    /// Builds a fresh order-2 canvas for the shop and hands callback to the shop's driver when both
    /// exist; the canvas lives until OnShopClosed runs, either directly or at the end of a shown
    /// purchase message.
    /// </summary>
    public void OpenLifeShop( System.Action callback )
    {
        m_ShopCanvas = Instantiate<GameObject>( CanvasPrefab );
        m_ShopCanvas.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        m_ShopCanvas.GetComponent<Canvas>().sortingOrder = 2;
        m_ShopCanvas.transform.SetParent( null );

        GameObject newPanel = Instantiate( LifeShopPrefab, m_ShopCanvas.transform.position, Quaternion.identity );
        newPanel.transform.SetParent( m_ShopCanvas.transform, false );
        newPanel.transform.position = m_ShopCanvas.transform.position;

        LifeShopPanelDriver driver = newPanel.GetComponent<LifeShopPanelDriver>();
        if( driver != null && callback != null )
        {
            driver.SetCallback( callback );
        }
    }

    public void OnShopClosed()
    {
        if( m_ShopCanvas != null )
        {
            Destroy( m_ShopCanvas );
            m_ShopCanvas = null;
        }
    }

    /// <summary>
    /// Puts the rating panel on its own order-3 canvas, which OnRatingClosed destroys.
    /// </summary>
    public void OpenRatingPrompt()
	{
		m_RatingCanvas = Instantiate<GameObject> (CanvasPrefab);
		m_RatingCanvas.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		m_RatingCanvas.GetComponent<Canvas>().sortingOrder = 3;
		m_RatingCanvas.transform.SetParent (null);

		GameObject newPanel = Instantiate (RatingPrefab);
		newPanel.transform.SetParent (m_RatingCanvas.transform, false);
		newPanel.transform.position = m_RatingCanvas.transform.position;
	}

	public void OnRatingClosed()
	{
		if(m_RatingCanvas != null)
		{
		Destroy (m_RatingCanvas);
		m_RatingCanvas = null;
		}
	}

    /// <summary>
    /// Stores the callback, blocks the UI, reuses the shop canvas or creates one, and shows a
    /// purchasing panel on it; the result arrives later through OnTransactionComplete.
    /// </summary>
    public void OnTransactionInitiated( System.Action<bool> transactionCallback )
    {
        m_TransactionCallback = transactionCallback;

        if( OnUIEnabled != null )
        {
            OnUIEnabled( false );
        }

        if( m_ShopCanvas == null )
        {
            m_ShopCanvas = Instantiate<GameObject>( CanvasPrefab );
            m_ShopCanvas.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            m_ShopCanvas.GetComponent<Canvas>().sortingOrder = 2;
            m_ShopCanvas.transform.SetParent( null );
        }

        m_PurchasingPanel = Instantiate( PurchasingPrefab, m_ShopCanvas.transform.position, Quaternion.identity );
        m_PurchasingPanel.transform.SetParent( m_ShopCanvas.transform, false );
        m_PurchasingPanel.transform.position = m_ShopCanvas.transform.position;

        m_PurchasingPanel.GetComponent<PurchasingPanelDriver>().OnTransactionStart();
    }

    /// <summary>
    /// Handles the currency manager's completion event; transactionHeader must not be null, because
    /// its length chooses the path.
    /// </summary>
    void OnTransactionComplete(string transactionHeader, string transactionMessage, bool success)
    {
        // Empty header: the purchasing panel closes at once, the stored callback gets the result
        // and the UI is re-enabled, leaving the shop canvas open.
        if (transactionHeader.Length == 0)
        {
            if (m_PurchasingPanel != null)
            {
                Destroy(m_PurchasingPanel);
                m_PurchasingPanel = null;
            }

            if (m_TransactionCallback != null)
            {
                m_TransactionCallback(success);
                m_TransactionCallback = null;
            }

            if (OnUIEnabled != null)
            {
                OnUIEnabled(true);
            }

            return;
        }
        else
        {
            if (OnUIEnabled != null)
            {
                OnUIEnabled(false);
            }

            // With a header, a purchasing panel is created if none is open, along with a shop
            // canvas if needed, so the message can always be shown.
            if (m_PurchasingPanel == null)
            {
                if (m_ShopCanvas == null)
                {
                    m_ShopCanvas = Instantiate<GameObject>(CanvasPrefab);
                    m_ShopCanvas.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
                    m_ShopCanvas.GetComponent<Canvas>().sortingOrder = 2;
                    m_ShopCanvas.transform.SetParent(null);
                }

                m_PurchasingPanel = Instantiate(PurchasingPrefab, m_ShopCanvas.transform.position, Quaternion.identity);
                m_PurchasingPanel.transform.SetParent(m_ShopCanvas.transform, false);
                m_PurchasingPanel.transform.position = m_ShopCanvas.transform.position;
            }
        }
        
        m_PurchasingPanel.GetComponent<PurchasingPanelDriver>().OnTransactionComplete(transactionHeader, transactionMessage);

        // After 2.5 s the message closes: OnShopClosed destroys the whole shop canvas, then the
        // callback fires once and the UI is re-enabled.
        LeanTween.delayedCall(2.5f, delegate()
        {
            Debug.Log("closing payment popup");
            Destroy(m_PurchasingPanel);
            OnShopClosed();
            m_PurchasingPanel = null;

            if (m_TransactionCallback != null)
            {
                m_TransactionCallback(success);
                m_TransactionCallback = null;
            }

            if (OnUIEnabled != null)
            {
                OnUIEnabled(true);
            }
        });

    }

    /// <summary>
    /// Disabling sets every Image and TextMeshPro text under the object, itself included, to white
    /// at half alpha; enabling sets them to plain white, replacing any earlier tint, and only a
    /// Button on the object itself has its interactable flag changed.
    /// </summary>
    public static void SetButtonEnabled(GameObject buttonObject, bool enabled)
    {
        Image[] images = buttonObject.GetComponentsInChildren<Image>();
        TMPro.TextMeshProUGUI[] texts = buttonObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>();

        foreach(Image img in images)
        {
            img.color = enabled ? Color.white : new Color( 1.0f, 1.0f, 1.0f, 0.5f );
        }

        foreach( TMPro.TextMeshProUGUI text in texts )
        {
            text.color = enabled ? Color.white : new Color( 1.0f, 1.0f, 1.0f, 0.5f );
        }

        if (buttonObject.GetComponent<Button>() != null)
        {
            buttonObject.GetComponent<Button>().interactable = enabled;
        }
    }

	/// <summary>
	/// promptType starts as event and switches to reminder when a prompt appears while UniRate is
	/// waiting after a remind-later; it is never set back in this class.
	/// </summary>
	private void OnRatingPrompt() 
	{
		if (UniRate.Instance.waitingByRemindLater)
			promptType = "reminder";
	}
	/// <summary>
	/// Each rating response is reported to analytics with the current promptType and a fixed
	/// answer.
	/// </summary>
	private void OnRatingAttempt() 
	{
		Globals.Instance.AnalyticsMgr.RatingResponseGiven(promptType, "accept");
	}
	private void OnRatingDeclined()  
	{
		Globals.Instance.AnalyticsMgr.RatingResponseGiven(promptType, "decline");
	}
	private void OnRatingPostponed()
	{
		Globals.Instance.AnalyticsMgr.RatingResponseGiven(promptType, "postpone");
	}

    /// <summary>
    /// A log line with the local time it was added, used to expire it after 20 seconds.
    /// </summary>
    private class WonkyMessage
    {
        public string Message;
        public DateTime TimeStamp;
    }

    private List<WonkyMessage> m_Log = new List<WonkyMessage>();

    /// <summary>
    /// The log box covers the right third of the screen, from x = 2/3 of the width, using the
    /// screen size when this component woke.
    /// </summary>
    private Rect m_logRect;

	private string promptType = "event";
    /// <summary>
    /// Adds a message and makes sure one repeating UpdateWonkyLog runs each second starting now;
    /// the IsInvoking check prevents a second schedule.
    /// </summary>
    private void LogMessage( string message )
    {
        m_Log.Add( new WonkyMessage { Message = message, TimeStamp = System.DateTime.Now } );
        LogBackground.SetActive( true );
        if( !IsInvoking( "UpdateWonkyLog" ) )
        {
            InvokeRepeating( "UpdateWonkyLog", 0f, 1f );
        }
    }

    private void UpdateWonkyLog()
    {
        // Expired messages are collected first because removing from m_Log inside its own foreach
        // would throw.
        List<WonkyMessage> toClear = new List<WonkyMessage>();

        foreach( WonkyMessage msg in m_Log )
        {
            // A message is dropped at the first one-second tick after it is over 20 seconds old,
            // so it stays on screen for about 20 to 21 seconds.
            if( (System.DateTime.Now - msg.TimeStamp).TotalSeconds > 20.0 )
            {
                toClear.Add( msg );
            }
        }

        foreach( WonkyMessage msg in toClear )
        {
            m_Log.Remove( msg );
        }

        if( m_Log.Count == 0 )
        {
            // With nothing left the timer stops and the background hides; the next LogMessage call
            // restarts both.
            this.CancelInvoke("UpdateWonkyLog");
            LogBackground.SetActive( false );
            return;
        } 

        string debugString = string.Empty;

        foreach( WonkyMessage msg in m_Log )
        {            
            debugString += "- " + msg.Message + "\n";
        }

        // The text is rebuilt only on these ticks, so while the timer is running a new message
        // appears up to a second after it is logged.
        m_LogContent = new GUIContent(debugString);
    }

    void OnGUI()
    {
        if( m_Log.Count > 0 )
        {
            // OnGUI can run several times per frame; it only draws the cached content in the log
            // rectangle.
            GUI.Box( m_logRect, m_LogContent, debugStyle );
        }
    }
}
