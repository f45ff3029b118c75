/*
 * Aims a camera at the midpoint between two fighters' heads, chosen once in Init: the attacking
 * enemy and its target if one exists, otherwise the player and the player's target. Each
 * LateUpdate eases the aim toward the current midpoint at a fixed rate, or jumps there when
 * elastic is off, then restores the starting roll.
 */
using UnityEngine;

[AddComponentMenu("LoneWolf/Camera Behaviors/LookAtMiddlePoint")]
public class LWLookAtMiddlePoint : LWCameraBehavior 
{
    public bool elastic = true;
    private Transform left;
    private Transform right;

    private Transform transformComponent;
    private Vector3 lookAtPosition;

    private float roll;
	
    private void Start()
    {
        transformComponent = this.transform;
        roll = transformComponent.localRotation.eulerAngles.z;
    }

    private void LateUpdate() 
    {
        Vector3 position = (left.position + right.position) * 0.5f;

        if (elastic)
        {
            lookAtPosition = Vector3.Lerp(lookAtPosition, position, 3.5f * Time.deltaTime);
        }
        else
        {
            lookAtPosition = position;
        }

        transformComponent.LookAt(lookAtPosition);
        transformComponent.Rotate(Vector3.forward, roll);
    }

    public override void Init()
    {
        LWFighter attackingEnemy = LWArenaManager.combatManager.GetAttackingEnemy();

        if (attackingEnemy != null)
        {
            left = attackingEnemy.Target.headTransform;
            right = attackingEnemy.headTransform;
        }
        else
        {
            left = LWArenaManager.combatManager.GetPlayer().headTransform;
            right = LWArenaManager.combatManager.GetPlayerTarget().headTransform;
        }
        // Starting the aim at the midpoint keeps the first eased frames from swinging in.
        lookAtPosition = (left.position + right.position) * 0.5f;
    }
}
