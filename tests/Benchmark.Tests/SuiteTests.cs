/*
 * Checks the benchmark's shared pieces without loading scene content: the BenchmarkTest score file
 * and its total line, the per-item test runs, localized test names, scene order and quality
 * presets in SceneSettings, the NTime manual clock, frame timing in TimeProfiler and
 * PlaythroughStats, and the fragment and compute image effects. Tests that change static state,
 * such as SystemInfo.supportsComputeShaders or Application.systemLanguage, put it back in a
 * finally block so that later tests see the default.
 */
using System.IO;
using System.Threading;
using Benchmark.Models;
using Galbevio.Benchmark;
using Galbevio.Benchmark.Image;
using UnityEngine;
using Xunit;
using static Galbevio.Benchmark.BenchmarkTest;

namespace Benchmark.Tests
{
    public class SuiteTests : PlayerTest
    {
        [Fact]
        public void ScoreFileKeepsUpdatesResetsAndFinishesWithTheTotal()
        {
            Directory.CreateDirectory(Root);
            string file = Path.Combine(Root, "unity.data");
            // A score file that does not exist yet loads as zero entries.
            Assert.Equal(0, Instance.LoadScore(file));

            Instance.UpdateScore(TestingItem.TESTING_COASTLINE, file, 715969);
            Instance.UpdateScore(TestingItem.TESTING_GEMM, file, 1000);
            // Two different items give two stored entries.
            Assert.Equal(2, Instance.LoadScore(file));
            Assert.Contains("30 715969", File.ReadAllLines(file));

            Instance.Finish(file);
            // Finish appends the total of the stored scores: 715969 + 1000 = 716969.
            Assert.Contains("115 716969", File.ReadAllLines(file));

            Instance.ResetScoreFile(file);
            Assert.Equal(0, Instance.LoadScore(file));
            // Resetting leaves an empty file rather than deleting it, and that file loads as zero
            // entries.
            Assert.Equal("", File.ReadAllText(file));

            Assert.Equal(0, BenchmarkLib.SaveData(file + "2", "fog=1"));
            Assert.Equal("fog=1", File.ReadAllText(file + "2"));
            // SaveData returns 0 on success and -1 when the folder does not exist, so it does not
            // create missing directories.
            Assert.Equal(-1, BenchmarkLib.SaveData(Path.Combine(Root, "missing", "unity.data2"), "fog=1"));
        }

        [Fact]
        public void TestsReportARateForNativeAndComputeImageItems()
        {
            Assert.True(Instance.Test(TestingItem.TESTING_GEMM, Root) > 0);
            // The database item reports 0, while GEMM reports a positive rate.
            Assert.Equal(0, Instance.Test(TestingItem.TESTING_DATABASE, Root));
            Assert.True(Instance.Test(TestingItem.TESTING_IMG_FISHEYE, new ComputeShader(), new Texture2D(64, 32)) > 0);
            Assert.True(Instance.Test(TestingItem.TESTING_IMG_BLUR, new ComputeShader(), new Texture2D(64, 32)) > 0);

            SystemInfo.supportsComputeShaders = false;
            try
            {
                // Without compute shader support, the compute path of an image item returns 0
                // instead of a rate.
                Assert.Equal(0, Instance.Test(TestingItem.TESTING_IMG_FISHEYE, new ComputeShader(), new Texture2D(64, 32)));
            }
            finally
            {
                // Restored in finally because the flag is static and would otherwise switch
                // compute off for later tests.
                SystemInfo.supportsComputeShaders = true;
            }
        }

        [Fact]
        public void TestNamesAreEnglishAndChineseFallsBackToThem()
        {
            Assert.Equal("Image Blur", Localization.GetString(TestingItem.TESTING_IMG_BLUR));
            Assert.Equal("Total Score", Localization.GetString(ScoreItem.SCORE_TOTAL));
            // An item with no English name maps to the empty string.
            Assert.Equal("", Localization.GetString(TestingItem.TESTING_TERRACOTTA));

            Application.systemLanguage = SystemLanguage.Chinese;
            try
            {
                // With the language set to Chinese, this item still yields its English name.
                Assert.Equal("Fisheye Effect", Localization.GetString(TestingItem.TESTING_IMG_FISHEYE));
            }
            finally
            {
                Application.systemLanguage = SystemLanguage.English;
            }
        }

