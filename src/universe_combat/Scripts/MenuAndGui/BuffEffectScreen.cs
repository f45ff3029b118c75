/*
 * Keeps a group of GUI sprites over a point in the world, projecting that point through the world
 * camera into the UI camera every LateUpdate. The same pass also shrinks the group from a pop
 * scale, drifts it upward and can fade it out on a timer. SetTargetTransform fixes the anchor to
 * the target's position with its Y replaced, then places the widget at once. PopAnimation,
 * LiftAnimation and FadeOutAfter only set state that UpdatePosition reads each frame. Nothing
 * moves, shrinks or fades until a target transform has been set.
 */
using UnityEngine;
using APP = LWApplication;

public class BuffEffectScreen : MonoBehaviour
{
    /// <summary>
    /// Seconds the alpha takes to ramp from 1 to 0 once the FadeOutAfter delay has passed.
    /// </summary>
    public static float fadeOutDuration = 0.5f;
    /// <summary>
    /// Fraction of the remaining gap to scale 1 that is closed each frame; from the 1.8 pop scale,
    /// one frame gives 1.8 + 0.2 * (1 - 1.8) = 1.64.
    /// </summary>
    public static float scaledownSpeedFactor = 0.2f;

    /// <summary>
    /// When true, the anchor is re-read from the target every frame, which also writes fixedWorldY
    /// back over any lift added to worldTarget.y.
    /// </summary>
    public bool followTarget = false;

    private Transform targetTransform;
    private float fixedWorldY;

    /// <summary>
    /// World point the widget tracks; its Y grows by liftSpeed per unscaled second.
    /// </summary>
    private Vector3 worldTarget;

    /// <summary>
    /// Delay in seconds before the fade starts; 0 or less means no fade runs, and -1 is written
    /// once a fade has finished.
    /// </summary>
    private float fadeOutTime;
    private float fadeOutTimer;
    private float liftSpeed;

    private UISprite[] sprites;

    private void Awake()
    {
        // Cached once, so sprites added as children later are not faded.
        sprites = GetComponentsInChildren<UISprite>();
    }

    public void SetTargetTransform(Transform t, float fixedWorldY)
    {
        targetTransform = t;
        this.fixedWorldY = fixedWorldY;

        // Placing the widget right away means it appears at the new target on the first frame
        // instead of lerping in from wherever it was.
        UpdateTarget();
        UpdatePosition();
    }

    public void PopAnimation()
    {
        // Start scale that UpdatePosition eases back toward 1 in x and y; z is left at 1.
        transform.localScale = new Vector3(1.8f, 1.8f, 1.0f);
    }

    public void LiftAnimation(float speed)
    {
        liftSpeed = speed;
    }

    public void FadeOutAfter(float timeout)
    {
        fadeOutTime = timeout;
        // Restarts the timer, so a repeated call begins a fresh delay and fade.
        fadeOutTimer = 0;
    }

    private void UpdateTarget()
    {
        if (targetTransform != null)
        {
            worldTarget = targetTransform.position;
            // The height comes from fixedWorldY rather than from the target, so the effect sits at
            // a set world height above or below the target's pivot.
            worldTarget.y = fixedWorldY;
        }
    }

    private void UpdatePosition()
    {
        if (targetTransform != null)
        {
            if (followTarget == true)
            {
                UpdateTarget();
            }

            Camera worldCamera = LWArenaManager.cameraManager.CurrentCamera;
            Camera uiCamera = LWArenaManager.guiManager.GetUICamera().camera;

            // Posición en pantalla, con la profundidad que nos dé cam3d
            Vector3 screenPosition = worldCamera.WorldToScreenPoint(worldTarget);

            // Posición en mundo del gui, con la Z=0 en cam2d
            Vector3 guiPosition = uiCamera.ScreenToWorldPoint(screenPosition);

            // Pongo el componente Z a cero, para arreglar problemas de Z-fighting
            // Obtengo la escala del GUI, que se puede modificar mediante el parámetro newScale en DeviceOrientationManager
            Vector3 guiScale = LWArenaManager.guiManager.transform.localScale;
            // Dividing out the GUI root scale keeps the widget on its target point when that scale
            // has been changed.
            guiPosition.x /= guiScale.x;
            guiPosition.y /= guiScale.y;
            guiPosition.z = 0;
            
            // Mientras estén muy cerca, movemos con lerp, si no la movemos instantaneamente.
            float value = Vector3.Distance(transform.localPosition, screenPosition);

            // The distance is measured from the current local position to the raw screen position,
            // not to guiPosition; within 100 units the widget moves 30% of the way each frame,
            // otherwise it jumps.
            if (value <= 100f)
            {
                transform.localPosition = Vector3.Lerp(transform.localPosition,
                                                            guiPosition,
                                                            0.3f);
            }
            else
            {
                transform.localPosition = guiPosition;
            }

            // Uses TimeManager's unscaled delta, so the lift keeps going when game time is scaled.
            worldTarget.y += liftSpeed * TimeManager.Instance.GetUnscaledDeltaTime();

            // Scale down animation
            Vector3 scale = transform.localScale;
            scale.x += scaledownSpeedFactor * ( 1.0f - scale.x );
            scale.y += scaledownSpeedFactor * ( 1.0f - scale.y );

            transform.localScale = scale;

            // Fade out
            if (fadeOutTime > 0)
            {
                fadeOutTimer += TimeManager.Instance.GetUnscaledDeltaTime();

                float alpha = 1f;
                if (fadeOutTimer >= fadeOutTime)
                {
                    // Example: with fadeOutTime 2 and a timer of 2.25, alpha is Lerp(1, 0, 0.25 /
                    // 0.5) = 0.5.
                    alpha = Mathf.Lerp(1, 0, (fadeOutTimer - fadeOutTime) / fadeOutDuration);
                }

                foreach (UISprite sprite in sprites)
                {
                    sprite.alpha = alpha;
                    // NGUI only redraws the sprite with the new alpha after it is marked as
                    // changed.
                    sprite.MarkAsChanged();
                }

                if (fadeOutTimer >= fadeOutTime + fadeOutDuration)
                {
                    fadeOutTimer = 0;
                    // The -1 stops the fade branch from running; the sprites keep the alpha of 0
                    // set on this last pass.
                    fadeOutTime = -1;
                }
            }
        }
    }

    public void LateUpdate()
    {
        // Runs after every Update, so targets moved this frame are followed.
        UpdatePosition();
    }
}
