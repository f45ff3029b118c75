/*
 * Runs a small purchase popup that asks the bookshelf manager for product data and then shows a
 * loading spinner, an error message or a list of purchase buttons for the products that unlock
 * requiredSKU. Start registers three UI configurations with a UIConfigurationSwitcher, and every
 * later state change goes through SwitchToConfiguration. The popup is the manager's delegate from
 * DidAppear until WillDisappear, so the manager's completion callbacks drive the switches between
 * those states. userAction records how the popup was left and is sent when the timed analytics
 * event ends.
 */
using System;
using System.Collections;
using UnityEngine;

public class MiniBookshelfPopupController : PopupController, BookshelfManagerDelegate
{
    public GameObject buttonPrefab;
    public GameObject errorRoot;
    public GameObject loadingRoot;
    public GameObject decorationsRoot;
    public GameObject buttonsRoot;
    public GameObject alternateButtonObj;
    public UniTextBox errorLabel;

    public float separationWithButton;
    public float separationWithoutButton;
    public float maxButtonsHeight;


    /// <summary>
    /// Calls its continuation once Notify has been called n times; with n = 2 the first Notify
    /// leaves 1 and the second reaches 0 and runs it. When the continuation is null the count
    /// starts at 0, so Notify goes negative and never calls anything.
    /// </summary>
    private class Semaphore
    {
        private int count;
        private Action continuation;

        public Semaphore(Action c, int n)
        {
            continuation = c;
            count = (c != null ? n : 0);
        }

        public Action Action
        {
            get
            {
                return Notify;
            }
        }

        public void Notify()
        {
            count -= 1;
            if (count == 0)
            {
                continuation();
            }
        }
    }

    private UIConfigurationSwitcher uiSwitcher;
    private int errorUI;
    private int connectionUI;
    private int listUI;
    private string userAction;
    [HideInInspector]
    public BookshelfProduct.SKU requiredSKU;


    /// <summary>
    /// Activates each object and plays its "Intro" animation; c runs only after every animation has
    /// reported back through the semaphore. join counts animations still running, which keeps the
    /// page input bypass enabled until the last one ends. With loadingRoot and decorationsRoot both
    /// counters start at 2, and the second finished animation disables the bypass and calls c.
    /// </summary>
    private static void Show(Action c, params GameObject[] objs)
    {
        Semaphore s = new Semaphore(c, objs.Length);
        int join = 0;
        
        foreach (GameObject o in objs)
        {
            o.SetActive(true);
            join++;

            ContentAnimationPlayer animation = new ContentAnimationPlayer(o, "Intro", () =>
            {
                join--;
                if (join == 0)
                {
                    PageInputBypass.Instance.Disable();
                }

                s.Action();
            });
        }
        if (join > 0)
        {
            PageInputBypass.Instance.Enable();
        }
    }

    /// <summary>
    /// Same pattern with "Exit": objects stay active while animating out and are all deactivated,
    /// just before c, once the last animation has finished.
    /// </summary>
    private static void Hide(Action c, params GameObject[] objs)
    {
        Semaphore s = new Semaphore(() => {
            foreach (GameObject o in objs)
            {
                o.SetActive(false);
            }
            c();
        }, objs.Length);

        int join = 0;
        
        foreach (GameObject o in objs)
        {
            join++;

            var animation = new ContentAnimationPlayer(o, "Exit", () =>
            {
                join--;
                if (join == 0)
                {
                    PageInputBypass.Instance.Disable();
                }

                s.Action();
            });
        }
        if (join > 0)
        {
            PageInputBypass.Instance.Enable();
        }
    }

    /// <summary>
    /// The list shows only the buttons, the connection state shows the spinner over the decorations
    /// with a "Rotate" animation that is stopped before hiding, and the error state shows the
    /// decorations with the error text.
    /// </summary>
    private void Start()
    {
        uiSwitcher = new UIConfigurationSwitcher();
        listUI = uiSwitcher.AddConfiguration(
            (Action c) => { Show(c, buttonsRoot); },
            (Action c) => { Hide(c, buttonsRoot); }
        );

        connectionUI = uiSwitcher.AddConfiguration(
            (Action c) => { Show(c, loadingRoot, decorationsRoot); loadingRoot.GetComponent<ContentAnimation>().PlayAnimation("Rotate"); },
            (Action c) => { loadingRoot.GetComponent<ContentAnimation>().StopCurrentAnimation(-1); Hide(c, loadingRoot, decorationsRoot); }
        );

        errorUI = uiSwitcher.AddConfiguration(
            (Action c) => { Show(c, decorationsRoot, errorRoot); },
            null
        );

        // Kept only when the required product needs an app update; it is then relabelled and opens
        // the app store through UpgradeApp.
        UIEventListener listener = UIEventListener.Get(alternateButtonObj);
        UniTextBox text = alternateButtonObj.GetComponentsInChildren<UniTextBox>(true)[0];

        BookshelfProduct act1 = BookshelfManager.Instance.GetProduct(requiredSKU);
        if (act1.updateIsRequiredToPlay)
        {
            listener.onClick = UpgradeApp;
            text.text = BookshelfManager.LaunchAppStoreLabel();
            text.FormatText();
        }
        else
        {
            alternateButtonObj.SetActive(false);
        }
        userAction = "exitToMenu";
    }

