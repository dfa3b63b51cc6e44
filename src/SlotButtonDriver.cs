using UnityEngine;

/// <summary>
/// A slot button of the slot panel; ID is the key of its slot in BlockManager.Slots.
/// </summary>
public class SlotButtonDriver : MonoBehaviour
{
	public int ID;
}
