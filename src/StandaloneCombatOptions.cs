/*
 * Declares a component with no fields, callbacks or behaviour.
 */
using UnityEngine;

public class StandaloneCombatOptions : MonoBehaviour
{

    public StandaloneCombatOptions()
    {
    }
}
