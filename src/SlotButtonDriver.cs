using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slot button of the slot panel; ID is the key of its slot in BlockManager.Slots.
/// </summary>
public class SlotButtonDriver : MonoBehaviour
{
	public int ID;

	void Start()
	{
		Globals.Instance.BlockMgr.OnRefresh += OnRefresh;
		OnRefresh();
	}

	void OnDestroy()
	{
		Globals.Instance.BlockMgr.OnRefresh -= OnRefresh;
	}

	void OnRefresh()
	{
		// Shows the slot's block; it can be chosen once its tier is unlocked.
		BlockSlot slot = Globals.Instance.BlockMgr.Slots[ID];
		GetComponent<Image>().sprite = slot.Type == BlockType.NONE ? null : Globals.Instance.BlockMgr.BlockTemplates[slot.Type].GetComponent<BlockDriver>().Icon;
		CanvasGameDriver.SetButtonEnabled(gameObject, slot.Unlocked);
	}

	public void OnClick()
	{
		Globals.Instance.SoundEffects.SelectBlock();

		BlockFactory.Instance.SetShell(Globals.Instance.BlockMgr.Slots[ID]);
	}
}
