/*
 * Loading screen that picks a quality preset from the loading scene's own name, then loads the
 * next scene SceneSettings returns while animating a fill bar. The bar creeps forward one step per
 * 0.1 s poll and jumps to the real load progress whenever that is ahead. Pausing the application
 * restores the saved screen size and quits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Galbevio.Benchmark;

public class OnLoadScene : MonoBehaviour
{
	public int progressMaxValue = 100;
	private Image progressBar;

	private float screenwidth;
	private float screenheight;

	void Awake()
	{
		screenwidth = Screen.width;
		screenheight = Screen.height;
		Application.targetFrameRate = 20;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	// Use this for initialization
	void Start ()
	{
		progressBar = GameObject.Find ("Progress Bar").GetComponent<Image> ();

		string sceneName = SceneManager.GetActiveScene ().name;
		// Only these two loading scene names change quality; any other keeps the current setting.
		if (sceneName == "LoadingMarooned")
		{
			SceneSettings.ChangeQuality ("Marooned");
		} else if (sceneName == "LoadingCoastline")
		{
			SceneSettings.ChangeQuality ("Coastline");
		}

		StartCoroutine (LoadScene ());
	}
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			Application.targetFrameRate = 0;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			int w = PlayerPrefs.GetInt ("scree_width",0);
			int h = PlayerPrefs.GetInt ("scree_height",0);
			Screen.SetResolution(w, h, true);
			Application.Quit ();
		}
	}
	System.Collections.IEnumerator LoadScene()
	{
		yield return new WaitForSeconds (0.1f);

		string scene = SceneSettings.GetNextSceneName ();
		if (scene == null)
		{
			yield return null;
		} else
		{
			AsyncOperation async = SceneManager.LoadSceneAsync (scene);

			//if we have sth in ui, it can also be a loading bar
			int toProgress = 0;
			int displayProgress = 0;
			while (async.isDone == false)
			{
				
				toProgress = (int)(async.progress * progressMaxValue);
				// Creep stops two short of the maximum, so only real progress fills the rest; e.g.
				// after 30 polls the bar shows 30, and a reported progress of 0.9 jumps it to 90.
				if (displayProgress < progressMaxValue - 2)
				{
					displayProgress++;
				}
				//fake load
				if (toProgress > displayProgress)
				{
					displayProgress = toProgress;
				}
				progressBar.fillAmount = displayProgress/100f;
				yield return new WaitForSeconds (0.1f);
			}
			yield return async;
		}
	}

}
