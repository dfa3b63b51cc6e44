/*
 * Drives one store button for a product type and amount. RefreshValidity asks the currency manager
 * whether that pair is valid. When it is not, the button is greyed out and disabled; when it is,
 * the button shows the localized price and its ButtonAnimator event starts a purchase. A
 * successful purchase runs the callback set through SetCallback. Awake does the first refresh.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class ProductButton : MonoBehaviour
{
	public ProductType Type;
	public int Amount;
	public TextMeshProUGUI realPrice;
	public GameObject PogoPickIcon;

	/// <summary>
	/// Stays -1 until a refresh finds the product valid.
	/// </summary>
	private int m_productID = -1;
	/// <summary>
	/// May be null. It is read when the button is clicked, so setting it after Awake still takes
	/// effect.
	/// </summary>
	private UnityAction m_Callback;

	private void Awake()
	{
		RefreshValidity();
	}

	public void SetCallback(UnityAction cb)
	{
		m_Callback = cb;
	}
	
	void OnDestroy()
	{
		GetComponent<ButtonAnimator>().TargetEvent.RemoveAllListeners();
	}

	public void RefreshValidity()
	{
		// Clear old callbacks
		GetComponent<ButtonAnimator>().TargetEvent.RemoveAllListeners();
		
		// The listeners were cleared first, so repeated refreshes never stack purchase handlers.
		bool isValid = Globals.Instance.CurrencyMgr.IsValidProduct(Type, Amount);
		
		// GetComponentsInChildren also returns this object's own components, so the button face is
		// tinted too.
		Image[] images = GetComponentsInChildren<Image>();
		foreach (Image image in images) { image.color = isValid ? Color.white : Color.grey;}
		
		TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>();
		foreach (TextMeshProUGUI text in texts) { text.color = isValid ? Color.white : Color.grey;}
		
		GetComponent<Button>().interactable = isValid;
		
		
		if (isValid)
		{
			m_productID = Globals.Instance.CurrencyMgr.GetProductIndex(this.Type, this.Amount);
			realPrice.text = Globals.Instance.CurrencyMgr.getLocalizedPrice(Type, Amount);

			// The closure reads Type and Amount when the button is clicked, not when it is bound.
			GetComponent<ButtonAnimator>().TargetEvent.AddListener(() =>
			{
				if (Globals.Instance.CurrencyMgr.TryPurchaseProduct(Type, Amount))
				{
					if (m_Callback != null)
					{
						m_Callback();
					}
				}
			});
		}
		else
		{
			// An invalid product shows no price.
			realPrice.text = string.Empty;
		}
	}
}
