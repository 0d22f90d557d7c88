/*
 * On start, puts the object named "GalbevioLogo" at (900, -480) from its anchors; with centred
 * anchors that is 60 units in from the right and bottom of a 1920 by 1080 layout.
 */
using UnityEngine;
using UnityEngine.UI;
using Galbevio.Benchmark;

public class UpdateLogoPosition : MonoBehaviour {

	public static int SCREEN_WIDTH = 1920;
	public static int SCREEN_HEIGHT = 1080;
	public void LogoIconPosition() {
		GameObject logoImageObj = GameObject.Find ("GalbevioLogo");
		Image bgImage = logoImageObj.GetComponent<Image> ();
		bgImage.rectTransform.anchoredPosition = new Vector2 (SCREEN_WIDTH/2 - 60, 60 - SCREEN_HEIGHT/2);
	}

	void Start () {
		LogoIconPosition();
	}
}