    /// <summary>
    /// msg is used as a composite format string whose {0}-style placeholders are filled from args.
    /// </summary>
    private void ShowErrorMessage(string msg, params string[] args)
    {
        errorLabel.text = string.Format(msg, args);
        errorLabel.FormatText();
        uiSwitcher.SwitchToConfiguration(errorUI);
    }

    /// <summary>
    /// Registers as delegate before requesting so the reply reaches this popup; the spinner appears
    /// only when RequestProductsData returns true. WillDisappear closes this timed event with the
    /// final userAction.
    /// </summary>
    protected override void DidAppear()
    {
        BookshelfManager.Instance.SetDelegate(this);
        if (BookshelfManager.Instance.RequestProductsData())
        {
            uiSwitcher.SwitchToConfiguration(connectionUI);
        }
        Flurry.BeginTimedEvent("BOOKSHELF_MINI_PAGE", "requiredSKU", requiredSKU.ToString());
    }

    protected override void WillDisappear()
    {
        objNoButton.GetComponent<OptionButton>().ForceSelected(false);
        Flurry.EndTimedEvent("BOOKSHELF_MINI_PAGE", "@userAction", userAction);
        BookshelfManager.Instance.ResetDelegate(this);
    }

    protected override bool CanDismiss(StandardButton button)
    {
        return button != StandardButton.Back;
    }

    /// <summary>
    /// Places the button at the current y and moves position down by its height plus a gap chosen
    /// by hasButton; height 80 with separationWithButton 20 takes position from 0 to -100.
    /// </summary>
    private void AddButton(BookshelfProduct product, ref float position)
    {
        BookshelfButton button = BookshelfButton.CreateButton(buttonPrefab, product, PurchaseProduct);

        button.gameObject.SetLayerRecursively(gameObject.layer);
        button.transform.parent = buttonsRoot.transform;
        button.transform.localPosition = new Vector3(0, position, 0);
        button.transform.localScale = Vector3.one;
        button.transform.localRotation = Quaternion.identity;

        position -= button.height + (button.hasButton ? separationWithButton : separationWithoutButton);

        UIPanel propertyPanel = button.GetComponent<UIPanel>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.AddFloat("_BorderMask", 0f);
        propertyPanel.SetPropertyBlock(block);
    }

    /// <summary>
    /// Pops the current back handler and pushes one that acts as the No button, but only while no
    /// animation holds the page input bypass.
    /// </summary>
    public void ShowWithBackSupport(IPopupControllerDelegate popDelegate)
    {
        Show(popDelegate);
        backHandler.Pop();

        backHandler = AndroidBackManager.PushHandler(
            () =>
            {
                if (!(PageInputBypass.Instance.IsEnabled()))
                {
                    ButtonClicked(StandardButton.No, null);
                }
            },
            BackButtonPriority()
        );
    }

    public void PurchaseProduct(BookshelfProduct product)
    {
        uiSwitcher.SwitchToConfiguration(connectionUI);
        product.Purchase();
    }

    public void BookshelfProductListUpdated(BookshelfManager bookshelfManager)
    {

    }

