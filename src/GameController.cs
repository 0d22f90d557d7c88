/*
 * Runs a two-phase rendering benchmark on the active scene and turns the measured speed into a
 * saved score. Update drives a TestingStep state machine: in the on-screen phase Unity renders
 * normally while frame rates accumulate into the shared profiler item, and a timeout or
 * OnCameraEndPath moves the run to the off-screen phase. DoOffScreenRendering then ticks scripts,
 * nav agents, animations and particles by hand on each pass, renders the main camera into targetRT
 * and tiles the result into offScreenRT until enough profiled time has passed. Evaluate converts
 * the frame rate into a score, adjusted for missing effects and the rendering path, and the score
 * is saved before the next scene loads or the app quits.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;
using UnityEngine.AI;
using Galbevio.Benchmark;

/// <summary>
/// Expects offScreenCamera and the sea star arrays and materials to be assigned in the Inspector,
/// and Start needs a camera tagged as main.
/// </summary>
public class GameController: MonoBehaviour {

    public GUIStyle LabelStyle;

    public Camera offScreenCamera;

    /// <summary>
    /// Evaluate applies each multiplier once, when it finds the matching feature missing; the
    /// default of 1.0 leaves the score unchanged.
    /// </summary>
    [Tooltip("Score multiplier if camera doesn't support fog.")]
    public float notSupportsFog = 1.0f;
    [Tooltip("Score multiplier if camera doesn't support bloom.") ]
    public float notSupportsBloom = 1.0f;
    [Tooltip("Score multiplier if camera doesn't support depth of field.")]
    public float notSupportsDOF = 1.0f;
    [Tooltip("Score multiplier if platform doesn't support tessellation.")]
    public float notSupportsTess = 1.0f;
    [Tooltip("Score multiplier if camera doesn't support anti-aliasing.")]
    public float notSupportsAA = 1.0f;
    [Tooltip("Score multiplier if camera doesn't support screen space ambient occlusion.")]
    public float notSupportsSSAO = 1.0f;
    [Tooltip("Score multiplier if platform doesn't supports shadows.")]
    public float notSupportsShadows = 1.0f;
    [Tooltip("Score multiplier if camera doesn't support sun shafts.")]
    public float notSupportsSunShafts = 1.0f;


    /// <summary>
    /// Awake moves every non-null renderer in these arrays onto the matching tessellation material
    /// below.
    /// </summary>
    public SkinnedMeshRenderer[] YellowSeaStarMeshes;
    public SkinnedMeshRenderer[] MauveSeaStarMeshes;
    public SkinnedMeshRenderer[] OrangeSeaStarMeshes;
    public SkinnedMeshRenderer[] PurpleSeaStarMeshes;

    public Material YellowSeaStarTessMaterail;
    public Material MauveSeaStarTessMaterail;
    public Material OrangeSeaStarTessMaterail;
    public Material PurpleSeaStarTessMaterail;
    /// <summary>
    /// Applied only in Awake; SetCamera, called from Start, raises the cap to 9999 before the
    /// on-screen phase runs.
    /// </summary>
    private const int ON_SCREEN_FRAMERATE = 60;

    /// <summary>
    /// Milliseconds, compared with the profiler's elapsed time; Evaluate's frameCount * 1000 /
    /// elapsed shows that the profiler reports milliseconds.
    /// </summary>
    private const float ON_SCREEN_RENDERING_DURATION = 25000;
    private const float OFF_SCREEN_RENDERING_DURATION = 15000;

    /// <summary>
    /// Size of the off-screen render textures; Awake sets the same values again before Start sizes
    /// both textures from them.
    /// </summary>
    private int OFF_SCREEN_WIDTH = 1920 * 2; //Better not to change
    private int OFF_SCREEN_HEIGHT = 1080 * 2; //Better not to change
    /// <summary>
    /// offScreenRT is split into a 5 by 5 grid, and each off-screen pass draws into the next cell.
    /// </summary>
    private const int TILES_PER_ROW = 5;
    private const int TILES_PER_COL = 5;
    private const int TILES_PER_WINDOW = TILES_PER_ROW * TILES_PER_COL;

    private string sceneName;
    private Camera mainCamera;
    private RenderTexture targetRT;
    private RenderTexture offScreenRT;
    /// <summary>
    /// Refreshed once per off-screen pass before any visibility test, so it stays null until the
    /// off-screen phase starts.
    /// </summary>
    private Plane[] mainCameraPlanes;
    /// <summary>
    /// Holds every MonoBehaviour found through Resources, including inactive ones; DoMethods skips
    /// any that are not active and enabled.
    /// </summary>
    private MonoBehaviour[] scripts;
    private Animation[] animations;
    private ParticleSystem[] particles;
    /// <summary>
    /// Path progress for each agent; a null value marks an agent whose path could not be built, and
    /// DoNavMeshMove skips that agent from then on.
    /// </summary>
    private Dictionary<NavMeshAgent, NavData> dictNav; 
    /// <summary>
    /// Reflection cache keyed by script type, then by method name; null MethodInfo entries are
    /// stored too, so a missing method is not looked up again.
    /// </summary>
    private Dictionary<Type, Dictionary<string, MethodInfo>> dictTypeMethod;
    /// <summary>
    /// Starts at an invalid enum value; Start overwrites it with the camera's actual path.
    /// </summary>
    private RenderingPath renderPath = (RenderingPath)(-1);


    private TestingStep step = TestingStep.OnScreenStarting;

    /// <summary>
    /// Includes non-public instance methods, because Unity message methods are often private.
    /// </summary>
    private const BindingFlags BINDING_FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

#region Fields Definition

    float tileWidth;
    float tileHeight;

    // on-screen framerate data
    private float onScreenFps = 0.0f;
    /// <summary>
    /// Per-second frame counter: Update copies it into onScreenFps whenever the whole-second value
    /// of Time.time changes.
    /// </summary>
    private int onScreenFrames = 0;
    private int onScreenStartTime = 0;
    /// <summary>
    /// Sum of instantaneous frame rates taken after the first 3 seconds; dividing it by
    /// item.onScreenFrames gives their mean.
    /// </summary>
    private float accum = 0f;

    /// <summary>
    /// Tessellation factor written to _Tess; a value of 0 or less leaves the original materials in
    /// place.
    /// </summary>
    private float tess = 16f;

    //For set quality level
    private int newQualityLevel = -1;

    private bool grab = false;
    /// <summary>
    /// Shared by both phases and reset at the start of each one, so elapsed time is measured per
    /// phase.
    /// </summary>
    private TimeProfiler profiler = new TimeProfiler();
    /// <summary>
    /// Collects results across both phases and is added to BenchmarkProfiler.Items under the scene
    /// name when the run ends.
    /// </summary>
    private BenchmarkProfiler.ProfilerItem item = new BenchmarkProfiler.ProfilerItem();

#endregion

    /// <summary>
    /// Appends a timestamped line to score.csv in the working directory and opens and closes the
    /// file on each call; the format ends in a comma, so the message becomes the second CSV column.
    /// </summary>
    void LogFile(string msg)
    {
        StreamWriter log = new StreamWriter("score.csv", true);
        log.WriteLine(DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss, ") + msg);
        log.Close();
    }

    /// <summary>
    /// When true, the end of the off-screen run quits the app; otherwise the next scene is loaded.
    /// </summary>
    bool onlyTestCoastline = false;

    /// <summary>
    /// Reading .material after assigning it returns the renderer's own instance, so the _Tess and
    /// _Displacement values do not change the shared asset. A null material skips the whole array,
    /// and null entries are skipped one by one.
    /// </summary>
    private void ReplaceMat(SkinnedMeshRenderer[] smrs, Material tessMat, float tess)
    {
        if (tessMat != null)
        {
            for (int i = 0; i < smrs.Length; i++)
            {
                if(smrs[i] != null)
                {
                    smrs[i].material = tessMat;
                    smrs[i].material.SetFloat("_Tess", tess);
                    smrs[i].material.SetFloat("_Displacement", 0.055f);
                }
            }
        }
    }

    /// <summary>
    /// Selects the quality level named Ultra; if no level matches, the current level stays and
    /// newQualityLevel stays at -1.
    /// </summary>
    void Awake() 
    {
        string levelString = "Ultra";
		if (!string.IsNullOrEmpty (levelString)) {
			string[] levels = UnityEngine.QualitySettings.names;
			for (int n = 0; n < levels.Length; n++) {
				if (levelString == levels[n]) {
					newQualityLevel = n;
					// The true argument also applies expensive changes such as anti-aliasing.
					QualitySettings.SetQualityLevel (n, true);
					break;
				}
			}
		}
        OFF_SCREEN_WIDTH = 1920 * 2;
        OFF_SCREEN_HEIGHT = 1080 * 2;

        if (tess > 0f)
        {
            ReplaceMat(YellowSeaStarMeshes, YellowSeaStarTessMaterail, tess);
            ReplaceMat(MauveSeaStarMeshes, MauveSeaStarTessMaterail, tess);
            ReplaceMat(PurpleSeaStarMeshes, PurpleSeaStarTessMaterail, tess);
            ReplaceMat(OrangeSeaStarMeshes, OrangeSeaStarTessMaterail, tess);
        }

        Application.targetFrameRate = ON_SCREEN_FRAMERATE;
        // Switches to full screen at 3840 by 2160; Quit later restores the size saved in
        // PlayerPrefs.
        Screen.SetResolution(OFF_SCREEN_WIDTH, OFF_SCREEN_HEIGHT, true);
    }

    void Start() 
    {
        UnityEngine.Debug.Log("Start");
        mainCamera = Camera.main;
        // Uses the path the hardware actually runs rather than the requested one, and Evaluate
        // scores against it.
        renderPath = mainCamera.actualRenderingPath;
        item.renderingPath = renderPath;
        sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        step = TestingStep.OnScreenStarting;

        // targetRT receives each camera render, and offScreenRT holds the tiled mosaic of those
        // renders; both have a 24-bit depth buffer.
        targetRT = new RenderTexture(OFF_SCREEN_WIDTH, OFF_SCREEN_HEIGHT, 24);
        offScreenRT = new RenderTexture(OFF_SCREEN_WIDTH, OFF_SCREEN_HEIGHT, 24);

        item.offScreenWidth = OFF_SCREEN_WIDTH;
        item.offScreenHeight = OFF_SCREEN_HEIGHT;

        // Methods are looked up once per type here, so the off-screen loop avoids repeated
        // reflection; DoMethods logs an error for any script whose type was not seen here.
        scripts = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
		dictNav = new Dictionary<NavMeshAgent, NavData> ();
		dictTypeMethod = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		foreach (MonoBehaviour mb in scripts) {
			Type type = mb.GetType ();
			if (!dictTypeMethod.ContainsKey(type)) {
				Dictionary<string, MethodInfo> infos = new Dictionary<string, MethodInfo> ();
				infos.Add ("FixedUpdate", type.GetMethod("FixedUpdate", BINDING_FLAGS));
				// Update is looked up with no parameters, with the same binding flags as the other two.
				infos.Add ("Update", type.GetMethod("Update", BINDING_FLAGS, null, new Type[0], null));
				infos.Add ("LateUpdate", type.GetMethod("LateUpdate", BINDING_FLAGS));
				dictTypeMethod.Add (type, infos);
			}
		}

        // Captured once, so particle systems or animations created later are not ticked in the
        // off-screen phase.
        particles = FindObjectsOfType<ParticleSystem>();
        animations = FindObjectsOfType<Animation>();
        // step is still OnScreenStarting at this point, so this call enables the main camera and
        // disables the off-screen one.
        SetCamera();
    }

    private void Update() 
    {
        switch (step)
        {
            case TestingStep.OnScreenStarting:
                // Resets timing so the 25-second on-screen limit counts from the first rendered
                // frame.
                profiler.Reset();
                step = TestingStep.OnScreenRendering;
                break;
            case TestingStep.OnScreenRendering:
                profiler.StopRendering();
                // Only Coastline ends on time; other scenes stay on screen until OnCameraEndPath
                // changes the step. Frame rates are not accumulated on the frame that ends the
                // phase.
                if (profiler.GetElapsedTime() > ON_SCREEN_RENDERING_DURATION && sceneName == "Coastline")
                {
                    step = TestingStep.OffScreenStarting;
                }
                else
                {   
                    int time = (int)Time.time;
                    onScreenFrames++;
                    if (time != onScreenStartTime)
                    {
                        onScreenFps = onScreenFrames;
                        onScreenFrames = 0;
                        onScreenStartTime = time;
                    }

                    // The first 3 seconds after load are skipped. Example: at timeScale 1 and
                    // deltaTime 0.02, 50 is added; frames at 50 and 25 give item.onScreenFPS 37.5.
                    if(Time.timeSinceLevelLoad > 3)
                    {
                        accum += Time.timeScale / Time.deltaTime;
                        item.onScreenFrames++;
                        item.onScreenFPS = accum / item.onScreenFrames;
                    }
                }
                    
                // The profiler interval runs from this call to the StopRendering call in the next
                // Update.
                profiler.StartRendering();
                break;
            case TestingStep.OffScreenStarting:
                profiler.StopRendering();
                item.onScreenDuration = (int)profiler.GetElapsedTime();
                StartOffSreenRendering();
                break;
            // Nothing happens here, because the coroutine drives this step.
            case TestingStep.OffScreenRendering:
                break;
            case TestingStep.OffScreenFinished:
                // Once the run is finished, pressing Escape ends the app.
                if (Input.GetKey(KeyCode.Escape)) {
                    Quit ();
                }
                break;
        }
    }

    /// <summary>
    /// Pausing or suspending the app ends the benchmark at once through Quit.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus)
        {
            Quit ();
        }
    }

    void OnGUI()
    {
    }

    /// <summary>
    /// Advances only from OnScreenRendering, so a call in any other step does nothing.
    /// </summary>
    private void OnCameraEndPath() {
        if (step == TestingStep.OnScreenRendering) {
            step = TestingStep.OffScreenStarting;
        }
    }

    /// <summary>
    /// Sets up the cameras for the current step. On screen, the main camera renders normally. Off
    /// screen, the main camera is disabled and pointed at targetRT, so DoOffScreenRendering can
    /// call Render itself. In the finished step, the main camera is disabled.
    /// </summary>
    void SetCamera()
    {
        if (step < TestingStep.OffScreenStarting)
        {
            offScreenCamera.enabled = false;
            // NTime.isManualTick is true only while the coroutine advances NTime itself through
            // ManualTick.
            NTime.isManualTick = false;
            mainCamera.enabled = true;
            mainCamera.targetTexture = null;
            Application.targetFrameRate = 9999;
        }
        else if (step < TestingStep.OffScreenFinished)
        {
            // Coastline is rendered from a fixed camera pose in the off-screen phase.
            if (sceneName == "Coastline"){
                mainCamera.transform.position = new Vector3(0, -0.4f, 0.4f);
                mainCamera.transform.rotation = Quaternion.identity;
            }
            offScreenCamera.enabled = true;
            NTime.isManualTick = true;
            mainCamera.enabled = false;
            mainCamera.targetTexture = targetRT;
        }
        else
        {
            mainCamera.targetTexture = null;
            mainCamera.enabled = false;
            Application.targetFrameRate = 9999;
        }
    }

    void StartOffSreenRendering()
    {
        // step changes before the coroutine starts, so a repeated call does nothing.
        if (step == TestingStep.OffScreenStarting)
        {
            // Unloads assets and runs the collector twice, with finalizers in between, to free
            // memory before timing starts.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            Application.targetFrameRate = 9999;
            QualitySettings.vSyncCount = 0; // make best time
            step = TestingStep.OffScreenRendering;
            // step must be OffScreenRendering before SetCamera, so that it takes the off-screen
            // branch, and before the coroutine, whose loop runs only while that step holds.
            SetCamera();
			StartCoroutine(DoOffScreenRendering());
        }
    }

	/// <summary>
	/// Returns roughly milliseconds since the Unix epoch taken in local time. DateTime ticks are
	/// 100 ns, so cutting the last four digits divides by 10 000; for example, 12345678 ticks
	/// becomes 1234.
	/// </summary>
	public static long ConvertDateTimeToLong(DateTime dt)
	{
		DateTime dtStart = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
		TimeSpan toNow = dt.Subtract(dtStart);
		long timeStamp = toNow.Ticks;
		timeStamp = long.Parse(timeStamp.ToString().Substring(0, timeStamp.ToString().Length - 4));
		return timeStamp;
	}

	/// <summary>
	/// Opens log.txt in the working directory for appending, or creates it, and writes one
	/// timestamped line; an IOException closes the stream and is otherwise ignored.
	/// </summary>
	private void WriteLog(string log)
	{
        FileStream fs = null;
        try
        {
		if(File.Exists("./log.txt"))
        {
			fs = new FileStream("./log.txt", FileMode.Append, FileAccess.Write);
		}
		else{
			fs = new FileStream("./log.txt", FileMode.Create, FileAccess.Write);
		}


		StreamWriter sw = new StreamWriter (fs);
		
 		sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "   ---   " + log);
		sw.Close ();
		fs.Close ();
        }
        catch(IOException e)
        {
            if (fs != null) fs.Close();
            return;
        }
        return;
	}

	/// <summary>
	/// Walks the slash-separated path and creates each missing directory in turn. It returns the
	/// last directory it created, or null if none was needed. Example: a/b/c checks a/b, then
	/// a/b/c.
	/// </summary>
	private DirectoryInfo createImgFolder(string filefullpath)
	{
		DirectoryInfo retState=null;
		
		if (!File.Exists(filefullpath))
		{
			string[] _strfilefullpath=filefullpath.Split('/');
			if(_strfilefullpath.Length>1)
			{
				string _strfilepath=_strfilefullpath[0];
				for(int i=1;i<_strfilefullpath.Length;i++)
				{
					_strfilepath=_strfilepath+"/"+_strfilefullpath[i];
					if(!Directory.Exists(_strfilepath))
					{
						retState=Directory.CreateDirectory(_strfilepath);
					}
				}
			}
		}		
		return retState;
	} 

	/// <summary>
	/// Resolves a data folder: XDG_DATA_HOME if it is set, otherwise HOME plus .local/share, then
	/// appends a fixed subfolder and creates it if it is missing. With neither variable set, it
	/// falls back to a folder relative to the working directory, which is not created here.
	/// </summary>
	private string GetExeFilePath()
	{
		string dataFile = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		if (dataFile == "" || dataFile == null){
			dataFile = System.Environment.GetEnvironmentVariable("HOME");
			if (dataFile != "" && dataFile != null){
				dataFile += "/.local/share";
			}
		}
		if (dataFile == "" || dataFile == null){
			return "./" + "galbevio3d_bench_Data";
		}
		else{
			dataFile += "/com.galbevio.benchmark";
			DirectoryInfo imgFolder = new DirectoryInfo(dataFile);
			if(imgFolder.Exists){
			}
			else{
				createImgFolder(dataFile);
			}
			return dataFile;
		}
	}
	/// <summary>
	/// Writes a fixed 34-byte record. The first 10 bytes hold the count and a timestamp, then slot
	/// _index (0 to 2) gets 8 bytes at offset 10 + 8 * _index, so the three slots fill bytes 10 to
	/// 33. Scores outside 1000 to 100 000 000 are rejected before the file is opened.
	/// </summary>
	public bool SaveBinaryFile(short _count, string _path_name, int _score, byte _index)
	{
		byte[] _token = new byte[34];
		byte[] _tokenCount = new byte[2];
		byte[] _dateTime = new byte[8];
		byte[] _tokenScore = new byte[4];

		if (_score<1000 || _score>100000000) return false;
		if (_index > 2) return false; 

		_tokenCount = BitConverter.GetBytes(_count);
		_dateTime=BitConverter.GetBytes(ConvertDateTimeToLong(DateTime.Now));
		_tokenScore=BitConverter.GetBytes(_score);	
		FileStream fs = null;
		try
		{
			fs=new FileStream(_path_name, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			// Reads the existing bytes first, so other slots keep their values; on a new or short
			// file, the unread bytes stay zero.
			fs.Read(_token, 0, 34);
			//无校验值，写最新的一个值
			_token[0] = _tokenCount[0];
			_token[1] = _tokenCount[1];
			_token[2] = _dateTime[0];
			_token[3] = _dateTime[1];
			_token[4] = _dateTime[2];
			_token[5] = _dateTime[3];
			_token[6] = _dateTime[4];
			_token[7] = _dateTime[5];
			_token[8] = _dateTime[6];
			_token[9] = _dateTime[7];
			
			// Example: _index 1 gives pos 18, so bytes 18 to 25 are used. The four score bytes go
			// at the odd offsets, with random filler bytes from 1 to 199 between them.
			int pos = 10 + _index * 8;
			_token[pos] = _index;
			_token[pos + 1] = _tokenScore[0];
			_token[pos + 2] = (byte)UnityEngine.Random.Range(1, 200);
			_token[pos + 3] = _tokenScore[1];
			_token[pos + 4] = (byte)UnityEngine.Random.Range(1, 200);
			_token[pos + 5] = _tokenScore[2];
			_token[pos + 6] = (byte)UnityEngine.Random.Range(1, 200);
			_token[pos + 7] = _tokenScore[3];
			
			
			
			
			// Seeks back to the start because the earlier Read moved the position; the whole
			// 34-byte block is rewritten in place.
			fs.Seek(0, SeekOrigin.Begin);
			fs.Write(_token, 0, 34);
			fs.Close();
			fs=null;

		}
		catch (IOException e)
		{
			if (fs != null) fs.Close();
			return false;
		}

		return true;
	}


    /// <summary>
    /// Runs the off-screen phase as a manual frame loop. NTime advances a fixed 1/60 per pass, so
    /// the simulation follows the same steps however fast the GPU renders, and the profiler
    /// measures how long those passes take.
    /// </summary>
    private IEnumerator DoOffScreenRendering()
    {
        // Lets the frame that switched cameras finish first.
        yield return new WaitForEndOfFrame();

        float timeLast30Fps = 0.0f;
        int tileIndex = 0;

        float accumulatedFrameTime = 0.0f;

        profiler.Reset();
        // With the 3840 by 2160 screen set in Awake, each tile is 768 by 432.
        tileWidth = Screen.width / TILES_PER_COL;
        tileHeight = Screen.height / TILES_PER_ROW;
        while (step == TestingStep.OffScreenRendering) 
        {
            profiler.StartRendering();

            // The planes are taken before scripts run, so visibility tests in this pass use the
            // camera pose from the end of the previous pass.
            mainCameraPlanes = GeometryUtility.CalculateFrustumPlanes(mainCamera);
            DoMethods(scripts, "FixedUpdate");
            DoMethods(scripts, "Update");
            DoNavMeshMove();

			// With 1/60 steps, more than 0.033 of NTime passes on every second pass, so animation
			// and particles are sampled at about 30 per NTime second.
			if ((NTime.time - timeLast30Fps) > 0.033f) {
				DoAnimation();
				DoParticles(particles);
				timeLast30Fps = NTime.time;
			}

            DoMethods(scripts, "LateUpdate");
            
            // Fetched on every pass, so scripts added to the camera during the run are included.
            MonoBehaviour[] camBehaviors = mainCamera.GetComponentsInChildren<MonoBehaviour>();
            DoMethods(camBehaviors, "OnPreCull");
            DoMethods(camBehaviors, "OnPreRender");
            mainCamera.Render();
            DoMethods(camBehaviors, "OnPostRender");

			// Advances NTime by one 60 Hz frame after rendering, so the next pass simulates the
			// next step.
			NTime.ManualTick (1.0f / 60f);

            Graphics.SetRenderTarget(offScreenRT);
            // Tile 0 clears offScreenRT to black before the first cell is drawn.
            if (tileIndex == 0)
            {
                GL.Clear(true, true, new Color(0F, 0F, 0F));
            }
            // Places the tile in column tileIndex % 5 and row (tileIndex / 5) % 5; tile 7 lands at
            // column 2, row 1, and tile 25 lands on cell 0 again without a clear.
            Graphics.DrawTexture(new Rect(tileWidth * (tileIndex % TILES_PER_ROW), tileHeight * ((tileIndex / TILES_PER_ROW) % TILES_PER_COL), tileWidth, tileHeight), targetRT);
            UnityEngine.Debug.Log(String.Format("Screen1 :{0} {1}",tileWidth,tileHeight));
            // Tells the GPU that targetRT's contents can be dropped now that they have been
            // copied.
            targetRT.DiscardContents();
            Graphics.SetRenderTarget(null);
            tileIndex ++;

            // The mosaic is shown, and a frame yielded, only after more than 0.5 of profiled
            // rendering time has accumulated.
            bool render_considering = false;
            if(accumulatedFrameTime > 0.5f)
            {
                Graphics.DrawTexture(new Rect(0, 0, Screen.currentResolution.width, Screen.currentResolution.height), offScreenRT);
                yield return new WaitForEndOfFrame();  
                accumulatedFrameTime = 0.0f;
                render_considering = true;
            }

            profiler.StopRendering();
            item.offScreenFrames++;
            accumulatedFrameTime += profiler.GetRenderingTime();

            // The phase ends only on a pass that showed the mosaic and after
            // OFF_SCREEN_RENDERING_DURATION of elapsed time.
            if (render_considering && profiler.GetElapsedTime() > OFF_SCREEN_RENDERING_DURATION) {
                step = TestingStep.OffScreenFinished;
                break;
            }
        }
        offScreenRT.Release();
        // step is now OffScreenFinished, so SetCamera disables the main camera.
        SetCamera();
        item.offScreenDuration = (int)profiler.GetElapsedTime();

        // Evaluate also sets item.offScreenFPS, and SaveScore then stores the result.
        int score = Evaluate();
        SaveScore(score);


        DebugLog.log("Coastline original score : " + score.ToString());

        yield return new WaitForEndOfFrame();
        // Writes the score into slot 0 with a count of 1; nothing is written if the score is
        // outside the range SaveBinaryFile accepts.
        SaveBinaryFile(1, GetExeFilePath() + "/galbevio.dat", score, 0);
 
        BenchmarkProfiler.Items.Add(sceneName,item);
        if (onlyTestCoastline)
        {
            Quit();
        }
        else
        {
            StartCoroutine(LoadScene());
        }
        yield return null;
    }

    /// <summary>
    /// Calls the named method on each active script through the cache built in Start. A name first
    /// requested here, such as OnPreRender, is looked up once per type and cached even if the
    /// method is absent. parameters goes straight to Invoke, so null suits parameterless methods.
    /// </summary>
    private void DoMethods(MonoBehaviour[] mbs, string methodName, GameObject[] parameters = null) 
    {
        foreach (MonoBehaviour mb in mbs) 
        {
            if (mb == null || !mb.isActiveAndEnabled)
                continue;

			Dictionary<string, MethodInfo> infos;
			Type type = mb.GetType ();
			if (dictTypeMethod.TryGetValue (type, out infos)) {
				
				MethodInfo info = null;
				if (!infos.TryGetValue (methodName, out info)) {
					info = type.GetMethod (methodName, BINDING_FLAGS);
					infos.Add (methodName, info);
				}

				if (info != null) {
					info.Invoke (mb, parameters);
				}
			} 
			else {
				DebugLog.logError ("Should not Happen! " + type.Name + "." + methodName);
				DebugLog.logError (UnityEngine.StackTraceUtility.ExtractStackTrace ());
			}
        }
    }

    /// <summary>
    /// Samples every state of each playing animation at NTime.time modulo the clip length, so clips
    /// loop; time 5.5 on a 2-second clip samples 1.5. Animations not set to always animate are
    /// sampled only when the clip's local bounds, moved to the object's position, meet the camera
    /// frustum.
    /// </summary>
    private void DoAnimation() 
    {
        float time = NTime.time;
        if(animations != null)
        {
            foreach (Animation anim in animations)
            {
                if (anim == null || !anim.isActiveAndEnabled)
                    continue;

                if (anim.isPlaying)
                {
                    foreach (AnimationState animState in anim)
                    {
                        bool flag = true;
                        if (anim.cullingType != AnimationCullingType.AlwaysAnimate)
                        {
                            Bounds b  = animState.clip.localBounds;
                            b.center += anim.gameObject.transform.position;
                            flag = isVisibleToCamera(b);
                        }
                        if(flag)
                        {
                            animState.clip.SampleAnimation(anim.gameObject, time % animState.clip.length);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Acts only in Marooned. Each living, looping system gets a box around its position, sized by
    /// its name in particleExtentsInMarooned or by defaultExtent, for the frustum test.
    /// </summary>
    private void DoParticles(ParticleSystem[] allParticles)
    {
        if (sceneName == "Marooned")
        {
            if(allParticles != null)
            {
                foreach (ParticleSystem ps in allParticles)
                {
                    if (ps == null || !ps.IsAlive() || !ps.loop)
                        continue;

                    Bounds bounds = new Bounds();
                    bounds.center = ps.gameObject.transform.position;
                    Vector3 extent;
                    if (!particleExtentsInMarooned.TryGetValue(ps.name, out extent))
                    {
                        extent = defaultExtent;
                    }
                    bounds.extents = extent;

                    if (isVisibleToCamera(bounds))
                    {
                        // Simulate is given the absolute NTime.time, so each call recomputes the
                        // system from its start up to that time.
                        ps.Simulate(NTime.time);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves NavMesh agents directly along their path corners. A path is built when an agent is new
    /// or its destination has moved more than 0.0001. A failed path, or one with fewer than 2
    /// corners, stores null, and the agent is skipped from then on. An agent that reaches its last
    /// corner gets Finish, which clears its path, so it is skipped on later passes too.
    /// </summary>
    private void DoNavMeshMove() 
    {
		NavMeshAgent[] agents = FindObjectsOfType<NavMeshAgent>();

		NavData nd = null;
		foreach (NavMeshAgent nma in agents) {
			if (nma == null || !nma.isActiveAndEnabled)
				continue;
			
			bool creatPath = false;

			if (dictNav.TryGetValue (nma, out nd)) {
				if (nd == null || nd.path == null) {
					continue;
				}

				if(nd.CheckDestinationChanged(nma.destination))
				{
					creatPath = true;
				}
			}
			else {
				creatPath = true;
			}

			if (creatPath) {
				NavMeshPath path = new NavMeshPath ();
				if (!nma.CalculatePath (nma.destination, path) || path.corners.Length < 2) {
					dictNav [nma] = null;
					continue;
				}

				nd = new NavData (nma.destination, path);
				if (dictNav.ContainsKey (nma)) {
					dictNav [nma] = nd;
				} else {
					dictNav.Add (nma, nd);
				}
			}

			Vector3 newPosition, dirEuler;
			float angle;
			if (nd.GetNextPosition(nma.speed, nma.angularSpeed, Time.deltaTime, out newPosition, out angle, out dirEuler))
			{
				nma.gameObject.transform.position = newPosition;
				// angle grows by angularSpeed times deltaTime from the start of the segment and
				// serves as the Lerp factor; Lerp clamps it to 1, so the turn completes once angle
				// passes 1.
				nma.gameObject.transform.rotation = Quaternion.Lerp (nma.gameObject.transform.rotation, Quaternion.LookRotation (dirEuler), angle);
			}
			else 
			{
				nd.Finish ();
			}
		}
    }

    /// <summary>
    /// Depends on mainCameraPlanes from the current off-screen pass.
    /// </summary>
    private bool isVisibleToCamera(Bounds bounds)
    {
        return GeometryUtility.TestPlanesAABB(mainCameraPlanes, bounds);
    }

    /// <summary>
    /// The score starts as off-screen fps times 1000. Example: 600 frames in 15 000 ms give 40 fps
    /// and 40 000 points; with every feature present, Forward rendering cuts this to 30 000, and
    /// the final factor with rounding gives 214791.
    /// </summary>
    private int Evaluate()
    {
        float score = 0.0f;
        float fps = profiler.GetFrameCount() * 1000.0f / profiler.GetElapsedTime();

        item.offScreenFPS = fps;


        DebugLog.log("Frame Count:" + profiler.GetFrameCount() + 
            ", Elasped Time:" + (profiler.GetElapsedTime()/1000.0f).ToString("F") + ", FPS:" + fps.ToString("F"));

        score = fps * 1000;

        // Every feature starts as supported, and only the checks for Marooned or Coastline can
        // clear one, so other scenes skip these multipliers.
        bool supportsFog = true;
        bool supportsDOF = true;
        bool supportsTess = true;
        bool supportsAA = true;
        bool supportsSSAO = true;
        bool supportsBloom = true;
        bool supportsSunShafts = true;
        try
        {
            if (sceneName == "Marooned")
            {
                SSAOPro s = mainCamera.GetComponent<SSAOPro>();
                if (s != null)
                {
                    supportsSSAO = s.isActiveAndEnabled;
                }
                else
                {
                    supportsSSAO = false;
                }

                Antialiasing aa = mainCamera.GetComponent<Antialiasing>();
                if (aa != null)
                {
                    supportsAA = aa.isActiveAndEnabled;
                }
                else
                {
                    supportsAA = false;
                }

                BloomOptimized b = mainCamera.GetComponent<BloomOptimized>();
                if (b != null)
                {
                    supportsBloom = b.isActiveAndEnabled;
                }
                else
                {
                    supportsBloom = false;
                }


                SunShafts ss = mainCamera.GetComponent<SunShafts>();
                if (ss != null)
                {
                    supportsSunShafts = ss.isActiveAndEnabled;
                }
                else
                {
                    supportsSunShafts = false;
                }
            }
            else if (sceneName == "Coastline")
            {
            
                GlobalFog fog = mainCamera.GetComponent<GlobalFog>();
                if(fog != null)
                {
                    supportsFog = fog.isActiveAndEnabled;
                }
                else
                {
                    supportsFog = false;
                }

                MobileDOF dof = mainCamera.GetComponent<MobileDOF>();
                if (dof != null)
                {
                    supportsDOF = dof.isActiveAndEnabled;
                }
                else
                {
                    supportsDOF = false;
                }


                // Shader model 5.0 or higher, reported as 50, counts as tessellation support.
                supportsTess = SystemInfo.graphicsShaderLevel >= 50;

                Antialiasing aa = mainCamera.GetComponent<Antialiasing>();
                if (aa != null)
                {
                    supportsAA = aa.isActiveAndEnabled;
                }
                else
                {
                    supportsAA = false;
                }

                SSAOPro ssao = mainCamera.GetComponent<SSAOPro>();
                if (ssao != null)
                {
                    supportsSSAO = ssao.isActiveAndEnabled;
                }
                else
                {
                    supportsSSAO = false;
                }

            }
        }
        catch(Exception e)
        {
        }

        // Each missing feature multiplies the score by its Inspector factor and sets the matching
        // item field to 0.
        if (!supportsBloom)
        {
            score *= notSupportsBloom;
            item.supportsBloom = 0;
        }
        if (!supportsFog)
        {
            score*= notSupportsFog;
            item.supportsFog = 0;
        }
        if (!supportsDOF)
        {
            score *= notSupportsDOF;
            item.supportsDOF = 0;
        }
        if (!supportsTess)
        {
            score *= notSupportsTess;
            item.supportsTess = 0;
        }
        if (!supportsAA) 
        {
            score *= notSupportsAA;
            item.supportsAA = 0;
        }
        if (!supportsSSAO)
        {
            score *= notSupportsSSAO;
            item.supportsSSAO = 0;
        }
        if (!supportsSunShafts) 
        {
            score *= notSupportsSunShafts;
            item.supportsSunShafts = 0;
        }

        // Deferred paths keep the full score, Forward keeps three quarters, and any other path,
        // including the initial invalid value, keeps a third.
        switch (renderPath)
        {
            case RenderingPath.Forward:
                score = (3 * score) / 4;
            break;
            case RenderingPath.DeferredLighting:
            case RenderingPath.DeferredShading:
            break;
            default:
                score /= 3;
            break;
        }

        if (!SystemInfo.supportsShadows)
        {
            score *= notSupportsShadows;
            item.supportsShadows = 0;
        }

        // The low shadow setting costs 6 percent.
        if(BenchmarkTest.Instance.IsLowShadow())
        {
            score = score * 94 / 100.0f;
        }

        // Adding 0.5 before truncating rounds positive scores to the nearest integer.
        int currentScore = (int)(score * 7.159689 + 0.5);

        return currentScore;
    }

    /// <summary>
    /// Hands the score file to BenchmarkTest and writes the serialized item to the same path with 2
    /// appended; item is serialized before item.score is set.
    /// </summary>
    private void SaveScore(int score) 
    {
        string scoreFile = UnityEngine.Application.persistentDataPath + "/unity.data";

        BenchmarkTest.Instance.UpdateScore(BenchmarkTest.TestingItem.TESTING_COASTLINE, scoreFile, score);
        BenchmarkLib.SaveData(scoreFile + "2", BenchmarkProfiler.Serialize(item));
        item.score = score;
    }

    /// <summary>
    /// Frees memory, waits one second, then loads the scene named by SceneSettings asynchronously;
    /// a null name ends the coroutine and leaves this scene in place.
    /// </summary>
    private IEnumerator LoadScene() 
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();

        yield return new WaitForSeconds(1.0f);

        string targetName = Galbevio.Benchmark.SceneSettings.GetNextSceneName();
        if (targetName == null)
        {
            yield return null;
        }else{        
            UnityEngine.AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(targetName); 
            yield return async;
        }
        
    }

    /// <summary>
    /// Restores the screen size stored in PlayerPrefs under scree_width and scree_height; a missing
    /// key reads as 0.
    /// </summary>
    private void Quit() 
    {
		Application.targetFrameRate = 9999;
        Screen.sleepTimeout = UnityEngine.SleepTimeout.SystemSetting;

        int width =   PlayerPrefs.GetInt("scree_width");
        int height = PlayerPrefs.GetInt("scree_height");

        Screen.SetResolution(width, height,true);
        Application.Quit();
    }

#region  Helper Class

    /// <summary>
    /// Tracks an agent's progress one path segment at a time. index is the corner the segment
    /// starts at, dir and distance describe the segment, and runDistance and runEuler count
    /// progress within it.
    /// </summary>
    private class NavData{
        public NavMeshPath path;
        public Vector3 destination;
        public int index;

        //path 
		public Vector3 dir;
        public float distance;
        
        //tmp value
        private float runDistance = 0.0f;
        private float runEuler = 0.0f;

        /// <summary>
        /// Needs at least 2 corners, which DoNavMeshMove checks before constructing.
        /// </summary>
        public NavData(Vector3 _destination, NavMeshPath _path){
            path = _path;
            destination = _destination;
            index = 0;
            CalcNextCorner();
        }
        
		/// <summary>
		/// Interpolates within the current segment; with distance 4, speed 2 and deltaTime 0.5,
		/// runDistance is 1 and the point is a quarter of the way along. Vector3.Lerp clamps, so
		/// overshoot stays on the end corner. Past the end, the next segment starts from 0, or
		/// false is returned on the last segment.
		/// </summary>
		public bool GetNextPosition(float speed, float angleSpeed, float deltaTime, out Vector3 newPosition, out float angleLerp, out Vector3 dirEuler){
			runDistance += speed * deltaTime;
			runEuler += angleSpeed * deltaTime;
			newPosition = Vector3.Lerp (path.corners [index], path.corners [index + 1], runDistance / distance);
			angleLerp = runEuler;
			dirEuler = dir;

            if (runDistance > distance) {
				if (index < path.corners.Length - 2) {
					index++;
					CalcNextCorner();
				} else {
					return false;
				}
			}

			return true;
        }
        
        /// <summary>
        /// Compares against the destination stored at construction.
        /// </summary>
        public bool CheckDestinationChanged(Vector3 _destination){
            _destination -= destination;
            return _destination.magnitude > 0.0001f;
        }

        /// <summary>
        /// Clearing path makes DoNavMeshMove skip this agent on later passes.
        /// </summary>
        public void Finish(){
            path = null;
            distance = 0f;
            index = 0;
            runDistance = 0f;
        }
        
        //update path
        private void CalcNextCorner(){
            // The length is stored before dir is normalized, so distance keeps the segment length,
            // and both progress counters restart for the new segment.
            dir = path.corners [index + 1] - path.corners [index];
            distance = dir.magnitude;	
			dir.Normalize ();

            runDistance = 0f;
            runEuler = 0f;
        }
    }

    /// <summary>
    /// SetCamera compares steps with &lt;, so it relies on this declaration order, which the run
    /// follows one way from start to finish.
    /// </summary>
    private enum TestingStep{
        OnScreenStarting,
        OnScreenRendering,
        OffScreenStarting,
        OffScreenRendering,
        OffScreenFinished
    }

    /// <summary>
    /// Half-sizes keyed by particle system name, which DoParticles uses as visibility bounds;
    /// unlisted names fall back to defaultExtent.
    /// </summary>
    Dictionary<string, Vector3> particleExtentsInMarooned = new Dictionary<string, Vector3> ()
    {
        { "Leafs1",     new Vector3(1.912192f, 1.912192f , 1.912192f ) },
        { "Leafs2",     new Vector3(1.912192f, 1.912192f , 1.912192f ) },
        { "Leafs3",     new Vector3(3f, 3f , 3f )},
        { "Leafs4",     new Vector3(2f, 2f , 2f )},
        { "FireMobile",     new Vector3(0.15f, 0.15f , 0.15f )},
    };

    /// <summary>
    /// A tiny box, so an unlisted system counts as visible only when its position is about inside
    /// the frustum.
    /// </summary>
    Vector3 defaultExtent = new Vector3(0.01f, 0.01f , 0.01f );

#endregion
}
