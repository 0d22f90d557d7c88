/*
 * Image-effect benchmark scene: Test runs a fish-eye and then a blur effect, each only if its flag
 * is set in SceneSettings.LoadType, calling the effect as often as it can for about three seconds.
 * Runs are batched between frame waits, and the batch size grows until batches average 18 ms or
 * more, the count restarting on each growth. Each result becomes a score in BenchmarkProfiler and
 * a slot in a 34-byte file under a per-user data folder. Update moves the progress bar toward the
 * milestone Test last set; at the end Test unloads assets, collects garbage, calls
 * Application.Quit and loads Welcome.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using Galbevio.Benchmark;
using Galbevio.Benchmark.Image;

public class OnTestPhysX : MonoBehaviour {
	public ComputeShader fishEyeShader;
	public Texture fishEyeTexture;

	public ComputeShader blurShader;
	public Texture blurTexture;

	public RenderTexture resultRT;

	public Material blurFallbackMaterial;
	public Material fishEyeFallbackMaterial;

	private Text text;
	private Image progressBar;
	private int currentProgress = 0;
	private int maxProgress = 0;
	private Image bgImage;

	public GameObject bgPic;

	void Awake()
	{
		// No frame cap, as in the 3D scenes, so a frame wait costs what the frame costs and the
		// effect loops measure the effects rather than the cap.
		Application.targetFrameRate = 9999;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	/// <summary>
	/// Ticks count 100-ns units, so cutting the last four decimal digits divides by 10,000 and
	/// gives whole milliseconds since the Unix epoch taken in local time; e.g.
	/// 15,000,000,000,000,000 ticks become 1,500,000,000,000.
	/// </summary>
	public static long ConvertDateTimeToLong(System.DateTime dt)
	{
		DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
		TimeSpan toNow = dt.Subtract(dtStart);
		long timeStamp = toNow.Ticks;
		timeStamp = Int64.Parse (timeStamp.ToString().Substring(0,timeStamp.ToString().Length-4));

		return timeStamp;
	}

	/// <summary>
	/// Appends one timestamped line to ./log.txt, creating it if absent; on an IOException the
	/// stream is closed and the line is lost.
	/// </summary>
	void WriteLog(string log)
	{
		FileStream fs = null;
		try
		{
			if(File.Exists("./log.txt"))
			{
				fs = new FileStream("./log.txt",FileMode.Append,FileAccess.Write);
			}
			else
			{
				fs = new FileStream("./log.txt",FileMode.Create,FileAccess.Write);
			}
			StreamWriter streamWriter = new StreamWriter(fs);
			streamWriter.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")+"   ---   "+log);
			streamWriter.Close();
			fs.Close();
		}
		catch(IOException e)
		{
			if (fs != null) fs.Close();
			return ;
		}
	}



	/// <summary>
	/// Splits on '/' and creates each missing prefix in turn; for "/home/u/x" the pieces are "",
	/// "home", "u", "x", giving "/home", "/home/u", "/home/u/x". Returns the last directory it
	/// created, or null when none was needed or the path names an existing file.
	/// </summary>
	private DirectoryInfo  createImgFolder(string filefullpath)
	{
		DirectoryInfo dir = null;
		if (!File.Exists(filefullpath))
		{
			string[] strPath = filefullpath.Split('/');
			if (strPath.Length > 1)
			{
				string StrPath = strPath[0];
				for (int i = 1; i < strPath.Length; i++)
				{
					StrPath = StrPath + '/' + strPath[i];
					if (!Directory.Exists(StrPath))
					{
						dir = Directory.CreateDirectory(StrPath);
					}
				}
			}
		}
		return dir;
	}
	/// <summary>
	/// Chooses XDG_DATA_HOME, else HOME plus "/.local/share", else the relative data folder; only
	/// the first two get "/com.galbevio.benchmark" appended and created when missing.
	/// </summary>
	private string GetExeFilePath()
	{
		string path = Environment.GetEnvironmentVariable ("XDG_DATA_HOME");
		if (path == "" || path == null) {
			path = Environment.GetEnvironmentVariable ("HOME");
			if (path != "" && path != null) {
				path += "/.local/share";
			}
		}
		if (path == "" || path == null) {
			return "./galbevio3d_bench_Data";
		}
		path = path + "/com.galbevio.benchmark";
		if (Directory.Exists(path))
		{
			return path;
		}
		createImgFolder (path);
		return path;
	}
	/// <summary>
	/// Rejects a score outside 1000 to 100,000,000 or a slot index above 2 before touching the
	/// file. Existing contents are read first so the other slots survive; a new or short file
	/// leaves zeros. The 10-byte header holds the 2-byte count and the 8-byte timestamp in
	/// BitConverter's platform byte order.
	/// </summary>
	public bool SaveBinaryFile(Int16 _count, string _path_name, int _score, byte _index)
	{
		byte[] buff = new byte[10+6*4] ;  // 新建一个byte数组大小为10+6*4=34bytes
		byte[] tmp_count = System.BitConverter.GetBytes (_count); //_count占2bytes，将int类型_count转换为byte数组放入tmp_count中

		byte[]  tmp_timestamp = System.BitConverter.GetBytes (ConvertDateTimeToLong(System.DateTime.Now));  //long类型占8bytes，将long类型count转换为byte数组放入tmp_timestamp中
		byte[]  tmp_score = System.BitConverter.GetBytes (_score);

		if (_score < 1000 || _score > 100000000)
		{
			return false;
		}
		if (_index > 2)
		{
			return false;
		}
		FileStream fs = null;//开启文件流
		try
		{
			fs = new FileStream(_path_name, FileMode.OpenOrCreate,FileAccess.ReadWrite);

			fs.Read(buff,0,10+6*4) ;

			buff [0] = tmp_count [0];  //此处通过直接给每个数组元素赋值的方法向其中写入值
			buff [1] = tmp_count [1];
			buff [2] = tmp_timestamp [0];
			buff [3] = tmp_timestamp [1];
			buff [4] = tmp_timestamp [2];
			buff [5] = tmp_timestamp [3];
			buff [6] = tmp_timestamp [4];
			buff [7] = tmp_timestamp [5];
			buff [8] = tmp_timestamp [6];
			buff [9] = tmp_timestamp [7];

			// Slot 1 takes bytes 18 to 25 and slot 2 bytes 26 to 33, the end of the buffer: the
			// index byte, then the four score bytes with a random byte from 1 to 199 between each
			// pair.
			int base_index = 10 + _index * 8;
			buff [base_index] = _index;
			buff [base_index+1] = tmp_score [0];
			buff [base_index+2] = (byte)UnityEngine.Random.Range(1,200);
			buff [base_index+3] = tmp_score [1];
			buff [base_index+4] = (byte)UnityEngine.Random.Range(1,200);
			buff [base_index+5] = tmp_score [2];
			buff [base_index+6] = (byte)UnityEngine.Random.Range(1,200);
			buff [base_index+7] = tmp_score [3];

			// Rewind after the read so the whole buffer overwrites the file from its start.
			fs.Seek(0, SeekOrigin.Begin) ;
			fs.Write(buff,0,10+6*4) ;
			fs.Close() ;
		}
		catch(IOException e)
		{
			if (fs != null) fs.Close();
			return false;
		}
		return true;
	}
	// Use this for initialization
	void Start() {
		Console.WriteLine("hello start");
		text = GameObject.Find ("Test Name").GetComponent<UnityEngine.UI.Text>();
		progressBar = GameObject.Find ("Progress Bar").GetComponent<Image> ();

		StartCoroutine(Test ());
	}

	// Update is called once per frame
	void Update () {
		// One step per frame, so the bar moves smoothly toward each milestone instead of jumping.
		if (currentProgress < maxProgress)
		{
			currentProgress++;
		}
		progressBar.fillAmount = currentProgress/100f;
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
	IEnumerator Test ()
	{
		maxProgress = 10;
		yield return new WaitForSeconds (1f);

		string scorePath = Application.persistentDataPath + "/unity.data";

		Stopwatch watch = new Stopwatch();

		int times = 0;
		long lastElapsedMilliseconds = 0;

		// Effect runs between frame waits; this grows while batches finish in under 18 ms on
		// average.
		int waitForEndOfFrameInterval = 100;
		long waitForEndOfFrameTimeLapsedAccum = 0;
		int waitForEndOfFrameTimeLapsedAccumCounter = 0;

		if ((SceneSettings.LoadType & (int)SceneSettings.LoadTypes.TEST_FISHEYE) > 0)
		{
			BenchmarkTest.TestingItem item = BenchmarkTest.TestingItem.TESTING_IMG_FISHEYE;
			text.text = Localization.GetString (item);

			FishEyeEffect fisheyeEffect = new FishEyeEffectFragment (fishEyeFallbackMaterial, fishEyeTexture);

			maxProgress = 40;

			// Dynamic interval
			watch.Start ();
			lastElapsedMilliseconds = watch.ElapsedMilliseconds;
			do {
				try
				{
					fisheyeEffect.Run();
					times++;
				}
				catch (System.Exception e)
				{
					DebugLog.logError (e.ToString ()); 
					break;
				}
				// Each batch ends by copying the result into resultRT and waiting one frame, so
				// the timed span includes that frame.
				if (times % waitForEndOfFrameInterval == 0)
				{
					fisheyeEffect.GrabResult (resultRT);
					yield return new WaitForEndOfFrame();
					// Radius rises by 0.01 per batch until it is no longer below 2, varying the
					// work done.
					if (fisheyeEffect.Radius < 2)
					{
						fisheyeEffect.Radius += 0.01f;
					}
					// Time since the previous batch ended, frame wait included.
					waitForEndOfFrameTimeLapsedAccum += watch.ElapsedMilliseconds - lastElapsedMilliseconds;
					waitForEndOfFrameTimeLapsedAccumCounter++;
					if (waitForEndOfFrameTimeLapsedAccumCounter >= 5)
					{
						// Integer average over five batches; e.g. 60 ms in total gives 12, below
						// 18, so the batch grows from 100 to 200 runs and the stopwatch and run
						// count restart, stretching the test past three seconds of wall time.
						if (waitForEndOfFrameTimeLapsedAccum / waitForEndOfFrameTimeLapsedAccumCounter < 18)
						{
							const int WaitForEndOfFrameIntervalAccum = 100;
							waitForEndOfFrameInterval += WaitForEndOfFrameIntervalAccum;
							waitForEndOfFrameTimeLapsedAccum = 0;
							waitForEndOfFrameTimeLapsedAccumCounter = 0;
							watch.Reset ();
							watch.Start ();
							times = 0;
						}
					}
					lastElapsedMilliseconds = watch.ElapsedMilliseconds;
				}
			} while (watch.ElapsedMilliseconds < 3000);
			yield return new WaitForEndOfFrame ();
			watch.Stop ();
			fisheyeEffect.Destroy ();

			// Runs per second, truncated, times 1000; e.g. 4500 runs in 3000 ms give 1500, so
			// 1,500,000. Without compute-shader support the score is then divided by 3.
			BenchmarkProfiler.fishEyeScore = (int)(times * 1000 / watch.ElapsedMilliseconds) * 1000;
			if (!SystemInfo.supportsComputeShaders)
			{
				BenchmarkProfiler.fishEyeScore /= 3;
			}
			// Written to slot 1; a score below 1000 is not written.
			SaveBinaryFile (3, GetExeFilePath () + "/galbevio.dat", BenchmarkProfiler.fishEyeScore, 1);
			DebugLog.log (
				"BenchmarkProfiler.fishEyeScore: " + BenchmarkProfiler.fishEyeScore.ToString () + ", " +
				"times: " + times.ToString () + ", " +
				"elapsedMilliseconds: " + watch.ElapsedMilliseconds.ToString ()
			);
		}

		times = 0;
		// The blur pass starts with batches of 10 and grows them by 10, a tenth of the fish-eye
		// settings.
		waitForEndOfFrameInterval = 10;
		waitForEndOfFrameTimeLapsedAccum = 0;
		waitForEndOfFrameTimeLapsedAccumCounter = 0;

		if ((SceneSettings.LoadType & (int)SceneSettings.LoadTypes.TEST_BLUR) > 0)
		{
			BenchmarkTest.TestingItem item = BenchmarkTest.TestingItem.TESTING_IMG_BLUR;
			text.text = Localization.GetString (item);

			BlurEffect blurEffect = new BlurEffectFragment(blurFallbackMaterial, blurTexture);

			maxProgress = 80;

			watch.Reset ();
			watch.Start ();
			lastElapsedMilliseconds = watch.ElapsedMilliseconds;
			do {
				try
				{
					blurEffect.Run ();
					times++;
				}
				catch (System.Exception e)
				{
					DebugLog.logError (e.ToString());
                    break;
				}
				if (times % waitForEndOfFrameInterval == 0)
				{
					blurEffect.GrabResult (resultRT);
					yield return new WaitForEndOfFrame();
					waitForEndOfFrameTimeLapsedAccum += watch.ElapsedMilliseconds - lastElapsedMilliseconds;
					waitForEndOfFrameTimeLapsedAccumCounter++;
					if (waitForEndOfFrameTimeLapsedAccumCounter >= 5)
					{
						if (waitForEndOfFrameTimeLapsedAccum / waitForEndOfFrameTimeLapsedAccumCounter < 18)
						{
							const int WaitForEndOfFrameIntervalAccum = 10;
							waitForEndOfFrameInterval += WaitForEndOfFrameIntervalAccum;
							waitForEndOfFrameTimeLapsedAccum = 0;
							waitForEndOfFrameTimeLapsedAccumCounter = 0;
							watch.Reset ();
							watch.Start ();
							times = 0;
						}
					}
					lastElapsedMilliseconds = watch.ElapsedMilliseconds;
				}
			} while (watch.ElapsedMilliseconds < 3000);
			yield return new WaitForEndOfFrame();
			watch.Stop ();
			blurEffect.Destroy ();

			// Same formula as fish-eye, but without compute shaders it is divided by 5, and it
			// goes to slot 2.
			BenchmarkProfiler.blurScore = (int)(times * 1000 / watch.ElapsedMilliseconds) * 1000;
			if (!SystemInfo.supportsComputeShaders)
			{
				BenchmarkProfiler.blurScore /= 5;
			}
			SaveBinaryFile (3, GetExeFilePath () + "/galbevio.dat", BenchmarkProfiler.blurScore, 2);
			DebugLog.log (
				"BenchmarkProfiler.blurScore: " + BenchmarkProfiler.blurScore.ToString () + ", " +
				"times: " + times.ToString () + ", " +
				"elapsedMilliseconds: " + watch.ElapsedMilliseconds.ToString ()
			);
		}

		yield return new WaitForSeconds (2f);

		// NEED_RESULT only raises the progress milestone to 98 after one more frame.
		if ((SceneSettings.LoadType & (int)SceneSettings.LoadTypes.NEED_RESULT) > 0)
		{
			yield return new WaitForEndOfFrame ();
			maxProgress = 98;
		}

		// Collecting twice with finalizers run in between lets objects freed by finalizers go in
		// the second pass, after unused assets are unloaded.
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
		System.GC.WaitForPendingFinalizers ();
		System.GC.Collect ();

		Application.Quit ();
		string nextSceneName = "Welcome";

		if (nextSceneName != null)
		{
			AsyncOperation async = SceneManager.LoadSceneAsync (nextSceneName);
			yield return async;
		}
		else
		{
			int w = PlayerPrefs.GetInt ("scree_width",0);
			int h = PlayerPrefs.GetInt ("scree_height",0);
			Screen.SetResolution(w, h, true);
			yield return null;
		}
	}
}
