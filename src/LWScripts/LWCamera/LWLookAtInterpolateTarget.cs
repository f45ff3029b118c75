/*
 * Aims the camera at a point that moves over time from one fighter-based target to another, with
 * the pace set by an animation curve. Init gets both target transforms from the combat manager
 * and, for some types, fills a missing one with the opposing fighter. It also sets the starting
 * look-at point. LateUpdate then advances a timer, blends the two positions by the curve value,
 * optionally eases toward the result, and reapplies the roll read in Start.
 */
using UnityEngine;

[AddComponentMenu("LoneWolf/Camera Behaviors/LookAtInterpolateTarget")]
public class LWLookAtInterpolateTarget : LWCameraBehavior 
{
    public bool elastic = true;
    public bool parentToLonewolf;
    public float followingSpeed = 3.5f;
    public CameraTargetType fromTargetType = CameraTargetType.MIDDLE_POINT;
    public CameraTargetType toTargetType;
    public AnimationCurve interpolationCurve;

    private Transform fromTarget;
    private Transform toTarget;
    private Transform target;

    private Transform transformComponent;
    private Vector3 lookAtPosition;

    /// <summary>
    /// Z angle read in Start and reapplied every frame, because LookAt alone would leave the camera
    /// with no roll.
    /// </summary>
    private float roll;
    private float timer;
	
    private void Start()
    {
        transformComponent = transform;
        roll = transformComponent.localRotation.eulerAngles.z;
    }

    private void LateUpdate() 
    {
        // Seconds since Init, used as the curve's input, so the curve's time axis is measured in
        // seconds.
        timer += Time.deltaTime;
        
        Vector3 fromVector;
        if (fromTargetType == CameraTargetType.MIDDLE_POINT)
        {
            fromVector = GetMiddlePointPosition();
        }
        else
        {
            fromVector = fromTarget.position;
        }

        Vector3 toVector;
        if (toTargetType == CameraTargetType.MIDDLE_POINT)
        {
            toVector = GetMiddlePointPosition();
        }
        else
        {
            toVector = toTarget.position;
        }

        // A curve value of 0.25 places the point a quarter of the way from fromVector to toVector.
        Vector3 position = Vector3.Lerp(fromVector, toVector, interpolationCurve.Evaluate(timer));

        if (elastic)
        {
            // With followingSpeed 3.5 at 60 fps the blend factor is about 0.058, so each frame
            // closes roughly 6% of the remaining gap.
            lookAtPosition = Vector3.Lerp(lookAtPosition, position, followingSpeed * Time.deltaTime);
        }
        else
        {
            lookAtPosition = position;
        }

        transformComponent.LookAt(lookAtPosition);
        // Rotating about the local forward axis restores the tilt that LookAt just removed.
        transformComponent.Rotate(Vector3.forward, roll);
    }

    private Transform GetTarget(CameraTargetType type)
    {
        switch (type)
        {
            case CameraTargetType.LONEWOLF:
                return LWArenaManager.combatManager.GetPlayer().headTransform;
            case CameraTargetType.LONEWOLF_BODY:
                return LWArenaManager.combatManager.GetPlayer().bodyTransform;
            case CameraTargetType.TARGET_ENEMY:
                return LWArenaManager.combatManager.GetPlayerTarget().headTransform;
            case CameraTargetType.TARGET_ENEMY_BODY:
                return LWArenaManager.combatManager.GetPlayerTarget().bodyTransform;
            case CameraTargetType.ATTACKING_FIGHTER:
                return LWArenaManager.combatManager.GetAttackingFighter().headTransform;
            case CameraTargetType.ATTACKED_FIGHTER:
                // The attacked fighter is found through the attacking fighter's current Target.
                return LWArenaManager.combatManager.GetAttackingFighter().Target.headTransform;
            case CameraTargetType.ATTACKING_FIGHTER_BODY:
                return LWArenaManager.combatManager.GetAttackingFighter().bodyTransform;

        }
        // Types not listed here, such as MIDDLE_POINT, give null, which Init may then replace.
        return null;
    }

    private Vector3 GetMiddlePointPosition()
    {
        // Reads both resolved targets, so both must be set; for MIDDLE_POINT they come from Init's
        // fallbacks.
        return (fromTarget.position + toTarget.position) * 0.5f;
    }

    public override void Init()
    {
        if (parentToLonewolf)
        {
            LWFighter player = LWArenaManager.combatManager.GetPlayer();
            // Parenting makes the camera move along with the player.
            gameObject.transform.parent = player.transform;
        }

        fromTarget = GetTarget(fromTargetType);
        toTarget = GetTarget(toTargetType);

        // For example, if fromTargetType is MIDDLE_POINT and toTargetType is LONEWOLF, fromTarget
        // becomes the enemy head, so the midpoint lies between the player and the enemy.
        if (fromTarget == null)
        {
            if (toTargetType == CameraTargetType.LONEWOLF)
            {
                fromTarget = GetTarget(CameraTargetType.TARGET_ENEMY);
            }
            else if (toTargetType == CameraTargetType.TARGET_ENEMY)
            {
                fromTarget = GetTarget(CameraTargetType.LONEWOLF);
            }
            else if (toTargetType == CameraTargetType.ATTACKING_FIGHTER)
            {
                fromTarget = GetTarget(CameraTargetType.ATTACKED_FIGHTER);
            }
            else if (toTargetType == CameraTargetType.ATTACKED_FIGHTER)
            {
                fromTarget = GetTarget(CameraTargetType.ATTACKING_FIGHTER);
            }
        }

        if (toTarget == null)
        {
            if (fromTargetType == CameraTargetType.LONEWOLF)
            {
                toTarget = GetTarget(CameraTargetType.TARGET_ENEMY);
            }
            else if (fromTargetType == CameraTargetType.TARGET_ENEMY)
            {
                toTarget = GetTarget(CameraTargetType.LONEWOLF);
            }
            else if (fromTargetType == CameraTargetType.ATTACKING_FIGHTER)
            {
                toTarget = GetTarget(CameraTargetType.ATTACKED_FIGHTER);
            }
            else if (fromTargetType == CameraTargetType.ATTACKED_FIGHTER)
            {
                toTarget = GetTarget(CameraTargetType.ATTACKING_FIGHTER);
            }
        }

        // Starts the eased point at the start position, so the elastic blend does not start from a
        // stale value.
        if (fromTargetType == CameraTargetType.MIDDLE_POINT)
        {
            lookAtPosition = GetMiddlePointPosition();
        }
        else
        {
            lookAtPosition = fromTarget.position;
        }

        // Restarts the curve from time zero on every Init.
        timer = 0;

        if (animation != null)
        {
            animation.Play();
        }
    }
}
