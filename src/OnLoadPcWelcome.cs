/*
 * Welcome screen for the desktop build: it records the current screen size, forces a fixed
 * full-screen resolution and, when the static profiler already holds scene results, prints them
 * with GPU details. The Start button disables itself, sets the run's scene flags and loads the
 * first scene SceneSettings names through a coroutine. Exit restores the size stored in
 * PlayerPrefs under "scree_width" and "scree_height" before quitting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text;
using Galbevio.Benchmark;

public class OnLoadPcWelcome : MonoBehaviour {

	/// <summary>
	/// Resolution forced in Start; Quit puts back the size that Start stored before switching.
	/// </summary>
	private const int FIXED_SCREEN_WIDTH = 1920;
	private const int FIXED_SCREEN_HEIGHT = 1080;

	private string nextSceneName;

	void Awake()
	{
		Application.targetFrameRate = 20;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		DebugLog.enable (false);
	}

	// Use this for initialization
	void Start ()
	{
		DebugLog.log ("#-#### OnLoadWelcome ");

		// Stored before SetResolution so the saved values are the size in use on entry, which Quit
		// later restores.
		PlayerPrefs.SetInt("scree_width",Screen.width);
		PlayerPrefs.SetInt("scree_height",Screen.height);

		PlayerPrefs.Save();
		Screen.SetResolution (FIXED_SCREEN_WIDTH, FIXED_SCREEN_HEIGHT, true);

		// Items is static, so it is non-empty only when tests ran earlier in this session and
		// control came back to this scene.
		if (BenchmarkProfiler.Items.Count > 0)
		{
			ShowResult ();
		}
	}

	// Update is called once per frame
	void Update ()
	{
	}

	void OnClickStart()
	{
		GameObject buttonStart = GameObject.Find("ButtonStart");
		Button bt = buttonStart.GetComponent<Button> ();
		// Disabling the button stops a second click from starting another load.
		bt.interactable = false;
		SceneSettings.LoadType = (int)(SceneSettings.LoadTypes.COASTLINE | SceneSettings.LoadTypes.TERRACOTTA | SceneSettings.LoadTypes.IMAGE_PROCESSING | SceneSettings.LoadTypes.SESSION_TWO);
		nextSceneName = SceneSettings.GetNextSceneName ();
		StartCoroutine (LoadScene ());
	}

	System.Collections.IEnumerator LoadScene ()
	{
		// With no next scene the coroutine yields once and ends, and the button stays disabled.
		if (nextSceneName == null)
		{
			yield return null;
		} else
		{
			AsyncOperation async = SceneManager.LoadSceneAsync (nextSceneName);
			yield return async;
		}
	}

	void OnClickExit()
	{
		Quit ();
	}

	void Quit()
	{
		Application.targetFrameRate = 0;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		// A key never saved reads as 0; Start saves both before any click can reach here.
		int w = PlayerPrefs.GetInt ("scree_width",0);
		int h = PlayerPrefs.GetInt ("scree_height",0);
		Screen.SetResolution(w, h, true);
		Application.Quit ();
	}

	void ShowResult()
	{
		GameObject debugTextObj = GameObject.Find("Debug Text");
		Text debugText = debugTextObj.GetComponent<Text>();

		BenchmarkProfiler.ProfilerItem item = null;
		StringBuilder sb = new StringBuilder ();

		if (BenchmarkProfiler.Items.TryGetValue ("Coastline", out item))
		{
			sb.AppendFormat ("scene {0}:\n", "Coastline");
			sb.AppendFormat ("\tscore={0}\n", item.score);
			sb.AppendFormat ("\tonscreen fps={0:F}, frames={1}, duration={2}\n", item.onScreenFPS, item.onScreenFrames, item.onScreenDuration);
			sb.AppendFormat ("\toffscreen fps={0:F}, frames={1}, duration={2}\n", item.offScreenFPS, item.offScreenFrames, item.offScreenDuration);
		}
		if (BenchmarkProfiler.Items.TryGetValue ("Terracotta", out item))
		{
			sb.AppendFormat ("scene {0}:\n", "Terracotta");
			sb.AppendFormat ("\tscore={0}\n", item.score);
			sb.AppendFormat ("\tonscreen fps={0:F}, frames={1}, duration={2}\n", item.onScreenFPS, item.onScreenFrames, item.onScreenDuration);
			sb.AppendFormat ("\toffscreen fps={0:F}, frames={1}, duration={2}\n", item.offScreenFPS, item.offScreenFrames, item.offScreenDuration);
		}
		// Printed unconditionally, unlike the per-scene blocks above, which appear only for scenes
		// present in Items.
		sb.AppendFormat ("\nfishEye={0}\n", BenchmarkProfiler.fishEyeScore);
		sb.AppendFormat ("blur={0}\n", BenchmarkProfiler.blurScore);
		sb.AppendFormat ("\nshaderlevel={0}\n", SystemInfo.graphicsShaderLevel);
		sb.AppendFormat ("vram={0}\n", SystemInfo.graphicsMemorySize);
		sb.AppendFormat ("devicevendor={0}\n", SystemInfo.graphicsDeviceVendor);
		sb.AppendFormat ("devicename={0}\n", SystemInfo.graphicsDeviceName);
		sb.AppendFormat ("deviceversion={0}", SystemInfo.graphicsDeviceVersion);
		debugText.text = sb.ToString ();
	}
}
