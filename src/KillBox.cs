using UnityEngine;

/// <summary>
/// Marks a trigger as deadly: whatever touches it and checks for a KillBox (an enemy's hit box, the
/// player) dies.
/// </summary>
public class KillBox : MonoBehaviour {
}
