/*
 * Each frame, shows the lockable elements and hides the placeholders when the current player's
 * equipment is unlocked, and does the reverse when it is locked.
 */
using UnityEngine;

public class LockableEquipmentMonitor : MonoBehaviour
{
    public GameObject[] lockableElements;
    public GameObject[] placeholderElements;
    
    void Update()
    {
        PlayerState state = GetPlayerState();
        if (state != null)
        {
            foreach (GameObject lockableElement in lockableElements)
            {
                lockableElement.SetActive(!state.LockedEquipment);
            }
            foreach (GameObject placeholderElement in placeholderElements)
            {
                placeholderElement.SetActive(state.LockedEquipment);
            }
        }
    }

    /// <summary>
    /// Returns null when there is no current game, and Update then leaves every element's active
    /// state unchanged.
    /// </summary>
    private PlayerState GetPlayerState()
    {
        PlayerState state = null;
        GameState gameState = LWApplication.GetInstance().CurrentGame;
        if (gameState != null)
        {
            state = gameState.CurrentSave.PlayerState;
        }
        return state;
    }
}
