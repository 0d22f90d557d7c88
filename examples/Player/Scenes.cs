/*
 * Register names the quality levels and maps each scene name to a builder that prints the name in
 * brackets and then creates that scene's objects; the engine runs a builder when a load of that
 * name comes up. The 3D builder wires a camera target that moves along a spline through an
 * animated Position, a camera that follows it, a path manager, a game controller, water and a
 * flickering lamp. It schedules timed messages on a CameraPathEvents component, whose Update sends
 * each event once the level time reaches it and then drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Benchmark.Cameras;
using Benchmark.Splines;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Player
{
    /// <summary>
    /// Builds each scene's objects by name, standing in for the scene files: the objects that the
    /// scripts look up or are given, with blank placeholders for art.
    /// </summary>
    public static class Scenes
    {
        /// <summary>How long the camera takes along its path in each 3D scene.</summary>
        public static float CameraPathSeconds = 10f;

        /// <summary>
        /// Only Marooned places these, in a row along x at 1, 1.75, 2.5, 3.25 and 4.
        /// </summary>
        public static readonly string[] ParticleSystems = { "Leafs1", "Leafs2", "Leafs3", "Leafs4", "FireMobile" };

        public static void Register(bool autorun)
        {
            // Set before any builder runs, because Main calls Register before it queues the first
            // load.
            QualitySettings.names = new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra", "Coastline", "Marooned", "Terracotta" };
            // The autorun flag is captured here and picks the welcome script when the scene is
            // built.
            Add("Welcome", () => Welcome(autorun));
            // The Terracotta loading scene gets a different loader script from the other two.
            Add("LoadingCoastline", () => Loading("LoadingCoastline", typeof(OnLoadScene)));
            Add("LoadingMarooned", () => Loading("LoadingMarooned", typeof(OnLoadScene)));
            Add("LoadingTerracotta", () => Loading("LoadingTerracotta", typeof(OnLoadTerracottaScene)));
            Add("Coastline", () => Scene3D("Coastline"));
            Add("Marooned", () => Scene3D("Marooned"));
            Add("Terracotta", () => Scene3D("Terracotta"));
            Add("PhysX", PhysX);
        }

        /// <summary>
        /// Each builder is wrapped so the scene's name goes to standard output before any of its
        /// objects exist.
        /// </summary>
        private static void Add(string name, Action build) => Engine.AddScene(name, () =>
        {
            Console.WriteLine("[" + name + "]");
            build();
        });

        /// <summary>
        /// A UI object with a RectTransform and the one given component.
        /// </summary>
        private static GameObject UI(string name, Type type) => new GameObject(name, typeof(RectTransform), type);

        private static void Welcome(bool autorun)
        {
            // OnLoadWelcome is used with --autorun, OnLoadPcWelcome otherwise.
            new GameObject("Welcome", autorun ? typeof(OnLoadWelcome) : typeof(OnLoadPcWelcome));
            UI("ButtonStart", typeof(Button));
            UI("Debug Text", typeof(Text));
            UI("GalbevioLogo", typeof(Image)).AddComponent<UpdateLogoPosition>();
        }

        private static void Loading(string name, Type script)
        {
            // The object takes the scene's name and carries the loader script.
            new GameObject(name, script);
            UI("Progress Bar", typeof(Image));
        }

        private static void PhysX()
        {
            // Every asset field gets a blank object; the textures and render target are 1920 by
            // 1080.
            OnTestPhysX test = new GameObject("PhysX").AddComponent<OnTestPhysX>();
            test.fishEyeShader = new ComputeShader();
            test.blurShader = new ComputeShader();
            test.fishEyeTexture = new Texture2D(1920, 1080);
            test.blurTexture = new Texture2D(1920, 1080);
            test.resultRT = new RenderTexture(1920, 1080, 0);
            test.fishEyeFallbackMaterial = new Material();
            test.blurFallbackMaterial = new Material();
            UI("Test Name", typeof(Text));
            UI("Progress Bar", typeof(Image));
        }

        /// <summary>
        /// Starts at (0, 1, z), and then Reset and two AddCurve calls give it its points.
        /// </summary>
        private static BezierSpline Spline(string name, float z)
        {
            BezierSpline spline = new GameObject(name).AddComponent<BezierSpline>();
            spline.transform.position = new Vector3(0, 1, z);
            spline.Reset();
            spline.AddCurve(1);
            spline.AddCurve(2);
            return spline;
        }

        private static void Scene3D(string name)
        {
            // paths[0], at z = 4, is the one the pawn starts on; both go to the manager.
            BezierSpline[] paths = { Spline("Camera Path", 4), Spline("Camera Path Low", 2) };
            GameObject target = new GameObject("Camera Target");
            SplinePawn pawn = target.AddComponent<SplinePawn>();
            pawn.Path = paths[0];
            pawn.LookForward = true;
            AnimationClip clip = new AnimationClip();
            // Maps clip time 0 to CameraPathSeconds onto Position 0 to PointCount - 1. For
            // example, with 10 seconds and 7 points, Position is 3 at 5 seconds. The engine
            // samples at Time.time modulo the clip length, so the motion repeats.
            clip.SetCurve("", typeof(SplinePawn), "Position", AnimationCurve.Linear(0, 0, CameraPathSeconds, paths[0].PointCount - 1));
            Animation animation = target.AddComponent<Animation>();
            animation.AddClip(clip, "Camera Path");
            animation.Play();
            SplinePathManager manager = new GameObject("Spline Path Manager").AddComponent<SplinePathManager>();
            manager.splineScript = pawn;
            manager.splinePaths = paths;

            GameObject mainCamera = new GameObject("Main Camera", typeof(Camera), typeof(GlobalFog), typeof(MobileDOF),
                typeof(Antialiasing), typeof(SSAOPro), typeof(BloomOptimized), typeof(SunShafts));
            // This is the tag that Unity's Camera.main looks for.
            mainCamera.tag = "MainCamera";
            mainCamera.GetComponent<Camera>().renderingPath = RenderingPath.DeferredShading;
            mainCamera.transform.position = new Vector3(0, 3, -6);
            FollowCamera follow = mainCamera.AddComponent<FollowCamera>();
            follow.Target = target.transform;
            // The camera both moves toward the target's offset and turns toward the target, each
            // eased by 4.
            follow.Follow = follow.LookAt = true;
            follow.FollowOffset = new Vector3(0, 2, -6);
            follow.FollowSmoothing = follow.LookSmoothing = 4;
            GameController controller = new GameObject("GameController").AddComponent<GameController>();
            // A second, separate camera.
            controller.offScreenCamera = new GameObject("OffScreen Camera", typeof(Camera)).GetComponent<Camera>();

            GameObject water = new GameObject("Water", typeof(MeshRenderer), typeof(MeshFilter));
            // Gives the water mesh four UVs, one at each corner of the unit square.
            water.GetComponent<MeshFilter>().mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            water.AddComponent<UVScroller>().scrollSpeed = new Vector2(0.02f, 0.01f);
            WaveScroller waves = water.AddComponent<WaveScroller>();
            waves.scrollSpeed1 = new Vector2(0.01f, 0);
            waves.scrollSpeed2 = new Vector2(0, 0.015f);
            GameObject lamp = new GameObject("Lamp", typeof(Light));
            // Flicker is pointed at the Light on the same object.
            lamp.AddComponent<Flicker>().light = lamp.GetComponent<Light>();

            CameraPathEvents events = new GameObject("Camera Path Events").AddComponent<CameraPathEvents>();
            // Halfway along the path (5 seconds by default), the manager receives UpdateSplinePath
            // with the argument 1.
            events.Add(CameraPathSeconds / 2, manager.gameObject, "UpdateSplinePath", 1);
            if (name == "Marooned")
            {
                for (int i = 0; i < ParticleSystems.Length; i++)
                    new GameObject(ParticleSystems[i], typeof(ParticleSystem)).transform.position = new Vector3(1 + i * 0.75f, 1, 4);
                NavMeshAgent bot = new GameObject("Bot", typeof(NavMeshAgent)).GetComponent<NavMeshAgent>();
                bot.transform.position = new Vector3(-3, 0, 6);
                bot.destination = new Vector3(3, 0, 12);
            }
            // Marooned and Terracotta tell the controller that the path has ended at the full path
            // time; Coastline never does.
            if (name != "Coastline") events.Add(CameraPathSeconds, controller.gameObject, "OnCameraEndPath", null);
        }
    }

    /// <summary>
    /// Stands in for the animation events of a scene's camera path: each message goes out once,
    /// when the level's time reaches it.
    /// </summary>
    public sealed class CameraPathEvents : MonoBehaviour
    {
        /// <summary>
        /// Duplicate entries are kept, and each one fires once.
        /// </summary>
        private readonly List<(float time, GameObject receiver, string message, object value)> events = new List<(float, GameObject, string, object)>();

        public void Add(float time, GameObject receiver, string message, object value) => events.Add((time, receiver, message, value));

        private void Update()
        {
            // The due events are copied out first, so removing them inside the loop does not
            // change the sequence being walked. Events due in the same frame go out in the order
            // they were added. The timer is measured from the level load.
            foreach (var e in events.Where(e => Time.timeSinceLevelLoad >= e.time).ToArray())
            {
                // The event is dropped before it is sent, so it is not sent again.
                events.Remove(e);
                e.receiver.SendMessage(e.message, e.value);
            }
        }
    }
}
