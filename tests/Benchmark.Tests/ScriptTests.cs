/*
 * Exercises single scene scripts on objects built in code, one frame at a time: Bezier spline
 * evaluation and handle modes, a pawn moved along the path a manager chose, a follow camera,
 * animator startle flags, a flickering light, texture and UV scrollers, the welcome logo position
 * and the snow reset log line. Helpers build a one-curve spline at a given origin, compare vectors
 * within a tolerance and step frames for a span of game time. A Probe samples a condition in
 * LateUpdate so that values which are true only briefly are still caught.
 */
using System;
using System.IO;
using Benchmark.Cameras;
using Benchmark.Splines;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Benchmark.Tests
{
    public class ScriptTests : PlayerTest
    {
        /// <summary>
        /// Compares by distance rather than per component, so the tolerance bounds the whole error
        /// vector; on failure the message prints both vectors.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f) =>
            Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", was " + actual);

        private static BezierSpline Spline(string name, Vector3 position)
        {
            // Reset followed by AddCurve(1) gives the spline shape that the tests below measure
            // from, placed at the given world origin.
            BezierSpline spline = new GameObject(name).AddComponent<BezierSpline>();
            spline.transform.position = position;
            spline.Reset();
            spline.AddCurve(1);
            return spline;
        }

        private static void RunFor(double seconds)
        {
            // The end time is fixed once, then frames are stepped until game time reaches it, so
            // the number of frames depends on the step size.
            float end = Time.time + (float)seconds;
            while (Time.time < end) Engine.Frame();
        }

        private sealed class Probe : MonoBehaviour
        {
            public Func<bool> check;
            public bool seen;

            /// <summary>
            /// ORs the check into seen on every LateUpdate, so a flag that is set for a single
            /// frame stays recorded after it clears.
            /// </summary>
            private void LateUpdate() => seen |= check();
        }

        [Fact]
        public void SplineEvaluatesACubicCurveThroughItsPoints()
        {
            BezierSpline spline = Spline("Spline", new Vector3(0, 0, 5));
            // Points come back in world space: x runs 1, 2, 3 at t 0, 0.5, 1, and z carries the
            // origin's 5; the quarter point at x 1.5 shows x moving evenly with t.
            Near(new Vector3(1, 0, 5), spline.GetPoint(0));
            Near(new Vector3(2, 0, 5), spline.GetPoint(0.5f));
            Near(new Vector3(3, 0, 5), spline.GetPoint(1));
            Near(new Vector3(1.5f, 0, 5), spline.GetPoint(0.25f));
            Near(new Vector3(0, 0, -1), spline.GetDirection(0));
        }

        [Fact]
        public void EditingAPointKeepsItsHandlesInTheirMode()
        {
            BezierSpline spline = Spline("Spline", Vector3.zero);
            spline.Points[1].Mode = BezierControlPointMode.Mirrored;
            spline.SetControlPoint(1, new Vector3(2, 0, 2), 1);
            // The anchor of point 1 sits at (2,0,0), so mirroring the handle set to (2,0,2) puts
            // the opposite handle at (2,0,-2), at the same length on the other side.
            Near(new Vector3(2, 0, -2), spline.GetControlPoint(1, 2));

            spline.Points[1].Mode = BezierControlPointMode.Aligned;
            spline.SetControlPoint(1, new Vector3(3, 0, 0), 1);
            // Aligned mode keeps the opposite handle's length of 2 but turns it away from the new
            // handle: (3,0,0) is +1 in x from the anchor, so the other handle goes to (0,0,0).
            Near(new Vector3(0, 0, 0), spline.GetControlPoint(1, 2));

            spline.SetControlPoint(1, new Vector3(2, 1, 0));
            // Moving the anchor without a handle index carries its handles along: the anchor rises
            // by 1 to (2,1,0), so handle 1 moves from (3,0,0) to (3,1,0).
            Near(new Vector3(3, 1, 0), spline.GetControlPoint(1, 1));

            spline.DeleteCurve();
            spline.DeleteCurve();
            // Two deletions bring the spline down to two points, and point 1 is then reported in
            // Free mode.
            Assert.Equal(2, spline.PointCount);
            Assert.Equal(BezierControlPointMode.Free, spline.GetControlPointMode(1));
        }

        [Fact]
        public void PawnFollowsThePathThatTheManagerChose()
        {
            BezierSpline[] paths = { Spline("Path", Vector3.zero), Spline("Other Path", new Vector3(0, 0, 3)) };
            SplinePawn pawn = new GameObject("Pawn").AddComponent<SplinePawn>();
            pawn.Position = 1;
            SplinePathManager manager = new GameObject("Manager").AddComponent<SplinePathManager>();
            manager.splineScript = pawn;
            manager.splinePaths = paths;
            Engine.Frame();
            Engine.Frame();
            // Position 1 puts the pawn at (2,0,0), the point that GetPoint(0.5) returned in the
            // first test, moved to this spline's zero origin.
            Near(new Vector3(2, 0, 0), pawn.transform.position);

            manager.UpdateSplinePath(1);
            Engine.Frame();
            Assert.Same(paths[1], pawn.Path);
            // After the switch to path 1, the same position lands 3 further along z, which matches
            // that spline's origin.
            Near(new Vector3(2, 0, 3), pawn.transform.position);
        }

        [Fact]
        public void CameraFollowsItsTargetAndHoldsItsViewAfterTheOverrides()
        {
            Transform target = new GameObject("Target").transform;
            target.rotation = Quaternion.LookRotation(new Vector3(1, 0, 1));
            GameObject cameraObject = new GameObject("Camera");
            cameraObject.transform.SetPositionAndRotation(new Vector3(3, 4, -2), Quaternion.LookRotation(new Vector3(-1, -0.5f, 2)));
            FollowCamera follow = cameraObject.AddComponent<FollowCamera>();
            follow.Target = target;
            follow.Follow = follow.LookAt = true;
            // With smoothing this large, the test expects the camera to reach its target pose
            // within one frame.
            follow.FollowSmoothing = follow.LookSmoothing = 1e9f;

            // Both overrides take the camera's present pose as the offset, so the first frame
            // leaves its position and forward direction unchanged.
            follow.OverrideFollowOffset();
            follow.OverrideLookOffset();
            Engine.Frame();
            Near(new Vector3(3, 4, -2), cameraObject.transform.position);
            Near(new Vector3(-1, -0.5f, 2).normalized, cameraObject.transform.forward);

            target.position = new Vector3(0, 0, 10);
            Engine.Frame();
            // Moving the target 10 along z moves the camera by the same 10, from (3,4,-2) to
            // (3,4,8).
            Near(new Vector3(3, 4, 8), cameraObject.transform.position);
        }

        [Fact]
        public void StartleFlagsHoldForTheBotAndPulseForThePilot()
        {
            Animator bot = new GameObject("Bot", typeof(Animator)).GetComponent<Animator>();
            Animator pilot = new GameObject("Pilot", typeof(Animator)).GetComponent<Animator>();
            BotLook botLook = bot.gameObject.AddComponent<BotLook>();
            PilotLook pilotLook = pilot.gameObject.AddComponent<PilotLook>();
            Probe probe = new GameObject("Probe").AddComponent<Probe>();
            probe.check = () => pilot.GetBool("Startled");
            Engine.Frame();
            botLook.TransitionToStartled();
            pilotLook.TransitionToStartled();

            RunFor(0.6);

            Assert.True(bot.GetBool("StartledBOT"));
            // The pilot's flag must have been true in some frame yet be false after 0.6 seconds,
            // while the bot's flag stays set.
            Assert.True(probe.seen);
            Assert.False(pilot.GetBool("Startled"));
        }

        [Fact]
        public void FlickerMovesTheLightUntilStopped()
        {
            Application.targetFrameRate = 100;
            GameObject lamp = new GameObject("Lamp", typeof(Light));
            Light light = lamp.GetComponent<Light>();
            Flicker flicker = lamp.AddComponent<Flicker>();
            flicker.light = light;
            RunFor(0.1);
            Assert.NotEqual(1f, light.intensity);

            flicker.StopFlicker();
            float intensity = light.intensity;
            Vector3 position = lamp.transform.position;
            RunFor(0.1);
            Assert.Equal(intensity, light.intensity);
            // Compared as formatted strings, so position differences below the printed precision
            // are ignored.
            Assert.Equal(position.ToString(), lamp.transform.position.ToString());
        }

        [Fact]
        public void ScrollersMoveTexturesUVsAndRoot()
        {
            GameObject root = new GameObject("Whirlpool");
            GameObject water = new GameObject("Water", typeof(MeshRenderer), typeof(MeshFilter));
            water.transform.parent = root.transform;
            water.GetComponent<MeshFilter>().mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 1) };
            UVScroller offset = water.AddComponent<UVScroller>();
            offset.scrollSpeed = new Vector2(0.5f, 0);
            offset.affectedTexture = AffectedTexture.BumpMap;
            UVScroller uvs = water.AddComponent<UVScroller>();
            uvs.scrollMethod = ScrollMethod.MeshUVs;
            uvs.scrollSpeed = new Vector2(0, 0.25f);
            UVScroller rotation = water.AddComponent<UVScroller>();
            rotation.scrollMethod = ScrollMethod.Rotation;
            rotation.scrollSpeed = new Vector2(0.01f, 0);
            WaveScroller waves = water.AddComponent<WaveScroller>();
            waves.scrollSpeed2 = new Vector2(0, 2);
            Material material = water.GetComponent<MeshRenderer>().material;

            RunFor(0.05);

            // Each expectation is a rate times the elapsed Time.time: 0.5 on the bump-map offset
            // x, 2 on the detail offset y from the wave scroller, and 0.25 added to the starting
            // uv y of 1.
            Assert.Equal(0.5f * Time.time, material.GetTextureOffset("_BumpMap").x, 5);
            Assert.Equal(2 * Time.time, material.GetTextureOffset("_DetailAlbedoMap").y, 5);
            Assert.Equal(1 + 0.25f * Time.time, water.GetComponent<MeshFilter>().mesh.uv[1].y, 4);
            Quaternion q = root.transform.rotation;
            // For a rotation about z alone, 2·atan2(q.z, q.w) is the angle in radians; converted
            // to degrees, it checks that the root, not the water object that holds the scroller,
            // turns at 1.2 degrees per second.
            Assert.Equal(1.2 * Time.time, 2 * Math.Atan2(q.z, q.w) * 180 / Math.PI, 3);
        }

        [Fact]
        public void LogoSitsInTheCornerAndSnowResetIsLogged()
        {
            Load("Welcome");
            Vector2 logo = Find<Image>("GalbevioLogo").rectTransform.anchoredPosition;
            Assert.Equal(900, logo.x);
            Assert.Equal(-480, logo.y);

            new GameObject("Snow").AddComponent<ResetSnow>().RestoreSnow();
            Engine.Reset();
            // The line is looked for in Player.log under the persistent data path after
            // Engine.Reset.
            Assert.Contains("RESET SNOW EVENT CALLED FROM ANIMATION", File.ReadAllText(Path.Combine(Application.persistentDataPath, "Player.log")));
        }
    }
}
