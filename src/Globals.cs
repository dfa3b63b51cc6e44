/*
 * Publishes a static Instance that gives any script access to the manager components on this
 * GameObject. It also reads the running version from the "Version" text resource, and GetBuildType
 * compares that version with another one.
 */
using UnityEngine;

public class Globals : MonoBehaviour {
	public static int MAJOR_VERSION = 0;
	public static int MINOR_VERSION = 0;
	public static int SUB_VERSION = 0;

	public static Globals Instance;
	public GameObject PlayerPrefab;

	public InputManager	InputMgr;
	public GameStateManager StateMgr;
	public BillingBehaviour BillingMgr;
	public AnalyticsBehaviour AnalyticsMgr;
	public AdvertBehaviour AdvertMgr;
	public ProgressManager ProgressMgr;
	public TutorialManager TutorialMgr;
	public ConfigManager ConfigMgr;
	public BlockManager BlockMgr;
	public GameTimeManager TimeMgr;
	public CurrencyManager CurrencyMgr;
	public AudioLibrary SoundEffects;
	public MusicDriver Music;

	public void Awake() {
		// Scripts that read Instance in Start depend on this Awake having run. SoundEffects, Music
		// and PlayerPrefab are not looked up here, so they keep their Inspector values.
		Instance = this;

		InputMgr = GetComponent<InputManager>();
		StateMgr = GetComponent<GameStateManager>();
		BillingMgr = GetComponent<BillingBehaviour>();
		AnalyticsMgr = GetComponent<AnalyticsBehaviour>();
		AdvertMgr = GetComponent<AdvertBehaviour>();
		ProgressMgr = GetComponent<ProgressManager> ();
		TutorialMgr = GetComponent<TutorialManager> ();
		ConfigMgr = GetComponent<ConfigManager> ();
		BlockMgr = GetComponent<BlockManager>();
		TimeMgr = GetComponent<GameTimeManager>();
		CurrencyMgr = GetComponent<CurrencyManager>();

		TextAsset version = (TextAsset)Resources.Load ("Version", typeof(TextAsset));
		// Expects "major.minor.sub"; fewer than three parts, or a part that is not a number, makes
		// the parsing below throw.
		string[] nums = version.text.Split('.');

		MAJOR_VERSION = int.Parse(nums[0]);
		MINOR_VERSION = int.Parse(nums[1]);
		SUB_VERSION = int.Parse(nums[2]);
	}

	void Update() {
	}

	public static BuildType GetBuildType(string target) {
		string[] nums = target.Split('.');

		int targetVersionMajor = int.Parse(nums[0]);
		int targetVersionMinor = int.Parse(nums[1]);
		int targetVersionSub = int.Parse(nums[2]);

		// Parts are compared in order and the first difference decides. Running 1.2.3 against
		// "1.3.0" has equal majors, then 2 < 3 gives LEGACY. A newer running version gives DEV and
		// an equal one gives CURRENT.
		if (MAJOR_VERSION > targetVersionMajor) {
			return BuildType.DEV;
		}
		if (MAJOR_VERSION < targetVersionMajor) {
			return BuildType.LEGACY;
		}

		if (MINOR_VERSION > targetVersionMinor) {
			return BuildType.DEV;
		}
		if (MINOR_VERSION < targetVersionMinor) {
			return BuildType.LEGACY;
		}

		if (SUB_VERSION > targetVersionSub) {
			return BuildType.DEV;
		}
		if (SUB_VERSION < targetVersionSub) {
			return BuildType.LEGACY;
		}
		
		return BuildType.CURRENT;
	}
}
