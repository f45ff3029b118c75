/*
 * Shows one of three child roots for an act's store product: unavailable, purchasable or playable,
 * chosen from BookshelfManager's product flags. UpdateState only records desiredState. Update
 * applies it on a later frame whenever it differs from state. Purchasable starts a coroutine that
 * waits a delay based on the SKU, plays the appear animation, switches to the purchasable root,
 * plays the disappear animation, then wires the click handler. Playable waits until that animation
 * has finished.
 */
using System.Collections;
using UnityEngine;

public class MainMenuCrystalButton : MonoBehaviour
{
    public BookshelfProduct.SKU actSku;

    private enum State
    {
        Initial,
        Unavailable,
        Purchasable,
        Playable
    }

    GameObject unavailableRoot;
    GameObject purchasableRoot;
    GameObject playableRoot;
    /// <summary>
    /// Null when there is no "Animation" child, though the purchasable animation uses it.
    /// </summary>
    GameObject newAnimationRoot;

    State state;
    State desiredState;
    /// <summary>
    /// Set while the purchasable animation runs; it holds back the switch to Playable and is
    /// checked by the coroutine between frames.
    /// </summary>
    bool animating;

    void Awake()
    {
        unavailableRoot = transform.FindChild("Unavailable").gameObject;
        purchasableRoot = transform.FindChild("Purchasable").gameObject;
        playableRoot = transform.FindChild("Playable").gameObject;
        Transform newAnimationRootTransform = transform.FindChild("Animation");
        if (newAnimationRootTransform != null)
        {
            newAnimationRoot = newAnimationRootTransform.gameObject;
        }
    }

    void Start()
    {
        // Initial is never chosen by UpdateState, so the first Update always applies the desired
        // roots.
        state = State.Initial;
        UpdateState(BookshelfManager.Instance);
    }

    public void UpdateState(BookshelfManager manager)
    {
        BookshelfProduct product = manager.GetProduct(actSku);
        // A product in either store counts as available; the license then picks purchasable or
        // playable.
        if(product.isAvailableInStore || product.isAvailableInApp)
        {
            if(false == product.userHasLicenseToPlay)
            {
                desiredState = State.Purchasable;
            }
            else
            {
                desiredState = State.Playable;
            }
        }
        else
        {
            desiredState = State.Unavailable;
        }
    }

    void Update()
    {
        if (state != desiredState)
        {
            switch (desiredState)
            {
                case State.Unavailable:
                    unavailableRoot.SetActive(true);
                    purchasableRoot.SetActive(false);
                    playableRoot.SetActive(false);
                    state = State.Unavailable;
                    
                    break;
                case State.Purchasable:
                    // The unavailable root stays visible until the animation switches to the
                    // purchasable root.
                    unavailableRoot.SetActive(true);
                    purchasableRoot.SetActive(false);
                    playableRoot.SetActive(false);
                    StartCoroutine(PlayNewPurchasableAnimation());
                    // Setting state here keeps Update from starting the coroutine again on each
                    // frame.
                    state = State.Purchasable;
                    break;
                case State.Playable:
                    if (!animating)
                    {
                        unavailableRoot.SetActive(false);
                        purchasableRoot.SetActive(false);
                        playableRoot.SetActive(true);
                        state = State.Playable;
                    }
                    break;
            }
        }
    }

    IEnumerator PlayNewPurchasableAnimation()
    {
        animating = true;
        // The delay is (SKU value − 1) × 0.8 s, so an SKU with value 3 waits 1.6 s.
        yield return TimeManager.WaitForRealTimeSeconds(this, ((int)actSku - 1) * 0.8f);
        
        if (!animating)
        {
            yield break;
        }

        AudioManager.instance.GetCue("sfx_worldmap_building_in").Clone().PlayDelayed(1f, 1f);

        Animation anim = newAnimationRoot.animation;
        UISprite[] animSprites = newAnimationRoot.GetComponentsInChildren<UISprite>();
        anim.Play("CrystalNewAppear");
        while (anim.isPlaying)
        {
            // Sprites are marked changed each frame so they redraw while the animation alters
            // them.
            foreach (UISprite s in animSprites)
                s.MarkAsChanged();
            if (animating)
                yield return null;
            else
                yield break;
        }

        unavailableRoot.SetActive(false);
        purchasableRoot.SetActive(true);
        playableRoot.SetActive(false);

        anim.Play("CrystalNewDisappear");
        while (anim.isPlaying)
        {
            foreach (UISprite s in animSprites)
                s.MarkAsChanged();
            if (animating)
                yield return null;
            else
                yield break;
        }

        // The purchase click works only after both animations have finished.
        UIEventListener.Get(purchasableRoot).onClick = OnNotPurchasedButtonPressed;
        animating = false;
    }

    private void OnNotPurchasedButtonPressed(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");

        // Opens the mini bookshelf popup for this act's SKU.
        BookstandFsm.Instance.ShowMiniBookshelfPopup(actSku);
    }
}
