using UnityEngine;

/// <summary>
/// Marks a room's checkpoint; GameManager keeps the current one.
/// </summary>
public class RoomCheckpoint : MonoBehaviour
{
}
