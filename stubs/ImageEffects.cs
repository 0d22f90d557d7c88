// Stand-ins for the camera effects that GameController looks up on the main camera: the Standard
// Assets image effects and SSAO Pro. Nothing is rendered, so each is an empty camera component.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour { }

    public class BloomOptimized : MonoBehaviour { }

    public class SunShafts : MonoBehaviour { }

    public class GlobalFog : MonoBehaviour { }

    public class MobileDOF : MonoBehaviour { }
}

public class SSAOPro : MonoBehaviour { }
