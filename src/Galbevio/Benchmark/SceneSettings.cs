/*
 * Holds scene names, quality-level names and load-type bit flags, plus the static LoadType value
 * shared across scenes. ChangeQuality switches Unity's quality level by name. GetNextSceneName
 * walks a fixed cycle of Welcome, LoadingCoastline, Coastline, PhysX and back to Welcome, and
 * returns null from any other scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Galbevio.Benchmark
{
    public class SceneSettings
    {
        public const string SCENE_WELCOME = "Welcome";
        public const string SCENE_LOADINGCOASTLINE = "LoadingCoastline";
        public const string SCENE_COASTLINE = "Coastline";
        public const string SCENE_LOADINGMAROONED = "LoadingMarooned";
        public const string SCENE_MAROONED = "Marooned";
        public const string SCENE_PHYSX = "PhysX";
        public const string SCENE_REFINERY = "Refinery";
        public const string SCENE_LOADINGTERRACOTTA = "LoadingTerracotta";
        public const string SCENE_TERRACOTTA = "Terracotta";
        public const string QUALITY_MAROONED = "Marooned";
        public const string QUALITY_COASTLINE = "Coastline";
        public const string QUALITY_TERRACOTTA = "Terracotta";
        /// <summary>
        /// Each load type is its own bit, so several can be combined in LoadType. LOADTYPE_ALL is
        /// 0x7F, the low seven bits: it covers COASTLINE through TERRACOTTA but not RESET_SCORE at
        /// 0x80 or the higher flags.
        /// </summary>
        public const int LOADTYPE_COASTLINE = 0x00000001;
        public const int LOADTYPE_MAROONED = 0x00000002;
        public const int LOADTYPE_FISHEYE = 0x00000004;
        public const int LOADTYPE_BLUR = 0x00000008;
        public const int LOADTYPE_3DPHYSX = 0x00000010;
        public const int LOADTYPE_TERRACOTTA = 0x00000020;
        public const int LOADTYPE_RESET_SCORE = 0x00000080;
        public const int LOADTYPE_DEBUG = 0x00000100;
        public const int LOADTYPE_AUTORUN = 0x00000200;
        public const int LOADTYPE_SHOWRESULT = 0x00000400;
        public const int LOADTYPE_ALL = 0x0000007F;

        [System.Flags]
        public enum LoadTypes
        {
            COASTLINE = LOADTYPE_COASTLINE,
            TERRACOTTA = LOADTYPE_TERRACOTTA,
            TEST_FISHEYE = LOADTYPE_FISHEYE,
            TEST_BLUR = LOADTYPE_BLUR,
            /// <summary>
            /// 0x04 | 0x08 = 0x0C, which selects both image tests.
            /// </summary>
            IMAGE_PROCESSING = TEST_FISHEYE | TEST_BLUR,
            NEED_RESULT = LOADTYPE_SHOWRESULT,
            SESSION_TWO = 0x00000800,
        }

        /// <summary>
        /// Starts as 0x04, the fish-eye bit alone. It is a plain int, so flags are combined into it
        /// with |.
        /// </summary>
        public static int LoadType = LOADTYPE_FISHEYE;

        public static void ChangeQuality(string qualityName)
        {
            // Names are compared exactly, including case. If none matches, the quality level is
            // left unchanged.
            string[] avalibleNames = QualitySettings.names;
            for (int i = 0; i < avalibleNames.Length; ++i)
            {
                if (avalibleNames[i] == qualityName)
                {
                    // Passing true also applies expensive changes, such as anti-aliasing,
                    // immediately.
                    QualitySettings.SetQualityLevel(i, true);
                    return;
                }
            }
        }

        public static string GetNextSceneName()
        {
            // Stays null for scenes outside the cycle, e.g. Marooned or Terracotta.
            string nextSceneName = null;
            string currentSceneName = SceneManager.GetActiveScene().name;
            if (currentSceneName == SCENE_WELCOME)
            {
                nextSceneName = SCENE_LOADINGCOASTLINE;
            }
            else if(currentSceneName == SCENE_LOADINGCOASTLINE)
            {
                nextSceneName = SCENE_COASTLINE; 
            }
            else if(currentSceneName == SCENE_COASTLINE)
            {
                nextSceneName = SCENE_PHYSX;
            }
            else if(currentSceneName == SCENE_PHYSX)
            {
                nextSceneName = SCENE_WELCOME;
            }

            // Logs only when DebugLog is enabled. LoadType prints as a decimal number, e.g. 4 for
            // the fish-eye default.
            DebugLog.log("#-### scene name = " + currentSceneName + " LoadType = " + LoadType.ToString());

            return nextSceneName;
        }
    }
}
