using System.Linq;
using UnityEngine;

/// <summary>
/// One tier of the slot panel: its lock button and the slot buttons of that tier.
/// </summary>
public class TierPanelDriver : MonoBehaviour
{
	public SlotTier Tier;
	public GameObject LockButton;
	public GameObject[] SlotButtons;

	void Start()
	{
		// The level's locked slots are left out of BlockManager.Slots, so their buttons are hidden
		// and dropped from SlotButtons.
		foreach (GameObject button in SlotButtons)
		{
			button.SetActive(Globals.Instance.BlockMgr.Slots.ContainsKey(button.GetComponent<SlotButtonDriver>().ID));
		}
		SlotButtons = SlotButtons.Where(button => button.activeSelf).ToArray();

		Globals.Instance.BlockMgr.OnRefresh += OnRefresh;
		OnRefresh();
	}

	void OnDestroy()
	{
		Globals.Instance.BlockMgr.OnRefresh -= OnRefresh;
	}

	void OnRefresh()
	{
		// The lock shows only while this tier is the next to unlock, so its cost label starts then.
		LockButton.SetActive(Globals.Instance.BlockMgr.GetSlotState(Tier) == SlotState.AVAILABLE);
	}

	public void OnUnlock()
	{
		int price = Globals.Instance.ConfigMgr.CostForAction(ActionType.UNLOCK, Tier);

		if (!Globals.Instance.CurrencyMgr.TrySpendTokens(price))
		{
			Globals.Instance.SoundEffects.TapButtonFail();
			return;
		}

		Globals.Instance.SoundEffects.UnlockSlot();

		Globals.Instance.BlockMgr.UnlockSlots(Tier);

		Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.UNLOCK_SLOT);

		Globals.Instance.AnalyticsMgr.SpendTokens(price, ActionType.UNLOCK, Tier);
	}
}
