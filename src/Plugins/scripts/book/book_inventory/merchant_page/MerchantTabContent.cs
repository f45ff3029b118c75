/*
 * Switches which merchant tab is shown, as a coroutine that plays the old tab's "Exit" and the new
 * tab's "Intro" animations unless told to skip them. While animating, the page input bypass is
 * enabled and a click on it sets skipContentAnimation, which makes the waiting loops jump their
 * animations to the end. It also loads and clears merchant data in the tabs, and sets a mask
 * channel on materials and text boxes: 0 for the buy tab, 1 for the others.
 */
using System;
using System.Collections;
using UnityEngine;

public class MerchantTabContent : MonoBehaviour
{
    public GameObject ingameBuy;
    public GameObject ingameDeposit;
    public GameObject ingameSell;
    public GameObject ingameUpgrade;
    public GameObject premiumShop;
    public Material[] maskChannelMaterialsShared;
    public Material[] maskChannelMaterialsUniTextBox;
    /// <summary>
    /// True from the skipAnimation argument or after a click during an animation; reset once the
    /// switch completes.
    /// </summary>
    private bool skipContentAnimation;

    private GameObject displayedContent;


    public IEnumerator SetDisplayedContent(GameObject newContent, bool skipAnimation = false)
    {
        skipContentAnimation = skipAnimation;

        // Requesting the tab already shown changes nothing; with skipAnimation it only reapplies
        // the mask channel.
        if (newContent != displayedContent)
        {
            // Immediate switch; the deposit tab reloads its inventory each time it is shown.
            if (skipContentAnimation)
            {
                if (displayedContent != null)
                    displayedContent.SetActive(false); // IMPORTANT: this is needed for OnFocus to behave properly, because at the moment there are no tabs that overlay each other
                displayedContent = newContent;
                displayedContent.SetActive(true);
                SetMaskChannel(displayedContent);
                if (displayedContent == ingameDeposit)
                {
                    displayedContent.GetComponent<IngameDepositTab>().InitInventory();
                }
            }
            else
            {
                PageInputBypass.Instance.Enable();
                PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

                if (displayedContent != null)
                {
                    ContentAnimationPlayer deactivationAnimation;

                    // The deposit tab gets an OnClick message before leaving, as for a page click.
                    if (displayedContent == ingameDeposit)
                    {
                        displayedContent.SendMessage("OnClick");
                    }

                    deactivationAnimation = new ContentAnimationPlayer(displayedContent, "Exit", null, 0f, 2f);

                    // Each pass either waits one frame or skips the animation, so a click mid-exit
                    // ends it without another frame.
                    while (!deactivationAnimation.HasFinished())
                    {
                        if (skipContentAnimation)
                        {
                            deactivationAnimation.SkipAnimation();
                        }
                        else
                        {
                            yield return null;
                        }
                    }

                    displayedContent.SetActive(false); // IMPORTANT: this is needed for OnFocus to behave properly, because at the moment there are no tabs that overlay each other
                }

                displayedContent = newContent;

                displayedContent.SetActive(true);

                SetMaskChannel(displayedContent);

                if (displayedContent == ingameDeposit)
                {
                    displayedContent.GetComponent<IngameDepositTab>().InitInventory();
                }

                ContentAnimationPlayer activationAnimation;

                // The new tab is jumped to the end of its "Exit" animation so "Intro" starts from
                // that pose.
                activationAnimation = new ContentAnimationPlayer(displayedContent, "Exit", null, 0f, 1f);
                activationAnimation.SkipAnimation();

                activationAnimation = new ContentAnimationPlayer(displayedContent, "Intro", null, 0f, 2f);

                while (!activationAnimation.HasFinished())
                {
                    if (skipContentAnimation)
                    {
                        activationAnimation.SkipAnimation();
                    }
                    else
                    {
                        yield return null;
                    }
                }


                // Input is released only after the intro finishes or is skipped.
                PageInputBypass.Instance.Disable();
                PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
            }

            skipContentAnimation = false;
        }
        else if (skipContentAnimation) {
           SetMaskChannel(displayedContent);
        }
    }

    /// <summary>
    /// All four in-game tabs get the same merchant.
    /// </summary>
    public void InitIngameMerchantData(Merchant currentMerchant)
    {
        ingameBuy.GetComponent<IngameBuyTab>().InitMerchantData(currentMerchant);
        ingameSell.GetComponent<IngameSellTab>().InitMerchantData(currentMerchant);
        ingameUpgrade.GetComponent<IngameUpgradeTab>().InitMerchantData(currentMerchant);
        ingameDeposit.GetComponent<IngameDepositTab>().InitMerchantData(currentMerchant);
    }

    public void ClearIngameMerchantData()
    {
        ingameBuy.GetComponent<IngameBuyTab>().ClearMerchantData();
        ingameSell.GetComponent<IngameSellTab>().ClearMerchantData();
        ingameUpgrade.GetComponent<IngameUpgradeTab>().ClearMerchantData();
        ingameDeposit.GetComponent<IngameDepositTab>().ClearMerchantData();
    }

    public void InitPremiumMerchantData()
    {
        premiumShop.GetComponent<PremiumShopTab>().InitMerchantData();
    }

    public void ClearPremiumMerchantData()
    {
        premiumShop.GetComponent<PremiumShopTab>().ClearMerchantData();
    }

    /// <summary>
    /// The deposit tab gets OnClick before the page's exit animation.
    /// </summary>
    public void OnExitAnimation()
    {
        if (displayedContent == ingameDeposit)
        {
            displayedContent.SendMessage("OnClick");
        }
    }

    /// <summary>
    /// Only the premium shop is told about the exit animation.
    /// </summary>
    public void WillPlayExitAnimation()
    {
        if (displayedContent == premiumShop)
        {
            displayedContent.GetComponent<PremiumShopTab>().WillPlayExitAnimation();
        }
    }

    private void OnAnimationSkipped()
    {
        skipContentAnimation = true;
    }

    private void Awake()
    {
        skipContentAnimation = false;
        displayedContent = null;
    }

    public void DispatchClick()
    {
        if (displayedContent == ingameDeposit)
        {
            displayedContent.SendMessage("OnClick");
        }
    }

    /// <summary>
    /// The buy tab uses channel 0, every other tab 1. Shared materials change for all their users,
    /// while text boxes whose style material is listed in maskChannelMaterialsUniTextBox get the
    /// value through their property block.
    /// </summary>
    private void SetMaskChannel(GameObject content)
    {
        float maskChannel;

        if (content == ingameBuy)
        {
            maskChannel = 0;
        }
        else
        {
            maskChannel = 1;
        }

        foreach (Material m in maskChannelMaterialsShared)
        {
            if (m != null)
                m.SetFloat("_MaskChannel", maskChannel);
        }

        foreach (UniTextBox t in content.GetComponentsInChildren<UniTextBox>(true))
        {
            if (Array.Find(maskChannelMaterialsUniTextBox, (Material m) => {
                return t.style.GetDescription(null).SharedMaterial == m;
			}) != null)
			{
				if (content == ingameBuy)
				{
					t.CustomizePropertyBlock = (MaterialPropertyBlock b) => { b.AddFloat("_MaskChannel", 0); };
				}
				else
				{
					t.CustomizePropertyBlock = (MaterialPropertyBlock b) => { b.AddFloat("_MaskChannel", 1); };
				}
			}
        }
    }
}
