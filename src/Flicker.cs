using UnityEngine;
using DG.Tweening;

/// <summary>
/// Flicker light intensity over a randomized period of time each time the script is started.
///  Requires DOTween (available in the Unity Asset Store).
/// </summary>
public class Flicker : MonoBehaviour {
	public Light light;
	public float minLightIntensity = 2.5f;
	public float maxLightIntensity = 4f;
	public float duration = 5f;

	void Start () {
		// A loop count of -1 repeats without end, so the jitter runs until the tweens are killed.
		transform.DOShakePosition (duration, new Vector3 (0.05f, 0.05f, 0.05f), 10, 60f, false, false).SetLoops (-1);
		// The target intensity and period are drawn once here, so every loop repeats the same
		// values until the next Start.
		light.DOIntensity (Random.Range (minLightIntensity, maxLightIntensity), Random.Range (0.15f, 0.4f)).SetLoops (-1);
	}

	public void StopFlicker () {
		DOTween.Kill (transform);
		DOTween.Kill (light);
	}
}
