/*
 * Keeps a clickable selector widget over a world-space target and decides whether it shows. Update
 * projects the target position plus an offset through the world camera into the UI camera's local
 * space each frame. The widget shows only while both Selectable and Clickable are true; any other
 * mix hides it. A lock sprite, when present, can take the place of the widget's own collider so it
 * cannot be clicked. OnClick forwards the click to the stored handler along with the stored
 * caller.
 */
using System;
using UnityEngine;
using LWRegistry=global::Registry;

public class CombatGuiActionSelector : MonoBehaviour
{
    public Vector3 offset;

    private Transform target;
    private UISprite[] sprites;
    private UISprite lockSprite;

    protected EventHandler _onClickAction;
    protected object _eventCaller;

    protected bool _clickable = true;
    protected bool _selectable;
    protected bool _locked;

    // Contiene las animaciones, para separar dónde se le aplica el EaseIn y dónde el Billboard
    private Transform animationRoot;

    public void Awake()
    {
        // The lock sprite is optional; without it LockSelector and UnlockSelector do nothing.
        Transform lockSpriteTransform = transform.Find("OffsetRoot/Lock/Sprite");
        if(lockSpriteTransform)
        {
            lockSprite = lockSpriteTransform.GetComponent<UISprite>();
        }

        sprites = GetComponentsInChildren<UISprite>();
        // The animation root is looked up at two possible paths in the hierarchy.
        animationRoot = transform.Find("Root");
        if (animationRoot == null)
        {
            animationRoot = transform.Find("OffsetRoot/Root");
        }
    }

    public EventHandler OnClickAction
    {
        set
        {
            this._onClickAction = value;
        }
    }

    public void SetClickAction(EventHandler onClickAction, object eventCaller)
    {
        this._onClickAction = onClickAction;
        this._eventCaller = eventCaller;
    }
    
    public void SetTarget(Transform target)
    {
        this.target = target;
    }
    
    public void Show()
    {
        // The lock sprite is skipped here because the locked check below decides whether it shows.
        foreach (UISprite sprite in sprites)
        {
            if (sprite == lockSprite)
            {
                continue;
            }

            sprite.gameObject.SetActive(true);
        }
        
        // Show and Hide need a target set through SetTarget; every collider under the target is
        // switched on or off along with the widget.
        foreach (Collider collider in target.GetAllComponentsInChildren<Collider>())
        {
            collider.enabled = true;
        }

        StartIdleAnimation();
        // When locked, the lock sprite shows and the widget's own collider is disabled, so OnClick
        // cannot be reached.
        if (lockSprite && _locked)
        {
            lockSprite.gameObject.SetActive(true);
            this.collider.enabled = false;
        }
        else
        {
            if(lockSprite) lockSprite.gameObject.SetActive(false);
            this.collider.enabled = true;
        }
    }
    
    public void Hide()
    {
        StopAnimation();

        foreach (UISprite sprite in sprites)
        {
            // Every sprite is deactivated here, the lock sprite included.
            sprite.gameObject.SetActive(false);
        }

        foreach (Collider collider in target.GetAllComponentsInChildren<Collider>())
        {
            collider.enabled = false;
        }
        
        if (this.collider != null) 
        {
            this.collider.enabled = false;
        }
    }
    
    public void LockSelector()
    {
        // The locked state only changes when a lock sprite exists; UpdateVisibility then shows or
        // hides according to both flags.
        if (lockSprite)
        {
            _locked = true;
            UpdateVisibility();
        }
    }

    public void UnlockSelector()
    {
        if (lockSprite)
        {
            _locked = false;
            UpdateVisibility();
        }
    }
    
    private void StartIdleAnimation()
    {
        animationRoot.animation.Play("ActionSelectorIdle");

        // When locked, the idle animation is started and then stopped at once, with the scale set
        // back to 1 so the widget is not left partly scaled.
        if (_locked)
        {
            animationRoot.animation.Stop();
            animationRoot.localScale = Vector3.one;
        }
    }
    
    private void StopAnimation()
    {
        animationRoot.animation.Stop();
    }

    public void Update()
    {
        if (target != null)
        {
            Vector3 position = Vector3.zero;

            // With a parent, the offset is applied in the parent's local space; without one, it is
            // a world-space offset.
            if (target.parent != null)
            {
                position = target.parent.TransformPoint(target.localPosition + offset);
            }
            else
            {
                position = target.position + offset;
            }

            Camera worldCamera = LWArenaManager.cameraManager.CurrentCamera;
            Camera uiCamera = LWArenaManager.guiManager.GetUICamera().camera;
            Vector3 screenPosition = worldCamera.WorldToScreenPoint(position);
            Vector3 guiPosition = uiCamera.ScreenToWorldPoint(screenPosition);
            // Brings the point into the UI camera's local space; z is then zeroed so the widget
            // sits on the GUI plane.
            guiPosition = uiCamera.transform.InverseTransformPoint(guiPosition);
            guiPosition.z = 0;

            transform.localPosition = guiPosition;
        }
    }

    public bool Selectable
    {
        get { return _selectable; }
        set
        {
            _selectable = value;
            UpdateVisibility();
        }
    }

    public bool Clickable
    {
        get { return _clickable; }
        set
        {
            _clickable = value;
            UpdateVisibility();
        }
    }

    private void UpdateVisibility()
    {
        // Both flags must be true to show; setting either to false hides the widget and disables
        // its colliders.
        if(_selectable && _clickable) Show();
        else Hide();        
    }
    
    private void OnClick()
    {
        if (_selectable && _clickable)
        {
            // The event args are always null; a handler has to be set before the first click.
            _onClickAction(_eventCaller, null);
        }
    }
}
