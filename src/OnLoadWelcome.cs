/*
 * Welcome screen that starts the benchmark at once: Awake deletes any saved score file, stores the
 * current screen size, forces 1920x1080 full screen, sets the run's scene flags and begins loading
 * the first scene SceneSettings names. Start repeats those steps, and the loading flag lets only
 * one coroutine call LoadSceneAsync. When the Android activity's restart call returns true, the
 * Start button does nothing more; otherwise it disables itself and loads. GetRefineryResult parses
 * a comma-separated score string, stores it under "Refinery" in the static profiler and redraws
 * the result text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text;
using Galbevio.Benchmark;

public class OnLoadWelcome : MonoBehaviour {

	/// <summary>
	/// Bridge to the Android activity; its restart call decides whether the Start button loads
	/// scenes itself.
	/// </summary>
	private AndroidActivity activity = new AndroidActivity();

	private const int FIXED_SCREEN_WIDTH = 1920;
	private const int FIXED_SCREEN_HEIGHT = 1080;

	private string nextSceneName;
	/// <summary>
	/// Set by the first LoadScene that reaches the loader and never cleared, so every later load
	/// request on this object, the Start button's included, yields once and ends.
	/// </summary>
	private bool loading;

	private void DeleteScoreFile()
	{
		// This relative path is the folder the image test falls back to for galbevio.dat when
		// neither XDG_DATA_HOME nor HOME is set; the per-user location is not cleared here.
		if (System.IO.File.Exists ("./galbevio3d_bench_Data/galbevio.dat"))
		{
			System.IO.File.Delete ("./galbevio3d_bench_Data/galbevio.dat");
		}
	}

	void Awake()
	{
		Application.targetFrameRate = 20;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		DeleteScoreFile ();

		DebugLog.enable (false);
		// Saved before the resolution change so Quit can restore the size in use on entry.
		PlayerPrefs.SetInt ("scree_width",Screen.width);
		PlayerPrefs.SetInt ("scree_height",Screen.height);

		PlayerPrefs.Save();
		Screen.SetResolution (FIXED_SCREEN_WIDTH, FIXED_SCREEN_HEIGHT, true);
		SceneSettings.LoadType = (int)(SceneSettings.LoadTypes.COASTLINE | SceneSettings.LoadTypes.TERRACOTTA | SceneSettings.LoadTypes.IMAGE_PROCESSING | SceneSettings.LoadTypes.SESSION_TWO);

		nextSceneName = SceneSettings.GetNextSceneName ();
		StartCoroutine (LoadScene ());
	}

	// Use this for initialization
	void Start()
	{
		DebugLog.log ("#-#### OnLoadWelcome ");

		PlayerPrefs.SetInt("scree_width",Screen.width);
		PlayerPrefs.SetInt("scree_height",Screen.height);

		PlayerPrefs.Save();
		Screen.SetResolution (FIXED_SCREEN_WIDTH, FIXED_SCREEN_HEIGHT, true);

		SceneSettings.LoadType = (int)(SceneSettings.LoadTypes.COASTLINE | SceneSettings.LoadTypes.TERRACOTTA | SceneSettings.LoadTypes.IMAGE_PROCESSING | SceneSettings.LoadTypes.SESSION_TWO);
		nextSceneName = SceneSettings.GetNextSceneName ();
		// Start launches two more load coroutines for the same scene, on top of the one from
		// Awake; only the first of them loads it.
		StartCoroutine (LoadScene ());

		StartCoroutine (LoadScene ());
	}

	System.Collections.IEnumerator LoadScene ()
	{
		// The flag check comes before the load, so of the coroutines started in Awake and Start
		// only the first to run loads the scene.
		if (nextSceneName == null || loading)
		{
			yield return null;
		} else
		{
			loading = true;
			AsyncOperation async = SceneManager.LoadSceneAsync (nextSceneName);
			yield return async;
		}
	}

	void OnClickStart()
	{
		// The result is cast to bool, so Call has to return a boxed bool; true means the activity
		// handles the restart and the local load is skipped.
		bool bRet = (bool)activity.Call("restart");
		if (bRet)
		{
			DebugLog.log ("#-#### Android activity call restart method");
			return;
		}
		GameObject buttonStart = GameObject.Find("ButtonStart");
		Button bt = buttonStart.GetComponent<Button> ();
		bt.interactable = false;
		SceneSettings.LoadType = (int)(SceneSettings.LoadTypes.COASTLINE | SceneSettings.LoadTypes.TERRACOTTA | SceneSettings.LoadTypes.IMAGE_PROCESSING | SceneSettings.LoadTypes.SESSION_TWO);

		nextSceneName = SceneSettings.GetNextSceneName ();
		StartCoroutine (LoadScene ());
	}

	void OnClickExit()
	{
		Quit ();
	}

	void Quit()
	{
		Application.targetFrameRate = 0;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		int w = PlayerPrefs.GetInt ("scree_width",0);
		int h = PlayerPrefs.GetInt ("scree_height",0);
		Screen.SetResolution(w, h, true);
		Application.Quit ();
	}

	void GetRefineryResult(string scoreInfo)
	{
		BenchmarkProfiler.ProfilerItem item = new BenchmarkProfiler.ProfilerItem ();
		// Fields are positional: score, on-screen FPS, off-screen FPS, and a missing field stays
		// empty. For "1234.7,60.5,80.2" the item gets score 1234, on-screen 60.5 and off-screen
		// 80.2.
		string[] scoreStrArray = scoreInfo.Split (',');

		string score = "";
		string fpsOnScreen = "";
		string fpsOffScreen = "";
		if (scoreStrArray.Length >= 1)
		{
			score = scoreStrArray [0];
		}
		if (scoreStrArray.Length >= 2)
		{
			fpsOnScreen = scoreStrArray [1];
		}
		if (scoreStrArray.Length >= 3)
		{
			fpsOffScreen = scoreStrArray [2];
		}
		try
		{
			// An empty or malformed field makes Parse throw, and the catch then sets all three
			// values to zero. The numbers use a dot whatever the device's locale, as commas part
			// the fields.
			float scoreFloat = float.Parse (score, System.Globalization.CultureInfo.InvariantCulture);
			// The cast truncates toward zero, dropping the fraction.
			item.score = (int)scoreFloat;
			item.onScreenFPS = float.Parse (fpsOnScreen, System.Globalization.CultureInfo.InvariantCulture);
			item.offScreenFPS = float.Parse (fpsOffScreen, System.Globalization.CultureInfo.InvariantCulture);
			DebugLog.log ("refinery score = " + item.score);
			DebugLog.log ("refinery onScreenFPS = " + item.onScreenFPS);
			DebugLog.log ("refinery offScreenFPS = " + item.offScreenFPS);
		}
		catch (System.Exception e)
		{
			item.score = 0;
			item.onScreenFPS = 0f;
			item.offScreenFPS = 0f;
			DebugLog.logError ("convert format error = " + e);
		}
		string scene = "Refinery";
		// Stored under the fixed key that ShowResult looks up first.
		BenchmarkProfiler.Items.Add (scene, item);
		ShowResult ();
	}

	void ShowResult()
	{
		// Needs a scene object named "Debug Text" with a Text component; the text is rebuilt from
		// the static profiler on each call.
		GameObject debugTextObj = GameObject.Find("Debug Text");
		Text debugText = debugTextObj.GetComponent<Text>();

		BenchmarkProfiler.ProfilerItem item = null;
		StringBuilder sb = new StringBuilder ();

		if (BenchmarkProfiler.Items.TryGetValue ("Refinery", out item))
		{
			sb.AppendFormat ("scene {0}:\n", "Refinery");
			// On-screen FPS uses the fixed-point F format, while off-screen FPS prints with
			// default formatting.
			sb.AppendFormat ("\tonscreen fps={0:F}, offscreen={1}\n", item.onScreenFPS, item.offScreenFPS);
		}

		if (BenchmarkProfiler.Items.TryGetValue ("Coastline", out item))
		{
			sb.AppendFormat ("scene {0}:\n", "Coastline");
			sb.AppendFormat ("\tonscreen fps={0:F}, offscreen={1}\n", item.onScreenFPS, item.offScreenFPS);
		}
		if (BenchmarkProfiler.Items.TryGetValue ("Terracotta", out item))
		{
			sb.AppendFormat ("scene {0}:\n", "Terracotta");
			sb.AppendFormat ("\tonscreen fps={0:F}, offscreen={1}\n", item.onScreenFPS, item.offScreenFPS);
		}
		sb.AppendFormat ("\nshaderlevel={0}\n", SystemInfo.graphicsShaderLevel);
		sb.AppendFormat ("vram={0}\n", SystemInfo.graphicsMemorySize);
		sb.AppendFormat ("devicevendor={0}\n", SystemInfo.graphicsDeviceVendor);
		sb.AppendFormat ("devicename={0}\n", SystemInfo.graphicsDeviceName);
		sb.AppendFormat ("deviceversion={0}", SystemInfo.graphicsDeviceVersion);
		debugText.text = sb.ToString ();
	}
}
