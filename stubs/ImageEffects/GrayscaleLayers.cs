// Stand-in for the GrayscaleLayers camera image effect (plain): holds its values, draws nothing.
// Like the effect, it keeps a temporary camera named "_<camera name>_GrayScaleTmpCam" for the
// layers it leaves in colour.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class GrayscaleLayers : MonoBehaviour
    {
        public float rampOffset;
        public Texture textureRamp;
        public LayerMask excludeLayers;
        GameObject tmpCam;

        void OnEnable()
        {
            if (tmpCam == null) tmpCam = new GameObject("_" + name + "_GrayScaleTmpCam", typeof(Camera));
        }
    }
}
