/*
 * Shows a purchase in progress: OnTransactionStart shows the loading circle and a localized wait
 * header, and OnTransactionComplete hides the circle and shows the given header and message.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class PurchasingPanelDriver : MonoBehaviour
{
#pragma warning disable 0649

	private Canvas m_Canvas;
    
    public GameObject StorePrefab;
	public TextMeshProUGUI HeaderText;
	public Image LoadingCircle;
	public Text OutputText;

#pragma warning restore 0649

#pragma warning disable 0414

	private bool closing = false;
	private bool m_PausedOnClose = false;
	private bool m_Restoring = false;

#pragma warning restore 0414

	float timer = 2.5f;


	void Start()
	{
		m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();
	}

    void OnDestroy()
    {
		// Cancels any tweens keyed to this panel when it is destroyed.
		LeanTween.cancel(this.gameObject);
    }


	public void OnTransactionStart()
	{
		LoadingCircle.gameObject.SetActive(true);
		HeaderText.text = LocalizationManager.GetTermTranslation("Please wait", false, 0);
	}

	public void OnTransactionComplete(string header, string message)
	{
		LoadingCircle.gameObject.SetActive(false);
		HeaderText.text = header;
		OutputText.gameObject.SetActive(true);
		OutputText.text = message;
	}
}
