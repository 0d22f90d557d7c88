/*
 * Drives the Welcome and loading scenes through Player.Program input commands. It checks the
 * screen size, the start button and LoadType, the results text, the autorun handling of the old
 * score file and the Refinery result command, and how loading screens set quality and move on.
 * Results are put into BenchmarkProfiler before Load, so the Welcome text reflects them.
 */
using System;
using System.Globalization;
using System.IO;
using Galbevio.Benchmark;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Benchmark.Tests
{
    public class WelcomeTests : PlayerTest
    {
        [Fact]
        public void WelcomeKeepsTheScreenSizeAndExitRestoresIt()
        {
            Load("Welcome");
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1080, Screen.height);

            // Exit requests a quit and sets the screen to 1024 by 768.
            Player.Program.Input("OnClickExit");

            Assert.True(Engine.QuitRequested);
            Assert.Equal(1024, Screen.width);
            Assert.Equal(768, Screen.height);
        }

        [Fact]
        public void StartTurnsBothImageTestsOnAndLoadsTheFirstLoadingScreen()
        {
            Load("Welcome");
            Player.Program.Input("OnClickStart");

            Assert.False(Find<Button>("ButtonStart").interactable);
            // Masking with IMAGE_PROCESSING and comparing the result to it requires every bit of
            // that flag to be set.
            Assert.Equal(SceneSettings.LoadTypes.IMAGE_PROCESSING, (SceneSettings.LoadTypes)SceneSettings.LoadType & SceneSettings.LoadTypes.IMAGE_PROCESSING);
            // The scene switch happens on the following frame, not inside the input call.
            Engine.Frame();
            Assert.Equal("LoadingCoastline", ActiveScene);
        }

        [Fact]
        public void WelcomeShowsTheResultsOfARun()
        {
            BenchmarkProfiler.Items.Add("Coastline", new BenchmarkProfiler.ProfilerItem { score = 715969 });
            BenchmarkProfiler.fishEyeScore = 1012000;
            Load("Welcome");

            string text = Find<Text>("Debug Text").text;
            Assert.Contains("scene Coastline:\n\tscore=715969", text);
            Assert.Contains("fishEye=1012000", text);
            // Only scenes that have an entry in Items are listed, so Terracotta stays absent.
            Assert.DoesNotContain("Terracotta", text);
        }

        [Fact]
        public void AutorunRemovesTheOldScoreFileStartsAtOnceAndShowsTheRefineryResult()
        {
            // In autorun, loading Welcome deletes the old galbevio.dat in the data folder.
            Player.Scenes.Register(true);
            Directory.CreateDirectory("galbevio3d_bench_Data");
            File.WriteAllText("galbevio3d_bench_Data/galbevio.dat", "old");
            Load("Welcome");

            Assert.False(File.Exists("galbevio3d_bench_Data/galbevio.dat"));
            // The three comma-separated fields are the score, the on-screen fps and the off-screen
            // fps; 1200.5 gives a score of 1200, and the on-screen fps is shown with two decimals.
            Player.Program.Input("GetRefineryResult 1200.5,60.2,45.1");
            Assert.Equal(1200, BenchmarkProfiler.Items["Refinery"].score);
            Assert.Contains("scene Refinery:\n\tonscreen fps=60.20, offscreen=45.1", Find<Text>("Debug Text").text);

            BenchmarkProfiler.Items.Clear();
            Player.Program.Input("GetRefineryResult 1200.5");
            // With only one field, the entry is still made, with score 0.
            Assert.Equal(0, BenchmarkProfiler.Items["Refinery"].score);

            BenchmarkProfiler.Items.Clear();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the comma is the decimal separator, yet the same parse must still give
            // 1200 and 45.1, so parsing does not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Player.Program.Input("GetRefineryResult 1200.5,60.2,45.1");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(1200, BenchmarkProfiler.Items["Refinery"].score);
            Assert.Equal(45.1f, BenchmarkProfiler.Items["Refinery"].offScreenFPS);

            Player.Program.Input("OnClickStart");
            Assert.False(Find<Button>("ButtonStart").interactable);
            Engine.Frame();
            Assert.Equal("LoadingCoastline", ActiveScene);
            OnLoadScene loading = Find<OnLoadScene>("LoadingCoastline");
            Engine.Frame();
            // The loading scene object is the same one after another frame, so the scene is not
            // loaded again.
            Assert.Same(loading, Find<OnLoadScene>("LoadingCoastline"));
        }

        [Fact]
        public void LoadingScreensSetTheQualityShowProgressAndLoadTheScene()
        {
            Load("LoadingCoastline");
            // The loading screen selects the quality level named after its target scene.
            Assert.Equal(Array.IndexOf(QualitySettings.names, "Coastline"), QualitySettings.GetQualityLevel());
            Image bar = Find<Image>("Progress Bar");
            RunUntil(() => ActiveScene == "Coastline", 5);
            // The bar is expected to be partly filled when the target scene becomes active.
            Assert.InRange(bar.fillAmount, 0.01f, 0.98f);

            QualitySettings.SetQualityLevel(0, false);
            Load("LoadingTerracotta");
            // LoadingTerracotta leaves the quality level at the 0 set just before it.
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            RunUntil(() => ActiveScene == "Terracotta", 5);
        }
    }
}
