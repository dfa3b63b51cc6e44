using UnityEngine;

/// <summary>
/// The panel prefab TutorialManager shows for a tutorial type.
/// </summary>
[System.Serializable]
public class TutorialPanelPair
{
	public TutorialType Type;
	public GameObject PanelPrefab;
}
