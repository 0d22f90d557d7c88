/*
 * Collects per-run rendering results in a static dictionary shared by the whole program, and
 * formats one result as newline-separated key=value text. The text ends with the current graphics
 * device's shader level, video memory, vendor, name and version from SystemInfo. The dictionary is
 * created on first access through Items, and callers choose its string keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Galbevio.Benchmark
{
    public class BenchmarkProfiler
    {
        /// <summary>
        /// One run's measurements. The feature fields are 0/1 integers that default to on, and the
        /// off-screen target defaults to 1920x1080 with forward rendering.
        /// </summary>
        public class ProfilerItem
        {
            public int score;

            public float onScreenFPS;
            public float offScreenFPS;

            public int onScreenFrames;
            public int offScreenFrames;

            public int onScreenDuration;
            public int offScreenDuration;

            public RenderingPath renderingPath = RenderingPath.Forward;
            public int offScreenWidth = 1920;
            public int offScreenHeight = 1080;

            public int supportsShadows = 1;
            public int supportsFog = 1;
            public int supportsDOF = 1;
            public int supportsTess = 1;
            public int supportsAA = 1;
            public int supportsSSAO = 1;
            public int supportsBloom = 1;
            public int supportsSunShafts = 1;
        }

        private static Dictionary<String, ProfilerItem> items;

        public static Dictionary<String, ProfilerItem> Items
        {
            get
            {
                if (items == null)
                {
                    items = new Dictionary<String, ProfilerItem>();
                }

                return items;
            }
        }
        
        /// <summary>
        /// Scores shared through static fields. They start at 0 and are not part of Serialize's
        /// output.
        /// </summary>
        public static int fishEyeScore = 0;
        public static int blurScore = 0;
        public static int physX3DScore = 0;

        public static String Serialize(ProfilerItem item)
        {
            StringBuilder sb = new StringBuilder();
            // The F format uses the current culture's decimal separator and default number of
            // digits, typically two, so 59.876 becomes onscreenfps=59.88.
            sb.AppendFormat("onscreenfps={0:F}\n", item.onScreenFPS);
            sb.AppendFormat("onscreenframes={0}\n", item.onScreenFrames);
            sb.AppendFormat("onscreenduration={0}\n", item.onScreenDuration);
            sb.AppendFormat("offscreenfps={0:F}\n", item.offScreenFPS);
            sb.AppendFormat("offscreenframes={0}\n", item.offScreenFrames);
            sb.AppendFormat("offscreenduration={0}\n", item.offScreenDuration);
            // An enum prints its name, e.g. renderingPath=Forward. The 0/1 flags print as digits,
            // e.g. shadow=1.
            sb.AppendFormat("renderingPath={0}\n", item.renderingPath);
            sb.AppendFormat("shadow={0}\n", item.supportsShadows);
            sb.AppendFormat("fog={0}\n", item.supportsFog);
            sb.AppendFormat("dof={0}\n", item.supportsDOF);
            sb.AppendFormat("tess={0}\n", item.supportsTess);
            sb.AppendFormat("ssao={0}\n", item.supportsSSAO);
            sb.AppendFormat("bloom={0}\n", item.supportsBloom);
            sb.AppendFormat("aa={0}\n", item.supportsAA);
            sb.AppendFormat("sunshafts={0}\n", item.supportsSunShafts);
            // Width and height are joined with an x, e.g. resolution=1920x1080 for the defaults.
            sb.AppendFormat("resolution={0}x{1}\n", item.offScreenWidth, item.offScreenHeight);
            sb.AppendFormat("shaderlevel={0}\n", SystemInfo.graphicsShaderLevel);
            sb.AppendFormat("vram={0}\n", SystemInfo.graphicsMemorySize);
            sb.AppendFormat("devicevendor={0}\n", SystemInfo.graphicsDeviceVendor);
            sb.AppendFormat("devicename={0}\n", SystemInfo.graphicsDeviceName);
            // The last line has no trailing newline, so the text ends right after the device
            // version.
            sb.AppendFormat("deviceversion={0}", SystemInfo.graphicsDeviceVersion);

            return sb.ToString();
        }
    }
}
