/*
 * Shows the configured price of one action and slot tier as text, hiding itself when the price is
 * 0 or the slot is locked. The text turns red while unlock tokens fall short of the price, and it
 * updates whenever the token count changes.
 */
using UnityEngine;
using TMPro;

public class CostLabel : MonoBehaviour
{
    public ActionType Action;
    public SlotTier Tier;

    private int m_Cost = 0;
    
	// Use this for initialization
	void Start()
	{
		m_Cost = Globals.Instance.ConfigMgr.CostForAction( Action, Tier );
		// Deactivating here does not cancel the subscription below, so hidden labels still track
		// token changes.
		gameObject.SetActive( m_Cost > 0 && Globals.Instance.BlockMgr.GetSlotState( Tier ) != SlotState.LOCKED );
		GetComponent<TextMeshProUGUI>().text = m_Cost.ToString();

		if( Globals.Instance.CurrencyMgr.UnlockTokens < m_Cost )
		{
			GetComponent<TextMeshProUGUI>().color = Color.red;
		}
		
		Globals.Instance.CurrencyMgr.OnTokensChanged += OnTokenChange;
	}

	void OnDestroy()
	{
		Globals.Instance.CurrencyMgr.OnTokensChanged -= OnTokenChange;
	}
	
	void OnTokenChange( int newAmount )
	{
		if( Globals.Instance.BlockMgr.GetSlotState( Tier ) == SlotState.LOCKED )
		{
			return;
		}
		
		GetComponent<TextMeshProUGUI>().color = ( newAmount >= m_Cost ) ? Color.white : Color.red;
	}

	public void SetTextAlpha( float alpha )
	{
		GetComponent<TextMeshProUGUI>().alpha = alpha;
	}
}
