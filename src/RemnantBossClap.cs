/*
 * Passes clap notifications to RemnantBoss.AddClapCounter and plays a ProCamera2D shake preset
 * chosen by its serialized name.
 */
using UnityEngine;

public class RemnantBossClap : MonoBehaviour
{
    [SerializeField]
    private RemnantBoss remnantBoss;

    [SerializeField]
    private string screenShakeName;

    public void AddClapCounter()
    {
        remnantBoss.AddClapCounter();
    }

    public void ScreenShake()
    {
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake(screenShakeName);
    }
}
