/// <summary>
/// Unified management time. A class with timing functions that can be manually ticked and Unity.Time can ignore the Time.timeScale of Unity.Time.
/// </summary>
public sealed class NTime
{
	#region static properties and methods

	/// <summary>
	/// Whether to manually perform the clock
	/// </summary>
	public static bool isManualTick = false;

	/// <summary>
	/// Time since last frame.
	/// </summary>
	static float _deltaTime = 0;

	/// <summary>
	/// Time at the beginning of this frame (Read Only).
	/// </summary>
	static float _time = 0;

	/// <summary>
	/// The time this frame has started (Read Only).
	/// </summary>
	static float _timeSinceLevelLoad = 0;

	/// <summary>
	/// The total number of frames    (Read Only).
	/// </summary>
	static int _frameCount = 0;

	/// <summary>
	/// Resets all clocks to zero.
	/// </summary>
	public static void Reset()
	{
		// The manual flag is kept, so a manual clock reads zero at once and restarts from there.
		time = 0;
		timeSinceLevelLoad = 0;
		frameCount = 0;
	}

	/// <summary>
	/// Performs a timing operation.
	/// </summary>
	public static void ManualTick()
	{
		_deltaTime = UnityEngine.Time.deltaTime;
		// Goes through the time setter, which writes only the private field, so manual time
		// accumulates here even while isManualTick is false.
		time += UnityEngine.Time.deltaTime;
		timeSinceLevelLoad += UnityEngine.Time.deltaTime;
		frameCount++;
	}

	/// <summary>
	/// Performs a timing operation.
	/// </summary>
	/// <param name="deltaTime">Delta time.</param>
	public static void ManualTick(float deltaTime)
	{
		// No range check on deltaTime: a negative value moves time and timeSinceLevelLoad
		// backwards.
		_deltaTime = deltaTime;
		time += deltaTime;
		timeSinceLevelLoad += deltaTime;
		frameCount++;
	}

	/// <summary>
	/// Gets the delta time.
	/// </summary>
	/// <value>The delta time.</value>
	public static float deltaTime {
		get {
			// Each getter switches source on isManualTick alone, so flipping the flag mid-run
			// jumps between Unity's clock and the manually accumulated one.
			if (isManualTick) {
				return _deltaTime;
			} else {
				return UnityEngine.Time.deltaTime;
			}
		}
		// The setters always write the private field; they have no effect on what is read while
		// isManualTick is false.
		set {
			_deltaTime = value;
		}
	}

	/// <summary>
	/// Gets the time.
	/// </summary>
	/// <value>The time.</value>
	public static float time {
		get {
			if (isManualTick) {
				return _time;
			} else {
				return UnityEngine.Time.time;
			}
		}
		set {
			_time = value;
		}
	}

	/// <summary>
	/// Gets the time since level load.
	/// </summary>
	/// <value>The time since level load.</value>
	public static float timeSinceLevelLoad {
		get {
			if (isManualTick) {
				return _timeSinceLevelLoad;
			} else {
				return UnityEngine.Time.timeSinceLevelLoad;
			}
		}
		set {
			_timeSinceLevelLoad = value;
		}
	}

	/// <summary>
	/// Gets the frame count.
	/// </summary>
	/// <value>The frame count.</value>
	public static int frameCount {
		get {
			if (isManualTick) {
				return _frameCount;
			} else {
				return UnityEngine.Time.frameCount;
			}
		}
		set {
			_frameCount = value;
		}
	}

	#endregion
}
