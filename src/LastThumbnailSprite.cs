/*
 * Registers a texture with Everyplay as its thumbnail target and shows it on this object's
 * SpriteRenderer. Starting a recording clears the sprite and requests a thumbnail one second
 * later, and stopping wraps the texture in a new sprite.
 */
using UnityEngine;
using System.Collections;

public class LastThumbnailSprite : MonoBehaviour {

	float thumbnailWidth = 128;
	float thumbnailHeight = 128;

	Texture2D myThumbnailTexture;
	Sprite myThumbnailSprite;
	SpriteRenderer mySpriteRenderer;

	bool thumbnailReady;

	void Awake () {

		// Get Sprite renderer
		mySpriteRenderer = GetComponent<SpriteRenderer>();

		// initialize thumbnail data
		float aspect = (float)Screen.height / (float)Screen.width;
		// Width stays 128 and height follows the screen aspect, e.g. a 1080 by 1920 portrait
		// screen gives 128 × 1.778 ≈ 228.
		thumbnailHeight = Mathf.RoundToInt(thumbnailWidth * aspect);

		// Prepare thumbnail target texture
		myThumbnailTexture = new Texture2D ((int)thumbnailWidth, (int)thumbnailHeight, TextureFormat.RGBA32, false);
		myThumbnailTexture.wrapMode = TextureWrapMode.Clamp;

		// Specify thumbnail texture id and dimensions
		Everyplay.SetThumbnailTargetTextureId (myThumbnailTexture.GetNativeTextureID ());
		Everyplay.SetThumbnailTargetTextureWidth ((int)thumbnailWidth);
		Everyplay.SetThumbnailTargetTextureHeight ((int)thumbnailHeight);

		// Subscribe to Everyplay events
		Everyplay.ThumbnailReadyAtTextureId += ThumbnailReadyAtTextureId;
		Everyplay.RecordingStarted += RecordingStarted;
		Everyplay.RecordingStopped += RecordingStopped;
	}

	void RecordingStarted () {
		mySpriteRenderer.sprite = null;
		StartCoroutine( TakeThumbnail() );
	}

	void ThumbnailReadyAtTextureId (int textureId, bool portrait) {
		if (textureId == myThumbnailTexture.GetNativeTextureID ()) {
		}
	}

	void RecordingStopped () {
		UpdateSprite();
	}

	IEnumerator TakeThumbnail () {
		yield return new WaitForSeconds (1);
		Everyplay.TakeThumbnail ();
	}

	void UpdateSprite () {
		// Pivot at the bottom-left corner; each stop creates a new Sprite over the same texture.
		myThumbnailSprite = Sprite.Create (myThumbnailTexture, new Rect (0, 0, thumbnailWidth, thumbnailHeight), Vector2.zero);
		mySpriteRenderer.sprite = myThumbnailSprite;
	}
}
