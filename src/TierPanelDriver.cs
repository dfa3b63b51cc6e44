using UnityEngine;

/// <summary>
/// One tier of the slot panel: its lock button and the slot buttons of that tier.
/// </summary>
public class TierPanelDriver : MonoBehaviour
{
	public SlotTier Tier;
	public GameObject LockButton;
	public GameObject[] SlotButtons;
}