        [Theory]
        [InlineData("Welcome", "LoadingCoastline")]
        [InlineData("LoadingCoastline", "Coastline")]
        [InlineData("Coastline", "PhysX")]
        [InlineData("PhysX", "Welcome")]
        [InlineData("Marooned", null)]
        public void ScenesFollowInTheirOrder(string scene, string next)
        {
            // The empty builder lets Load switch scenes without building any content, so only the
            // scene name decides what comes next.
            Engine.AddScene(scene, () => { });
            Load(scene);
            // PhysX wraps back to Welcome, and Marooned has no successor, which comes back as
            // null.
            Assert.Equal(next, SceneSettings.GetNextSceneName());
        }

        [Fact]
        public void QualityPresetsAreChosenByName()
        {
            SceneSettings.ChangeQuality("Terracotta");
            // Terracotta and Refinery both select quality level 8.
            Assert.Equal(8, QualitySettings.GetQualityLevel());
            SceneSettings.ChangeQuality("Refinery");
            Assert.Equal(8, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void ManualClockAccumulatesTicksAndResetRestartsItAtZero()
        {
            NTime.isManualTick = true;
            for (int i = 0; i < 60; i++) NTime.ManualTick(1f / 60);
            // Sixty steps of 1/60 add up to 1 within four decimals, and deltaTime holds the last
            // step.
            Assert.Equal(1f, NTime.time, 4);
            Assert.Equal(60, NTime.frameCount);
            Assert.Equal(1f / 60, NTime.deltaTime, 6);

            Engine.Frame();
            NTime.Reset();
            // Reset sets both time and frame count back to zero.
            Assert.Equal(0f, NTime.time);
            Assert.Equal(0, NTime.frameCount);
            NTime.ManualTick(1f / 60);
            // A single tick from zero is exact, so this comparison needs no tolerance.
            Assert.Equal(1f / 60, NTime.time);
        }

        [Fact]
        public void FrameTimingCountsFramesAndMilliseconds()
        {
            TimeProfiler profiler = new TimeProfiler();
            profiler.StartRendering();
            Thread.Sleep(30);
            profiler.StopRendering();
            Assert.Equal(1, profiler.GetFrameCount());
            // The sleep sets the 30 ms floor, and 1000 leaves room for a slow host; with one
            // start/stop pair, the rendering time equals the elapsed time.
            Assert.InRange(profiler.GetElapsedTime(), 30, 1000);
            Assert.Equal(profiler.GetElapsedTime(), profiler.GetRenderingTime());

            PlaythroughStats stats = new PlaythroughStats();
            stats.Init(BenchmarkType.OFFSCREEN);
            stats.BeginStats();
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(20);
                stats.AddFrame();
            }
            stats.FinalizeStats();
            int duration = stats.GetDuration();
            Thread.Sleep(20);
            stats.FinalizeStats();
            // A second FinalizeStats after more sleep leaves the duration where the first call
            // fixed it.
            Assert.Equal(duration, stats.GetDuration());
            Assert.Equal(3, stats.GetFrames());
            // Three frames over duration milliseconds give at least 3000/duration fps, so 62 ms
            // gives about 48.4; at 20 ms or more per frame, the rate cannot pass 50.
            Assert.InRange(stats.GetFps(), 3000f / duration - 0.01f, 50f);
            Assert.StartsWith("OFF SCREEN TEST: FPS=", stats.Summary());
        }

        [Fact]
        public void ImageEffectsRunOnlyWithTheirShaderAndTexture()
        {
            Texture texture = new Texture2D(64, 32);
            FishEyeEffect fishEye = new FishEyeEffectFragment(new Material(), texture);
            Assert.True(fishEye.Run());
            fishEye.Destroy();
            // Run succeeds only when both a material or shader and a texture are present;
            // GrabResult(null) after Destroy is expected not to throw.
            fishEye.GrabResult(null);
            Assert.False(new FishEyeEffectFragment(null, texture).Run());
            Assert.False(new FishEyeEffectCompute(new ComputeShader(), null).Run());

            BlurEffect blur = new BlurEffectFragment(new Material(), texture);
            Assert.True(blur.Run());
            blur.Destroy();
            blur.GrabResult(null);
            Assert.False(new BlurEffectCompute(new ComputeShader(), null).Run());
        }
    }
}
