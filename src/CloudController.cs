/*
 * Bobs a cloud between points driftDistance above and below its start. Reset places it a random
 * fraction t of the way between them, tweens to the start end over t seconds, then ping-pongs
 * between the ends at 1 s per leg.
 */
using UnityEngine;

public class CloudController : MonoBehaviour {
	public float driftDistance;
	public float speed;
	Vector3 targetHigh;
	Vector3 targetLow;
	float direction;

	// Use this for initialization
	void Start () {
		targetHigh = transform.position;
		targetHigh.y += driftDistance;
		targetLow = transform.position;
		targetLow.y -= driftDistance;
		
		Reset();
	}
	
	public void Reset()
	{
		bool lowToHigh = (Random.Range(0,2) == 0);
		Vector3 start = lowToHigh ? targetLow : targetHigh;
		Vector3 target = lowToHigh ? targetHigh : targetLow;
		float time = Random.Range(0.1f, 0.9f);

		gameObject.transform.position = Vector3.Lerp(start, target, time);
		
		LeanTween.move(gameObject, start, time).setOnComplete(()=> {
			LeanTween.move(gameObject, target, 1.0f).setLoopPingPong();
			});
	}
}
