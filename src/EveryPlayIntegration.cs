/*
 * Initialises the replay service on awake and, for each finished replay upload, reports the
 * current chapter and level to analytics.
 */
using UnityEngine;

public class EveryPlayIntegration : MonoBehaviour
{
	private void Awake()
	{
		Everyplay.Initialize();
		Everyplay.UploadDidComplete += this.onUploadComplete;
	}

	private void OnDestroy()
	{
		Everyplay.UploadDidComplete -= this.onUploadComplete;
	}

	private void onUploadComplete(int videoId)
	{
		Globals.Instance.AnalyticsMgr.UploadedReplay(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
	}
}