    /// <summary>
    /// Checks run in a fixed order: manager error, act missing from the store, app update required,
    /// licence already owned (closes with Yes), and only then the button list.
    /// </summary>
    public void BookshelfProductDataRequestCompleted(BookshelfManager bookshelfManager, string msg)
    {
        if (msg != null)
        {
            ShowErrorMessage(msg);
            return;
        }

        // Removes buttons from an earlier reply; Unity destroys them at the end of the frame.
        foreach (Transform child in buttonsRoot.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }

        BookshelfProduct product = bookshelfManager.GetProduct(requiredSKU);

        if (!product.isAvailableInStore)
        {
            msg = GUILocalization.Instance.Localize("ENDCHAPTER_ACT_COMING_SOON", "Alas, the next act is not yet available on the online store.");
            // The season pass paragraph is added for every act except Act4, after a line holding
            // only a non-breaking space.
            if (requiredSKU != BookshelfProduct.SKU.Act4)
            {
                msg = msg + "\n\u00A0\n" + GUILocalization.Instance.Localize("ENDCHAPTER_ACT_COMING_SOON_PASS", "You can wait for the release or pre-purchase the remaining Acts at a special price with the Season Pass.");
            }

            ShowErrorMessage(msg);
            return;
        }

        if (product.updateIsRequiredToPlay)
        {
            ShowErrorMessage(GUILocalization.Instance.Localize("ENDCHAPTER_UPDATE_REQUIRED", "In order to continue writing your story, you need update this App."));
            return;
        }

        if (product.userHasLicenseToPlay)
        {
            SafeDismiss(StandardButton.Yes);
            return;
        }

        float position = 0;

        foreach (BookshelfProduct p in bookshelfManager.GetProducts())
        {
            if (p.ProvidesAccessToSKU(requiredSKU) && ! p.purchaseBlockedByPrerequisite)
                AddButton(p, ref position);
        }

        // position stays 0 when no product passed the filter.
        if (position == 0)
        {
            ShowErrorMessage(GUILocalization.Instance.Localize("BOOKSHELF_ACT_LOCKED_MESSAGE", "In order to buy this act, you need to buy all previous acts first."));
            return;
        }

        // position is minus the stacked height, so adding maxButtonsHeight and shifting the root
        // down by half centres it: a 200 stack with maxButtonsHeight 300 gives 100, moving the
        // root down 50 from where it is.
        position += maxButtonsHeight;

        buttonsRoot.transform.localPosition = buttonsRoot.transform.localPosition - new Vector3(0, Mathf.Round(position / 2), 0);

        foreach (UniTextBox t in buttonsRoot.GetComponentsInChildren<UniTextBox>(true))
        {
            t.CustomizePropertyBlock = (MaterialPropertyBlock b) => { b.AddFloat("_BorderMask", 0f); };
        }

        uiSwitcher.SwitchToConfiguration(listUI);
    }

    /// <summary>
    /// Cancel returns to the list, an error shows the localized message with msg as {0}, and
    /// success closes with Yes after any transition; each case records its userAction.
    /// </summary>
    public void BookshelfProductPurchaseCompleted(BookshelfManager bookshelfManager, bool userCanceled, string msg)
    {
        if (userCanceled)
        {
            userAction = "purchaseCanceled";
            uiSwitcher.SwitchToConfiguration(listUI);
        }
        else if (msg != null)
        {
            userAction = "purchaseFailure";
            ShowErrorMessage(GUILocalization.Instance.Localize("BOOKSHELF_PURCHASE_ERROR_MESSAGE", "Your purchase could not be completed. Error message is '{0}'."), msg);
        }
        else
        {
            userAction = "purchaseSuccess";
            SafeDismiss(StandardButton.Yes);
        }
    }

    /// <summary>
    /// Dismissing during a configuration transition is postponed; the coroutine polls InTransition
    /// each frame.
    /// </summary>
    private void SafeDismiss(StandardButton button)
    {
        if (uiSwitcher.InTransition)
            StartCoroutine(DismissAtEndOfTransition(button));
        else
            Dismiss(button);
    }
    
    private IEnumerator DismissAtEndOfTransition(StandardButton button)
    {
        while (uiSwitcher.InTransition)
        {
            yield return null;
        }
        Dismiss(button);
    }

    /// <summary>
    /// Accepted only while the button list is shown.
    /// </summary>
    private void RestorePurchases(GameObject sender)
    {
        if (uiSwitcher.configuration == listUI)
        {
            uiSwitcher.SwitchToConfiguration(connectionUI);
            BookshelfManager.Instance.RestorePurchases();
        }
    }

    /// <summary>
    /// Shows the error, or closes with Yes when the restore granted a licence for requiredSKU,
    /// otherwise returns to the list.
    /// </summary>
    public void BookshelfRestorePurchaseCompleted(BookshelfManager bookshelfManager, string msg)
    {
        alternateButtonObj.GetComponent<OptionButton>().ForceSelected(false);
        
        if (msg != null)
        {
            ShowErrorMessage(string.Format(GUILocalization.Instance.Localize("BOOKSHELF_RESTORE_ERROR_MESSAGE", "The Restore Purchases operation could not be completed. Error message is '{0}'."), msg));
        }
        else
        {
            BookshelfProduct act1 = BookshelfManager.Instance.GetProduct(requiredSKU);
            if (act1.userHasLicenseToPlay)
            {
                userAction = "restoreSuccess";
                Dismiss(StandardButton.Yes);
            }
            else
            {
                uiSwitcher.SwitchToConfiguration(listUI);
            }
        }
    }

    private void UpgradeApp(GameObject sender)
    {
        alternateButtonObj.GetComponent<OptionButton>().ForceSelected(false);
        userAction = "exitToUpgrade";
        Dismiss(StandardButton.No);
        BookshelfManager.LaunchAppStore();
    }
}
