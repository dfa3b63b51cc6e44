/*
 * Starts the block factory and subscribes to play-state changes when the component starts, and
 * reverses both on destroy; the state handler does nothing.
 */
using UnityEngine;

public class Director : MonoBehaviour
{
	public int currentStage = 1;

	public int currentLevel = 1;

	private const int LEVELS_PER_STAGE = 9;

	private const int STAGES = 1;

	private GameObject introCanvas;

	private LevelTemplate loadedLevel;

	public GameObject pausePanel;

	private GameObject pauseScreen;

	private void Awake()
	{
	}

	private void OnDestroy()
	{
		Globals.Instance.StateMgr.OnStateChange -= this.OnStateChange;
		BlockFactory.Instance.DeInit();
	}

	private void Start()
	{
		Globals.Instance.StateMgr.OnStateChange += this.OnStateChange;
		BlockFactory.Instance.Init();
	}

	private void OnStateChange(PlayState prevState, PlayState nextState)
	{
	}

	/// <summary>
	/// Marks a stage and level done under a key such as completed_1_3 for stage 1, level 3.
	/// </summary>
	private void recordLevelCompletion()
	{
		PlayerPrefs.SetInt("completed_" + this.currentStage + "_" + this.currentLevel, 1);
	}
}
