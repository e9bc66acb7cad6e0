// Stand-in for the Luminosity.IO input plug-in: reads the same host input as the Rewired stand-in
// (player one is Rewired's player 0).
namespace Luminosity.IO
{
    public enum PlayerID { One, Two, Three, Four }

    public static class InputManager
    {
        static Rewired.Player For(PlayerID id) => Rewired.ReInput.players.GetPlayer((int)id);
        public static bool GetButton(string name, PlayerID id) => For(id).GetButton(name);
        public static bool GetButtonDown(string name, PlayerID id) => For(id).GetButtonDown(name);
        public static bool GetButtonUp(string name, PlayerID id) => For(id).GetButtonUp(name);
        public static float GetAxis(string name, PlayerID id) => For(id).GetAxis(name);
    }
}
