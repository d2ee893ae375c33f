/*
 * Toggles the game's mute when this object's collider is clicked.
 */
using UnityEngine;

public class Sound : MonoBehaviour
{
    private void OnMouseDown()
    {
        GameplayManager.instance.Mute();
    }
}
