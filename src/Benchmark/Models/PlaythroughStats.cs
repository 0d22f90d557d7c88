/*
 * Measures frame rate for one playthrough with a Stopwatch. Init labels the run and creates the
 * stopwatch. BeginStats clears the counters and starts timing, AddFrame runs once per frame to
 * update an overall mean and a rolling rate, and FinalizeStats stops the clock. Summary, ToString
 * and the getters read elapsed time live from the stopwatch, so their values keep changing until
 * the run is finalized. Init must come first, because every other method uses the stopwatch it
 * creates.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Benchmark.Models
{

	public struct PlaythroughStats
	{

		public BenchmarkType PlaythroughType;
		public string Title { get; set; }
		public double MeanFPS { get; set; }
		public double RollingFPS { get; set; }
		public bool Finalized { get; set; }
		public double Mean2FPS { get; set; }

		private const double ROLLING_FPS_MS = 1000D;

		private long LastRollingElapsedMilliseconds;

		private int LastRollingFrameCount;

		private int FrameCount;

		private Stopwatch stopWatch;

		private long LastRollingElapsedMilliseconds20;

		public void Init(BenchmarkType type)
        {

            switch (type)
            {
                case BenchmarkType.ONSCREEN:
					Title = "ON SCREEN";
					break;
                case BenchmarkType.OFFSCREEN:
                    Title = "OFF SCREEN";
                    break;
                default:
					Debug.Log($"invalid playthrough stats");
					Title = "UNKNOWN";
					break;
            }

			Debug.Log($"PlaythroughStats.Init {Title}");

			stopWatch = new Stopwatch();
			MeanFPS = 0D;
			Mean2FPS = 0D;
			Finalized = false;
			FrameCount = 0;
			RollingFPS = 0D;
			LastRollingElapsedMilliseconds = 0;
			LastRollingFrameCount = 0;		
		}


		public void AddFrame()
        {
			FrameCount++;
			// A reading of 0 ms skips both rates, which avoids dividing by zero on frames that
			// land right after BeginStats.
			long CurrentElapsedMilliseconds = stopWatch.ElapsedMilliseconds;
			if (CurrentElapsedMilliseconds > 0)
            {
                // The rolling rate is refreshed only once more than 1000 ms have passed since the
                // last refresh; for example, 130 frames over 1020 ms gives about 127.45 fps.
                if (CurrentElapsedMilliseconds - LastRollingElapsedMilliseconds > ROLLING_FPS_MS)
                {
					RollingFPS = (FrameCount - LastRollingFrameCount) / ((CurrentElapsedMilliseconds - LastRollingElapsedMilliseconds) * 0.001);
					LastRollingElapsedMilliseconds = CurrentElapsedMilliseconds;
					LastRollingFrameCount = FrameCount;
                }
                

                // The mean covers every frame since BeginStats, so it settles slowly, while
                // RollingFPS reflects only the last window.
                MeanFPS = FrameCount / (CurrentElapsedMilliseconds * 0.001f);
			}
		}


		/// <summary>
		/// Clears the counters again, so a run that Init has already prepared can restart timing
		/// without losing its Title.
		/// </summary>
		public void BeginStats()
        {
			stopWatch.Reset();

			FrameCount = 0;
			LastRollingElapsedMilliseconds = 0;
			LastRollingFrameCount = 0;

			stopWatch.Start();				
		}

		public void FinalizeStats()
		{
            // Repeated calls change nothing, and GetDuration and Summary stay fixed from the first
            // stop onward.
            if (Finalized)
            {
				return;
            }
			stopWatch.Stop();

			Finalized = true;
		}

		public string Summary() => $"{Title} TEST: FPS={MeanFPS} Time={(stopWatch.ElapsedMilliseconds * 0.001)}";

		public override string ToString() => $"[ PlaythroughStats: MeanFPS={System.Math.Round(MeanFPS,2)} Time={System.Math.Round((stopWatch.ElapsedMilliseconds * 0.001))} ]";

		public float GetFps() => (float)MeanFPS;

		public int GetFrames() => FrameCount;

		public int GetDuration() => (int)stopWatch.ElapsedMilliseconds;

	}
}
