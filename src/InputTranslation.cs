using UnityEngine;

/// <summary>
/// Scene object that GameManager keeps a reference to.
/// </summary>
public class InputTranslation : MonoBehaviour
{
}
