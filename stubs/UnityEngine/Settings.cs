// Stand-in for the Unity engine's settings and device state (Screen, PlayerPrefs, QualitySettings,
// SystemInfo) and its inspector attributes: plain state that the host and the scripts set and read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
        public static int sleepTimeout = SleepTimeout.SystemSetting;

        /// <summary>The display's own resolution, whatever the window's.</summary>
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>Kept in memory for the life of the process.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static void SetInt(string key, int value) => ints[key] = value;

        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static void Save() { }

        public static void DeleteAll() => ints.Clear();
    }

    public static class QualitySettings
    {
        /// <summary>The engine's default levels; the host adds the project's own.</summary>
        public static string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount = 1;
        private static int level = 3;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;

        public static int GetQualityLevel() => level;
    }

    /// <summary>A machine with no graphics device, as a player run with -nographics reports one.</summary>
    public static class SystemInfo
    {
        public static int graphicsShaderLevel = 50;
        public static int graphicsMemorySize = 0;
        public static string graphicsDeviceVendor = "none";
        public static string graphicsDeviceName = "Null Device";
        public static string graphicsDeviceVersion = "NULL 1.0 [1.0]";
        public static bool supportsShadows = true;
        public static bool supportsComputeShaders = true;

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class HideInInspector : Attribute { }

    public sealed class ExecuteInEditMode : Attribute { }
}

namespace AOT
{
    /// <summary>Stand-in for the attribute that marks native callbacks for an ahead-of-time build.</summary>
    public sealed class MonoPInvokeCallbackAttribute : System.Attribute
    {
        public MonoPInvokeCallbackAttribute(System.Type type) { }
    }
}
