/*
 * Triggers ProCamera2D shake presets by name, either from timeline calls or automatically when the
 * object is enabled, and stops constant shaking when it is disabled. The one-argument
 * ScreenShakeAnim always does a one-off shake, while the two-argument overload picks between a
 * one-off and a constant shake.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    [SerializeField]
    private string screenShakeName;

    [SerializeField]
    private bool isConstantShake;

    [SerializeField]
    private bool isOnEnableTriggered;

    // ===============
    // TIMELINE USE ONLY
    // ===============
    public void ScreenShakeAnim(string _screenShakeName)
    {
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake(_screenShakeName);
    }

    public void ScreenShakeConstantShakeAnim(string _screenShakeName)
    {
        ScreenShakeAnim(_screenShakeName, true);
    }

    public void ScreenShakeStopConstantShakeAnim()
    {
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.StopConstantShaking(0.3f);
    }

    public void ScreenShakeAnim(string _screenShakeName, bool _isConstantShake)
    {
        if(!_isConstantShake)
        {
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake(_screenShakeName);
        }
        else
        {
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ConstantShake(_screenShakeName);
        }
    }

    /// <summary>
    /// Only fires when isOnEnableTriggered is set, using the inspector's screenShakeName and
    /// isConstantShake in place of method arguments.
    /// </summary>
    private void OnEnable()
    {
        if (isOnEnableTriggered)
        {
            if (!isConstantShake)
            {
                Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake(screenShakeName);
            }
            else
            {
                Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ConstantShake(screenShakeName);
            }
        }
    }

    private void OnDisable()
    {
        // Runs on every disable regardless of isConstantShake or isOnEnableTriggered, calling the
        // shared ProCamera2DShake instance.
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.StopConstantShaking(0.3f);
    }
}
