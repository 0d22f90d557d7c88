/*
 * Loading screen that always loads the scene named "Terracotta", with the same creeping bar as the
 * generic loader: one step per 0.1 s poll up to two short of the maximum, jumping ahead whenever
 * real progress is larger. It sets no quality preset. Pausing restores the saved screen size and
 * quits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Galbevio.Benchmark;

public class OnLoadTerracottaScene : MonoBehaviour
{
	public int progressMaxValue = 100;
	private Image progressBar;

	void Awake()
	{
		Application.targetFrameRate = 20;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	// Use this for initialization
	void Start ()
	{
		progressBar = GameObject.Find ("Progress Bar").GetComponent<Image> ();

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

		// The name is fixed here rather than taken from SceneSettings, so the run's load flags do
		// not affect this loader.
		string scene = "Terracotta";
		AsyncOperation async = SceneManager.LoadSceneAsync (scene);

		//if we have sth in ui, it can also be a loading bar
		int toProgress = 0;
		int displayProgress = 0;
		while (async.isDone == false)
		{

			toProgress = (int)(async.progress * progressMaxValue);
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

	void Update ()
	{
	}
}
