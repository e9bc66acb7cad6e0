// Stand-in for the GrayscaleLayers camera image effect (plain): holds its values, draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class GrayscaleLayers : MonoBehaviour
    {
        public float rampOffset;
        public Texture textureRamp;
        public LayerMask excludeLayers;
    }
}
