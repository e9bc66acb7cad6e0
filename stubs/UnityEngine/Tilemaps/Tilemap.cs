// Stand-in for the engine's Tilemap: holds its colour and animation frame rate; no tiles are drawn.
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component
    {
        public Color color = Color.white;
        public float animationFrameRate = 1f;
    }
}
