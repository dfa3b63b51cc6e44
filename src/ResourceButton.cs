/*
 * A build-palette button for one block template. Init copies the template's BlockDriver type and
 * icon, resets the frame tint and subscribes UpdateTotal to the block manager's refresh event;
 * OnDestroy removes that subscription. SetSelected changes the frame's tint. SetPlacing swaps the
 * frame sprite and records a flag that IsPlacing returns.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResourceButton : MonoBehaviour
{
	public BlockType ResourceType = BlockType.CRATE;
	public GameObject blockTemplate;
	
	private bool m_HasExited;
	private bool m_HasShell;
	public Image TypeImage;
	public Image FrameImage;
	public Sprite GreenFrame;
	public Sprite BlueFrame;
	
	private bool m_Placing;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	/// <summary>
	/// Call this after blockTemplate is assigned. It overwrites ResourceType, so the CRATE default
	/// holds only until then.
	/// </summary>
	public void Init()
	{
		BlockDriver driver = this.blockTemplate.GetComponent<BlockDriver>();
		this.ResourceType = driver.Type;
		this.TypeImage.sprite = driver.Icon;
		this.TypeImage.preserveAspect = true;
		this.SetSelected(false);
		
		Globals.Instance.BlockMgr.OnRefresh += this.UpdateTotal;
	}

	void OnDestroy()
	{
		Globals.Instance.BlockMgr.OnRefresh -= this.UpdateTotal;
	}
	
	public void UpdateTotal()
	{
		if (this.gameObject != null)
		{
		}
	}

	public void SetSelected(bool selected)
	{
		if (selected)
		{
			FrameImage.color = Color.white;
		}
		else
		{
			// An unselected frame is drawn at 80% brightness; a selected one is drawn at full
			// white.
			FrameImage.color = new Color(0.8f,0.8f,0.8f);
		}
	}

	public void SetPlacing(bool placing)
	{
		m_Placing = placing;
		if (placing)
		{
			FrameImage.sprite = GreenFrame;
		}
		else
		{
			FrameImage.sprite = BlueFrame;
		}
	}

	public bool IsPlacing()
	{
		return m_Placing;
	}
}
