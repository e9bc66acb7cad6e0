/*
 * Hides this menu on wake unless the game is opened for the first time.
 */
using UnityEngine;

public class LanguageMenuHandler : MonoBehaviour
{
    private void Awake()
    {
        if (!GameManager.instance.isFirstTimeOpenGame)
        {
            gameObject.SetActive(false);
        }
    }
}
