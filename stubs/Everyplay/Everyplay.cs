// Stand-in for Everyplay (the replay recording service): recording and face-camera flags kept in
// static state, each call logged; recording is supported, a thumbnail request raises the
// thumbnail-ready event and a permission request is granted on the next frame. The player's upload
// from Everyplay's own replay view is raised by a test through StandIn.EveryplayUser.Upload.
using System;
using UnityEngine;

public static class Everyplay
{
	static bool s_Recording;
	static bool s_Paused;
	static bool s_FaceCamSession;
	static bool s_FaceCamPermission;
	static int s_ThumbnailTextureId;

	public static event Action RecordingStarted;
	public static event Action RecordingStopped;
	public static event Action<int, bool> ThumbnailReadyAtTextureId;
	public static event Action<bool> FaceCamRecordingPermission;
	public static event Action<int> UploadDidComplete;

	public static void Initialize() => Debug.Log("Everyplay: Initialize");

	public static bool IsRecordingSupported() => true;
	public static bool IsRecording() => s_Recording;

	public static void StartRecording()
	{
		Debug.Log("Everyplay: StartRecording");
		s_Recording = true;
		s_Paused = false;
		RecordingStarted?.Invoke();
	}

	public static void StopRecording()
	{
		Debug.Log("Everyplay: StopRecording");
		s_Recording = false;
		s_Paused = false;
		RecordingStopped?.Invoke();
	}

	public static void PauseRecording()
	{
		Debug.Log("Everyplay: PauseRecording");
		s_Paused = true;
	}

	public static void ResumeRecording()
	{
		Debug.Log("Everyplay: ResumeRecording");
		s_Paused = false;
	}

	public static void PlayLastRecording() => Debug.Log("Everyplay: PlayLastRecording");

	public static void SetMetadata(string key, object val) => Debug.Log("Everyplay: SetMetadata " + key + "=" + val);

	public static void SetThumbnailTargetTextureId(int textureId) => s_ThumbnailTextureId = textureId;
	public static void SetThumbnailTargetTextureWidth(int width) { }
	public static void SetThumbnailTargetTextureHeight(int height) { }

	/// <summary>Raises ThumbnailReadyAtTextureId for the target texture (landscape).</summary>
	public static void TakeThumbnail()
	{
		Debug.Log("Everyplay: TakeThumbnail");
		ThumbnailReadyAtTextureId?.Invoke(s_ThumbnailTextureId, false);
	}

	public static bool FaceCamIsSessionRunning() => s_FaceCamSession;
	public static bool FaceCamIsRecordingPermissionGranted() => s_FaceCamPermission;

	/// <summary>The player grants it: FaceCamRecordingPermission(true) follows on the next frame.</summary>
	public static void FaceCamRequestRecordingPermission()
	{
		Debug.Log("Everyplay: FaceCamRequestRecordingPermission");
		StandIn.Deferred.After(0f, () =>
		{
			s_FaceCamPermission = true;
			FaceCamRecordingPermission?.Invoke(true);
		});
	}

	public static void FaceCamStartSession()
	{
		Debug.Log("Everyplay: FaceCamStartSession");
		s_FaceCamSession = true;
	}

	public static void FaceCamStopSession()
	{
		Debug.Log("Everyplay: FaceCamStopSession");
		s_FaceCamSession = false;
	}

	/// <summary>Stand-in only: clears the flags and handlers (between tests; called from StandIn.PlugIns.Reset).</summary>
	internal static void StandInReset()
	{
		s_Recording = s_Paused = s_FaceCamSession = s_FaceCamPermission = false;
		s_ThumbnailTextureId = 0;
		RecordingStarted = null;
		RecordingStopped = null;
		ThumbnailReadyAtTextureId = null;
		FaceCamRecordingPermission = null;
		UploadDidComplete = null;
	}

	internal static void StandInUpload(int videoId)
	{
		Debug.Log("Everyplay: upload complete " + videoId);
		UploadDidComplete?.Invoke(videoId);
	}
}

namespace StandIn
{
	/// <summary>Stand-in only: the player uploads the last replay from Everyplay's replay view (UploadDidComplete).</summary>
	public static class EveryplayUser
	{
		public static void Upload(int videoId) => Everyplay.StandInUpload(videoId);
	}
}
