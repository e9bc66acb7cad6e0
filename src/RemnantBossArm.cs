/*
 * Forwards extend and retract notifications to RemnantBoss.AddArmCounter, passing false for
 * extension and true for retraction.
 */
using UnityEngine;

public class RemnantBossArm : MonoBehaviour
{
    [SerializeField]
    private RemnantBoss remnantBoss;

    private void AddArmCounter(bool isRetracted)
    {
        remnantBoss.AddArmCounter(isRetracted);
    }

    public void RetractArm()
    {
        AddArmCounter(true);
    }

    public void ExtendArm()
    {
        AddArmCounter(false);
    }
}
