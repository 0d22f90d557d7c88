using System;
using System.Diagnostics;
using System.IO;
using Galbevio.Benchmark;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Benchmark.Tests
{
    /// <summary>
    /// Each test starts a fresh player: no objects, clocks at zero, the scenes registered as the
    /// start registers them, and the data folders in a temporary directory.
    /// </summary>
    public abstract class PlayerTest
    {
        protected static readonly string Root = Path.Combine(Path.GetTempPath(), "benchmark-tests-" + Environment.ProcessId);
        protected static readonly string DataFolder = Path.Combine(Root, "data", "com.galbevio.benchmark");

        static PlayerTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        }

        protected PlayerTest()
        {
            Engine.Reset();
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            PlayerPrefs.DeleteAll();
            BenchmarkProfiler.Items.Clear();
            BenchmarkProfiler.fishEyeScore = BenchmarkProfiler.blurScore = 0;
            NTime.Reset();
            NTime.isManualTick = false;
            Screen.SetResolution(1024, 768, false);
            Application.targetFrameRate = -1;
            QualitySettings.SetQualityLevel(3, false);
            SceneSettings.LoadType = SceneSettings.LOADTYPE_FISHEYE;
            Player.Scenes.CameraPathSeconds = 10f;
            Player.Scenes.Register(false);
        }

        protected static string ActiveScene => SceneManager.GetActiveScene().name;

        protected static void Load(string scene)
        {
            Assert.NotNull(SceneManager.LoadSceneAsync(scene));
            Engine.Frame();
        }

        /// <summary>Runs frames until done holds or the player quits, failing after the time limit.</summary>
        protected static void RunUntil(Func<bool> done, double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && !Engine.QuitRequested)
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out in " + ActiveScene);
                Engine.Frame();
            }
        }

        protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

        /// <summary>The score in one slot of galbevio.dat: four bytes with filler between them.</summary>
        protected static int Slot(int index)
        {
            byte[] record = File.ReadAllBytes(Path.Combine(DataFolder, "galbevio.dat"));
            int pos = 10 + index * 8;
            Assert.Equal(index, record[pos]);
            return BitConverter.ToInt32(new[] { record[pos + 1], record[pos + 3], record[pos + 5], record[pos + 7] }, 0);
        }
    }
}
