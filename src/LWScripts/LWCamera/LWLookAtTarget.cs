/*
 * Aims a camera at one fighter's head or body, picked in Init from targetType through the combat
 * manager. Each LateUpdate moves the aim toward that transform, eased by followingSpeed ×
 * deltaTime when elastic or directly otherwise, then faces it and reapplies the roll captured in
 * Start.
 */
using UnityEngine;

[AddComponentMenu("LoneWolf/Camera Behaviors/LookAtTarget")]
public class LWLookAtTarget : LWCameraBehavior 
{
    public bool elastic = true;
    public float followingSpeed = 3.5f;
    public CameraTargetType targetType;
    private Transform target;

    private Transform transformComponent;
    private Vector3 lookAtPosition;

    private float roll;

    private void Start()
    {
        transformComponent = transform;
        roll = transformComponent.localRotation.eulerAngles.z;
    }

    private void LateUpdate() 
    {
        Vector3 position = target.position;

        if (elastic)
        {
            lookAtPosition = Vector3.Lerp(lookAtPosition, position, followingSpeed * Time.deltaTime);
        }
        else
        {
            lookAtPosition = position;
        }

        transformComponent.LookAt(lookAtPosition);
        // LookAt rebuilds the rotation with world up, so the stored z angle is added back around
        // the camera's own forward axis.
        transformComponent.Rotate(Vector3.forward, roll);
    }

    public override void Init()
    {
        // Only the seven listed types assign target; the transform is captured once, so the camera
        // keeps tracking that fighter until Init runs again.
        switch (targetType)
        {
            case CameraTargetType.LONEWOLF:
                target = LWArenaManager.combatManager.GetPlayer().headTransform;
                break;
            case CameraTargetType.LONEWOLF_BODY:
                target = LWArenaManager.combatManager.GetPlayer().bodyTransform;
                break;
            case CameraTargetType.TARGET_ENEMY:
                target = LWArenaManager.combatManager.GetPlayerTarget().headTransform;
                break;
            case CameraTargetType.TARGET_ENEMY_BODY:
                target = LWArenaManager.combatManager.GetPlayerTarget().bodyTransform;
                break;
            case CameraTargetType.ATTACKING_FIGHTER:
                target = LWArenaManager.combatManager.GetAttackingFighter().headTransform;
                break;
            case CameraTargetType.ATTACKED_FIGHTER:
                target = LWArenaManager.combatManager.GetAttackingFighter().Target.headTransform;
                break;
            case CameraTargetType.ATTACKING_FIGHTER_BODY:
                target = LWArenaManager.combatManager.GetAttackingFighter().bodyTransform;
                break;

        }

        // Seeding the aim here means eased following begins on the target.
        lookAtPosition = target.position;
    }
}
