/*
 * Drives whole benchmark scenes through the test player and checks what they leave behind: the
 * scene order a Start press produces, the scores held in BenchmarkProfiler, the binary score
 * record read back by Slot, and the text files written under the persistent data path. The
 * Marooned test registers its own scene builder, which runs the private Scene3D setup and then
 * adds a probe, and afterwards reads the NTime manual clock. The last test calls
 * GameController.SaveBinaryFile directly to pin down the score range and slot rules for the
 * record.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Benchmark.Splines;
using Galbevio.Benchmark;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Benchmark.Tests
{
    public class SceneTests : PlayerTest
    {
        /// <summary>A scene script whose Update is private, as most are.</summary>
        private sealed class Probe : MonoBehaviour
        {
            private int frame = -1;
            public bool updatedTwiceInAFrame;

            private void Update()
            {
                updatedTwiceInAFrame |= Time.frameCount == frame;
                frame = Time.frameCount;
            }
        }

        [Fact]
        public void StartFromWelcomeRunsCoastlineThenTheImageTestsAndQuits()
        {
            Load("Welcome");
            Player.Program.Input("OnClickStart");
            // Seeded with the starting scene, so the list holds each distinct scene in the order
            // it became active.
            List<string> scenes = new List<string> { ActiveScene };
            RunUntil(() =>
            {
                // The predicate only records scene changes and never returns true, which leaves
                // the 150 limit to end the run.
                if (scenes.Last() != ActiveScene) scenes.Add(ActiveScene);
                return false;
            }, 150);

            Assert.Equal(new[] { "Welcome", "LoadingCoastline", "Coastline", "PhysX" }, scenes);
            BenchmarkProfiler.ProfilerItem item = BenchmarkProfiler.Items["Coastline"];
            Assert.InRange(item.score, 1000, 100000000);
            // Slot 0 must hold the Coastline score, slot 1 the fish-eye score and slot 2 the blur
            // score.
            Assert.Equal(item.score, Slot(0));
            Assert.Equal(BenchmarkProfiler.fishEyeScore, Slot(1));
            Assert.Equal(BenchmarkProfiler.blurScore, Slot(2));
            Assert.True(BenchmarkProfiler.fishEyeScore > 0 && BenchmarkProfiler.blurScore > 0);
            string unityData = Path.Combine(Application.persistentDataPath, "unity.data");
            // The same Coastline score is also written as a text line prefixed with 30, and the
            // settings profile goes to the file whose name adds "2" to unity.data.
            Assert.Contains("30 " + item.score, File.ReadAllLines(unityData));
            string profile = File.ReadAllText(unityData + "2");
            Assert.Contains("renderingPath=DeferredShading", profile);
            Assert.Contains("resolution=3840x2160", profile);
        }

        [Fact]
        public void MaroonedRunsOffScreenOnTheManualClockAndScoresWithTheMultipliers()
        {
            Player.Scenes.CameraPathSeconds = 4f;
            // Scene3D is private and static, so it is reached through reflection; the builder runs
            // it and then adds the Probe, so the probe exists in the loaded Marooned scene.
            MethodInfo scene3D = typeof(Player.Scenes).GetMethod("Scene3D", BindingFlags.NonPublic | BindingFlags.Static);
            Engine.AddScene("Marooned", () =>
            {
                scene3D.Invoke(null, new object[] { "Marooned" });
                new GameObject("Probe").AddComponent<Probe>();
            });
            PlayerPrefs.SetInt("scree_width", 800);
            PlayerPrefs.SetInt("scree_height", 600);
            Load("Marooned");
            // With bloom turned off, the item reports supportsBloom 0 and the score takes the 0.5
            // multiplier set here.
            Find<GameController>("GameController").notSupportsBloom = 0.5f;
            Find<BloomOptimized>("Main Camera").enabled = false;
            NavMeshAgent bot = Find<NavMeshAgent>("Bot");

            RunUntil(() => BenchmarkProfiler.Items.ContainsKey("Marooned"), 40);

            BenchmarkProfiler.ProfilerItem item = BenchmarkProfiler.Items["Marooned"];
            Assert.Equal(0, item.supportsBloom);
            Assert.Equal(1, item.supportsSSAO);
            float score = item.offScreenFPS * 1000 * 0.5f;
            // Adding 0.5 before the int cast rounds the positive product to nearest, so 716.6
            // gives 717 rather than 716.
            Assert.Equal((int)(score * 7.159689 + 0.5), item.score);
            Assert.True(item.onScreenFrames > 0 && item.onScreenFPS > 0 && item.offScreenFrames > 0);
            Assert.True(NTime.isManualTick);
            float manualClock = 0f;
            // Summed in float, one 1/60 step per off-screen frame, because the exact Equal below
            // could differ from the rounding of a single multiplication.
            for (int i = 0; i < item.offScreenFrames; i++) manualClock += 1.0f / 60f;
            Assert.Equal(manualClock, NTime.time);
            // Under the manual clock, the test expects Update to run more than once within one
            // Time.frameCount.
            Assert.True(Find<Probe>("Probe").updatedTwiceInAFrame);
            Assert.Contains(Player.Scenes.ParticleSystems, n => Find<ParticleSystem>(n).time > 0);
            Assert.True(Vector3.Distance(bot.transform.position, bot.destination) < 0.01f);
            Assert.Same(GameObject.Find("Camera Path Low").GetComponent<BezierSpline>(), Find<SplinePawn>("Camera Target").Path);

            Engine.Press(KeyCode.Escape);
            Engine.Frame();
            Assert.True(Engine.QuitRequested);
            // Quitting is expected to restore the 800 by 600 size stored in the scree_width and
            // scree_height preferences.
            Assert.Equal(800, Screen.width);
            Assert.Equal(600, Screen.height);
        }

        [Fact]
        public void ImageTestsRunOnlyTheTestsInTheLoadTypeThenQuit()
        {
            SceneSettings.LoadType = (int)SceneSettings.LoadTypes.TEST_BLUR;
            Load("PhysX");
            RunUntil(() => false, 30);

            Assert.Equal(0, BenchmarkProfiler.fishEyeScore);
            // Above the 100 runs a second that ten-run intervals allow at ten frames a second.
            Assert.True(BenchmarkProfiler.blurScore > 100000);
            Assert.Equal(BenchmarkProfiler.blurScore, Slot(2));
            Assert.Equal(new byte[8], File.ReadAllBytes(Path.Combine(DataFolder, "galbevio.dat")).Skip(18).Take(8).ToArray());
            Assert.Equal("Image Blur", Find<Text>("Test Name").text);
        }

        [Fact]
        public void ScoreRecordTakesOnlyScoresInRangeAndKeepsTheOtherSlots()
        {
            GameController controller = new GameObject("GameController").AddComponent<GameController>();
            string path = Path.Combine(DataFolder, "galbevio.dat");
            Directory.CreateDirectory(DataFolder);

            // 999 and 100000001 are outside the accepted score range, and slot 3 is refused; none
            // of these refused calls creates the file.
            Assert.False(controller.SaveBinaryFile(1, path, 999, 0));
            Assert.False(controller.SaveBinaryFile(1, path, 100000001, 0));
            Assert.False(controller.SaveBinaryFile(1, path, 5000, 3));
            Assert.False(File.Exists(path));
            Assert.True(controller.SaveBinaryFile(1, path, 5000, 2));
            // 100000000 is accepted, so the upper bound is inclusive; this write leaves the 5000
            // in slot 2 in place and sets the file's first byte to its first argument, 2.
            Assert.True(controller.SaveBinaryFile(2, path, 100000000, 0));

            Assert.Equal(5000, Slot(2));
            Assert.Equal(100000000, Slot(0));
            Assert.Equal(2, File.ReadAllBytes(path)[0]);
        }
    }
}
