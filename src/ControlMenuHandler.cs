using Rewired;
using UnityEngine;

/// <summary>
/// The controls menu; its object is active while the menu is open.
/// </summary>
public class ControlMenuHandler : MonoBehaviour
{
    /// <summary>
    /// Gives player 0 the default maps of every controller type.
    /// </summary>
    public void SetupDefaultControls()
    {
        Rewired.Player player = ReInput.players.GetPlayer(0);
        player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
    }
}
